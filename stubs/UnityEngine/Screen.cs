// Stand-in for the Unity engine: UnityEngine.Screen, a fixed 426x240 window (the game's pixel size);
// the only resolution offered is that one, so toggling full screen keeps the size.
namespace UnityEngine
{
	public static class Screen
	{
		public static int width { get; private set; } = 426;
		public static int height { get; private set; } = 240;
		public static bool fullScreen { get; set; }

		public static Resolution[] resolutions =>
			new[] { new Resolution { width = 426, height = 240 } };

		public static void SetResolution(int width, int height, bool fullscreen)
		{
			Screen.width = width;
			Screen.height = height;
			fullScreen = fullscreen;
		}
	}
}
