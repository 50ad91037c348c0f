// Stand-in for the Unity engine: UnityEngine.ResourceRequest — Resources.LoadAsync's result; the asset is
// loaded at once, isDone turns true at the next frame.
namespace UnityEngine
{
	public class ResourceRequest : AsyncOperation
	{
		readonly Object m_Asset;

		internal ResourceRequest(Object asset) { m_Asset = asset; }

		public Object asset => m_Asset;
	}
}
