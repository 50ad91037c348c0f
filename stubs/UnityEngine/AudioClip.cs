// Stand-in for the Unity engine: UnityEngine.AudioClip — a sound's name and length; there is no audio (a clip
// named in a prefab, see PrefabLoader, is a blank of length 0; a .wav in Resources has the length it holds).
namespace UnityEngine
{
	public sealed class AudioClip : Object
	{
		AudioClip() { }

		public float length { get; private set; }
		public int frequency => 44100;

		internal static AudioClip Create(string name, float length = 0f) => new AudioClip { name = name, length = length };
	}
}
