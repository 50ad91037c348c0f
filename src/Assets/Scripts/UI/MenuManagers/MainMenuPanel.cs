/*
 * Triggering this panel fades back to the main menu through the scene manager.
 */
using UnityEngine;

public class MainMenuPanel : Panel {
	public override void Trigger() {
		SceneManager.Instance.FadeToMainMenu("MainMenu", true, true, true);
	}
}
