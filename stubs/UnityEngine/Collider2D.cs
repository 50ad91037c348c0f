// Stand-in for the Unity engine: UnityEngine.Collider2D — a 2D area (a point at transform.position + offset
// here; BoxCollider2D gives it a size); OverlapPoint tests a point against it. No physics.
namespace UnityEngine
{
	public class Collider2D : Behaviour
	{
		[SerializeField] Vector2 m_Offset;

		public Vector2 offset { get => m_Offset; set => m_Offset = value; }

		public virtual Bounds bounds
		{
			get
			{
				Vector3 p = transform.position;
				return new Bounds(new Vector3(p.x + m_Offset.x, p.y + m_Offset.y, p.z), new Vector3(0f, 0f, 0f));
			}
		}

		// True when the point lies inside the box (edges included) of an enabled, active collider.
		public bool OverlapPoint(Vector2 point)
		{
			if (!isActiveAndEnabled) return false;
			Bounds b = bounds;
			Vector3 min = b.min, max = b.max;
			return point.x >= min.x && point.x <= max.x && point.y >= min.y && point.y <= max.y;
		}
	}
}
