// Stand-in for the Unity engine: UnityEngine.Time — simulated time advanced by PlayerLoop.Step: each frame
// lasts 1/60 s of unscaled time, and Time.time advances by deltaTime = 1/60 s * timeScale.
namespace UnityEngine
{
	public static class Time
	{
		internal static double s_Time;
		internal static double s_Unscaled;
		const float Step = 1f / 60f;

		public static float time => (float)s_Time;
		public static double timeAsDouble => s_Time;

		public static float deltaTime => Step * timeScale;

		public static float timeScale { get; set; } = 1f;

		public static int frameCount { get; internal set; }

		// Called by PlayerLoop at the start of each frame.
		internal static void Advance()
		{
			frameCount++;
			s_Time += (double)Step * timeScale;
			s_Unscaled += Step;
		}
	}
}
