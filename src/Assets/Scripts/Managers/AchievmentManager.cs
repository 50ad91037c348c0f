using UnityEngine;
using System.Collections.Generic;

//The achievements of Resources/Achievements: checked when their variable is set, kept across progress clears
public class AchievmentManager : Manager {
	private static AchievmentManager instance;

	private List<Achievement> achievements;
	private bool restoring = false;

	// Set by <reportAch>: the next frame reports every achievement.
	public bool ForceUpdate = false;

	public static AchievmentManager Instance { get { return GetInstance (ref instance); } private set { } }

	protected override void Init() {
		achievements = new List<Achievement> ();

		GameObject root = Instantiate (Resources.Load ("Achievements") as GameObject);
		root.transform.parent = transform;
		foreach (Transform child in root.transform) {
			Achievement achievement = child.GetComponent<Achievement> ();
			achievement.Identifier = child.name;
			achievement.SetValues ();
			achievements.Add (achievement);
		}
	}

	// Memory calls this on every set of a "$ach" variable.
	public void CheckAchievement(string key) {
		if (restoring)
			return;

		foreach (Achievement achievement in achievements) {
			if (achievement.condition.variable != key)
				continue;

			if (achievement.updateStats && Memory.GetString (key + "_stats") != Memory.GetString (key)) {
				Memory.SetString (key + "_stats", Memory.GetString (key));
			}

			if (!achievement.trackingOnly && !achievement.Unlocked () && achievement.condition.EvaluatesTo ()) {
				Memory.SetString (key + "_achieved", "true");
				Debug.Log ("Achievement unlocked: " + achievement.Identifier);
			}

			achievement.SetValues ();
		}
	}

	// Puts the achievement values back after the progress was cleared.
	public void RestoreAchievementValues() {
		restoring = true;
		foreach (Achievement achievement in achievements) {
			achievement.RestoreValues ();
		}
		restoring = false;
	}

	void Update() {
		if (ForceUpdate) {
			ForceUpdate = false;
			foreach (Achievement achievement in achievements) {
				Debug.Log ("Achievement " + achievement.Identifier + ": " + (achievement.Unlocked () ? "unlocked" : "locked") + (achievement.updateStats ? ", " + achievement.Stats : string.Empty));
			}
		}
	}
}
