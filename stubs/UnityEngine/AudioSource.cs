// Stand-in for the Unity engine: UnityEngine.AudioSource — plays nothing, but is "playing" a clip for its
// length in simulated time (forever when looping); a null clip does not play.
namespace UnityEngine
{
	/// <summary>
	/// Plays no sound: Play only records Time.timeAsDouble as position 0, and isPlaying, Pause and
	/// timeSamples work out the position from simulated time, with timeSamples using this stub's
	/// fixed clip frequency of 44100.
	/// </summary>
	public class AudioSource : Behaviour
	{
		[SerializeField] AudioClip m_Clip;
		[SerializeField] float m_Volume = 1f;
		[SerializeField] bool m_Loop;
		[SerializeField] bool m_Mute;
		[SerializeField] bool m_PlayOnAwake = true;
		[SerializeField] float m_SpatialBlend;
		[SerializeField] float m_DopplerLevel = 1f;

		bool playing;
		bool paused;
		double startTime;       // Time.time at which position 0 was (while playing)
		double pausedPosition;  // position when paused / stopped

		public AudioClip clip { get => m_Clip; set => m_Clip = value; }
		public float volume { get => m_Volume; set => m_Volume = Mathf.Clamp01(value); }
		public bool loop { get => m_Loop; set => m_Loop = value; }
		public bool mute { get => m_Mute; set => m_Mute = value; }
		public bool playOnAwake { get => m_PlayOnAwake; set => m_PlayOnAwake = value; }
		public float spatialBlend { get => m_SpatialBlend; set => m_SpatialBlend = value; }
		public float dopplerLevel { get => m_DopplerLevel; set => m_DopplerLevel = value; }

		public int timeSamples
		{
			get => m_Clip == null ? 0 : (int)(Position() * m_Clip.frequency);
			set => Seek(m_Clip == null || m_Clip.frequency == 0 ? 0 : (double)value / m_Clip.frequency);
		}

		public bool isPlaying
		{
			get
			{
				if (!playing || paused || m_Clip == null || !isActiveAndEnabled) return false;
				if (m_Loop) return true;
				// A non-looping play ends once the elapsed time reaches clip.length, so a blank
				// clip of length 0 reads as not playing right after Play.
				return Time.timeAsDouble - startTime < m_Clip.length;
			}
		}

		public void Play()
		{
			if (m_Clip == null || !isActiveAndEnabled) return;
			playing = true;
			paused = false;
			startTime = Time.timeAsDouble;
		}

		public void Stop()
		{
			playing = false;
			paused = false;
			pausedPosition = 0;
		}

		public void Pause()
		{
			if (!isPlaying) return;
			pausedPosition = Position();
			paused = true;
		}

		double Position()
		{
			if (!playing || paused) return pausedPosition;
			return Time.timeAsDouble - startTime;
		}

		void Seek(double seconds)
		{
			if (playing && !paused) startTime = Time.timeAsDouble - seconds;
			else pausedPosition = seconds;
		}

		internal override void EngineEnable()
		{
			if (m_PlayOnAwake && m_Clip != null) Play();
		}

		internal override void EngineDisable()
		{
			Stop();
		}
	}
}
