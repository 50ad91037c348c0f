/*
 * Per-location map data: preview set, label, preview offset, goal flag and occupying marker.
 */
using UnityEngine;

public class MapMarker : MonoBehaviour {
	public GameObject set = null;
	public string displayName = string.Empty;
	public Vector3 displayOffset;
	public bool isGoal = false;
	public GameObject marker = null;
}
