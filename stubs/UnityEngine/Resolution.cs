// Stand-in for the Unity engine: UnityEngine.Resolution.
namespace UnityEngine
{
	public struct Resolution
	{
		public int width;
		public int height;
	}
}
