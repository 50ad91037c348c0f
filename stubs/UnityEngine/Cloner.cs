// Stand-in for the Unity engine: what Instantiate does — a copy made as Unity's serializer would: every
// component with its public / [SerializeField] fields (value types, enums, strings, arrays and List<T> of
// those and of [Serializable] classes deep-copied; null strings, arrays, lists and [Serializable] objects come
// out empty, as after Unity deserialization), references to engine objects inside the copied tree re-pointed
// to the copies, references outside kept; other fields keep the new component's initializers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Cloner
	{
		const BindingFlags FieldFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		const int MaxDepth = 10;
		static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();
		static readonly Dictionary<Type, bool> serializableCache = new Dictionary<Type, bool>();
		static readonly Dictionary<Type, bool> recursiveCache = new Dictionary<Type, bool>();

		internal static Object Instantiate(Object original, Vector3? position)
		{
			if (ReferenceEquals(original, null) || original.destroyed)
				throw new ArgumentException("The Object you want to instantiate is null.");
			if (original is GameObject go)
				return CloneTree(go, position, null);
			if (original is Component comp)
				return CloneTree(comp.gameObject, position, comp);
			Object copy = original.ShallowClone();
			copy.destroyed = false;
			CopyFields(original, copy, o => o, 0);
			copy.name = original.name + "(Clone)";
			return copy;
		}

		// Copies the tree, puts the copy in the scene as a root, wakes it if active; returns the copy of
		// `wanted` (a component of the tree) or the copied root.
		static Object CloneTree(GameObject original, Vector3? position, Component wanted)
		{
			var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			var pairs = new List<KeyValuePair<Component, Component>>();
			GameObject root = Build(original, null, map, pairs);
			Func<Object, Object> remap = o => map.TryGetValue(o, out Object m) ? m : o;
			foreach (var p in pairs)
				CopyFields(p.Key, p.Value, remap, 0);
			root.name = original.name + "(Clone)";
			root.transform.localPosition = position ?? original.transform.localPosition;
			GameObject.ChangeHierarchy(root, () =>
			{
				root.isAsset = false;
				GameObject.sceneRoots.Add(root);
			});
			return wanted == null ? root : remap(wanted);
		}

		static GameObject Build(GameObject original, GameObject parent, Dictionary<Object, Object> map,
			List<KeyValuePair<Component, Component>> pairs)
		{
			var go = new GameObject(original.name, true);
			go.SetActiveRaw(original.activeSelf);
			map[original] = go;
			map[original.transform] = go.transform;
			pairs.Add(new KeyValuePair<Component, Component>(original.transform, go.transform));
			if (parent != null)
			{
				go.transform.m_Parent = parent.transform;
				parent.transform.m_Children.Add(go.transform);
				go.isAsset = false;
			}
			foreach (Component c in original.components)
			{
				if (c.destroyed || c is Transform) continue;
				var copy = (Component)Activator.CreateInstance(c.GetType(), true);
				go.Attach(copy);
				map[c] = copy;
				pairs.Add(new KeyValuePair<Component, Component>(c, copy));
			}
			foreach (Transform child in original.transform.m_Children)
				if (!child.gameObject.destroyed)
					Build(child.gameObject, go, map, pairs);
			return go;
		}

		// Unity's serialized form of a freshly built object (Resources templates): null strings, arrays,
		// lists and [Serializable] objects become empty ones.
		internal static void Normalize(object target) => CopyFields(target, target, o => o, 0);

		// ---- field copying ----

		internal static FieldInfo[] SerializedFields(Type type)
		{
			if (fieldCache.TryGetValue(type, out FieldInfo[] cached)) return cached;
			var list = new List<FieldInfo>();
			for (Type t = type; t != null && t != typeof(Object) && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(FieldFlags))
					if (IsSerializedField(f)) list.Add(f);
			cached = list.ToArray();
			fieldCache[type] = cached;
			return cached;
		}

		internal static bool IsSerializedField(FieldInfo f)
		{
			if (f.IsStatic || f.IsInitOnly || f.IsLiteral || (f.Attributes & FieldAttributes.NotSerialized) != 0) return false;
			if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) return false;
			return IsSerializableType(f.FieldType);
		}

		internal static bool IsSerializableType(Type t)
		{
			if (serializableCache.TryGetValue(t, out bool ok)) return ok;
			serializableCache[t] = false; // guards recursion while computing
			if (t.IsArray)
				ok = t.GetArrayRank() == 1 && IsElementType(t.GetElementType());
			else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
				ok = IsElementType(t.GetGenericArguments()[0]);
			else
				ok = IsElementType(t);
			serializableCache[t] = ok;
			return ok;
		}

		static bool IsElementType(Type t)
		{
			if (t.IsArray || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))) return false;
			if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return t != typeof(IntPtr) && t != typeof(UIntPtr);
			if (typeof(Object).IsAssignableFrom(t)) return true;
			if (t.IsValueType && t.Namespace == "UnityEngine") return true;
			return IsCustomSerializable(t);
		}

		internal static bool IsCustomSerializable(Type t)
		{
			if (t.IsAbstract || t.IsInterface || t.IsGenericTypeDefinition || t.IsPointer) return false;
			if ((t.Attributes & TypeAttributes.Serializable) == 0) return false;
			if (typeof(Delegate).IsAssignableFrom(t)) return false;
			string ns = t.Namespace ?? "";
			if (ns == "System" || ns.StartsWith("System.") || ns.StartsWith("Microsoft.")) return false;
			return true;
		}

		// A [Serializable] class that contains (at any depth) a field of its own type: a null value of it is
		// left null rather than expanded (Unity would expand it to its depth limit).
		static bool IsRecursive(Type t)
		{
			if (recursiveCache.TryGetValue(t, out bool r)) return r;
			recursiveCache[t] = false;
			r = Reaches(t, t, new HashSet<Type>());
			recursiveCache[t] = r;
			return r;
		}

		static bool Reaches(Type from, Type target, HashSet<Type> seen)
		{
			if (!seen.Add(from)) return false;
			foreach (FieldInfo f in SerializedFields(from))
			{
				Type ft = f.FieldType;
				if (ft.IsArray) ft = ft.GetElementType();
				else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) ft = ft.GetGenericArguments()[0];
				if (!IsCustomSerializable(ft) || ft.IsValueType) continue;
				if (ft == target || Reaches(ft, target, seen)) return true;
			}
			return false;
		}

		internal static void CopyFields(object source, object target, Func<Object, Object> remap, int depth)
		{
			foreach (FieldInfo f in SerializedFields(target.GetType()))
				f.SetValue(target, CopyValue(f.GetValue(source), f.FieldType, remap, depth));
		}

		static object CopyValue(object value, Type type, Func<Object, Object> remap, int depth)
		{
			if (type == typeof(string)) return value ?? "";
			if (type.IsPrimitive || type.IsEnum) return value;
			if (typeof(Object).IsAssignableFrom(type))
			{
				var o = value as Object;
				if (ReferenceEquals(o, null) || o.destroyed) return null;
				Object mapped = remap(o);
				return type.IsInstanceOfType(mapped) ? mapped : o;
			}
			if (type.IsArray)
			{
				Type et = type.GetElementType();
				var src = value as Array;
				Array dst = Array.CreateInstance(et, src == null ? 0 : src.Length);
				if (src != null)
					for (int i = 0; i < src.Length; i++)
						dst.SetValue(CopyValue(src.GetValue(i), et, remap, depth + 1), i);
				return dst;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				Type et = type.GetGenericArguments()[0];
				var dst = (IList)Activator.CreateInstance(type);
				if (value is IList src)
					foreach (object item in src)
						dst.Add(CopyValue(item, et, remap, depth + 1));
				return dst;
			}
			if (type.IsValueType && type.Namespace == "UnityEngine") return value;
			// a [Serializable] class or struct
			if (value == null && (depth >= MaxDepth || IsRecursive(type))) return null;
			if (depth >= MaxDepth) return value;
			object copy = Activator.CreateInstance(type, true);
			CopyFields(value ?? copy, copy, remap, depth + 1);
			return copy;
		}
	}
}
