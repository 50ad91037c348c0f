// Stand-in for the Unity engine: UnityEngine.Object — the base of every engine object. A destroyed object
// compares equal to null; Destroy takes effect at the end of the frame; Instantiate deep-copies (Cloner).
namespace UnityEngine
{
	public class Object
	{
		string m_Name = "";
		internal bool destroyed;

		public virtual string name
		{
			get => m_Name;
			set => m_Name = value ?? "";
		}

		public static bool operator ==(Object x, Object y)
		{
			bool xNull = ReferenceEquals(x, null) || x.destroyed;
			bool yNull = ReferenceEquals(y, null) || y.destroyed;
			if (xNull || yNull) return xNull && yNull;
			return ReferenceEquals(x, y);
		}

		public static bool operator !=(Object x, Object y) => !(x == y);

		public static implicit operator bool(Object exists) => !ReferenceEquals(exists, null) && !exists.destroyed;

		public override bool Equals(object other)
		{
			if (other is Object o) return this == o;
			return other == null && destroyed;
		}

		public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);

		public override string ToString() => name + " (" + GetType().FullName + ")";

		// ---- destruction ----

		public static void Destroy(Object obj) => PlayerLoop.ScheduleDestroy(obj);

		public static void DestroyObject(Object obj) => Destroy(obj);

		public static void DestroyImmediate(Object obj) => PlayerLoop.DestroyNow(obj);

		// Called when the object is actually destroyed (GameObject / Component override it).
		internal virtual void DestroyCore() { destroyed = true; }

		// ---- instantiation ----

		public static Object Instantiate(Object original) => Cloner.Instantiate(original, null);

		public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Instantiate(original, null);

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
			(T)Cloner.Instantiate(original, position);

		// ---- lookup ----

		// The components of that type on the active objects of the scene, in hierarchy order.
		public static T[] FindObjectsOfType<T>() where T : Object
		{
			var list = new System.Collections.Generic.List<T>();
			foreach (GameObject root in GameObject.sceneRoots.ToArray())
				foreach (GameObject go in root.Subtree())
				{
					if (!go.activeInHierarchy) continue;
					foreach (Component c in go.components)
						if (!c.destroyed && c is T t) list.Add(t);
				}
			return list.ToArray();
		}

		// Non-GameObject assets (Mesh) are copied member by member (Cloner.Instantiate).
		internal Object ShallowClone() => (Object)MemberwiseClone();
	}
}
