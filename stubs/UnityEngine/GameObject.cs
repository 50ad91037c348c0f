// Stand-in for the Unity engine: UnityEngine.GameObject — a named node with components, activation
// (Awake/OnEnable/OnDisable by reflection through the components), lookup by name and SendMessage.
// A new GameObject is a root of the scene; Resources templates (isAsset roots) are outside the scene.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		// Roots of the scene, in creation order (templates are not here).
		internal static readonly List<GameObject> sceneRoots = new List<GameObject>();

		internal readonly List<Component> components = new List<Component>();
		readonly Transform m_Transform;
		bool m_ActiveSelf = true;
		// Set on the root of a Resources template: that hierarchy is an asset, not in the scene.
		internal bool isAsset;

		public GameObject() : this("New Game Object") { }

		public GameObject(string name) : this(name, false) { }

		public GameObject(string name, params Type[] components) : this(name, false)
		{
			foreach (Type t in components)
				AddComponent(t);
		}

		internal GameObject(string name, bool asset)
		{
			this.name = name;
			isAsset = asset;
			m_Transform = new Transform();
			Attach(m_Transform);
			if (!asset) sceneRoots.Add(this);
		}

		public Transform transform => m_Transform;

		public GameObject gameObject => this;

		public bool activeSelf => m_ActiveSelf;

		public bool activeInHierarchy
		{
			get
			{
				if (!m_ActiveSelf || destroyed) return false;
				Transform p = m_Transform.m_Parent;
				return p == null ? !isAsset : p.gameObject.activeInHierarchy;
			}
		}

		// In the scene (its root is not a template), whether active or not.
		internal bool inScene
		{
			get
			{
				Transform t = m_Transform;
				while (t.m_Parent != null) t = t.m_Parent;
				return !t.gameObject.isAsset && !destroyed;
			}
		}

		public void SetActive(bool value)
		{
			if (m_ActiveSelf == value || destroyed) return;
			ChangeHierarchy(this, () => m_ActiveSelf = value);
		}

		// Internal: set activeSelf without callbacks (templates being built, clones before they wake).
		internal void SetActiveRaw(bool value) { m_ActiveSelf = value; }

		// Runs `change` and then fires the deactivation / activation callbacks of every object of the
		// subtree whose activeInHierarchy changed (OnDisable first, then Awake/OnEnable), as Unity does.
		internal static void ChangeHierarchy(GameObject root, Action change)
		{
			List<GameObject> objs = root.Subtree();
			bool[] was = new bool[objs.Count];
			for (int i = 0; i < objs.Count; i++) was[i] = objs[i].activeInHierarchy;
			change();
			for (int i = 0; i < objs.Count; i++)
				if (was[i] && !objs[i].activeInHierarchy)
					objs[i].Deactivated();
			for (int i = 0; i < objs.Count; i++)
				if (!was[i] && objs[i].activeInHierarchy)
					objs[i].Activated();
		}

		internal void Activated()
		{
			foreach (Component c in components.ToArray())
			{
				if (!activeInHierarchy) return;
				if (!c.destroyed && c.m_GameObject == this) c.EngineActivate();
			}
		}

		internal void Deactivated()
		{
			foreach (Component c in components.ToArray())
				if (!c.destroyed && c.m_GameObject == this) c.EngineDeactivate();
		}

		// Pre-order list of this object and all its descendants.
		internal List<GameObject> Subtree()
		{
			var list = new List<GameObject>();
			CollectSubtree(list);
			return list;
		}

		void CollectSubtree(List<GameObject> list)
		{
			list.Add(this);
			foreach (Transform child in m_Transform.m_Children.ToArray())
				child.gameObject.CollectSubtree(list);
		}

		// ---- components ----

		internal void Attach(Component c)
		{
			c.m_GameObject = this;
			components.Add(c);
		}

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

		public Component AddComponent(Type componentType)
		{
			var c = (Component)Activator.CreateInstance(componentType, true);
			Attach(c);
			(c as BoxCollider2D)?.FitRenderer();
			if (activeInHierarchy) c.EngineActivate();
			return c;
		}

		public T GetComponent<T>()
		{
			Component c = GetComponent(typeof(T));
			return c == null ? default(T) : (T)(object)c;
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in components)
				if (!c.destroyed && type.IsInstanceOfType(c)) return c;
			return null;
		}

		public T[] GetComponents<T>()
		{
			var list = new List<T>();
			foreach (Component c in components)
				if (!c.destroyed && c is T t) list.Add(t);
			return list.ToArray();
		}

		public T GetComponentInChildren<T>()
		{
			Component c = GetComponentInChildren(typeof(T));
			return c == null ? default(T) : (T)(object)c;
		}

		// The first component of that type on this object or below it, active objects only.
		Component GetComponentInChildren(Type type)
		{
			if (!activeInHierarchy) return null;
			Component found = GetComponent(type);
			if (found != null) return found;
			foreach (Transform child in m_Transform.m_Children)
			{
				found = child.gameObject.GetComponentInChildren(type);
				if (found != null) return found;
			}
			return null;
		}

		// ---- lookup ----

		// The active scene object with that name (or "a/b" path; "/a/b" from a root), else null.
		public static GameObject Find(string name)
		{
			if (string.IsNullOrEmpty(name)) return null;
			bool fromRoot = name.StartsWith("/");
			string[] parts = name.Trim('/').Split('/');
			foreach (GameObject root in sceneRoots.ToArray())
			{
				GameObject found = FindIn(root, parts, fromRoot);
				if (found != null) return found;
			}
			return null;
		}

		static GameObject FindIn(GameObject go, string[] parts, bool rootOnly)
		{
			if (!go.activeInHierarchy) return null;
			if (go.name == parts[0])
			{
				Transform t = go.m_Transform;
				for (int i = 1; i < parts.Length && t != null; i++)
					t = t.FindDirectChild(parts[i]);
				if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
			}
			if (rootOnly) return null;
			foreach (Transform child in go.m_Transform.m_Children.ToArray())
			{
				GameObject found = FindIn(child.gameObject, parts, false);
				if (found != null) return found;
			}
			return null;
		}

		// ---- messages ----

		public void SendMessage(string methodName) => SendMessage(methodName, null);

		// Calls the method (any visibility, no parameter or one) on every MonoBehaviour of this object; an error
		// is logged when none has it.
		public void SendMessage(string methodName, object value)
		{
			if (destroyed || !activeInHierarchy) return;
			bool received = false;
			foreach (Component c in components.ToArray())
			{
				if (c.destroyed || !(c is MonoBehaviour mb)) continue;
				MethodInfo m = ScriptMethods.FindMessage(c.GetType(), methodName, value);
				if (m == null) continue;
				received = true;
				object[] args = m.GetParameters().Length == 0 ? null : new[] { ConvertArg(value, m.GetParameters()[0].ParameterType) };
				ScriptMethods.Invoke(mb, m, args);
			}
			if (!received)
				Debug.LogError("SendMessage " + methodName + " has no receiver! (" + name + ")");
		}

		static object ConvertArg(object value, Type type)
		{
			if (value == null)
				return type.IsValueType ? Activator.CreateInstance(type) : null;
			return value;
		}

		// ---- destruction ----

		internal override void DestroyCore()
		{
			// Callbacks: OnDisable for what was enabled, then OnDestroy for what had awoken.
			List<GameObject> objs = Subtree();
			foreach (GameObject go in objs)
				if (!go.destroyed) go.Deactivated();
			foreach (GameObject go in objs)
				foreach (Component c in go.components.ToArray())
					if (!c.destroyed) c.EngineDestroy();
			// Detach and mark (again over the current subtree: callbacks may have changed it).
			Transform p = m_Transform.m_Parent;
			if (p != null) p.m_Children.Remove(m_Transform);
			m_Transform.m_Parent = null;
			sceneRoots.Remove(this);
			foreach (GameObject go in Subtree())
			{
				foreach (Component c in go.components)
				{
					if (c is MonoBehaviour mb) mb.Forget();
					c.destroyed = true;
				}
				go.destroyed = true;
				sceneRoots.Remove(go);
			}
		}
	}
}
