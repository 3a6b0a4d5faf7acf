// Stand-in for Unity's coroutine types: Coroutine, YieldInstruction, WaitForSeconds, CustomYieldInstruction,
// WaitUntil/WaitWhile, AsyncOperation. The player loop (Engine.cs) resumes them in simulated time.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}
	public sealed class WaitForSecondsRealtime : CustomYieldInstruction
	{
		readonly float until;
		public WaitForSecondsRealtime(float seconds) { until = Time.realtimeSinceStartup + seconds; }
		public override bool keepWaiting { get { return Time.realtimeSinceStartup < until; } }
	}
	/// <summary>
	/// This and WaitForFixedUpdate resume in the next frame's coroutine step here, unlike Unity,
	/// which resumes them in the same frame after rendering or after the fixed update.
	/// </summary>
	public sealed class WaitForEndOfFrame : YieldInstruction { }
	public sealed class WaitForFixedUpdate : YieldInstruction { }

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public virtual void Reset() { }
	}
	public sealed class WaitUntil : CustomYieldInstruction
	{
		readonly Func<bool> predicate;
		public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
		public override bool keepWaiting { get { return !predicate(); } }
	}
	public sealed class WaitWhile : CustomYieldInstruction
	{
		readonly Func<bool> predicate;
		public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
		public override bool keepWaiting { get { return predicate(); } }
	}

	public class AsyncOperation : YieldInstruction
	{
		internal bool done;
		public bool isDone { get { return done; } }
		public virtual float progress { get { return done ? 1f : 0f; } }
		/// <summary>
		/// Not read here: progress jumps from 0 to 1 when the load ends and the scene always
		/// activates, unlike Unity, which holds a load at 0.9 while this is false.
		/// </summary>
		public bool allowSceneActivation { get; set; } = true;
		public int priority { get; set; }
	}

	/// <summary>A running coroutine: a stack of iterators (a yielded IEnumerator runs nested) and what it waits on (a WWW or custom yield: from the next frame).</summary>
	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour owner;
		internal readonly string methodName;
		readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		object waitOn;
		int readyFrame;
		float readyTime;
		internal bool done;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			this.owner = owner;
			this.methodName = methodName;
			stack.Push(routine);
		}

		internal bool Has(IEnumerator e) { return stack.Contains(e); }
		internal bool Stop() { done = true; return true; }

		bool Ready()
		{
			if (Time.frameCount < readyFrame) return false;
			if (waitOn is WaitForSeconds) return Time.time >= readyTime;
			if (waitOn is Coroutine) return ((Coroutine)waitOn).done;
			if (waitOn is AsyncOperation) return ((AsyncOperation)waitOn).isDone;
			if (waitOn is CustomYieldInstruction) return !((CustomYieldInstruction)waitOn).keepWaiting;
			return true;
		}

		/// <summary>Runs the coroutine until its next wait; false once it has finished.</summary>
		internal bool Step(bool first)
		{
			if (done) return false;
			if (!first && !Ready()) return true;
			while (stack.Count > 0)
			{
				IEnumerator top = stack.Peek();
				bool moved;
				try { moved = top.MoveNext(); }
				catch (Exception e) { Engine.ReportException(e); done = true; return false; }
				if (done) return false;
				if (!moved) { stack.Pop(); continue; }
				object y = top.Current;
				if (y is IEnumerator && !(y is CustomYieldInstruction)) { stack.Push((IEnumerator)y); continue; }
				waitOn = y;
				readyFrame = Time.frameCount + 1;
				if (y is WaitForSeconds) { readyTime = Time.time + ((WaitForSeconds)y).seconds; readyFrame = Time.frameCount; }
				return true;
			}
			done = true;
			return false;
		}
	}
}
