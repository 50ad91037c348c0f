// Stand-in for the Unity engine: UnityEngine.Renderer — draws nothing; keeps enabled, its material and a
// local box. Hook (not Unity API): SetLocalBounds(center, size), which renderers such as RagePixel's call;
// bounds = Bounds(transform.position + center, size).
namespace UnityEngine
{
	public class Renderer : Component
	{
		[SerializeField] bool m_Enabled = true;
		[SerializeField] Material m_Material;
		[SerializeField] Vector3 m_LocalCenter;
		[SerializeField] Vector3 m_LocalSize;

		public bool enabled { get => m_Enabled; set => m_Enabled = value; }

		// A renderer always has a material to read (a blank one is made when none was set).
		public Material material
		{
			get
			{
				if (m_Material == null) m_Material = new Material { name = "Default-Material (Instance)" };
				return m_Material;
			}
			set => m_Material = value;
		}

		public Bounds bounds => new Bounds(transform.position + m_LocalCenter, m_LocalSize);

		public void SetLocalBounds(Vector3 center, Vector3 size)
		{
			m_LocalCenter = center;
			m_LocalSize = size;
		}
	}
}
