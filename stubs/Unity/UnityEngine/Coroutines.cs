// Stand-in for Unity's coroutine types (Unity engine): YieldInstruction, WaitForSeconds, WaitForEndOfFrame, WaitForFixedUpdate, Coroutine, AsyncOperation.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float seconds;

		public WaitForSeconds(float seconds)
		{
			this.seconds = seconds;
		}
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	public sealed class WaitForFixedUpdate : YieldInstruction
	{
	}

	public class AsyncOperation : YieldInstruction
	{
		internal bool done;
		internal float progressValue;
		bool allow = true;

		public bool isDone {
			get { return done; }
		}

		public float progress {
			get { return progressValue; }
		}

		public int priority { get; set; }

		public bool allowSceneActivation {
			get { return allow; }
			set { allow = value; }
		}
	}

	// A running coroutine; yielding it waits until it ends. Nested IEnumerators run in place.
	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator root;
		internal bool done;
		internal object waitFor;
		internal int yieldFrame;
		internal double resumeAt;
		Stack<IEnumerator> stack = new Stack<IEnumerator>();
		List<Coroutine> waiters = new List<Coroutine>();

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			this.owner = owner;
			this.root = routine;
			stack.Push(routine);
		}

		// runs until the next yield that has to wait
		internal void Step()
		{
			while (!done) {
				IEnumerator top = stack.Peek();
				bool more;
				try {
					more = top.MoveNext();
				} catch (Exception e) {
					PlayerLoop.LogException(e);
					End();
					return;
				}
				if (done)
					return;
				if (!more) {
					stack.Pop();
					if (stack.Count == 0) {
						End();
						return;
					}
					continue;
				}
				object y = top.Current;
				if (y is IEnumerator) {
					stack.Push((IEnumerator)y);
					continue;
				}
				Coroutine child = y as Coroutine;
				if (child != null && child.done)
					continue;
				waitFor = y;
				yieldFrame = Time.frame;
				if (y is WaitForSeconds)
					resumeAt = Time.timeValue + ((WaitForSeconds)y).seconds;
				if (child != null)
					child.waiters.Add(this);
				return;
			}
		}

		// ready to go on in the coroutine phase of the frame
		internal bool Ready()
		{
			if (done || Time.frame <= yieldFrame)
				return false;
			object w = waitFor;
			if (w is WaitForEndOfFrame || w is WaitForFixedUpdate || w is Coroutine)
				return false;
			if (w is WaitForSeconds)
				return Time.timeValue >= resumeAt - 0.00001;
			if (w is WWW)
				return ((WWW)w).isDone;
			if (w is AsyncOperation)
				return ((AsyncOperation)w).isDone;
			return true;
		}

		// a stopped coroutine does not wake the ones waiting for it (as in Unity)
		internal void Stop()
		{
			waiters.Clear();
			End();
		}

		void End()
		{
			if (done)
				return;
			done = true;
			owner.routines.Remove(this);
			PlayerLoop.coroutines.Remove(this);
			foreach (Coroutine w in waiters.ToArray())
				if (!w.done && w.waitFor == this)
					w.Step();
			waiters.Clear();
		}
	}
}
