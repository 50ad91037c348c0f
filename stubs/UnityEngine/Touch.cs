// Stand-in for the Unity engine: UnityEngine.Touch (there are never touches here; Input.touches is empty).
namespace UnityEngine
{
	public struct Touch
	{
		public Vector2 position { get; }
		public TouchPhase phase { get; }
	}
}
