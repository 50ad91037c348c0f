// Stand-in for the Unity engine: UnityEngine.WaitForEndOfFrame — resumes the coroutine after LateUpdate of
// the current frame (or of the next one when yielded at or after that point).
namespace UnityEngine
{
	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}
}
