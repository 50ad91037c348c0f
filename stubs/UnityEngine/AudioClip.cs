// Stand-in for the Unity engine: UnityEngine.AudioClip — a sound's name and length (there is no audio).
namespace UnityEngine
{
	public sealed class AudioClip : Object
	{
		int m_Samples;
		int m_Frequency = 44100;
		int m_Channels = 1;

		AudioClip() { }

		public float length => m_Frequency > 0 ? (float)m_Samples / m_Frequency : 0f;
		public int samples => m_Samples;
		public int frequency => m_Frequency;
		public int channels => m_Channels;

		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
		{
			return new AudioClip { name = name, m_Samples = lengthSamples, m_Channels = channels, m_Frequency = frequency };
		}

		// A clip of `seconds` length (Resources files, tests).
		internal static AudioClip OfLength(string name, float seconds)
		{
			return Create(name, (int)(seconds * 44100), 1, 44100, false);
		}
	}
}
