// Stand-in for the Unity engine: UnityEngine.Component — something attached to a GameObject; its name is the
// GameObject's, and the GetComponent*/SendMessage calls forward to the GameObject.
using System;

namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject m_GameObject;

		public GameObject gameObject => m_GameObject;

		public Transform transform => m_GameObject?.transform;

		public override string name
		{
			get => m_GameObject != null ? m_GameObject.name : base.name;
			set { if (m_GameObject != null) m_GameObject.name = value; else base.name = value; }
		}

		public T GetComponent<T>() => m_GameObject.GetComponent<T>();
		public Component GetComponent(Type type) => m_GameObject.GetComponent(type);
		public T[] GetComponents<T>() => m_GameObject.GetComponents<T>();
		public Component[] GetComponents(Type type) => m_GameObject.GetComponents(type);
		public T GetComponentInChildren<T>() => m_GameObject.GetComponentInChildren<T>();
		public T GetComponentInChildren<T>(bool includeInactive) => m_GameObject.GetComponentInChildren<T>(includeInactive);
		public Component GetComponentInChildren(Type type) => m_GameObject.GetComponentInChildren(type);
		public T[] GetComponentsInChildren<T>() => m_GameObject.GetComponentsInChildren<T>();
		public T[] GetComponentsInChildren<T>(bool includeInactive) => m_GameObject.GetComponentsInChildren<T>(includeInactive);
		public T GetComponentInParent<T>() => m_GameObject.GetComponentInParent<T>();

		public void SendMessage(string methodName) => m_GameObject.SendMessage(methodName);
		public void SendMessage(string methodName, object value) => m_GameObject.SendMessage(methodName, value);
		public void SendMessage(string methodName, SendMessageOptions options) => m_GameObject.SendMessage(methodName, options);
		public void SendMessage(string methodName, object value, SendMessageOptions options) => m_GameObject.SendMessage(methodName, value, options);

		// Engine hooks (overridden by Behaviour / MonoBehaviour / AudioSource).
		// The GameObject became active in the hierarchy (or the component was added to an active one).
		internal virtual void EngineActivate() { }
		// The GameObject stops being active in the hierarchy.
		internal virtual void EngineDeactivate() { }
		// About to be destroyed (after EngineDeactivate when it was active).
		internal virtual void EngineDestroy() { }

		// Destroy(component): callbacks, then the component leaves its GameObject.
		internal override void DestroyCore()
		{
			if (m_GameObject != null && m_GameObject.activeInHierarchy) EngineDeactivate();
			EngineDestroy();
			if (this is MonoBehaviour mb) mb.Forget();
			m_GameObject?.components.Remove(this);
			destroyed = true;
		}
	}
}
