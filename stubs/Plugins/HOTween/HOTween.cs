// Stand-in for HOTween (Holoville.HOTween and Holoville.HOTween.Plugins), a tween engine: a small working replacement
// with the members the scripts call. HOTween.To moves the named properties or fields of a target (found by
// reflection, e.g. "position" of a Transform, "color" of a Material) over simulated time, driven by the player loop
// (PluginLoop), from the values they have when the tween starts (the frame after it is made), then calls OnComplete.
// A PlugVector3Path value moves along its points, starting from where the target is. A tween whose target has been
// destroyed stops silently.
using System;
using System.Collections.Generic;
using System.Reflection;
using PluginStandIns;
using UnityEngine;

namespace Holoville.HOTween
{
	public enum EaseType { Linear, EaseInOutSine, EaseOutQuad }
	public enum PathType { Linear }

	public class TweenDelegate
	{
		public delegate void TweenCallback();
		public delegate void TweenCallbackWParms(TweenEvent p_callbackData);
	}

	/// <summary>What a callback with parameters receives: the parameters given to OnComplete.</summary>
	public class TweenEvent
	{
		public readonly object[] parms;
		internal TweenEvent(object[] parms) { this.parms = parms; }
	}

	public class TweenParms
	{
		internal readonly List<KeyValuePair<string, object>> props = new List<KeyValuePair<string, object>>();
		internal EaseType ease = EaseType.EaseOutQuad;
		internal Action onComplete;

		public TweenParms Prop(string p_propName, object p_endVal) { props.Add(new KeyValuePair<string, object>(p_propName, p_endVal)); return this; }
		public TweenParms Ease(EaseType p_easeType) { ease = p_easeType; return this; }
		public TweenParms OnComplete(TweenDelegate.TweenCallback p_function) { onComplete = () => p_function(); return this; }
		public TweenParms OnComplete(TweenDelegate.TweenCallbackWParms p_function, params object[] p_funcParms)
		{
			onComplete = () => p_function(new TweenEvent(p_funcParms));
			return this;
		}
	}

	/// <summary>A running tween (what HOTween.To returns).</summary>
	public class Tweener
	{
		readonly object target;
		readonly float duration;
		readonly TweenParms parms;
		readonly List<Action<float>> setters = new List<Action<float>>();
		float elapsed;
		bool started;

		internal Tweener(object target, float duration, TweenParms parms)
		{
			this.target = target;
			this.duration = Mathf.Max(0f, duration);
			this.parms = parms ?? new TweenParms();
			PluginLoop.Add(Step);
		}

		bool Step(float dt)
		{
			if (Values.Gone(target)) return false;
			if (!started) { started = true; Start(); }
			elapsed += dt;
			float k = Ease(duration <= 0f ? 1f : Mathf.Clamp01(elapsed / duration));
			foreach (Action<float> set in setters) set(k);
			if (elapsed < duration) return true;
			if (parms.onComplete != null) parms.onComplete();
			return false;
		}

		void Start()
		{
			foreach (KeyValuePair<string, object> p in parms.props)
			{
				Func<object> get; Action<object> set;
				if (!Member(p.Key, out get, out set)) { Debug.LogWarning("HOTween: " + target.GetType().Name + " has no property " + p.Key); continue; }
				object from = get(), to = p.Value;
				var path = to as Plugins.PlugVector3Path;
				if (path != null)
				{
					var points = new Vector3[path.path.Length + 1];
					points[0] = (Vector3)from;
					Array.Copy(path.path, 0, points, 1, path.path.Length);
					setters.Add(k => set(Values.PathPoint(points, false, k)));
				}
				else setters.Add(k => set(Values.Lerp(from, to, k)));
			}
		}

		bool Member(string name, out Func<object> get, out Action<object> set)
		{
			const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public;
			PropertyInfo prop = target.GetType().GetProperty(name, flags);
			if (prop != null && prop.CanRead && prop.CanWrite) { get = () => prop.GetValue(target); set = v => prop.SetValue(target, v); return true; }
			FieldInfo field = target.GetType().GetField(name, flags);
			if (field != null) { get = () => field.GetValue(target); set = v => field.SetValue(target, v); return true; }
			get = null; set = null;
			return false;
		}

		float Ease(float t)
		{
			switch (parms.ease)
			{
				case EaseType.Linear: return t;
				case EaseType.EaseInOutSine: return Curves.InOutSine(t);
				default: return Curves.OutQuad(t);
			}
		}
	}

	public static class HOTween
	{
		/// <summary>Tweens the target's properties named in the parameters to their end values in that many seconds.</summary>
		public static Tweener To(object p_target, float p_duration, TweenParms p_parms) { return new Tweener(p_target, p_duration, p_parms); }
	}
}

namespace Holoville.HOTween.Plugins
{
	/// <summary>A Vector3 property's end value given as a path: the tween goes through these points in turn (straight lines).</summary>
	public class PlugVector3Path
	{
		internal readonly Vector3[] path;
		public PlugVector3Path(Vector3[] p_path, PathType p_type) { path = p_path ?? new Vector3[0]; }
	}
}
