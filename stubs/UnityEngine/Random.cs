// Stand-in for the Unity engine: UnityEngine.Random (one seedable System.Random).
namespace UnityEngine
{
	public static class Random
	{
		static System.Random rng = new System.Random();

		// A float in [0, 1] (both ends included, as in Unity).
		public static float value => (float)(rng.Next(0, 16777217) / 16777216.0);

		// Int range: max excluded (returns min when max <= min).
		public static int Range(int min, int max) => max <= min ? min : rng.Next(min, max);
	}
}
