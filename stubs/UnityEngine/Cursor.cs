// Stand-in for the Unity engine: UnityEngine.Cursor (the visibility flag is only kept).
namespace UnityEngine
{
	public static class Cursor
	{
		public static bool visible { get; set; } = true;
	}
}
