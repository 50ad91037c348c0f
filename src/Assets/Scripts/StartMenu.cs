/*
 * Plays the title screen as three chained coroutines. After one second, the title animation and
 * opening sound play. A blinking prompt then waits either for input or for introTime to run out,
 * which launches the opening cutscene. On input, a fast blink and the title music play, the title
 * slides down, and the main menu loads. HandleInput only records that input came and blocks
 * further input, which the exit routine unblocks before the load.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class StartMenu : Menu
{
	public RagePixelSprite title;
	public string titleAnim = "chime";
	public AudioClip openingSound;
	public AudioClip playSound;
	public RagePixelText play;
	public RagePixelText copyright;
	public float fallTime = 1;
	/// <summary>
	/// Counted down by 0.4 per prompt blink step, so 15 gives about 38 steps before the cutscene
	/// starts.
	/// </summary>
	public float introTime = 15;	// seconds till opening plays
	private bool gotInput = false;

	protected override int InputFlags()
	{
		// Only select and cancel reach HandleInput.
		return (int) (InputFlag.SELECT | InputFlag.CANCEL);
	}

	public override void HandleInput(InputEvent inputEvent)
	{
		gotInput = true;
		InputManager.SetInputBlocked(true);
	}

	// Use this for initialization
	void Start ()
	{
		StartCoroutine(RunStartMenuTitle());
	}


	IEnumerator RunStartMenuTitle()
	{
		yield return new WaitForSeconds(1);

		title.PlayNamedAnimation(titleAnim);
		AudioManager.Instance.PlaySound(openingSound.name,1);
		// The prompt does not start until the title animation has finished.
		while (title.isPlaying())
		{
			yield return new WaitForEndOfFrame();
		}

		StartCoroutine(RunStartMenuBlink());

		yield return new WaitForSeconds(0.5f);
		
		copyright.gameObject.SetActive(true);
	}

	IEnumerator RunStartMenuBlink()
	{
		MenuManager.PushMenu(this);

		// Drops when the prompt turns visible, so input is unblocked from the first visible blink
		// on, on every step until input arrives.
		int noInput = 1;

		play.SetText(LanguageManager.Check(play.text));

		while (!gotInput)
		{
			if (introTime <= 0)
			{
				SceneManager.Instance.LaunchCutscene("opening", () =>
				{
					SceneManager.Instance.FadeToSplashIntro();
				});
				yield break;
			}

			play.gameObject.SetActive(!play.gameObject.activeSelf);

			if(play.gameObject.activeInHierarchy)
				noInput--;

			if (noInput <= 0 && !gotInput)
			{
				InputManager.SetInputBlocked(false);
			}

			yield return new WaitForSeconds(0.4f);
			introTime -= 0.4f;
		}

		if (playSound != null)
			AudioManager.Instance.PlaySound(playSound.name,1);

		AudioManager.Instance.playMusic("TitleScreen", 0.8f, 1f, false, false, true);

		// Counts blinks to hidden: 8 off toggles at 0.1 s each give 16 toggles, about 1.6 seconds.
		int blinkFor = 8;
		
		while (blinkFor > 0)
		{
			play.gameObject.SetActive(!play.gameObject.activeSelf);
			
			if (!play.gameObject.activeSelf)
				blinkFor--;
			
			yield return new WaitForSeconds(0.1f);
		}

		copyright.gameObject.SetActive(false);

		StartCoroutine(RunStartMenuExit());
	}

	IEnumerator RunStartMenuExit()
	{
		yield return new WaitForSeconds(1);

		// The title moves down 57 units.
		Vector3 newPos = title.transform.position - Vector3.up*57;
		float time = 0;
		
		while (time < fallTime)
		{
			time += Time.deltaTime;
			// Lerping from the current position with a growing fraction makes the motion slow down
			// near the end; the assignment after the loop snaps it to the exact end.
			title.transform.position = Vector3.Lerp(title.transform.position, newPos, time / fallTime);
			yield return new WaitForEndOfFrame();
		}
		
		title.transform.position = newPos;
		
		InputManager.SetInputBlocked(false);
		
		// The title is hidden only after the main menu has loaded.
		yield return StartCoroutine(SceneManager.Instance.LoadMainMenuRoutine("MainMenu", true, false));
		
		title.gameObject.SetActive(false);
	}
}
