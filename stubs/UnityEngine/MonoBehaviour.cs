// Stand-in for the Unity engine: UnityEngine.MonoBehaviour — the game's scripts. The messages (Awake, OnEnable,
// Start, Update, LateUpdate, OnDisable, OnDestroy, ...) are found by reflection, any visibility; coroutines and
// Invoke are run by PlayerLoop.
using System;
using System.Collections;
using System.Reflection;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		internal bool awoken;
		internal bool enableCalled;
		internal bool started;

		// ---- lifecycle ----

		internal override void EngineActivate()
		{
			if (!awoken)
			{
				awoken = true;
				PlayerLoop.Register(this);
				ScriptMethods.Call(this, "Awake");
			}
			if (enabled) EngineEnable();
		}

		internal override void EngineEnable()
		{
			if (!awoken || enableCalled || !isActiveAndEnabled) return;
			enableCalled = true;
			ScriptMethods.Call(this, "OnEnable");
		}

		internal override void EngineDisable()
		{
			if (!enableCalled) return;
			enableCalled = false;
			ScriptMethods.Call(this, "OnDisable");
		}

		internal override void EngineDeactivate()
		{
			EngineDisable();
			PlayerLoop.StopCoroutines(this, null);
		}

		internal override void EngineDestroy()
		{
			if (awoken) ScriptMethods.Call(this, "OnDestroy");
		}

		// Leaves the frame loop: coroutines, invokes, updates.
		internal void Forget()
		{
			PlayerLoop.StopCoroutines(this, null);
			PlayerLoop.CancelInvokes(this);
			PlayerLoop.Unregister(this);
		}

		// ---- coroutines ----

		public Coroutine StartCoroutine(IEnumerator routine) => StartCoroutine(routine, null);

		public Coroutine StartCoroutine(string methodName)
		{
			MethodInfo m = ScriptMethods.Find(GetType(), methodName, 0);
			if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
			{
				Debug.LogError("Coroutine '" + methodName + "' couldn't be started on " + name + ": no such method returning IEnumerator");
				return null;
			}
			IEnumerator routine;
			try { routine = (IEnumerator)m.Invoke(this, null); }
			catch (TargetInvocationException e) { PlayerLoop.LogException(e.InnerException ?? e); return null; }
			return StartCoroutine(routine, methodName);
		}

		internal Coroutine StartCoroutine(IEnumerator routine, string methodName)
		{
			if (routine == null) throw new NullReferenceException("routine is null");
			if (destroyed || m_GameObject == null || !m_GameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			var co = new Coroutine(this, routine, methodName);
			PlayerLoop.coroutines.Add(co);
			co.Advance();
			return co;
		}

		// As in Unity, the string form only stops coroutines that were started by name.
		public void StopCoroutine(string methodName) => PlayerLoop.StopCoroutines(this, co => co.methodName == methodName);

		public void StopCoroutine(Coroutine routine) => PlayerLoop.StopCoroutines(this, co => co == routine);

		public void StopAllCoroutines() => PlayerLoop.StopCoroutines(this, null);

		// ---- Invoke ----

		public void Invoke(string methodName, float time) => PlayerLoop.AddInvoke(this, methodName, time);
	}
}
