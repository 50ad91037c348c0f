// Stand-in for the Unity engine: UnityEngine.Time — simulated time advanced by PlayerLoop.Step: each frame
// lasts `deltaTime` unscaled seconds (1/60 s unless set; settable here as the stand-in's hook) and Time.time
// advances by deltaTime * timeScale.
namespace UnityEngine
{
	public static class Time
	{
		internal static double s_Time;
		internal static double s_Unscaled;
		static float s_Step = 1f / 60f;

		public static float time => (float)s_Time;
		public static double timeAsDouble => s_Time;
		public static float unscaledTime => (float)s_Unscaled;
		public static float realtimeSinceStartup => (float)s_Unscaled;
		public static float timeSinceLevelLoad => (float)s_Time;

		// Scaled frame time when read; setting it sets the (unscaled) length of every following frame.
		public static float deltaTime
		{
			get => s_Step * timeScale;
			set => s_Step = value;
		}

		public static float unscaledDeltaTime => s_Step;
		public static float smoothDeltaTime => deltaTime;
		public static float fixedDeltaTime { get; set; } = 0.02f;

		public static float timeScale { get; set; } = 1f;

		public static int frameCount { get; internal set; }

		// Called by PlayerLoop at the start of each frame.
		internal static void Advance()
		{
			frameCount++;
			s_Time += (double)s_Step * timeScale;
			s_Unscaled += s_Step;
		}
	}
}
