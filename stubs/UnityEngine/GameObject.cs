// Stand-in for Unity's GameObject: components, active state, Find, messages. A placeholder object (what a scene or
// prefab would hold) adds a component that is asked for and is not there, and gives children that are asked for.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	/// <summary>
	/// Keeps each object's components in a list whose first entry is its Transform, registers every
	/// new object with Engine, and hands adding components and activation changes to Engine.
	/// Lookups, Find and messages walk the Transform hierarchy or Engine's live objects.
	/// </summary>
	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool activeSelfValue = true;
		internal bool placeholder;
		internal bool named;	// the registry names its scripts (a scene root, a prefab's root): it holds those
		internal bool dontDestroy;
		internal bool isAsset;
		internal readonly List<Type> lacks = new List<Type>();	// scripts the scene says this placeholder does not hold
		/// <summary>
		/// Any string is accepted as a tag here, whereas Unity rejects a tag that is not defined in
		/// the project's tag list.
		/// </summary>
		public string tag = "Untagged";
		public int layer;
		public bool isStatic;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, new Type[0]) { }
		public GameObject(string name, params Type[] types)
		{
			this.name = name;
			var t = new Transform();
			t.go = this;
			components.Add(t);
			Engine.Register(this);
			foreach (Type type in types) AddComponent(type);
		}

		internal static GameObject NewPlaceholder(string name, Transform parent)
		{
			var go = new GameObject(name) { placeholder = true };
			if (parent != null)
			{
				go.isAsset = parent.gameObject.isAsset;
				go.transform.SetParent(parent, false);
			}
			return go;
		}

		public Transform transform { get { return (Transform)components[0]; } }
		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return activeSelfValue; } }
		public bool active { get { return activeInHierarchy; } set { SetActive(value); } }
		public bool activeInHierarchy
		{
			get
			{
				if (destroyed || isAsset || !activeSelfValue) return false;
				Transform p = transform.parent;
				return p == null || p.gameObject.activeInHierarchy;
			}
		}

		public void SetActive(bool value)
		{
			if (value == activeSelfValue) return;
			bool before = activeInHierarchy;
			activeSelfValue = value;
			bool after = activeInHierarchy;
			if (before != after) Engine.HierarchyActiveChanged(this, after);
		}
		public void SetActiveRecursively(bool value)
		{
			foreach (Transform t in transform.Descendants().ToList()) t.gameObject.activeSelfValue = value;
			activeSelfValue = !value;
			SetActive(value);
		}

		public bool CompareTag(string t) { return tag == t; }

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type type) { return Engine.AddComponent(this, type); }

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
		public Component GetComponent(Type type)
		{
			foreach (Component c in components) if (type.IsInstanceOfType(c)) return c;
			if (placeholder && Engine.CanAdd(type) && !lacks.Any(t => t.IsAssignableFrom(type))) return Engine.AddComponent(this, type, true);
			return null;
		}
		public Component GetComponent(string type)
		{
			foreach (Component c in components) if (c.GetType().Name == type) return c;
			Type t = Engine.FindType(type);
			return placeholder && t != null && Engine.CanAdd(t) ? Engine.AddComponent(this, t, true) : null;
		}
		public T[] GetComponents<T>() { return components.OfType<T>().ToArray(); }
		public Component[] GetComponents(Type type) { return components.Where(type.IsInstanceOfType).ToArray(); }

		public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
		public T GetComponentInChildren<T>(bool includeInactive)
		{
			foreach (Transform t in transform.SelfAndDescendants())
			{
				if (!includeInactive && !t.gameObject.activeInHierarchy && !isAsset) continue;
				foreach (Component c in t.gameObject.components) if (c is T) return (T)(object)c;
			}
			return placeholder ? GetComponent<T>() : default(T);
		}
		public Component GetComponentInChildren(Type type) { return (Component)typeof(GameObject).GetMethod("GetComponentInChildren", new Type[0]).MakeGenericMethod(type).Invoke(this, null); }
		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			var list = new List<T>();
			foreach (Transform t in transform.SelfAndDescendants())
			{
				if (!includeInactive && !t.gameObject.activeInHierarchy && !isAsset) continue;
				list.AddRange(t.gameObject.components.OfType<T>());
			}
			return list.ToArray();
		}
		public T GetComponentInParent<T>()
		{
			for (Transform t = transform; t != null; t = t.parent)
				foreach (Component c in t.gameObject.components) if (c is T) return (T)(object)c;
			return default(T);
		}

		public void SendMessage(string method) { SendMessage(method, null, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string method, object value) { SendMessage(method, value, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string method, SendMessageOptions options) { SendMessage(method, null, options); }
		public void SendMessage(string method, object value, SendMessageOptions options)
		{
			bool received = false;
			foreach (Component c in components.ToList())
				if (c is MonoBehaviour && Engine.CallMessage(c, method, value, true)) received = true;
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + method + " has no receiver on " + name);
		}
		public void BroadcastMessage(string method) { BroadcastMessage(method, null, SendMessageOptions.RequireReceiver); }
		public void BroadcastMessage(string method, object value) { BroadcastMessage(method, value, SendMessageOptions.RequireReceiver); }
		public void BroadcastMessage(string method, object value, SendMessageOptions options)
		{
			foreach (Transform t in transform.SelfAndDescendants().ToList())
				if (t.gameObject.activeInHierarchy) t.gameObject.SendMessage(method, value, SendMessageOptions.DontRequireReceiver);
		}

		/// <summary>Finds a live active object by name or path; with no live object of that name, a placeholder.</summary>
		public static GameObject Find(string name)
		{
			string[] parts = name.Trim('/').Split('/');
			bool anyLive = false;
			foreach (GameObject go in Engine.LiveObjects())
			{
				if (go.name != parts[parts.Length - 1]) continue;
				anyLive = true;
				if (!go.activeInHierarchy || !Engine.PathMatches(go.transform, parts, name.StartsWith("/"))) continue;
				return go;
			}
			if (anyLive) return null;
			Transform parent = null;
			for (int i = 0; i < parts.Length - 1; i++)
			{
				Transform next = parent == null ? Engine.LiveObjects().FirstOrDefault(g => g.transform.parent == null && g.name == parts[i])?.transform : parent.Find(parts[i]);
				parent = next ?? NewPlaceholder(parts[i], parent).transform;
			}
			return NewPlaceholder(parts[parts.Length - 1], parent);
		}
		public static GameObject FindWithTag(string tag) { return FindGameObjectWithTag(tag); }
		public static GameObject FindGameObjectWithTag(string tag) { return Engine.LiveObjects().FirstOrDefault(g => g.activeInHierarchy && g.tag == tag); }
		public static GameObject[] FindGameObjectsWithTag(string tag) { return Engine.LiveObjects().Where(g => g.activeInHierarchy && g.tag == tag).ToArray(); }

		/// <summary>
		/// Unity gives a primitive a mesh, a renderer and a collider; this stub makes an empty
		/// object named after the primitive type.
		/// </summary>
		public static GameObject CreatePrimitive(PrimitiveType type) { return new GameObject(type.ToString()); }
	}

	public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }
}
