using UnityEngine;

/// <summary>
/// A cell of the maze map: its walls, the exit and the player's position in it
/// </summary>
public class MazeMapCell : MonoBehaviour {
	public RagePixelSprite north;
	public RagePixelSprite south;
	public RagePixelSprite east;
	public RagePixelSprite west;
	public RagePixelSprite exit;
	/// <summary>
	/// Shown only on the current cell, animated by direction name.
	/// </summary>
	public RagePixelSprite location;
}
