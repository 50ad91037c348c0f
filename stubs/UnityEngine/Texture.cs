// Stand-in for the Unity engine: UnityEngine.Texture — an image reference with a size; no pixels.
namespace UnityEngine
{
	public class Texture : Object
	{
		public int width { get; set; }
		public int height { get; set; }
	}
}
