// Stand-in for the Unity engine: UnityEngine.Behaviour — a component that can be enabled / disabled.
namespace UnityEngine
{
	public class Behaviour : Component
	{
		[SerializeField] bool m_Enabled = true;

		public bool enabled
		{
			get => m_Enabled;
			set
			{
				if (m_Enabled == value) return;
				m_Enabled = value;
				if (destroyed || m_GameObject == null || !m_GameObject.activeInHierarchy) return;
				if (value) EngineEnable();
				else EngineDisable();
			}
		}

		public bool isActiveAndEnabled => m_Enabled && m_GameObject != null && m_GameObject.activeInHierarchy && !destroyed;

		// `enabled` changed while the GameObject is active in the hierarchy.
		internal virtual void EngineEnable() { }
		internal virtual void EngineDisable() { }

		internal override void EngineActivate() { if (m_Enabled) EngineEnable(); }
		internal override void EngineDeactivate() { if (m_Enabled) EngineDisable(); }
	}
}
