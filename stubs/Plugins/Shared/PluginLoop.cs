// Plumbing shared by the plug-in stand-ins (not a plug-in itself): a hidden DontDestroyOnLoad runner whose Update
// advances the stand-ins' timed work (tweens) by Time.deltaTime in the engine's player loop, and the easing curves,
// value interpolation and path sampling that the DOTween and HOTween stand-ins use. Engine.Reset drops it all.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PluginStandIns
{
	internal static class PluginLoop
	{
		static readonly List<Func<float, bool>> steps = new List<Func<float, bool>>();
		static Runner runner;

		static PluginLoop() { Engine.ResetHooks.Add(() => { steps.Clear(); runner = null; }); }

		/// <summary>Calls step(deltaTime) once a frame, from the next frame on, until it returns false.</summary>
		public static void Add(Func<float, bool> step)
		{
			if (runner == null)
			{
				var go = new GameObject("[plug-in stand-ins]") { hideFlags = HideFlags.HideAndDontSave };
				UnityEngine.Object.DontDestroyOnLoad(go);
				runner = go.AddComponent<Runner>();
			}
			steps.Add(step);
		}

		sealed class Runner : MonoBehaviour
		{
			void Update()
			{
				float dt = Time.deltaTime;
				foreach (Func<float, bool> step in steps.ToArray())
				{
					bool keep;
					try { keep = step(dt); }
					catch (Exception e) { Engine.ReportException(e); keep = false; }
					if (!keep) steps.Remove(step);
				}
			}
		}
	}

	/// <summary>Easing curves: t in 0..1 to eased 0..1.</summary>
	internal static class Curves
	{
		public static float OutSine(float t) { return Mathf.Sin(t * Mathf.PI / 2f); }
		public static float InOutSine(float t) { return -(Mathf.Cos(Mathf.PI * t) - 1f) / 2f; }
		public static float OutQuad(float t) { return t * (2f - t); }
	}

	internal static class Values
	{
		/// <summary>Interpolates the values that tweens move (Vector3, Color).</summary>
		public static object Lerp(object from, object to, float k)
		{
			if (to is Vector3) return Vector3.LerpUnclamped((Vector3)from, (Vector3)to, k);
			if (to is Color) { Color a = (Color)from, b = (Color)to; return a + (b - a) * k; }
			return k >= 1f ? to : from;
		}

		/// <summary>A point along a path (linear: at constant speed; curved: a Catmull-Rom spline through the points).</summary>
		public static Vector3 PathPoint(Vector3[] p, bool curved, float t)
		{
			if (p.Length == 1) return p[0];
			t = Mathf.Clamp01(t);
			int n = p.Length - 1;
			if (!curved)
			{
				float total = 0f;
				for (int i = 0; i < n; i++) total += Vector3.Distance(p[i], p[i + 1]);
				if (total <= 0f) return p[n];
				float d = t * total;
				for (int i = 0; i < n; i++)
				{
					float seg = Vector3.Distance(p[i], p[i + 1]);
					if (d <= seg || i == n - 1) return Vector3.LerpUnclamped(p[i], p[i + 1], seg > 0f ? d / seg : 1f);
					d -= seg;
				}
			}
			float f = t * n;
			int s = Mathf.Min((int)f, n - 1);
			float u = f - s;
			Vector3 a = p[Mathf.Max(s - 1, 0)], b = p[s], c = p[s + 1], e = p[Mathf.Min(s + 2, n)];
			return 0.5f * (2f * b + (c - a) * u + (2f * a - 5f * b + 4f * c - e) * (u * u) + (3f * b - a - 3f * c + e) * (u * u * u));
		}

		/// <summary>True when the target is an engine object that has been destroyed.</summary>
		public static bool Gone(object target) { return target is UnityEngine.Object && (UnityEngine.Object)target == null; }
	}
}
