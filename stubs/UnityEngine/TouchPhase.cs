// Stand-in for the Unity engine: UnityEngine.TouchPhase (the phase the scripts check).
namespace UnityEngine
{
	public enum TouchPhase { Began }
}
