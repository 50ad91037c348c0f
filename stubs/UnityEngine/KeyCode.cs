// Stand-in for the Unity engine: UnityEngine.KeyCode (the real Unity name and value of the one key the scripts use).
namespace UnityEngine
{
	public enum KeyCode
	{
		Menu = 319
	}
}
