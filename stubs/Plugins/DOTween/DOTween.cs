// Stand-in for DOTween (DG.Tweening), a tween engine: a small working replacement with the members the scripts call.
// A tween moves its target's value over simulated time, driven by the player loop (PluginLoop), from the value the
// target has when the tween starts (the frame after it is made, or after its delay), then calls OnComplete.
// A sequence runs the tweens appended or inserted into it on its own timeline. A tween whose target has been
// destroyed stops silently.
using System;
using System.Collections.Generic;
using PluginStandIns;
using UnityEngine;

namespace DG.Tweening
{
	public enum Ease { Linear, OutSine, InOutSine, OutQuad }
	public enum PathType { Linear, CatmullRom }
	public enum PathMode { Full3D }

	public delegate void TweenCallback();

	public abstract class Tween
	{
		internal float delay, elapsed;
		internal Ease ease = Ease.OutQuad;
		internal TweenCallback onComplete;
		internal bool inSequence, killed, completed;

		internal abstract float Duration { get; }
		/// <summary>Sets the target to that time (0..Duration) of the tween's own timeline.</summary>
		internal abstract void Goto(float time);

		internal float Eased(float time)
		{
			float t = Duration <= 0f ? 1f : Mathf.Clamp01(time / Duration);
			switch (ease)
			{
				case Ease.Linear: return t;
				case Ease.OutSine: return Curves.OutSine(t);
				case Ease.InOutSine: return Curves.InOutSine(t);
				default: return Curves.OutQuad(t);
			}
		}

		/// <summary>Moves to a time of the tween's timeline and completes it at its end.</summary>
		internal void Render(float time)
		{
			if (completed || killed) return;
			Goto(Mathf.Min(time, Duration));
			if (killed || time < Duration) return;
			completed = true;
			if (onComplete != null) onComplete();
		}

		internal void Launch() { PluginLoop.Add(Step); }

		bool Step(float dt)
		{
			if (killed || completed || inSequence) return false;
			elapsed += dt;
			if (elapsed >= delay) Render(elapsed - delay);
			return !killed && !completed;
		}
	}

	/// <summary>A tween of one Vector3 value of a target (position, local position, scale, or along a path).</summary>
	public class Tweener : Tween
	{
		readonly UnityEngine.Object target;
		readonly Func<Vector3> getter;
		readonly Action<Vector3> setter;
		readonly Func<Vector3, float, Vector3> evaluate;
		readonly float duration;
		bool started;
		Vector3 from;

		internal Tweener(UnityEngine.Object target, Func<Vector3> getter, Action<Vector3> setter, Func<Vector3, float, Vector3> evaluate, float duration)
		{
			this.target = target;
			this.getter = getter;
			this.setter = setter;
			this.evaluate = evaluate;
			this.duration = Mathf.Max(0f, duration);
			Launch();
		}

		internal override float Duration { get { return duration; } }

		internal override void Goto(float time)
		{
			if (target == null) { killed = true; return; }
			if (!started) { started = true; from = getter(); }
			setter(evaluate(from, Eased(time)));
		}
	}

	public sealed class Sequence : Tween
	{
		readonly List<KeyValuePair<float, Tween>> children = new List<KeyValuePair<float, Tween>>();
		float duration;

		internal Sequence() { Launch(); }
		internal override float Duration { get { return duration; } }

		public Sequence Append(Tween t) { return Insert(duration, t); }
		public Sequence Insert(float atPosition, Tween t)
		{
			t.inSequence = true;
			children.Add(new KeyValuePair<float, Tween>(atPosition, t));
			duration = Mathf.Max(duration, atPosition + t.delay + t.Duration);
			return this;
		}

		internal override void Goto(float time)
		{
			float at = Eased(time) * duration;
			if (time >= duration) at = duration;
			foreach (KeyValuePair<float, Tween> c in children)
			{
				float local = at - c.Key - c.Value.delay;
				if (local >= 0f) c.Value.Render(local);
			}
		}
	}

	public static class DOTween
	{
		public static Sequence Sequence() { return new Sequence(); }
	}

	/// <summary>The tween shortcuts on Transform.</summary>
	public static class ShortcutExtensions
	{
		static Vector3 Snap(Vector3 v, bool snapping) { return snapping ? new Vector3(Mathf.Round(v.x), Mathf.Round(v.y), Mathf.Round(v.z)) : v; }

		public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
		{
			return new Tweener(target, () => target.position, v => target.position = Snap(v, snapping), (a, k) => Vector3.LerpUnclamped(a, endValue, k), duration);
		}
		public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
		{
			return new Tweener(target, () => target.localPosition, v => target.localPosition = Snap(v, snapping), (a, k) => Vector3.LerpUnclamped(a, endValue, k), duration);
		}
		public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
		{
			return new Tweener(target, () => target.localScale, v => target.localScale = v, (a, k) => Vector3.LerpUnclamped(a, endValue, k), duration);
		}
		/// <summary>Moves through the path's points, starting from where the target is.</summary>
		public static Tweener DOPath(this Transform target, Vector3[] path, float duration, PathType pathType = PathType.Linear, PathMode pathMode = PathMode.Full3D)
		{
			return new Tweener(target, () => target.position, v => target.position = v, PathOf(path, pathType), duration);
		}
		public static Tweener DOLocalPath(this Transform target, Vector3[] path, float duration, PathType pathType = PathType.Linear, PathMode pathMode = PathMode.Full3D)
		{
			return new Tweener(target, () => target.localPosition, v => target.localPosition = v, PathOf(path, pathType), duration);
		}

		static Func<Vector3, float, Vector3> PathOf(Vector3[] path, PathType type)
		{
			var points = new Vector3[path.Length + 1];
			Array.Copy(path, 0, points, 1, path.Length);
			return (start, k) => { points[0] = start; return Values.PathPoint(points, type == PathType.CatmullRom, k); };
		}
	}

	public static class TweenSettingsExtensions
	{
		public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
		public static T SetDelay<T>(this T t, float delay) where T : Tween { t.delay = delay; return t; }
		public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
	}
}
