// Stand-in for the Unity engine: UnityEngine.Collider (3D) — only `enabled`; there is no physics.
namespace UnityEngine
{
	public class Collider : Component
	{
		[SerializeField] bool m_Enabled = true;

		public bool enabled { get => m_Enabled; set => m_Enabled = value; }
	}
}
