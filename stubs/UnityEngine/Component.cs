// Stand-in for the Unity engine: UnityEngine.Component — something attached to a GameObject; its name is the
// GameObject's, and the GetComponent*/SendMessage calls forward to the GameObject.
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
