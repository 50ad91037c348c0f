// Stand-in for the Unity engine: UnityEngine.YieldInstruction, the base of the waits a coroutine can yield
// (WaitForSeconds: simulated Time.time; WaitForEndOfFrame: after LateUpdate of the frame).
namespace UnityEngine
{
	public class YieldInstruction { }
}
