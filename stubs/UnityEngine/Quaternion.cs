// Stand-in for the Unity engine: UnityEngine.Quaternion — rotations are kept as identity, so it holds nothing.
namespace UnityEngine
{
	public struct Quaternion
	{
		public static Quaternion identity => new Quaternion();
	}
}
