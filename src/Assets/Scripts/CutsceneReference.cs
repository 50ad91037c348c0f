using UnityEngine;

/// <summary>
/// Lists the parts of a cutscene, each loaded from the cutscene's folder by its name
/// </summary>
public class CutsceneReference : MonoBehaviour {
	public GameObject[] cutsceneObjects;
}
