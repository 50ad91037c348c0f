// Stand-in for the Unity engine: UnityEngine.Camera — orthographic only. Camera.main is the Camera of the
// active GameObject named "Main Camera". Screen <-> world: 2*orthographicSize/Screen.height world units per
// screen pixel, the camera's position at the centre of the screen, z passed through.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		static readonly List<Camera> all = new List<Camera>();

		[SerializeField] float m_OrthographicSize = 5f;

		public Camera() { all.Add(this); }

		public static Camera main
		{
			get
			{
				all.RemoveAll(c => c.destroyed);
				// Found here by its GameObject's name; Unity instead takes the first enabled
				// camera tagged MainCamera.
				foreach (Camera c in all)
					if (c.isActiveAndEnabled && c.gameObject.name == "Main Camera" && c.gameObject.inScene)
						return c;
				return null;
			}
		}

		public float orthographicSize { get => m_OrthographicSize; set => m_OrthographicSize = value; }

		float UnitsPerPixel => Screen.height == 0 ? 1f : 2f * m_OrthographicSize / Screen.height;

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			float s = UnitsPerPixel;
			Vector3 c = transform.position;
			return new Vector3(c.x + (position.x - Screen.width / 2f) * s, c.y + (position.y - Screen.height / 2f) * s, position.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			float s = UnitsPerPixel;
			Vector3 c = transform.position;
			return new Vector3((position.x - c.x) / s + Screen.width / 2f, (position.y - c.y) / s + Screen.height / 2f, position.z);
		}
	}
}
