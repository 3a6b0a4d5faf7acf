// Stand-in for Unity's Resources and TextAsset. Text data is read from the shipped Resources/ folder; a prefab or
// art path that has no file is a blank placeholder (missing text data is null, as in Unity); a prefab registered
// by the start holds the components and the values its asset would hold.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		readonly byte[] data;
		public TextAsset() : this(new byte[0]) { }
		public TextAsset(string text) : this(Encoding.UTF8.GetBytes(text)) { }
		public TextAsset(byte[] data) { this.data = data; }
		public string text { get { return Encoding.UTF8.GetString(data).TrimStart('\uFEFF'); } }
		public byte[] bytes { get { return data; } }
		public override string ToString() { return text; }
	}

	public class ResourceRequest : AsyncOperation
	{
		internal Object loaded;
		public Object asset { get { return loaded; } }
	}

	public static class Resources
	{
		static readonly string[] TextExtensions = { ".json", ".txt", ".bytes", ".xml", ".csv", ".html" };
		static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();

		static readonly Dictionary<string, Type[]> prefabs = new Dictionary<string, Type[]>();
		internal static void ClearCache() { cache.Clear(); }

		/// <summary>What a prefab's root holds (the start registers them, as the asset files would hold them).</summary>
		public static void RegisterPrefab(string path, params Type[] components) { prefabs[path] = components; cache.Remove("prefab:" + path); }
		/// <summary>The same, where the root's scripts name the root itself by another field than the prefab's name (e.g. a layer's script
		/// whose AchievementLayer is the AchievementsLayer prefab's root).</summary>
		public static void RegisterPrefab(string path, string rootField, params Type[] components) { rootFields[Path.GetFileName(path)] = rootField; RegisterPrefab(path, components); }
		static readonly Dictionary<string, string> rootFields = new Dictionary<string, string>();
		static readonly Dictionary<string, Action<GameObject>> values = new Dictionary<string, Action<GameObject>>();
		/// <summary>The values a prefab's objects hold (e.g. a script's field the asset sets), given to it when it is loaded first.</summary>
		public static void PrefabValues(string path, Action<GameObject> set) { values[path] = set; cache.Remove("prefab:" + path); }
		internal static bool IsRootField(string prefab, string field) { string f; return rootFields.TryGetValue(prefab, out f) && f == field; }
		static readonly Dictionary<string, Type> assetKinds = new Dictionary<string, Type>();
		/// <summary>What kind of asset the paths that start so are (art: Texture2D, sounds: AudioClip), so that an untyped Load gives it.</summary>
		public static void RegisterAssets(string pathStart, Type type) { assetKinds[pathStart] = type; }

		static string TextFile(string path)
		{
			string root = Path.Combine(Engine.ContentRoot, "Resources");
			return TextExtensions.Select(ext => Path.Combine(root, path + ext)).FirstOrDefault(File.Exists);
		}

		/// <summary>A placeholder prefab (an asset, not in the scene) for a path that has no file.</summary>
		static GameObject Prefab(string path)
		{
			Object o;
			if (cache.TryGetValue("prefab:" + path, out o) && o != null) return (GameObject)o;
			var go = new GameObject(Path.GetFileName(path)) { placeholder = true, isAsset = true };
			cache["prefab:" + path] = go;
			Type[] types;
			if (prefabs.TryGetValue(path, out types)) { go.named = types.Length > 0; foreach (Type t in types) go.AddComponent(t); }
			Action<GameObject> set;
			if (values.TryGetValue(path, out set)) set(go);
			return go;
		}

		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }
		public static Object Load(string path, Type type)
		{
			string file = TextFile(path);
			// GameData/ holds text data only: a missing table is null, as in Unity
			if (type == typeof(TextAsset) || ((type == typeof(Object)) && (file != null || path.StartsWith("GameData/"))))
				return file == null ? null : new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileName(path) };
			if (type == typeof(Object)) type = assetKinds.Where(k => path.StartsWith(k.Key)).Select(k => k.Value).FirstOrDefault() ?? type;
			if (type == typeof(Object) || type == typeof(GameObject)) return Prefab(path);
			if (typeof(Component).IsAssignableFrom(type)) return Prefab(path).GetComponent(type);
			if (type.IsAbstract || type.GetConstructor(Type.EmptyTypes) == null) return null;
			Object o;
			string key = type.FullName + ":" + path;
			if (!cache.TryGetValue(key, out o) || o == null)
			{
				o = (Object)Activator.CreateInstance(type);
				o.name = Path.GetFileName(path);
				cache[key] = o;
			}
			return o;
		}
		public static ResourceRequest LoadAsync(string path) { return LoadAsync(path, typeof(Object)); }
		public static ResourceRequest LoadAsync<T>(string path) where T : Object { return LoadAsync(path, typeof(T)); }
		public static ResourceRequest LoadAsync(string path, Type type) { return new ResourceRequest { loaded = Load(path, type), done = true }; }
		public static Object[] LoadAll(string path) { return new Object[0]; }
		public static T[] LoadAll<T>(string path) where T : Object { return new T[0]; }
		public static Object[] LoadAll(string path, Type type) { return new Object[0]; }
		public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { done = true }; }
		public static void UnloadAsset(Object asset) { }
	}
}
