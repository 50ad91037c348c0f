// Stand-in for the Unity engine: UnityEngine.YieldInstruction and the waits a coroutine can yield
// (WaitForSeconds: simulated Time.time; WaitForEndOfFrame: after LateUpdate of the frame).
namespace UnityEngine
{
	public class YieldInstruction { }
}
