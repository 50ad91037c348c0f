/*
 * Offers a new game, but shows a warning and switches to its menu when the stored flags say a game
 * was started and the demo was not completed. Trigger repeats the same check and only starts a new
 * game when the check does not match.
 */
using UnityEngine;
using System.Collections;

public class NewGamePanel : Panel {
	public RagePixelSprite newGameSprite;
	public string newGameSpriteAnimStart;
	public string newGameSpriteAnimLoop;

	public GameObject newGameWarning;
	public TextMenu warningMenu;

	bool active = false;

	public override void Run() {
		if(Memory.GetString("started_game") == "true" && Memory.GetString("$completed_demo") != "true") {
			newGameSprite.gameObject.SetActive(false);
			newGameWarning.SetActive(true);
			menu = warningMenu;
		} else {
			newGameWarning.SetActive(false);
			newGameSprite.gameObject.SetActive(true);

			StartCoroutine(Animate());
		}

		base.Run();
	}

	/// <summary>
	/// Plays the start animation queued with the loop, waits until the sprite stops, then plays the
	/// loop animation on its own.
	/// </summary>
	IEnumerator Animate() {
		newGameSprite.PlayNamedAnimations(newGameSpriteAnimStart, newGameSpriteAnimLoop);

		while(newGameSprite.isPlaying()) {
			yield return new WaitForEndOfFrame();
		}

		newGameSprite.PlayNamedAnimation(newGameSpriteAnimLoop);
	}

	public override void Trigger() {
		if(!ran) Run();

		if(Memory.GetString("started_game") == "true" && Memory.GetString("$completed_demo") != "true") {
			return;
		}

		SceneManager.Instance.NewGame();
	}
}
