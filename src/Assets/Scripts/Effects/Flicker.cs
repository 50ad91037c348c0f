/*
 * Cycles a RagePixelSprite's tint through the Snapshots array, holding each color for its own time
 * before wrapping back to the first.
 */
using UnityEngine;

public class Flicker : MonoBehaviour {

	[System.Serializable]
	public class FlickerSnapshot {
		public Color color;
		public float time;
	}

	public FlickerSnapshot[] Snapshots;

	private RagePixelSprite sprite;

	float currentDelay;
	float timer;

    int currentSnapshot = 0;


	// Use this for initialization
	void Start () {
		if (Snapshots.Length == 0)
			return;
		
		sprite = GetComponent<RagePixelSprite> ();
		UpdateSnapshot ();
	}
	
	// Update is called once per frame
	void Update () {
		if (Snapshots.Length == 0)
			return;

		timer += Time.deltaTime;
		if (timer > currentDelay) {
			timer = 0;
			// Wraps the index, e.g. with 3 snapshots, index 2 goes back to 0.
			currentSnapshot = (currentSnapshot + 1) % Snapshots.Length;
			UpdateSnapshot();
		}
	}

	void UpdateSnapshot() {
		// With no sprite, currentDelay stays 0, so the index advances every frame.
		if (sprite != null) {
			sprite.SetTintColor(Snapshots [currentSnapshot].color);
			currentDelay = Snapshots [currentSnapshot].time;
		}
	}
}
