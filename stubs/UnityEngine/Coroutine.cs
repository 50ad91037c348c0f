// Stand-in for the Unity engine: UnityEngine.Coroutine — a running IEnumerator of a MonoBehaviour. Its first
// step runs inside StartCoroutine; PlayerLoop resumes it according to what it yielded: null or anything else
// = next frame, WaitForSeconds, WaitForEndOfFrame, a Coroutine or nested IEnumerator (resumes as soon as that
// one completes), an AsyncOperation (once done).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Coroutine : YieldInstruction
	{
		internal enum Wait { Frame, Seconds, EndOfFrame, Routine, Operation }

		internal readonly MonoBehaviour owner;
		internal readonly IEnumerator routine;
		internal readonly string methodName;
		internal bool finished;
		bool running;

		internal Wait wait;
		internal int readyFrame;
		internal double readyTime;
		internal Coroutine waitingOn;
		internal AsyncOperation operation;
		readonly List<Coroutine> waiters = new List<Coroutine>();

		internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			this.owner = owner;
			this.routine = routine;
			this.methodName = methodName;
		}

		// Ready to resume in the coroutine phase of the current frame (after Update)?
		internal bool ReadyForUpdatePhase()
		{
			switch (wait)
			{
				case Wait.Frame: return Time.frameCount >= readyFrame;
				case Wait.Seconds: return Time.frameCount >= readyFrame && Time.timeAsDouble + 1e-6 >= readyTime;
				case Wait.Operation: return Time.frameCount >= readyFrame && operation.isDone;
				default: return false;
			}
		}

		// Runs steps until the routine yields something to wait for, ends, or throws.
		internal void Advance()
		{
			if (finished || running) return;
			running = true;
			try
			{
				while (true)
				{
					object current;
					try
					{
						if (!routine.MoveNext())
						{
							Complete();
							return;
						}
						current = routine.Current;
					}
					catch (Exception e)
					{
						PlayerLoop.LogException(e);
						Complete();
						return;
					}
					if (finished) return;
					if (!Schedule(current)) return;
				}
			}
			finally
			{
				running = false;
			}
		}

		// Records what to wait for; true when the routine may go on at once.
		bool Schedule(object current)
		{
			waitingOn = null;
			operation = null;
			readyFrame = Time.frameCount + 1;
			switch (current)
			{
				case WaitForSeconds ws:
					wait = Wait.Seconds;
					readyTime = Time.timeAsDouble + ws.seconds;
					return false;
				case WaitForEndOfFrame _:
					wait = Wait.EndOfFrame;
					readyFrame = PlayerLoop.EndOfFrameTarget;
					return false;
				case Coroutine co:
					return WaitFor(co);
				case IEnumerator nested:
					if (owner.destroyed || !owner.gameObject.activeInHierarchy) return false;
					return WaitFor(owner.StartCoroutine(nested, null));
				case AsyncOperation op:
					wait = Wait.Operation;
					operation = op;
					return false;
				default:
					wait = Wait.Frame;
					return false;
			}
		}

		bool WaitFor(Coroutine co)
		{
			if (co == null)
			{
				wait = Wait.Frame;
				return false;
			}
			if (co.finished) return true;
			wait = Wait.Routine;
			waitingOn = co;
			co.waiters.Add(this);
			return false;
		}

		// Natural end (or an exception): the coroutines waiting for this one go on at once.
		void Complete()
		{
			finished = true;
			PlayerLoop.coroutines.Remove(this);
			foreach (Coroutine w in waiters.ToArray())
				if (!w.finished && ReferenceEquals(w.waitingOn, this))
				{
					w.waitingOn = null;
					w.Advance();
				}
			waiters.Clear();
		}

		// StopCoroutine / deactivation / destruction: ends without resuming the waiters.
		internal void Stop()
		{
			finished = true;
			waiters.Clear();
		}
	}
}
