// Stand-in for the Unity engine: UnityEngine.WaitForSeconds — resumes the coroutine once the simulated
// Time.time has advanced by that many (scaled) seconds.
namespace UnityEngine
{
	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;

		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}
}
