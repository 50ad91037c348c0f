using UnityEngine;

/// <summary>
/// A character on the map, shown at the set named by its variable
/// </summary>
public class CharacterMapMarker : MonoBehaviour {
	/// <summary>
	/// Holds the variable's name, not the set itself.
	/// </summary>
	public string setVariable = string.Empty;
}
