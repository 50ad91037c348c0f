// Stand-in for the Unity engine: UnityEngine.AsyncOperation — a load that completes at the next frame.
namespace UnityEngine
{
	public class AsyncOperation : YieldInstruction
	{
		readonly int doneFrame;

		internal AsyncOperation() { doneFrame = Time.frameCount + 1; }

		public bool isDone => Time.frameCount >= doneFrame;
	}
}
