// Stand-in for the Unity engine: UnityEngine.Random (one seedable System.Random).
namespace UnityEngine
{
	public static class Random
	{
		static System.Random rng = new System.Random();

		// Reseeds the generator, as Unity's Random.InitState; tests use it for repeatable runs.
		public static void InitState(int seed) { rng = new System.Random(seed); }

		// A float in [0, 1] (both ends included, as in Unity).
		public static float value => (float)(rng.Next(0, 16777217) / 16777216.0);

		// Float range: min and max both included.
		public static float Range(float min, float max) => min + (max - min) * value;
		// Int range: max excluded (returns min when max <= min).
		public static int Range(int min, int max) => max <= min ? min : rng.Next(min, max);
	}
}
