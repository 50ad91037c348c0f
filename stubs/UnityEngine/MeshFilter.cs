// Stand-in for the Unity engine: UnityEngine.MeshFilter — holds a Mesh; reading `mesh` makes one if none
// is set, as Unity does.
namespace UnityEngine
{
	public class MeshFilter : Component
	{
		[SerializeField] Mesh m_Mesh;

		public Mesh mesh
		{
			get
			{
				if (m_Mesh == null) m_Mesh = new Mesh { name = gameObject.name };
				return m_Mesh;
			}
			set => m_Mesh = value;
		}
	}
}
