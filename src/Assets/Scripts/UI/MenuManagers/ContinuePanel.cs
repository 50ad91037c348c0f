/*
 * Shows a preview of the saved set and, when triggered, either resumes from the save or unpauses a
 * running game. Run builds the preview only once: it looks up the marker child named by the stored
 * "currentSet" value, clones that marker's set under this panel, then reapplies clipping and set
 * lists. Trigger runs Run first if needed.
 */
using UnityEngine;

public class ContinuePanel : Panel {
	public GameObject markerRoot;

	public bool inGame = false;

	GameObject sceneDisplay;

	public override void Run() {
		if(sceneDisplay == null) {
			var marker = markerRoot.transform.FindChild(Memory.GetString("currentSet"));
			if(marker != null) {
				MapMarker mark = marker.gameObject.GetComponent<MapMarker>();

				if(mark != null) {
					sceneDisplay = Instantiate(mark.set);
					sceneDisplay.transform.parent = transform;
					sceneDisplay.transform.localPosition = mark.displayOffset - Vector3.forward * 40f;

					gameObject.GetComponent<ClippingWidget>().ApplyClipping();
					SceneManager.Instance.BuildSetLists(gameObject, true);
				}
			}
		}

		base.Run();
	}

	public override void Trigger() {
		if(!ran) Run();

		if(!inGame)
			SceneManager.Instance.Continue();
		else {
			SceneManager.Instance.UnpauseGame();
		}
	}
}
