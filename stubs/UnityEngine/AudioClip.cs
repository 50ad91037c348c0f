// Stand-in for the Unity engine: UnityEngine.AudioClip — a sound's name; there is no audio, so every clip is
// a blank of length 0 (named in a prefab, see PrefabLoader).
namespace UnityEngine
{
	public sealed class AudioClip : Object
	{
		AudioClip() { }

		public float length => 0f;
		public int frequency => 44100;

		internal static AudioClip Create(string name) => new AudioClip { name = name };
	}
}
