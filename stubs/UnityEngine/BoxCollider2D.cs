// Stand-in for the Unity engine: UnityEngine.BoxCollider2D — a box of `size` centred on
// transform.position + offset. Added at run time to an object with a renderer, it takes the renderer's bounds, as
// Unity sizes a new BoxCollider2D to its sprite.
namespace UnityEngine
{
	public class BoxCollider2D : Collider2D
	{
		[SerializeField] Vector2 m_Size = new Vector2(1f, 1f);

		public Vector2 size { get => m_Size; set => m_Size = value; }

		internal void FitRenderer()
		{
			Renderer r = GetComponent<Renderer>();
			if (r == null) return;
			m_Size = r.bounds.size;
			offset = r.bounds.center - transform.position;
		}

		public override Bounds bounds
		{
			get
			{
				Vector3 p = transform.position;
				// The box ignores the transform's scale and rotation, unlike Unity, whose collider
				// follows both.
				return new Bounds(new Vector3(p.x + offset.x, p.y + offset.y, p.z), new Vector3(m_Size.x, m_Size.y, 0f));
			}
		}
	}
}
