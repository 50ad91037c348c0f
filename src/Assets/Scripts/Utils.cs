using UnityEngine;
using System.Reflection;

public static class Utils {
	/// <summary>
	/// The acts in order: the name is the act's title card (Title Cards/), its node in Setup/default and its chapter label
	/// </summary>
	private static readonly string[] ACT_NAMES = { "Prologue", "Act 1", "Act 2", "Act 3", "Act 4", "Act 5", "Act 6", "Epilogue" };

	/// <summary>
	/// The name of the act with this number, "MAX" when there is no such act
	/// </summary>
	public static string ActNameFromInt(int act) {
		if (act < 0 || act >= ACT_NAMES.Length)
			return "MAX";
		return ACT_NAMES[act];
	}

	/// <summary>
	/// Startup and Memory call it; nothing here reads a platform
	/// </summary>
	public static void CheckPlatform() {
	}

	/// <summary>
	/// Calls the method with that name on the target (on each of its components when the target is a GameObject)
	/// and returns what it returns; null when there is no such method
	/// </summary>
	public static object InvokeToTarget(string method, object target, object[] args, BindingFlags flags) {
		if (method == null)
			return null;

		GameObject go = target as GameObject;
		if (go != null) {
			object result = null;
			foreach (Component component in go.GetComponents<Component>()) {
				MethodInfo info = FindMethod(component.GetType(), method, args, flags);
				if (info != null)
					result = info.Invoke(component, info.GetParameters().Length == 0 ? null : args);
			}
			return result;
		}

		MethodInfo targetMethod = FindMethod(target.GetType(), method, args, flags);
		if (targetMethod == null)
			return null;
		return targetMethod.Invoke(target, targetMethod.GetParameters().Length == 0 ? null : args);
	}

	/// <summary>
	/// The method of that name taking that many arguments, declared by the type or by one of its bases;
	/// else one of that name taking none (a handler that needs no argument)
	/// </summary>
	private static MethodInfo FindMethod(System.Type type, string method, object[] args, BindingFlags flags) {
		int count = args == null ? 0 : args.Length;
		MethodInfo bare = null;
		for (System.Type t = type; t != null; t = t.BaseType) {
			foreach (MethodInfo info in t.GetMethods(flags | BindingFlags.DeclaredOnly)) {
				if (info.Name == method && info.GetParameters().Length == count)
					return info;
				if (info.Name == method && info.GetParameters().Length == 0 && bare == null)
					bare = info;
			}
		}
		return bare;
	}

	/// <summary>
	/// The text with its first occurrence of search replaced
	/// </summary>
	public static string ReplaceFirst(string text, string search, string replace) {
		int index = text.IndexOf(search, System.StringComparison.Ordinal);
		if (index < 0)
			return text;
		return text.Substring(0, index) + replace + text.Substring(index + search.Length);
	}

	/// <summary>
	/// The position rounded to whole units (pixels)
	/// </summary>
	public static Vector3 SnapToInt(Vector3 v) {
		return new Vector3(Mathf.Round(v.x), Mathf.Round(v.y), Mathf.Round(v.z));
	}

	/// <summary>
	/// The text without the quotes around it
	/// </summary>
	public static string StripQuotes(string text) {
		if (text.Length >= 2 && text[0] == '\"' && text[text.Length - 1] == '\"')
			return text.Substring(1, text.Length - 2);
		return text;
	}
}
