// Stand-in for Unity's Transform: the hierarchy (parent, children, Find by name or path) and positions, with world
// positions computed from the parents' position, rotation and scale. Find on a placeholder gives a placeholder child.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum Space { World, Self }

	public class Transform : Component, IEnumerable
	{
		Transform parentValue;
		internal readonly List<Transform> children = new List<Transform>();
		public Vector3 localPosition = Vector3.zero;
		public Vector3 localScale = Vector3.one;
		public Quaternion localRotation = Quaternion.identity;

		public Transform parent { get { return parentValue; } set { SetParent(value, true); } }
		public Transform root { get { Transform t = this; while (t.parentValue != null) t = t.parentValue; return t; } }
		public int childCount { get { return children.Count; } }
		/// <summary>
		/// hasChanged is a plain flag here: moving, rotating or reparenting never sets it, unlike
		/// Unity, which sets it to true whenever the transform changes.
		/// </summary>
		public bool hasChanged { get; set; }

		public void SetParent(Transform p) { SetParent(p, true); }
		public void SetParent(Transform p, bool worldPositionStays)
		{
			if (p == this) return;
			Vector3 wp = position; Quaternion wr = rotation;
			bool before = go.activeInHierarchy;
			parentValue?.children.Remove(this);
			parentValue = p;
			p?.children.Add(this);
			if (p != null && p.gameObject.isAsset != go.isAsset) Engine.SetAsset(go, p.gameObject.isAsset);
			if (worldPositionStays) { position = wp; rotation = wr; }
			bool after = go.activeInHierarchy;
			if (before != after) Engine.HierarchyActiveChanged(go, after);
		}

		/// <summary>
		/// An index past the last child throws here, as in Unity, except on a placeholder, where
		/// placeholder children named after the parent and the running count are added until the
		/// index exists.
		/// </summary>
		public Transform GetChild(int index)
		{
			while (go.placeholder && index >= children.Count) GameObject.NewPlaceholder(name + "_" + children.Count, this);
			return children[index];
		}
		public int GetSiblingIndex() { return parentValue == null ? 0 : parentValue.children.IndexOf(this); }
		public void SetSiblingIndex(int i) { if (parentValue == null) return; parentValue.children.Remove(this); parentValue.children.Insert(Mathf.Clamp(i, 0, parentValue.children.Count), this); }
		public void SetAsFirstSibling() { SetSiblingIndex(0); }
		public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }
		public void DetachChildren() { foreach (Transform c in children.ToList()) c.SetParent(null, true); }
		public bool IsChildOf(Transform p) { for (Transform t = this; t != null; t = t.parentValue) if (t == p) return true; return false; }
		public IEnumerator GetEnumerator() { return children.ToList().GetEnumerator(); }

		/// <summary>Finds a child by name or by path "a/b" ("a/b/" is b, as in Unity); on a placeholder, a missing one is a new placeholder child.</summary>
		public Transform Find(string path)
		{
			Transform t = this;
			foreach (string part in path.TrimEnd('/').Split('/'))
			{
				Transform next = t.children.FirstOrDefault(c => c.name == part && !c.destroyed);
				if (next == null && t.go.placeholder) next = GameObject.NewPlaceholder(part, t).transform;
				if (next == null) return null;
				t = next;
			}
			return t;
		}
		public Transform FindChild(string path) { return Find(path); }

		internal IEnumerable<Transform> Descendants()
		{
			foreach (Transform c in children.ToList())
			{
				yield return c;
				foreach (Transform d in c.Descendants()) yield return d;
			}
		}
		internal IEnumerable<Transform> SelfAndDescendants() { return new[] { this }.Concat(Descendants()); }

		Matrix4x4 LocalMatrix { get { return Matrix4x4.TRS(localPosition, localRotation, localScale); } }
		public Matrix4x4 localToWorldMatrix { get { return parentValue == null ? LocalMatrix : parentValue.localToWorldMatrix * LocalMatrix; } }
		public Matrix4x4 worldToLocalMatrix { get { return localToWorldMatrix.inverse; } }

		public Vector3 position
		{
			get { return parentValue == null ? localPosition : parentValue.TransformPoint(localPosition); }
			set { localPosition = parentValue == null ? value : parentValue.InverseTransformPoint(value); }
		}
		public Quaternion rotation
		{
			get { return parentValue == null ? localRotation : parentValue.rotation * localRotation; }
			set { localRotation = parentValue == null ? value : Quaternion.Inverse(parentValue.rotation) * value; }
		}
		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
		public Vector3 localEulerAngles { get { return localRotation.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }
		public Vector3 lossyScale { get { return parentValue == null ? localScale : Vector3.Scale(parentValue.lossyScale, localScale); } }
		public Vector3 forward { get { return rotation * Vector3.forward; } set { rotation = Quaternion.LookRotation(value); } }
		/// <summary>
		/// Unlike Unity, up and right are read-only here; only forward has a setter.
		/// </summary>
		public Vector3 up { get { return rotation * Vector3.up; } }
		public Vector3 right { get { return rotation * Vector3.right; } }

		public Vector3 TransformPoint(Vector3 p) { return localToWorldMatrix.MultiplyPoint3x4(p); }
		public Vector3 TransformPoint(float x, float y, float z) { return TransformPoint(new Vector3(x, y, z)); }
		public Vector3 InverseTransformPoint(Vector3 p) { return worldToLocalMatrix.MultiplyPoint3x4(p); }
		public Vector3 TransformDirection(Vector3 d) { return rotation * d; }
		public Vector3 InverseTransformDirection(Vector3 d) { return Quaternion.Inverse(rotation) * d; }

		public void Translate(Vector3 d) { Translate(d, Space.Self); }
		public void Translate(float x, float y, float z) { Translate(new Vector3(x, y, z), Space.Self); }
		public void Translate(Vector3 d, Space space) { position += space == Space.Self ? TransformDirection(d) : d; }
		public void Translate(float x, float y, float z, Space space) { Translate(new Vector3(x, y, z), space); }
		public void Rotate(Vector3 euler) { Rotate(euler, Space.Self); }
		public void Rotate(float x, float y, float z) { Rotate(new Vector3(x, y, z), Space.Self); }
		public void Rotate(Vector3 euler, Space space)
		{
			Quaternion q = Quaternion.Euler(euler);
			if (space == Space.Self) localRotation = localRotation * q; else rotation = q * rotation;
		}
		public void Rotate(float x, float y, float z, Space space) { Rotate(new Vector3(x, y, z), space); }
		public void Rotate(Vector3 axis, float angle) { localRotation = localRotation * Quaternion.AngleAxis(angle, axis); }
		public void LookAt(Transform target) { LookAt(target.position); }
		public void LookAt(Vector3 target) { LookAt(target, Vector3.up); }
		public void LookAt(Transform target, Vector3 worldUp) { LookAt(target.position, worldUp); }
		public void LookAt(Vector3 target, Vector3 worldUp) { Vector3 d = target - position; if (d.sqrMagnitude > 0) rotation = Quaternion.LookRotation(d, worldUp); }
	}
}
