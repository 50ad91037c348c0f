// Stand-in for the Unity engine: UnityEngine.Texture — an image reference; no pixels.
namespace UnityEngine
{
	public class Texture : Object
	{
	}
}
