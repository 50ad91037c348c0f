/*
 * Routes every sound through a pool of up to 50 channels. Each channel is an AudioSource cloned
 * from a prefab under this object, and a new one is created only when no idle, unreserved channel
 * exists. Sound effects go through PlaySound to a free channel and can be repeated, time-capped,
 * attached to a 3D target, or made to duck the music first. Music keeps one reserved channel plus
 * a reserved cross-fade channel. FadeAndPlayMusic runs fades one at a time through the inFade
 * flag, and stopFades aborts them. Each channel stores its volume unscaled; the source plays it
 * multiplied by the sfxVolume or musicVolume setting kept in Memory, and UpdateVariables reapplies
 * those settings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AudioManager : Manager
{
	private const int MAX_CHANNELS = 50;

	/// <summary>
	/// Fade rate factor: at speed 1 a fade advances 2 per second, so it lasts half a second.
	/// </summary>
	private const float MUSIC_SPEED = 2f;

	private static AudioManager instance;

	/// <summary>
	/// Highest created channel index, -1 before any exist; playClipOnOpenChannel scans indices 0 to
	/// this value.
	/// </summary>
	private int lastChannel = -1;

	/// <summary>
	/// Channel indices stay -1 until assigned; the music, cross-fade and talk channels are marked
	/// reserved so the open-channel search never takes them.
	/// </summary>
	private int musicChannel = -1;

	private int crossFadeChannel = -1;

	private int talkChannel = -1;

	private Dictionary<string, AudioClip> SoundDictionary;

	private AudioManager.ClipObject[] audioChannels;

	/// <summary>
	/// Lists of 3D targets by name; playClipOnChannel attaches to the first object under a key.
	/// </summary>
	private Dictionary<string, List<GameObject>> objectList;

	/// <summary>
	/// Channels whose one-shot sounds keep playing through Clear.
	/// </summary>
	private List<int> PersistList = new List<int>();

	/// <summary>
	/// Clip names with a running RepeatAudio loop; a name can appear more than once.
	/// </summary>
	private List<string> RepeatList = new List<string>();

	private AudioClip[] talkClips;

	private bool talk;

	/// <summary>
	/// Last requested track and its unscaled volume, replayed by UpdateVariables and used by
	/// ducking.
	/// </summary>
	private string lastTrack = string.Empty;

	private float lastVolume = 1f;

	/// <summary>
	/// inFade is true while a FadeAndPlayMusic runs, making later fades wait; stopFades makes
	/// running and waiting fades exit.
	/// </summary>
	private bool inFade;

	private bool stopFades;

	public static AudioManager Instance
	{
		get
		{
			return Manager.GetInstance<AudioManager>(ref AudioManager.instance);
		}
		private set
		{
		}
	}

	public float musicVolume
	{
		get
		{
			// Settings are read from Memory on every access rather than held here.
			return Memory.GetFloat("musicVolume");
		}
		set
		{
			Memory.SetFloat("musicVolume", value);
		}
	}

	public float sfxVolume
	{
		get
		{
			return Memory.GetFloat("sfxVolume");
		}
		set
		{
			Memory.SetFloat("sfxVolume", value);
		}
	}

	public float masterVolume
	{
		get
		{
			return Memory.GetFloat("masterVolume");
		}
		set
		{
			Memory.SetFloat("masterVolume", value);
		}
	}

	public void SetObjects(Dictionary<string, List<GameObject>> incomingObjects)
	{
		this.objectList = incomingObjects;
	}

	public int createAudioSource()
	{
		this.lastChannel = this.lastChannel + 1;
		// Each channel is a fresh prefab instance parented here at the origin, with playOnAwake
		// off so it stays silent until Play is called.
		GameObject channelObject = UnityEngine.Object.Instantiate(Resources.Load("Audio/falloffPrefab")) as GameObject;
		channelObject.name = string.Concat("Audio Channel ", this.lastChannel);
		channelObject.transform.parent = base.transform;
		channelObject.transform.localPosition = Vector3.zero;
		AudioSource source = channelObject.GetComponent<AudioSource>();
		source.playOnAwake = false;
		AudioManager.ClipObject clipObject = new AudioManager.ClipObject()
		{
			audio = source
		};
		this.audioChannels[this.lastChannel] = clipObject;
		return this.lastChannel;
	}

	public void playClipOnChannel(AudioClip theClip, int chan, bool looping = false, float volume = 1f, string target3d = "", float doppler = 0f, float duckVolume = -1f)
	{
		// A 3D target applies only if its key exists; otherwise the source becomes 2D and returns
		// under the manager.
		if (target3d != string.Empty && this.objectList.ContainsKey(target3d))
		{
			this.audioChannels[chan].audio.transform.parent = this.objectList[target3d][0].transform;
			this.audioChannels[chan].audio.spatialBlend = 1f;
			this.audioChannels[chan].audio.dopplerLevel = doppler;
		}
		else
		{
			this.audioChannels[chan].audio.spatialBlend = 0f;
			this.audioChannels[chan].audio.transform.parent = base.transform;
		}
		this.audioChannels[chan].audio.transform.localPosition = Vector3.zero;
		Vector3 position = this.audioChannels[chan].audio.transform.position;
		// Places the source 50 units beyond the camera along z, whatever its parent.
		position.z = Camera.main.transform.position.z + 50f;
		this.audioChannels[chan].audio.transform.position = position;
		// The raw volume is kept for UpdateVariables while the source plays the scaled value; e.g.
		// 0.5 with sfxVolume 0.8 plays at 0.4.
		this.audioChannels[chan].volume = volume;
		this.audioChannels[chan].audio.volume = volume * this.sfxVolume;
		this.audioChannels[chan].audio.loop = looping;
		this.audioChannels[chan].audio.clip = theClip;
		this.audioChannels[chan].audio.timeSamples = 0;
		this.audioChannels[chan].audio.gameObject.name = theClip.name;
		// A negative duckVolume plays at once; zero or more hands Play over to DuckVolumeRoutine,
		// which first lowers the music.
		if (duckVolume < 0f)
		{
			this.audioChannels[chan].audio.Play();
		}
		else
		{
			base.StartCoroutine(this.DuckVolumeRoutine(chan, duckVolume));
		}
	}

	public AudioClip LoadClip(string path)
	{
		if (this.SoundDictionary == null)
		{
			this.SoundDictionary = new Dictionary<string, AudioClip>();
		}
		if (!this.SoundDictionary.ContainsKey(path))
		{
			// Resources.Load returns null for a missing path, and that null is cached as well, so
			// later calls skip the load.
			this.SoundDictionary.Add(path, Resources.Load(path) as AudioClip);
		}
		return this.SoundDictionary[path];
	}

	public int PlaySound(string name, float volume = 1f, bool loop = false, float duration = 0f, float delay = 0f, bool random = false, float randomMin = 0f, float randomMax = 0f, string target3D = "", float doppler = 0f, float duckVolume = -1f, bool persist = false)
	{
		AudioClip audioClip = this.LoadClip(string.Concat("Audio/SFX/", name));
		if (audioClip == null)
		{
			return -1;
		}
		// Only immediate plays return a channel; repeated or capped sounds return -1, and random
		// takes precedence over duration.
		if (!random && duration <= 0f)
		{
			return this.playClipOnOpenChannel(audioClip, loop, volume, true, target3D, doppler, duckVolume, persist);
		}
		if (random)
		{
			base.StartCoroutine(this.RepeatAudio(audioClip, volume, randomMin, randomMax, target3D, doppler, duckVolume));
		}
		else if (duration > 0f)
		{
			base.StartCoroutine(this.CapAudio(audioClip, volume, duration, loop, target3D, doppler, duckVolume));
		}
		return -1;
	}

	public IEnumerator RepeatAudio(AudioClip theClip, float volume, float randomMin, float randomMax, string target3d = "", float doppler = 0f, float duckVolume = -1f)
	{
		// The name is added before the loop so StopSound can end it by removing every copy.
		this.RepeatList.Add(theClip.name);
		while (this.RepeatList.Contains(theClip.name))
		{
			this.playClipOnOpenChannel(theClip, false, volume, true, target3d, doppler, duckVolume, false);
			// The next gap is uniform in [randomMin, randomMax]; e.g. 1 and 3 with a random value
			// of 0.5 waits 2 seconds.
			float remaining = randomMin + UnityEngine.Random.value * (randomMax - randomMin);
			while (remaining > 0f)
			{
				remaining -= Time.deltaTime;
				yield return new WaitForEndOfFrame();
				if (!this.RepeatList.Contains(theClip.name))
				{
					yield break;
				}
			}
		}
	}

	public IEnumerator CapAudio(AudioClip theClip, float volume, float duration, bool loop, string target3d = "", float doppler = 0f, float duckVolume = -1f)
	{
		int channel = this.playClipOnOpenChannel(theClip, loop, volume, true, target3d, doppler, duckVolume, false);
		float elapsed = 0f;
		while (elapsed < duration)
		{
			if (!this.clipIsPlaying(channel))
			{
				yield break;
			}
			elapsed += Time.deltaTime;
			yield return new WaitForEndOfFrame();
		}
		// The channel may have been reused for another clip during the wait, so it is stopped only
		// if it still holds this one.
		if (this.audioChannels[channel].audio.clip.name == theClip.name && this.clipIsPlaying(channel))
		{
			this.stopClipOnChannel(channel);
		}
	}

	protected override void Init()
	{
		// Slots start empty; only channel 0 is created up front.
		this.audioChannels = new AudioManager.ClipObject[MAX_CHANNELS];
		for (int i = 0; i < this.audioChannels.Length; i++)
		{
			this.audioChannels[i] = null;
		}
		this.createAudioSource();
		this.SetTalkFolder("default");
	}

	public void playMusic(string name, float volume = 1f, float speed = 1f, bool crossFade = false, bool sync = false, bool fromMenu = false, bool force = false, bool fullVolume = false)
	{
		// The $block_music flag suppresses music changes unless force is set.
		if (Memory.GetString("$block_music") == "true" && !force)
		{
			return;
		}
		if (!fromMenu)
		{
			Memory.SetString("currMusic", name, false);
			Memory.SetString("$currMusic", name, false);
			Memory.SetFloat("currMusicVolume", volume);
			Memory.SetFloat("$currMusicVolume", volume);
		}
		this.lastTrack = name;
		this.lastVolume = volume;
		// lastVolume keeps the unscaled value; only the volume actually played is multiplied by
		// musicVolume.
		volume *= this.musicVolume;
		AudioClip audioClip = this.LoadClip(string.Concat("Audio/Music/", name));
		if (force)
		{
			// force cancels every coroutine on this manager, including fades, repeats and talking,
			// and clears inFade so the new fade doesn't wait.
			base.StopAllCoroutines();
			this.inFade = false;
		}
		if (audioClip != null)
		{
			Memory.SetInt(string.Concat("music_", name), 1);
			// Each track is counted once: the persist flag marks it as heard, and $ach_audiophile
			// holds the count as a string, starting from 0 when empty.
			if (Memory.GetString(string.Concat("$achPersist_music_", name)) != "true")
			{
				Memory.SetString(string.Concat("$achPersist_music_", name), "true", false);
				float tracksHeard = 0f;
				string stored = Memory.GetString("$ach_audiophile");
				if (stored != string.Empty)
				{
					float.TryParse(stored, out tracksHeard);
				}
				tracksHeard += 1f;
				Memory.SetString("$ach_audiophile", tracksHeard.ToString(), false);
			}
		}
		// The first track claims a channel directly and reserves it; later tracks go through the
		// fade routine.
		if (this.musicChannel != -1)
		{
			base.StartCoroutine(this.FadeAndPlayMusic(audioClip, volume, speed, crossFade, sync, fullVolume));
		}
		else if (audioClip != null)
		{
			this.musicChannel = this.playClipOnOpenChannel(audioClip, true, volume, true, string.Empty, 0f, -1f, false);
			this.audioChannels[this.musicChannel].reserved = true;
		}
	}

	public void UpdateVariables()
	{
		// Replays the same track at speed 10, so the fade only ramps to the new musicVolume,
		// taking about 0.05 s (2 × 10 per second).
		this.playMusic(this.lastTrack, this.lastVolume, 10f, false, false, false, false, false);
		for (int i = 0; i < this.audioChannels.Length; i++)
		{
			// Music and cross-fade channels are rescaled by playMusic, so only effect channels are
			// updated here.
			if (i != this.musicChannel && i != this.crossFadeChannel && this.audioChannels[i] != null)
			{
				this.audioChannels[i].audio.volume = this.audioChannels[i].volume * this.sfxVolume;
			}
		}
	}

	public IEnumerator DuckVolumeRoutine(int clipIndex, float volume)
	{
		// Captured before playMusic overwrites lastVolume with the duck level, so the original
		// volume can be restored afterwards.
		float previousVolume = this.lastVolume;
		AudioClip musicClip = this.musicChannel != -1 ? this.audioChannels[this.musicChannel].audio.clip : null;
		if (musicClip != null)
		{
			this.playMusic(musicClip.name, volume, 5f, false, false, false, false, false);
			// Waits until the music fade reaches the scaled duck volume before the effect starts.
			while (this.audioChannels[this.musicChannel].audio.volume > volume * this.musicVolume)
			{
				yield return new WaitForEndOfFrame();
			}
		}
		this.audioChannels[clipIndex].audio.Play();
		while (this.clipIsPlaying(clipIndex))
		{
			yield return new WaitForEndOfFrame();
			if (!this.clipIsPlaying(clipIndex))
			{
				yield return new WaitForEndOfFrame();
			}
		}
		// Restores the volume only if the same track is still on the music channel.
		if (musicClip != null && musicClip == this.audioChannels[this.musicChannel].audio.clip)
		{
			this.playMusic(musicClip.name, previousVolume, 5f, false, false, false, false, false);
		}
	}

	public void stopMusic(bool force = false)
	{
		if (Memory.GetString("$block_music") == "true" && !force)
		{
			return;
		}
		this.lastTrack = string.Empty;
		Memory.SetString("currMusic", string.Empty, false);
		Memory.SetString("$currMusic", string.Empty, false);
		// A running fade is first cancelled through StopMusicNextFrame; otherwise the music fades
		// straight out to silence.
		if (this.inFade)
		{
			base.StartCoroutine(this.StopMusicNextFrame());
		}
		else
		{
			base.StartCoroutine(this.FadeAndPlayMusic(null, 1f, 1f, false, false, false));
		}
	}

	private IEnumerator StopMusicNextFrame()
	{
		// stopFades stays set for one frame so running and waiting fades see it and exit; those
		// exits leave inFade set, so it is cleared here.
		this.stopFades = true;
		yield return new WaitForEndOfFrame();
		this.stopFades = false;
		this.inFade = false;
		if (this.crossFadeChannel != -1)
		{
			this.stopClipOnChannel(this.crossFadeChannel);
		}
		base.StartCoroutine(this.FadeAndPlayMusic(null, 1f, 1f, false, false, false));
	}

	private IEnumerator FadeAndPlayMusic(AudioClip theClip, float volume = 1f, float speed = 1f, bool crossFade = false, bool sync = false, bool fullVolume = false)
	{
		while (this.inFade)
		{
			if (this.stopFades)
			{
				yield break;
			}
			yield return new WaitForEndOfFrame();
		}
		this.inFade = true;
		if (this.audioChannels.Length < this.musicChannel || this.musicChannel == -1)
		{
			this.inFade = false;
			yield break;
		}
		AudioSource musicSource = this.audioChannels[this.musicChannel].audio;
		AudioSource crossFadeSource = null;
		// Cross-fading starts the new clip silent on the second reserved channel, matched to the
		// current sample position when sync is set.
		if (crossFade)
		{
			if (this.crossFadeChannel == -1)
			{
				this.crossFadeChannel = this.playClipOnOpenChannel(theClip, true, 0f, true, string.Empty, 0f, -1f, false);
				this.audioChannels[this.crossFadeChannel].reserved = true;
			}
			else
			{
				this.playClipOnChannel(theClip, this.crossFadeChannel, true, 0f, string.Empty, 0f, -1f);
			}
			crossFadeSource = this.audioChannels[this.crossFadeChannel].audio;
			if (sync)
			{
				crossFadeSource.timeSamples = musicSource.timeSamples;
			}
			else
			{
				crossFadeSource.timeSamples = 0;
			}
		}
		float progress = 0f;
		// The fade-out runs only when the clip changes; the same clip skips straight to the volume
		// ramp.
		if (musicSource.clip != theClip)
		{
			float startVolume = musicSource.volume;
			while (progress < 1f)
			{
				if (this.stopFades)
				{
					yield break;
				}
				// E.g. speed 1 adds 2 × deltaTime per frame, so the fade ends after about 0.5 s;
				// speed 5 ends it after about 0.1 s.
				progress += Time.deltaTime * MUSIC_SPEED * speed;
				musicSource.volume = Mathf.Lerp(startVolume, 0f, progress);
				if (crossFade)
				{
					crossFadeSource.volume = Mathf.Lerp(0f, volume, progress);
				}
				yield return new WaitForEndOfFrame();
			}
			if (crossFade)
			{
				// After a cross-fade the two channels swap roles and the old music channel is
				// stopped, skipping the ramp below.
				int previousChannel = this.musicChannel;
				this.musicChannel = this.crossFadeChannel;
				this.crossFadeChannel = previousChannel;
				this.stopClipOnChannel(this.crossFadeChannel);
				this.inFade = false;
				yield break;
			}
			musicSource.volume = 0f;
			// A null clip means stop: the channel is left silent with no clip.
			if (theClip == null)
			{
				musicSource.clip = null;
				this.inFade = false;
				yield break;
			}
			// The new clip starts at volume 0 so the ramp below can fade it in.
			this.playClipOnChannel(theClip, this.musicChannel, true, 0f, string.Empty, 0f, -1f);
			musicSource.timeSamples = 0;
		}
		progress = 0f;
		float clipVolume = musicSource.volume;
		if (fullVolume)
		{
			musicSource.volume = volume;
		}
		else
		{
			while (progress < 1f)
			{
				if (this.stopFades)
				{
					yield break;
				}
				progress += Time.deltaTime * MUSIC_SPEED * speed;
				musicSource.volume = Mathf.Lerp(clipVolume, volume, progress);
				yield return new WaitForEndOfFrame();
			}
		}
		this.inFade = false;
	}

	public int playClipOnOpenChannel(AudioClip theClip, bool looping = false, float volume = 1f, bool createIfNeeded = true, string target3d = "", float doppler = 0f, float duckVolume = -1f, bool persist = false)
	{
		// Takes the lowest-index channel that is neither reserved nor playing, so existing
		// channels are reused before new ones are made.
		for (int i = 0; i <= this.lastChannel; i++)
		{
			if (!this.audioChannels[i].reserved && this.audioChannels[i] != null && !this.audioChannels[i].audio.isPlaying)
			{
				this.playClipOnChannel(theClip, i, looping, volume, target3d, doppler, duckVolume);
				// Reusing a channel drops the previous sound's persist mark; looping sounds are
				// never marked as persistent.
				if (this.PersistList.Contains(i))
				{
					this.PersistList.Remove(i);
				}
				if (persist && !looping)
				{
					this.PersistList.Add(i);
				}
				return i;
			}
		}
		if (!createIfNeeded)
		{
			Debug.LogWarning("No open clips available; no memory available to allocate additional AudioSources!");
			return -1;
		}
		int channel = this.createAudioSource();
		this.playClipOnChannel(theClip, channel, looping, volume, target3d, doppler, duckVolume);
		if (persist && !looping)
		{
			this.PersistList.Add(channel);
		}
		return channel;
	}

	public bool clipIsPlaying(int clipIndex)
	{
		// Out-of-range indices, including -1, report false.
		if (this.audioChannels.Length <= clipIndex || clipIndex < 0)
		{
			return false;
		}
		return this.audioChannels[clipIndex].audio.isPlaying;
	}

	public void SetTalkFolder(string folder)
	{
		// A $ prefix means the folder name is read from Memory.
		if (folder.StartsWith("$"))
		{
			folder = Memory.GetString(folder);
		}
		this.talkClips = Resources.LoadAll<AudioClip>(string.Concat("Audio/Talk/", folder));
	}

	public void Talk()
	{
		// The talk flag keeps a second talking loop from starting.
		if (!this.talk)
		{
			base.StartCoroutine("TalkRoutine");
		}
	}

	public void StopTalking()
	{
		this.talk = false;
	}

	private IEnumerator TalkRoutine()
	{
		this.talk = true;
		while (this.talk)
		{
			// Picks a random clip; e.g. a random value of 0.4567 gives 456, which with 3 clips
			// selects index 0.
			AudioClip talkClip = this.talkClips[(int)(UnityEngine.Random.value * 1000f) % this.talkClips.Length];
			if (this.talkChannel == -1)
			{
				this.talkChannel = this.playClipOnOpenChannel(talkClip, false, 1f, true, string.Empty, 0f, -1f, false);
				this.audioChannels[this.talkChannel].reserved = true;
			}
			else
			{
				this.playClipOnChannel(talkClip, this.talkChannel, false, 1f, string.Empty, 0f, -1f);
			}
			// StopTalking cuts off the current clip as well as ending the loop.
			while (this.talk && this.audioChannels[this.talkChannel].audio.isPlaying)
			{
				yield return new WaitForEndOfFrame();
			}
			this.stopClipOnChannel(this.talkChannel);
			yield return new WaitForEndOfFrame();
		}
	}

	public void Clear()
	{
		base.StopAllCoroutines();
		this.inFade = false;
		this.stopFades = false;
		this.talk = false;
		for (int i = 0; i < this.audioChannels.Length; i++)
		{
			// Stops everything except the music channel and persisted channels, including the talk
			// and cross-fade channels.
			if (i != this.musicChannel && !this.PersistList.Contains(i))
			{
				this.stopClipOnChannel(i);
			}
		}
	}

	public void stopClipOnChannel(int chan)
	{
		if (chan < 0 || chan >= this.audioChannels.Length)
		{
			return;
		}
		if (this.audioChannels[chan] != null && this.audioChannels[chan].audio != null)
		{
			this.audioChannels[chan].audio.Stop();
			// Channels attached to a 3D target are moved back under the manager.
			if (this.audioChannels[chan].audio.transform.parent != base.transform)
			{
				this.audioChannels[chan].audio.transform.parent = base.transform;
			}
		}
	}

	public int FindClipForSound(string clipName, bool onlyIfPlaying = false)
	{
		for (int i = 0; i < this.audioChannels.Length; i++)
		{
			// Returns the first channel holding a clip of that name, optionally only if it is
			// playing, or -1 if there is none.
			if (this.audioChannels[i] != null && this.audioChannels[i].audio != null && this.audioChannels[i].audio.clip != null && this.audioChannels[i].audio.clip.name == clipName)
			{
				if (!onlyIfPlaying)
				{
					return i;
				}
				if (this.clipIsPlaying(i))
				{
					return i;
				}
			}
		}
		return -1;
	}

	public void SetClipVolume(string clipName, float volume, float time)
	{
		// The stored ClipObject.volume is left unchanged, so a later UpdateVariables restores the
		// original level.
		volume *= this.sfxVolume;
		int channel = this.FindClipForSound(clipName, false);
		if (channel != -1)
		{
			base.StartCoroutine(this.SetClipVolumeRoutine(channel, volume, time));
		}
	}

	public void FadeOutAllAudio(float time)
	{
		for (int i = 0; i < this.audioChannels.Length; i++)
		{
			if (this.audioChannels[i] != null && this.audioChannels[i].audio != null)
			{
				// Music channels are faded as well; each fade stops early if its clip stops.
				base.StartCoroutine(this.SetClipVolumeRoutine(i, 0f, time));
			}
		}
	}

	private IEnumerator SetClipVolumeRoutine(int index, float volume, float time)
	{
		float startVolume = this.audioChannels[index].audio.volume;
		float elapsed = 0f;
		while (elapsed < time && this.clipIsPlaying(index))
		{
			elapsed += Time.deltaTime;
			// The step that reaches time sets the exact target instead of interpolating.
			if (elapsed >= time)
			{
				this.audioChannels[index].audio.volume = volume;
			}
			else
			{
				this.audioChannels[index].audio.volume = Mathf.Lerp(startVolume, volume, elapsed / time);
			}
			yield return new WaitForEndOfFrame();
		}
	}

	public void StopSound(string clipName)
	{
		// Repeat entries are removed first so that RepeatAudio loops end.
		while (this.RepeatList.Contains(clipName))
		{
			this.RepeatList.Remove(clipName);
		}
		// FindClipForSound returns one channel at a time, so it is called again until no playing
		// channel holds the clip.
		for (int i = this.FindClipForSound(clipName, true); i != -1; i = this.FindClipForSound(clipName, true))
		{
			if (i != -1)
			{
				this.stopClipOnChannel(i);
				if (this.PersistList.Contains(i))
				{
					this.PersistList.Remove(i);
				}
				if (this.RepeatList.Contains(clipName))
				{
					this.RepeatList.Remove(clipName);
				}
			}
		}
	}

	public void pauseClipOnChannel(int chan)
	{
		this.audioChannels[chan].audio.Pause();
	}

	public void muteChannel(int chan)
	{
		// Toggles the mute state rather than setting it.
		this.audioChannels[chan].audio.mute = !this.audioChannels[chan].audio.mute;
	}

	public bool isMuted(int chan)
	{
		return this.audioChannels[chan].audio.mute;
	}

	/// <summary>
	/// A pool slot: the source, its unscaled volume, and whether the open-channel search must skip
	/// it.
	/// </summary>
	public class ClipObject
	{
		public AudioSource audio;

		public float volume;

		public bool reserved;
	}
}
