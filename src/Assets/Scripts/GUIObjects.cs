using UnityEngine;

/// <summary>
/// The parts of a GUI prefab that the scene manager and the menus work with
/// </summary>
public class GUIObjects : MonoBehaviour {
	/// <summary>
	/// Where the set is seen: hotspots outside it are not in the set menu
	/// </summary>
	public BoxCollider2D activeRegion;
	/// <summary>
	/// The scroll arrows, hotspots of the set menu while shown
	/// </summary>
	public SetTag[] arrows;
	public NavigationWidget navigation;
	public DoorWidget doors;
	public TextMenu textMenu;
	public ProfileBox profileBox;
	public Sidebar sidebar;
	public KeyboardMenu keyboard;
	public InventoryMenu inventoryMenu;
	public InventoryPopup inventoryPopup;
	public InteractionMenu interactionMenu;
	/// <summary>
	/// Where the set and the widgets are placed in the GUI
	/// </summary>
	public Vector2 offset;
}
