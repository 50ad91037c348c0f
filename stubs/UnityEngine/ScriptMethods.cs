// Stand-in for the Unity engine: how the engine finds and calls a script's message methods (Awake, Update,
// SendMessage targets...) — by name, any visibility, the most-derived declaration; exceptions are logged.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class ScriptMethods
	{
		const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		static readonly Dictionary<(Type, string, int), MethodInfo> cache = new Dictionary<(Type, string, int), MethodInfo>();

		// The most-derived method `name` with exactly `paramCount` parameters, or null.
		internal static MethodInfo Find(Type type, string name, int paramCount)
		{
			var key = (type, name, paramCount);
			if (cache.TryGetValue(key, out MethodInfo found)) return found;
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(Flags))
					if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length == paramCount)
					{
						found = m;
						break;
					}
				if (found != null) break;
			}
			cache[key] = found;
			return found;
		}

		// A message target: with an argument, a one-parameter method accepting it, else a parameterless one.
		internal static MethodInfo FindMessage(Type type, string name, object value)
		{
			MethodInfo one = Find(type, name, 1);
			MethodInfo none = Find(type, name, 0);
			if (value != null)
			{
				if (one != null && one.GetParameters()[0].ParameterType.IsInstanceOfType(value)) return one;
				return none ?? one;
			}
			return none ?? one;
		}

		// Calls the parameterless message `name` if the script has it.
		internal static void Call(MonoBehaviour mb, string name)
		{
			MethodInfo m = Find(mb.GetType(), name, 0);
			if (m != null) Invoke(mb, m, null);
		}

		// A returned IEnumerator (e.g. `IEnumerator Start()`, a SendMessage target) runs as a coroutine.
		internal static object Invoke(MonoBehaviour mb, MethodInfo m, object[] args)
		{
			try
			{
				object result = m.Invoke(mb, args);
				if (result is IEnumerator routine && !mb.destroyed && mb.gameObject.activeInHierarchy)
					mb.StartCoroutine(routine);
				return result;
			}
			catch (TargetInvocationException e)
			{
				PlayerLoop.LogException(e.InnerException ?? e);
			}
			catch (Exception e)
			{
				PlayerLoop.LogException(e);
			}
			return null;
		}
	}
}
