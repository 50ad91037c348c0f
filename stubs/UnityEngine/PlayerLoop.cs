// Stand-in for the Unity engine: the frame loop (Unity's player loop), public for the player and the tests.
// Step() runs one frame: time advances, Input.NextFrame, Start (for behaviours not yet started), Update,
// coroutines resumed for that frame, LateUpdate, WaitForEndOfFrame coroutines, Invoke timers, end-of-frame
// Destroy. An exception thrown by a script is logged and the loop goes on, as in Unity.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class PlayerLoop
	{
		static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();
		static readonly List<Object> pendingDestroy = new List<Object>();
		static bool inFrame;
		static bool endOfFramePhase;
		static bool quitSubscribed;

		sealed class InvokeEntry
		{
			public MonoBehaviour target;
			public string method;
			public double due;
		}

		// Frame whose end a WaitForEndOfFrame yielded now waits for.
		internal static int EndOfFrameTarget => inFrame && !endOfFramePhase ? Time.frameCount : Time.frameCount + 1;

		/// <summary>Runs one frame.</summary>
		public static void Step()
		{
			if (inFrame) throw new InvalidOperationException("PlayerLoop.Step called from inside a frame");
			SubscribeQuit();
			inFrame = true;
			endOfFramePhase = false;
			try
			{
				Time.Advance();
				Input.NextFrame();

				MonoBehaviour[] snapshot = behaviours.ToArray();
				foreach (MonoBehaviour b in snapshot)
					if (!b.started && b.enableCalled && b.isActiveAndEnabled)
					{
						b.started = true;
						ScriptMethods.Call(b, "Start");
					}

				foreach (MonoBehaviour b in snapshot)
					if (b.enableCalled && b.isActiveAndEnabled)
					{
						if (!b.started)
						{
							b.started = true;
							ScriptMethods.Call(b, "Start");
							if (!b.isActiveAndEnabled) continue;
						}
						ScriptMethods.Call(b, "Update");
					}

				foreach (Coroutine co in coroutines.ToArray())
					if (!co.finished && co.ReadyForUpdatePhase())
						co.Advance();

				foreach (MonoBehaviour b in behaviours.ToArray())
					if (b.started && b.enableCalled && b.isActiveAndEnabled)
						ScriptMethods.Call(b, "LateUpdate");

				endOfFramePhase = true;
				foreach (Coroutine co in coroutines.ToArray())
					if (!co.finished && co.wait == Coroutine.Wait.EndOfFrame && co.readyFrame <= Time.frameCount)
						co.Advance();

				RunInvokes();
				RunDestroys();
			}
			finally
			{
				inFrame = false;
				endOfFramePhase = false;
			}
		}

		/// <summary>Steps frames until `seconds` of (unscaled) simulated time have passed.</summary>
		public static void Run(float seconds)
		{
			double end = Time.s_Unscaled + seconds - 1e-6;
			while (Time.s_Unscaled < end)
				Step();
		}

		// Sends OnApplicationQuit to every awake script when Application.Quit is called.
		static void ApplicationQuit()
		{
			foreach (MonoBehaviour b in behaviours.ToArray())
				if (!b.destroyed) ScriptMethods.Call(b, "OnApplicationQuit");
		}

		static void SubscribeQuit()
		{
			if (quitSubscribed) return;
			quitSubscribed = true;
			Application.quitting += ApplicationQuit;
		}

		internal static void LogException(Exception e)
		{
			Debug.LogException(e);
		}

		// ---- registry ----

		internal static void Register(MonoBehaviour b)
		{
			SubscribeQuit();
			behaviours.Add(b);
		}

		internal static void Unregister(MonoBehaviour b) => behaviours.Remove(b);

		// ---- coroutines ----

		internal static void StopCoroutines(MonoBehaviour owner, Predicate<Coroutine> match)
		{
			foreach (Coroutine co in coroutines.ToArray())
				if (ReferenceEquals(co.owner, owner) && (match == null || match(co)))
				{
					co.Stop();
					coroutines.Remove(co);
				}
		}

		// ---- Invoke ----

		internal static void AddInvoke(MonoBehaviour target, string method, float delay)
		{
			invokes.Add(new InvokeEntry { target = target, method = method, due = Time.timeAsDouble + Math.Max(0f, delay) });
		}

		internal static void CancelInvokes(MonoBehaviour target)
		{
			invokes.RemoveAll(e => ReferenceEquals(e.target, target));
		}

		static void RunInvokes()
		{
			foreach (InvokeEntry e in invokes.ToArray())
			{
				if (e.due > Time.timeAsDouble + 1e-6 || !invokes.Contains(e)) continue;
				invokes.Remove(e);
				if (e.target.destroyed) continue;
				if (ScriptMethods.Find(e.target.GetType(), e.method, 0) == null)
					Debug.LogError("Trying to Invoke method: " + e.target.GetType().Name + "." + e.method + " couldn't be called.");
				else
					ScriptMethods.Call(e.target, e.method);
			}
		}

		// ---- Destroy ----

		internal static void ScheduleDestroy(Object obj)
		{
			if (ReferenceEquals(obj, null) || obj.destroyed) return;
			if (obj is GameObject go && !go.inScene || obj is Component c && c.gameObject != null && !c.gameObject.inScene)
			{
				Debug.LogError("Destroying assets is not permitted to avoid data loss (" + obj.name + ")");
				return;
			}
			pendingDestroy.Add(obj);
		}

		static void RunDestroys()
		{
			// Destroys requested while destroying (OnDestroy) are done in the same pass.
			for (int guard = 0; guard < 100 && pendingDestroy.Count > 0; guard++)
			{
				Object[] due = pendingDestroy.ToArray();
				pendingDestroy.Clear();
				foreach (Object obj in due)
					DestroyNow(obj);
			}
		}

		internal static void DestroyNow(Object obj)
		{
			if (ReferenceEquals(obj, null) || obj.destroyed) return;
			try
			{
				obj.DestroyCore();
			}
			catch (Exception e)
			{
				LogException(e);
			}
		}
	}
}
