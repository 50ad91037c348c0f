/*
 * Triggering flushes Memory and then quits the application, running Run first if it has not run
 * yet.
 */
using UnityEngine;

public class QuitPanel : Panel {
	public RagePixelSprite quitSprite;

	public override void Run() {
		base.Run();
	}

	public override void Trigger() {
		if(!ran) Run();

		Memory.Flush();

		Application.Quit();
	}
}
