// Stand-in for the Unity player (the host program, not rebuilt): the object registry, lifecycle messages called by
// name, the player loop in simulated time, coroutines and Invoke, the scene registry that the start (Game/) fills in,
// and the blank placeholders that stand for what a scene or a prefab would hold.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static class Engine
	{
		public const float FrameTime = 1f / 30f;
		static List<GameObject> objects = new List<GameObject>();
		static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		static List<KeyValuePair<float, Object>> pendingDestroy = new List<KeyValuePair<float, Object>>();
		static List<InvokeEntry> invokes = new List<InvokeEntry>();
		static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		static readonly List<string> sceneOrder = new List<string>();
		static readonly Dictionary<string, Type> typeCache = new Dictionary<string, Type>();
		static readonly Dictionary<string, MethodInfo> methodCache = new Dictionary<string, MethodInfo>();
		static string pendingScene;
		static List<AsyncOperation> pendingSceneOps = new List<AsyncOperation>();
		static int buildDepth;
		static int fillDepth;

		/// <summary>Where the console and the scene changes print.</summary>
		public static TextWriter Out = Console.Out;
		/// <summary>Where Debug.Log prints.</summary>
		public static TextWriter Log = Console.Error;
		/// <summary>Exceptions thrown by the scripts, logged and survived as the player does.</summary>
		public static readonly List<Exception> Exceptions = new List<Exception>();
		public static string CurrentScene { get; private set; } = "";
		public static int CurrentSceneIndex { get; private set; }
		/// <summary>Folder of Resources/ and StreamingAssets/ (default: next to the binaries).</summary>
		public static string ContentRoot = AppContext.BaseDirectory;
		internal static string persistentDataPath = Path.Combine(Path.GetTempPath(), "unity-persistent");

		/// <summary>A fresh engine: no objects, time 0, the given persistent data folder.</summary>
		public static void Reset(string persistentData)
		{
			// what the last engine held is gone: "== null" from now on (static singletons of the scripts see it so)
			foreach (GameObject go in objects)
			{
				go.destroyed = go.transform.destroyed = true;
				foreach (Component c in go.components) c.destroyed = true;
			}
			objects = new List<GameObject>();
			behaviours = new List<MonoBehaviour>();
			pendingDestroy = new List<KeyValuePair<float, Object>>();
			invokes = new List<InvokeEntry>();
			pendingSceneOps = new List<AsyncOperation>();
			pendingScene = null;
			CurrentScene = "";
			Exceptions.Clear();
			Time.ResetClock();
			persistentDataPath = persistentData;
			Directory.CreateDirectory(persistentData);
			PlayerPrefs.Load();
			Resources.ClearCache();
			TouchScreenKeyboard.ResetAll();
			UnityEngine.Random.InitState(0);
			foreach (Action a in ResetHooks) a();
		}
		/// <summary>Called by Reset, for the stand-ins' own static state.</summary>
		public static readonly List<Action> ResetHooks = new List<Action>();

		// ---------- scenes ----------
		public static void RegisterScene(string name, Action build)
		{
			if (!scenes.ContainsKey(name)) sceneOrder.Add(name);
			scenes[name] = build;
		}
		public static IList<string> SceneNames { get { return sceneOrder; } }
		internal static string SceneName(int index) { return index >= 0 && index < sceneOrder.Count ? sceneOrder[index] : "#" + index; }

		/// <summary>A scene root: a placeholder object with the given components, as the scene holds it.</summary>
		public static GameObject Root(string name, params Type[] components)
		{
			GameObject go = GameObject.NewPlaceholder(name, null);
			go.named = components.Length > 0;
			buildDepth++;
			try { foreach (Type t in components) go.AddComponent(t); }
			finally { buildDepth--; }
			if (buildDepth == 0) Activate(new[] { go });
			return go;
		}

		/// <summary>Scripts (and their subclasses) that a scene object does not hold: asked for, it answers none.</summary>
		public static GameObject Lacks(GameObject go, params Type[] scripts) { go.lacks.AddRange(scripts); return go; }

		internal static void RequestScene(string name, AsyncOperation op)
		{
			pendingScene = name;
			if (op != null) pendingSceneOps.Add(op);
		}

		/// <summary>Loads a scene now: destroys what is not DontDestroyOnLoad and builds the named scene.</summary>
		public static void LoadScene(string name)
		{
			pendingScene = null;
			foreach (GameObject go in objects.Where(g => !g.destroyed && !g.isAsset && g.transform.parent == null && !g.dontDestroy).ToList())
				DestroyNow(go);
			pendingDestroy.RemoveAll(p => p.Value.destroyed);
			CurrentScene = name;
			CurrentSceneIndex = sceneOrder.IndexOf(name);
			Time.levelLoadTime = Time.time;
			Action build;
			if (!scenes.TryGetValue(name, out build))
			{
				Out.WriteLine("scene: " + name + " (not registered yet: empty)");
				return;
			}
			Out.WriteLine("scene: " + name);
			var before = new HashSet<GameObject>(objects);	// by object: a search in the build drops destroyed ones from the list
			buildDepth++;
			try { build(); }
			catch (Exception e) { ReportException(e); }
			finally { buildDepth--; }
			Activate(objects.Where(g => !before.Contains(g)).ToList());
			foreach (GameObject go in LiveObjects().ToList())
				foreach (Component c in go.components.ToList())
					if (c is MonoBehaviour && ((MonoBehaviour)c).isActiveAndEnabled) CallMessage(c, "OnLevelWasLoaded", CurrentSceneIndex, false);
		}

		static void Activate(IList<GameObject> created)
		{
			foreach (GameObject go in created)
				foreach (Component c in go.components.ToList()) if (go.placeholder) FillPlaceholderFields(c);
			foreach (GameObject go in created)
				if (!go.destroyed && go.activeInHierarchy)
					foreach (Component c in go.components.ToList()) Awaken(c);
		}

		// ---------- the player loop ----------
		public static void Frame()
		{
			Time.Advance(FrameTime);
			foreach (MonoBehaviour b in behaviours.ToList())
				if (!b.started && b.awoken && !b.destroyed && b.isActiveAndEnabled)
				{
					b.started = true;
					object r = Call(b, "Start", null);
					if (r is IEnumerator) StartCoroutine(b, (IEnumerator)r, "Start");
				}
			foreach (MonoBehaviour b in behaviours.ToList())
				if (b.started && !b.destroyed && b.isActiveAndEnabled) { Call(b, "FixedUpdate", null); Call(b, "Update", null); }
			foreach (InvokeEntry inv in invokes.ToList())
			{
				if (inv.target.destroyed) { invokes.Remove(inv); continue; }
				if (Time.time < inv.at) continue;
				if (inv.repeat > 0) inv.at += inv.repeat; else invokes.Remove(inv);
				Call(inv.target, inv.method, null);
			}
			foreach (MonoBehaviour b in behaviours.ToList())
				foreach (Coroutine c in b.coroutines.ToList())
				{
					if (b.destroyed || !b.gameObject.activeInHierarchy) break;
					if (!c.Step(false)) b.coroutines.Remove(c);
				}
			foreach (MonoBehaviour b in behaviours.ToList())
				if (b.started && !b.destroyed && b.isActiveAndEnabled) Call(b, "LateUpdate", null);
			foreach (var p in pendingDestroy.ToList())
				if (p.Key <= Time.time) { pendingDestroy.Remove(p); DestroyNow(p.Value); }
			behaviours.RemoveAll(b => b.destroyed);
			if (pendingScene != null)
			{
				LoadScene(pendingScene);
				foreach (AsyncOperation op in pendingSceneOps) op.done = true;
				pendingSceneOps.Clear();
			}
		}

		/// <summary>The application quits: OnApplicationQuit to every live, enabled script, as the player sends it.</summary>
		public static void Quit()
		{
			foreach (MonoBehaviour b in behaviours.ToList())
				if (!b.destroyed && b.isActiveAndEnabled) Call(b, "OnApplicationQuit", null);
		}

		/// <summary>Runs frames for that much simulated time.</summary>
		public static void Run(float seconds)
		{
			int n = Mathf.Max(1, Mathf.RoundToInt(seconds / FrameTime));
			for (int i = 0; i < n; i++) Frame();
		}


		// ---------- objects and lifecycle ----------
		internal static void Register(GameObject go) { objects.Add(go); }
		/// <summary>Live scene objects (not destroyed, not assets), in creation order.</summary>
		public static IEnumerable<GameObject> LiveObjects()
		{
			objects.RemoveAll(g => g.destroyed);
			return objects.Where(g => !g.isAsset).ToList();
		}
		internal static bool PathMatches(Transform t, string[] parts, bool absolute)
		{
			for (int i = parts.Length - 1; i >= 0; i--, t = t.parent)
				if (t == null || t.name != parts[i]) return false;
			return !absolute || t == null;
		}
		internal static void SetAsset(GameObject go, bool asset)
		{
			foreach (Transform t in go.transform.SelfAndDescendants()) t.gameObject.isAsset = asset;
		}

		internal static bool CanAdd(Type t) { return typeof(Component).IsAssignableFrom(t) && !t.IsAbstract && t != typeof(Transform); }

		/// <summary>Adds a script. Where the registry attaches it, its empty fields are filled as the scene or prefab set them:
		/// on a prefab (an asset), in a scene's build (Activate fills them), or gained by a blank placeholder asked for it.
		/// A script the game's code adds at run time keeps them empty, as in Unity: AddComponent on a live object, and a
		/// script asked of an object whose scripts the registry names (a scene root, a prefab's root: it holds those alone,
		/// so another is the game's own, e.g. the title's MS_DownLoadPatchClass, which AS_GachaDownloadClass asks for and
		/// else adds).</summary>
		internal static Component AddComponent(GameObject go, Type type, bool gained = false)
		{
			if (type == typeof(Transform)) return go.transform;
			var c = (Component)Activator.CreateInstance(type, true);
			c.go = go;
			go.components.Add(c);
			InitSerialized(c);
			if (c is MonoBehaviour) behaviours.Add((MonoBehaviour)c);
			if (buildDepth > 0) return c;
			if (go.placeholder && (go.isAsset || (gained && !go.named))) FillPlaceholderFields(c);
			if (go.activeInHierarchy) Awaken(c);
			return c;
		}

		static void Awaken(Component c)
		{
			var b = c as MonoBehaviour;
			if (b == null || b.destroyed || !b.gameObject.activeInHierarchy) return;
			if (!b.awoken)
			{
				b.awoken = true;
				Call(b, "Awake", null);
			}
			if (!b.destroyed && b.enabled && !b.enabledCalled && b.gameObject.activeInHierarchy)
			{
				b.enabledCalled = true;
				Call(b, "OnEnable", null);
			}
		}

		internal static void HierarchyActiveChanged(GameObject root, bool active)
		{
			foreach (Transform t in root.transform.SelfAndDescendants().ToList())
			{
				if (active != t.gameObject.activeInHierarchy) continue;
				foreach (Component c in t.gameObject.components.ToList())
				{
					var b = c as MonoBehaviour;
					if (b == null) continue;
					if (active) Awaken(b);
					else
					{
						b.StopAllCoroutines();
						if (b.enabledCalled) { b.enabledCalled = false; Call(b, "OnDisable", null); }
					}
				}
			}
		}

		internal static void EnabledChanged(Behaviour beh, bool enabled)
		{
			var b = beh as MonoBehaviour;
			if (b == null) return;
			if (enabled) Awaken(b);
			else if (b.enabledCalled) { b.enabledCalled = false; Call(b, "OnDisable", null); }
		}

		internal static void Destroy(Object obj, float delay)
		{
			if (ReferenceEquals(obj, null) || obj.destroyed) return;
			pendingDestroy.Add(new KeyValuePair<float, Object>(Time.time + delay, obj));
		}

		internal static void DestroyNow(Object obj)
		{
			if (ReferenceEquals(obj, null) || obj.destroyed) return;
			var go = obj as GameObject;
			if (obj is Transform) go = ((Transform)obj).gameObject;
			if (go != null)
			{
				foreach (Transform t in go.transform.Descendants().Reverse().ToList()) DestroyNow(t.gameObject);
				foreach (Component c in go.components.ToList()) DestroyComponent(c);
				go.destroyed = true;
				go.transform.destroyed = true;
				if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
				return;
			}
			var comp = obj as Component;
			if (comp != null) { DestroyComponent(comp); comp.gameObject.components.Remove(comp); return; }
			obj.destroyed = true;
		}

		static void DestroyComponent(Component c)
		{
			if (c is Transform) return;
			var b = c as MonoBehaviour;
			if (b != null)
			{
				b.StopAllCoroutines();
				if (b.enabledCalled) { b.enabledCalled = false; Call(b, "OnDisable", null); }
				if (b.awoken) Call(b, "OnDestroy", null);
			}
			c.destroyed = true;
		}

		// ---------- messages ----------
		internal static MethodInfo FindMethod(Type type, string name, int args)
		{
			string key = type.FullName + "." + name + "/" + args;
			MethodInfo m;
			if (methodCache.TryGetValue(key, out m)) return m;
			for (Type t = type; t != null && m == null; t = t.BaseType)
				m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.FirstOrDefault(x => x.Name == name && !x.IsGenericMethod && (x.GetParameters().Length == args || (args == 1 && x.GetParameters().Length == 0)));
			methodCache[key] = m;
			return m;
		}

		/// <summary>Calls a method by name (public or private), as Unity sends messages; exceptions are logged.</summary>
		internal static object Call(Component target, string method, object arg)
		{
			MethodInfo m = FindMethod(target.GetType(), method, arg == null ? 0 : 1);
			if (m == null && arg == null) m = FindMethod(target.GetType(), method, 1);
			if (m == null) return null;
			return Invoke(target, m, arg);
		}

		internal static bool CallMessage(Component target, string method, object arg, bool report)
		{
			MethodInfo m = FindMethod(target.GetType(), method, 1);
			if (m == null) return false;
			object r = Invoke(target, m, arg);
			if (r is IEnumerator && target is MonoBehaviour) StartCoroutine((MonoBehaviour)target, (IEnumerator)r, method);
			return true;
		}

		internal static object Invoke(object target, MethodInfo m, object arg)
		{
			ParameterInfo[] ps = m.GetParameters();
			object[] args = new object[ps.Length];
			if (ps.Length == 1) args[0] = ConvertArg(arg, ps[0].ParameterType);
			try { return m.Invoke(target, args); }
			catch (TargetInvocationException e) { ReportException(e.InnerException); return null; }
		}

		static object ConvertArg(object arg, Type type)
		{
			if (arg == null) return type.IsValueType ? Activator.CreateInstance(type) : null;
			if (type.IsInstanceOfType(arg)) return arg;
			if (arg is string && type.IsEnum) return Enum.Parse(type, (string)arg);
			if (arg is string && type == typeof(GameObject)) return GameObject.Find((string)arg);
			try { return Convert.ChangeType(arg, type, System.Globalization.CultureInfo.InvariantCulture); }
			catch (Exception) { return type.IsValueType ? Activator.CreateInstance(type) : null; }
		}

		public static void ReportException(Exception e)
		{
			Exceptions.Add(e);
			Log.WriteLine("Exception: " + e);
		}

		// ---------- coroutines and Invoke ----------
		internal static Coroutine StartCoroutine(MonoBehaviour b, IEnumerator routine, string methodName)
		{
			if (routine == null) return null;
			if (!b.gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + b.name + "' is inactive!");
				return null;
			}
			var c = new Coroutine(b, routine, methodName);
			b.coroutines.Add(c);
			if (!c.Step(true)) b.coroutines.Remove(c);
			return c;
		}

		class InvokeEntry { public MonoBehaviour target; public string method; public float at, repeat; }
		internal static void Invoke(MonoBehaviour b, string method, float time, float repeat)
		{
			invokes.Add(new InvokeEntry { target = b, method = method, at = Time.time + time, repeat = repeat });
		}
		internal static void CancelInvoke(MonoBehaviour b, string method) { invokes.RemoveAll(i => i.target == b && (method == null || i.method == method)); }
		internal static bool IsInvoking(MonoBehaviour b, string method) { return invokes.Any(i => i.target == b && (method == null || i.method == method)); }

		// ---------- serialized fields, placeholders and copies ----------
		static IEnumerable<FieldInfo> SerializedFields(Type type)
		{
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Component); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (!f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)))
						yield return f;
		}

		/// <summary>As Unity's serializer leaves them: strings empty, arrays and lists empty, serializable classes made.</summary>
		static void InitSerialized(Component c)
		{
			if (!(c is MonoBehaviour)) return;
			foreach (FieldInfo f in SerializedFields(c.GetType()))
			{
				if (f.GetValue(c) != null) continue;
				Type ft = f.FieldType;
				if (ft == typeof(string)) f.SetValue(c, "");
				else if (ft.IsArray) f.SetValue(c, Array.CreateInstance(ft.GetElementType(), 0));
				else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(c, Activator.CreateInstance(ft));
			}
		}

		static bool IsStandIn(Type t)
		{
			string a = t.Assembly.GetName().Name;
			return t.Assembly == typeof(Engine).Assembly || a.StartsWith("Plugins", StringComparison.Ordinal);
		}

		/// <summary>Fills the null GameObject/Component fields (and array elements) of a component on a placeholder, as the scene would.</summary>
		static void FillPlaceholderFields(Component c)
		{
			if (!(c is MonoBehaviour) || fillDepth > 3) return;
			fillDepth++;
			try
			{
				foreach (FieldInfo f in SerializedFields(c.GetType()))
				{
					Type ft = f.FieldType;
					Array array = f.GetValue(c) as Array;
					if (array != null && (ft.GetElementType() == typeof(GameObject) || typeof(Component).IsAssignableFrom(ft.GetElementType())))
					{	// a serialized array of references: each empty element is a placeholder child named field + index
						for (int i = 0; i < array.Length; i++)
							if ((array.GetValue(i) as Object) == null)
							{
								GameObject e = (c.transform.Find(f.Name + i) ?? GameObject.NewPlaceholder(f.Name + i, c.transform).transform).gameObject;
								array.SetValue(ft.GetElementType() == typeof(GameObject) ? (object)e : e.GetComponent(ft.GetElementType()), i);
							}
						continue;
					}
					if (!(ft == typeof(GameObject) || typeof(Component).IsAssignableFrom(ft))) continue;
					if ((f.GetValue(c) as Object) != null) continue;
					// a prefab root's GameObject field named after the prefab is the root itself (a layer prefab: the script on its layer)
					if (ft == typeof(GameObject) && c.gameObject.isAsset && c.transform.parent == null && (f.Name == c.gameObject.name || Resources.IsRootField(c.gameObject.name, f.Name))) { f.SetValue(c, c.gameObject); continue; }
					if (ft != typeof(GameObject) && !IsStandIn(ft))
					{
						// a part of another object (a row's icon, a screen's other icon) is not taken: a script the registry names, one on a scene's root
						// (live) or on an object this one sits in (its layer, its prefab's root), or that object's child of the field's name (the layer's sound player)
						Object found = objects.Where(g => !g.destroyed && g.isAsset == c.gameObject.isAsset && (!g.isAsset && (g.named || g.transform.parent == null) || c.transform.IsChildOf(g.transform) || g.name == f.Name && c.transform.IsChildOf(g.transform.parent))).SelectMany(g => g.components).FirstOrDefault(ft.IsInstanceOfType);
						if (found != null) { f.SetValue(c, found); continue; }
					}
					Transform child = c.transform.Find(f.Name) ?? GameObject.NewPlaceholder(f.Name, c.transform).transform;
					if (ft == typeof(GameObject)) f.SetValue(c, child.gameObject);
					else if (ft == typeof(Transform)) f.SetValue(c, child);
					else f.SetValue(c, child.gameObject.GetComponent(ft));
				}
			}
			finally { fillDepth--; }
		}

		/// <summary>Instantiate: a deep copy of an object's hierarchy; references inside it point at the copies.</summary>
		internal static Object Clone(Object original, Transform parent)
		{
			if (ReferenceEquals(original, null)) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject srcGo = original as GameObject ?? (original as Component)?.gameObject;
			if (srcGo == null) { Object copy = original.Copy(); copy.name = original.name + "(Clone)"; return copy; }
			var map = new Dictionary<Object, Object>();
			buildDepth++;
			GameObject clone;
			try
			{
				clone = CloneObject(srcGo, null, map);
				clone.name = srcGo.name + "(Clone)";
				foreach (var pair in map.ToList())
					if (pair.Value is Component) Remap((Component)pair.Value, map);
			}
			finally { buildDepth--; }
			if (parent != null) clone.transform.SetParent(parent, false);
			if (clone.activeInHierarchy)
				foreach (Transform t in clone.transform.SelfAndDescendants().ToList())
					if (t.gameObject.activeInHierarchy) foreach (Component c in t.gameObject.components.ToList()) Awaken(c);
			return original is GameObject ? clone : map[original];
		}

		static GameObject CloneObject(GameObject src, Transform parent, Dictionary<Object, Object> map)
		{
			var go = new GameObject(src.name) { placeholder = src.placeholder, named = src.named, tag = src.tag, layer = src.layer };
			go.lacks.AddRange(src.lacks);
			go.activeSelfValue = src.activeSelfValue;
			map[src] = go;
			map[src.transform] = go.transform;
			go.transform.localPosition = src.transform.localPosition;
			go.transform.localRotation = src.transform.localRotation;
			go.transform.localScale = src.transform.localScale;
			if (parent != null) go.transform.SetParent(parent, false);
			foreach (Component c in src.components.Skip(1))
			{
				var copy = (Component)c.Copy();
				copy.go = go;
				copy.awoken = copy.started = copy.enabledCalled = false;
				var mb = copy as MonoBehaviour;
				if (mb != null) { mb.coroutines = new List<Coroutine>(); behaviours.Add(mb); }
				go.components.Add(copy);
				map[c] = copy;
			}
			foreach (Transform child in src.transform.children.ToList())
				if (!child.destroyed) CloneObject(child.gameObject, go.transform, map);
			return go;
		}

		static void Remap(Component c, Dictionary<Object, Object> map)
		{
			for (Type t = c.GetType(); t != null && t != typeof(Component); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly) continue;
					object v = f.GetValue(c);
					Object o = v as Object;
					Object mapped;
					if (o != null && map.TryGetValue(o, out mapped)) f.SetValue(c, mapped);
					else if (v is Array && ((Array)v).Rank == 1 && typeof(Object).IsAssignableFrom(v.GetType().GetElementType()))	// Unity serializes no [,] arrays
					{
						var arr = (Array)((Array)v).Clone();
						for (int i = 0; i < arr.Length; i++)
						{
							var e = arr.GetValue(i) as Object;
							if (e != null && map.TryGetValue(e, out mapped)) arr.SetValue(mapped, i);
						}
						f.SetValue(c, arr);
					}
					else if ((v is IList && !(v is Array)) || v is IDictionary)
					{	// a list or dictionary is the copy's own, as Unity makes each field anew, with its references remapped
						object own = Activator.CreateInstance(v.GetType());
						if (v is IList) foreach (object e in (IList)v) ((IList)own).Add(e is Object && map.TryGetValue((Object)e, out mapped) ? mapped : e);
						else foreach (DictionaryEntry e in (IDictionary)v) ((IDictionary)own).Add(e.Key, e.Value is Object && map.TryGetValue((Object)e.Value, out mapped) ? mapped : e.Value);
						f.SetValue(c, own);
					}
				}
		}

		internal static Type FindType(string name)
		{
			Type t;
			if (typeCache.TryGetValue(name, out t)) return t;
			foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
			{
				t = a.GetType(name, false);
				if (t != null) break;
			}
			typeCache[name] = t;
			return t;
		}
	}
}
