// Stand-in for the Unity engine: UnityEngine.ScriptableObject — a data asset (no scene, no lifecycle here).
namespace UnityEngine
{
	public class ScriptableObject : Object
	{
	}
}
