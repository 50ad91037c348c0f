/*
 * Plays, repeats, times and tints RagePixel sprites found by GameObject name in a list supplied
 * through SetSprites, and pairs most animation starts with a sound through AudioManager.
 * NewAnimation chooses between an immediate play, a time-capped play, a randomly repeating loop,
 * or a wait until the target stops playing. Repeats run as coroutines that poll repeatingSprites
 * every frame and end once their name is gone, so StopRepeat, StopAnimation and Clear stop them by
 * editing that list. Clear also halts every coroutine and drops the sprite list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AnimationManager : Manager
{
	private static AnimationManager instance;

	/// <summary>
	/// Sprites searched by name; entries can become null once their objects are destroyed, so every
	/// lookup skips nulls.
	/// </summary>
	private List<RagePixelSprite> sprites;

	/// <summary>
	/// Names whose repeat coroutines may keep running; RepeatAnimation adds the target once per
	/// call, so a name can appear several times.
	/// </summary>
	private List<string> repeatingSprites = new List<string>();

	public static AnimationManager Instance
	{
		get
		{
			return Manager.GetInstance<AnimationManager>(ref AnimationManager.instance);
		}
		private set
		{
		}
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
	}

	protected override void Init()
	{
		this.sprites = new List<RagePixelSprite>();
	}

	public void Clear()
	{
		base.StopAllCoroutines();
		this.repeatingSprites.Clear();
		this.sprites = new List<RagePixelSprite>();
	}

	public void StopRepeat(string target)
	{
		// Removes every copy of the name, since one copy left behind would keep a repeat coroutine
		// alive.
		while (this.repeatingSprites.Contains(target))
		{
			this.repeatingSprites.Remove(target);
		}
	}

	public void StopAnimation(string target)
	{
		this.StopRepeat(target);
		RagePixelSprite[] ragePixelSprites = this.FindSpritesWithName(target);
		foreach (RagePixelSprite ragePixelSprite in ragePixelSprites)
		{
			ragePixelSprite.StopAnimation();
			if (this.repeatingSprites.Contains(ragePixelSprite.name))
			{
				this.repeatingSprites.Remove(ragePixelSprite.name);
			}
		}
	}

	public void SetSprites(List<RagePixelSprite> incomingSprites)
	{
		// Copies into a fresh list, so later changes to the caller's list don't alter the lookup
		// set.
		this.sprites = new List<RagePixelSprite>();
		foreach (RagePixelSprite ragePixelSprite in incomingSprites)
		{
			this.sprites.Add(ragePixelSprite);
		}
	}

	public RagePixelSprite[] FindSpritesWithName(string name)
	{
		List<RagePixelSprite> ragePixelSprites = new List<RagePixelSprite>();
		foreach (RagePixelSprite ragePixelSprite in this.sprites)
		{
			// The match is exact and case-sensitive on the GameObject name; no match yields an
			// empty array.
			if (ragePixelSprite == null || !ragePixelSprite.gameObject.name.Equals(name))
			{
				continue;
			}
			ragePixelSprites.Add(ragePixelSprite);
		}
		return ragePixelSprites.ToArray();
	}

	public void NewAnimation(string target, string name, float duration, bool random, float randomMin, float randomMax, string audioClip, int mode = -1, bool sync = false, bool add = false)
	{
		if (!add)
		{
			// With add false, random takes precedence over duration, and mode is applied only in
			// the immediate branch.
			if (random)
			{
				base.StartCoroutine(this.RepeatAnimation(target, name, randomMin, randomMax, audioClip, sync));
			}
			else if (duration != 0f)
			{
				base.StartCoroutine(this.CapAnimationLength(target, name, duration, audioClip));
			}
			else
			{
				AudioManager.Instance.PlaySound(audioClip, 1f, false, 0f, 0f, false, 0f, 0f, string.Empty, 0f);
				this.PlayAnimation(target, name, mode);
			}
		}
		else
		{
			// add queues the request: DelayNewAnimation waits until the target is idle, then
			// re-enters here with add false.
			base.StartCoroutine(this.DelayNewAnimation(target, name, duration, random, randomMin, randomMax, audioClip, mode, sync));
		}
	}

	private IEnumerator DelayNewAnimation(string target, string name, float duration, bool random, float randomMin, float randomMax, string audioClip, int mode = -1, bool sync = false)
	{
		bool waiting;
		do
		{
			waiting = false;
			RagePixelSprite[] ragePixelSprites = this.FindSpritesWithName(target);
			foreach (RagePixelSprite ragePixelSprite in ragePixelSprites)
			{
				if (ragePixelSprite.isPlaying())
				{
					waiting = true;
					// The break after the yield restarts the scan, so every sprite is rechecked
					// from the start on the next frame.
					yield return new WaitForEndOfFrame();
					break;
				}
			}
		}
		while (waiting);
		this.NewAnimation(target, name, duration, random, randomMin, randomMax, audioClip, mode, sync, false);
	}

	public void PlayAnimation(string target, string anim, int mode = -1)
	{
		RagePixelSprite[] ragePixelSprites = this.FindSpritesWithName(target);
		foreach (RagePixelSprite ragePixelSprite in ragePixelSprites)
		{
			ragePixelSprite.PlayNamedAnimation(anim);
			if (mode != -1)
			{
				// mode is cast straight to the enum, so it must be a valid AnimationMode value; -1
				// keeps the sprite's current mode.
				ragePixelSprite.animationMode = (RagePixelSprite.AnimationMode)mode;
			}
		}
	}

	public RagePixelSprite GetSprite(string target)
	{
		// Returns the first match; the target must match at least one sprite or the index throws.
		return this.FindSpritesWithName(target)[0];
	}

	public IEnumerator CapAnimationLength(string target, string anim, float duration, string clip)
	{
		RagePixelSprite[] ragePixelSprites = this.FindSpritesWithName(target);
		foreach (RagePixelSprite ragePixelSprite in ragePixelSprites)
		{
			ragePixelSprite.PlayNamedAnimation(anim);
		}
		// With default arguments, PlaySound returns the channel it used, or -1 if the clip did not
		// load; stopClipOnChannel ignores -1.
		int channel = AudioManager.Instance.PlaySound(clip, 1f, false, 0f, 0f, false, 0f, 0f, string.Empty, 0f);
		float remaining = duration;
		// Counts down by frame time; e.g. a duration of 0.5 at 60 fps runs about 30 frames.
		while (remaining > 0f)
		{
			remaining -= Time.deltaTime;
			yield return new WaitForEndOfFrame();
		}
		// Looks the sprites up again because SetSprites or Clear may have replaced the list during
		// the wait.
		ragePixelSprites = this.FindSpritesWithName(target);
		foreach (RagePixelSprite ragePixelSprite in ragePixelSprites)
		{
			ragePixelSprite.StopAnimation();
		}
		AudioManager.Instance.stopClipOnChannel(channel);
	}

	public void PlayAnimationOnAllObjects(string anim)
	{
		foreach (RagePixelSprite sprite in this.sprites)
		{
			// Skips sprites whose current row has no animation by that name.
			if (sprite == null || sprite.GetCurrentRow().GetAnimationByName(anim) == null)
			{
				continue;
			}
			sprite.PlayNamedAnimation(anim);
		}
	}

	public IEnumerator RepeatAnimation(string target, string anim, float randomMin, float randomMax, string audioClip, bool sync = false)
	{
		RagePixelSprite[] ragePixelSprites = this.FindSpritesWithName(target);
		this.repeatingSprites.Add(target);
		// The target is registered before this check, so an empty match still leaves its name in
		// the list until StopRepeat removes it.
		if (ragePixelSprites.Length == 0)
		{
			yield break;
		}
		// Sync plays all matched sprites together on one shared random timer; otherwise each
		// sprite gets its own timer.
		if (sync)
		{
			while (true)
			{
				// The wait is uniform in [randomMin, randomMax]; e.g. 2 and 6 with a random value
				// of 0.25 gives 3 seconds.
				float remaining = randomMin + UnityEngine.Random.value * (randomMax - randomMin);
				while (remaining > 0f)
				{
					remaining -= Time.deltaTime;
					// Checked every frame, so StopRepeat ends the loop within one frame.
					if (!this.repeatingSprites.Contains(target))
					{
						yield break;
					}
					yield return new WaitForEndOfFrame();
				}
				foreach (RagePixelSprite ragePixelSprite in ragePixelSprites)
				{
					ragePixelSprite.PlayNamedAnimation(anim);
				}
				AudioManager.Instance.PlaySound(audioClip, 1f, false, 0f, 0f, false, 0f, 0f, string.Empty, 0f);
			}
		}
		foreach (RagePixelSprite ragePixelSprite in ragePixelSprites)
		{
			base.StartCoroutine(this.RepeatAnimationForSprite(ragePixelSprite, anim, randomMin, randomMax, audioClip));
		}
		yield return null;
	}

	public IEnumerator RepeatAnimationForSprite(RagePixelSprite sprite, string anim, float randomMin, float randomMax, string audioClip)
	{
		while (true)
		{
			float remaining = randomMin + UnityEngine.Random.value * (randomMax - randomMin);
			while (remaining > 0f)
			{
				remaining -= Time.deltaTime;
				// Each per-sprite routine checks its sprite's own name, which equals target
				// because FindSpritesWithName matched on that name.
				if (sprite == null || !this.repeatingSprites.Contains(sprite.gameObject.name))
				{
					yield break;
				}
				yield return new WaitForEndOfFrame();
			}
			if (sprite != null)
			{
				sprite.PlayNamedAnimation(anim);
				AudioManager.Instance.PlaySound(audioClip, 1f, false, 0f, 0f, false, 0f, 0f, string.Empty, 0f);
			}
		}
	}

	public void SetColor(string target, Color color, float duration = 0f)
	{
		// A zero duration tints at once; any other value fades through SetToColor.
		if (duration != 0f)
		{
			base.StartCoroutine(this.SetToColor(target, color, duration));
		}
		else
		{
			RagePixelSprite[] ragePixelSprites = this.FindSpritesWithName(target);
			foreach (RagePixelSprite ragePixelSprite in ragePixelSprites)
			{
				ragePixelSprite.SetTintColor(color);
			}
		}
	}

	public IEnumerator SetToColor(string target, Color color, float duration)
	{
		RagePixelSprite[] ragePixelSprites = this.FindSpritesWithName(target);
		// Start colours are captured once, so each frame interpolates from the original tint
		// rather than from the previous frame's.
		Color[] startColors = new Color[ragePixelSprites.Length];
		for (int i = 0; i < ragePixelSprites.Length; i++)
		{
			startColors[i] = ragePixelSprites[i].tintColor;
		}
		float elapsed = 0f;
		int steps = 0;
		while (elapsed < duration)
		{
			// progress is the share of duration elapsed; e.g. 0.25 s into a 1 s fade gives 0.25, a
			// quarter of the way to the target.
			float progress = (steps > 0 ? (int)(elapsed / duration * steps) / (float)steps : elapsed / duration);
			for (int j = 0; j < ragePixelSprites.Length; j++)
			{
				if (ragePixelSprites[j] != null)
				{
					ragePixelSprites[j].SetTintColor(Color.Lerp(startColors[j], color, progress));
				}
			}
			elapsed += Time.deltaTime;
			yield return new WaitForEndOfFrame();
		}
		// The loop exits before progress reaches 1, so the exact target is set afterwards.
		for (int k = 0; k < ragePixelSprites.Length; k++)
		{
			if (ragePixelSprites[k] != null)
			{
				ragePixelSprites[k].SetTintColor(color);
			}
		}
	}
}
