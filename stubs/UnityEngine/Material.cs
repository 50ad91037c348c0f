// Stand-in for the Unity engine: UnityEngine.Material — keeps its texture and colour; nothing is drawn.
namespace UnityEngine
{
	public class Material : Object
	{
		public Texture mainTexture { get; set; }

		public Color color { get; set; } = new Color(1f, 1f, 1f, 1f);
	}
}
