// Stand-in for the Unity engine: UnityEngine.Mesh — an empty mesh object (nothing is drawn).
namespace UnityEngine
{
	public sealed class Mesh : Object
	{
	}
}
