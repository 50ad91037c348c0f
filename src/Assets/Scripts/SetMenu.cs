using UnityEngine;
using System.Collections.Generic;

//The hotspot menu of a set: its active SetTags in the active region, chosen with the d-pad or the mouse
public class SetMenu : Menu {

	public class SetMenuItem {
		public GameObject item;
		public SetMenuItem up;
		public SetMenuItem down;
		public SetMenuItem left;
		public SetMenuItem right;
		public string neighbors;
		public bool triggered;
	}

	//Only the items inside it are in the menu (none: all are)
	public BoxCollider2D activeRegion;
	//A hotspot opens the interaction menu instead of running its action
	public bool useInteractionMenu = false;
	//Print the selected hotspot's name
	public bool rollover = false;
	public bool showInfo = false;
	public bool highlightSelection = true;
	public Color highlightColor = Color.white;
	//The interaction menu's icons, in order
	public string[] interactions = new string[0];
	//The action the items are triggered with, empty for the set's own interactions
	public string currentTag = string.Empty;

	public List<SetMenuItem> menuItems = new List<SetMenuItem>();

	public SetMenuItem selected;
	protected SetMenuItem lastSelected;
	//Selected with the d-pad, not the mouse
	protected bool dpad = false;
	protected List<SpriteHighlight> highlights = new List<SpriteHighlight>();
	protected Dictionary<string, string> tagStrings = new Dictionary<string, string>();

	//Selected again when a scroll that took it away brings it back
	private GameObject scrollSelection;
	private int pushFrame = -1;

	public SetMenuItem Selected {
		get {
			return selected;
		}
		set {
			selected = value;
		}
	}

	protected override int InputFlags() {
		return base.InputFlags() | (int)(InputFlag.BACK | InputFlag.BACK_NO_KB | InputFlag.LEFT_TRIGGER_HOLD | InputFlag.RIGHT_TRIGGER_HOLD | InputFlag.LEFT_SHOULDER | InputFlag.RIGHT_SHOULDER);
	}

	//The hotspots with that action (all when empty); false when nothing answers
	public virtual bool BuildSetMenu(string tag = null, bool push = true) {
		if(tag == null){
			tag = string.Empty;
		}

		List<GameObject> hotspots = new List<GameObject>();
		foreach(GameObject go in SceneManager.Instance.GetObjectsForAction(tag == string.Empty ? "ALL_ACTIONS" : tag)) {
			if(go == null || !go.activeInHierarchy){
				continue;
			}
			if(!go.GetComponent<SetTag>().alwaysActive && !InActiveRegion(go)){
				continue;
			}
			hotspots.Add(go);
		}

		//A mode nothing answers to is refused, the menu stays as it is
		if(hotspots.Count == 0 && tag != string.Empty){
			return false;
		}

		currentTag = tag;

		GameObject oldSelection = selected == null ? null : selected.item;
		GameObject oldLastSelection = lastSelected == null ? null : lastSelected.item;

		foreach(SpriteHighlight highlight in highlights){
			highlight.Clear();
		}
		highlights.Clear();
		menuItems.Clear();
		selected = null;
		lastSelected = null;

		foreach(GameObject go in hotspots){
			AddMenuItem(go, true);
		}
		foreach(SetTag arrow in SceneManager.Instance.Arrows) {
			if(arrow != null && arrow.gameObject.activeInHierarchy){
				AddMenuItem(arrow.gameObject, false);
			}
		}

		foreach(SetMenuItem menuItem in menuItems){
			LinkNeighbors(menuItem);
		}

		menuItems.Sort(new SetMenuSorter());

		if(menuItems.Count == 0 && !useInteractionMenu){
			return false;
		}

		foreach(SetMenuItem menuItem in menuItems) {
			if(menuItem.item == oldSelection){
				Selected = menuItem;
			}
			if(menuItem.item == oldLastSelection){
				lastSelected = menuItem;
			}
		}

		if(Selected == null && menuItems.Count > 0){
			Selected = menuItems[SceneManager.Instance.flipGUI ? menuItems.Count - 1 : 0];
		}
		//The cursor's hotspot, when the cursor made the last choice
		if(Enabled && !dpad && !InputManager.Instance.dpad){
			Selected = ItemUnderCursor(Selected);
		}

		if(Enabled && highlightSelection){
			HighlightSelection(false);
		}

		if(push){
			MenuManager.PushMenuNextFrame(this);
		}

		return true;
	}

	//Rebuilds the menu in its mode, keeping the selection
	public void Reload(bool fromScroll) {
		bool hadSelection = selected != null;
		if(fromScroll && hadSelection){
			scrollSelection = selected.item;
		}

		//A mode whose hotspots are all gone gives way to the set's own interactions
		if(!BuildSetMenu(currentTag, false) && currentTag != string.Empty){
			BuildSetMenu(string.Empty, false);
		}

		//Nothing was selected (the mouse left the hotspots): nothing stays selected
		if(!hadSelection && selected != null) {
			Selected = null;
			HighlightSelection(false);
		}

		if(!fromScroll && scrollSelection != null) {
			foreach(SetMenuItem menuItem in menuItems) {
				if(menuItem.item == scrollSelection) {
					Selected = menuItem;
					if(Enabled && highlightSelection){
						HighlightSelection(false);
					}
					break;
				}
			}
			scrollSelection = null;
		}
	}

	private void AddMenuItem(GameObject go, bool inRegion) {
		SetMenuItem menuItem = new SetMenuItem();
		menuItem.item = go;

		CursorCollider cursor = go.GetComponent<CursorCollider>();
		if(cursor == null) {
			BoxCollider2D box = go.GetComponent<BoxCollider2D>();
			if(box == null){
				box = go.AddComponent<BoxCollider2D>();
			}
			cursor = go.AddComponent<CursorCollider>();
			cursor.Colliders.Add(box);
		}

		//Clicked on release: the interaction menu opened by the click must not take the release as a tap outside it
		cursor.triggerOnRelease = true;
		if(inRegion){
			cursor.activeRegion = activeRegion;
		}

		cursor.OnMouseEnter = delegate(GameObject enteredObject) {
			if(!Enabled && !HasEnabledLink()){
				return;
			}
			if(!Enabled){
				MenuManager.PushMenuNextFrame(this);
			}

			dpad = false;

			foreach(SetMenuItem entry in menuItems) {
				if(entry.item == enteredObject) {
					// only jump to an object if it is the top object
					if(Selected != null && Selected.item != null && Selected != entry) {
						if(Selected.item.transform.position.z < entry.item.transform.position.z
						&& Selected.item.GetComponent<CursorCollider>().HasMouseOver()) {
							break;
						}
					}

					Selected = entry;
					HighlightSelection(true);
					break;
				}
			}
		};

		cursor.OnMouseExit = delegate(GameObject exitedObject) {
			if(Selected == null){
				return;
			}

			Selected.triggered = false;
			dpad = false;

			// only do this if we're actually exiting our option
			if(Selected.item != exitedObject || (!Enabled && !HasEnabledLink())){
				return;
			}

			Selected = null;
			HighlightSelection(true);

			//Check for other hotspots we're hovering over
			Selected = ItemUnderCursor(null);

			if(Selected != null){
				HighlightSelection(true);
			}
			else if(rollover){
				SetRollover(string.Empty);
			}
		};

		cursor.OnMouseClick = delegate(GameObject clickedObject) {
			if(Selected == null || Selected.item == null || clickedObject != Selected.item){
				return;
			}
			if(!Enabled && !HasEnabledLink()){
				return;
			}

			if(!Selected.triggered || (!DialogManager.getInstance().dialogTypewriter.typing && DialogManager.getInstance().dialogTypewriter.Text.Trim().Length == 0)) {
				TriggerSelected();
				if(DialogManager.getInstance().dialogTypewriter != null){
					DialogManager.getInstance().dialogTypewriter.ignoreNextSet = false;
				}
			}
		};

		menuItems.Add(menuItem);
	}

	//The hotspot under the cursor nearest the top, else the fallback
	private SetMenuItem ItemUnderCursor(SetMenuItem fallback) {
		float closestZ = float.MaxValue;
		foreach(SetMenuItem entry in menuItems) {
			if(entry.item.GetComponent<CursorCollider>() && entry.item.GetComponent<CursorCollider>().HasMouseOver()) {
				if(closestZ > entry.item.transform.localPosition.z) {
					// only highlight the thing nearest the top
					closestZ = entry.item.transform.localPosition.z;
					fallback = entry;
				}
			}
		}
		return fallback;
	}

	//The nearest item each way, then the hotspot's own links
	private void LinkNeighbors(SetMenuItem menuItem) {
		float bestLeft = float.MaxValue;
		float bestRight = float.MaxValue;
		float bestUp = float.MaxValue;
		float bestDown = float.MaxValue;

		Vector3 posA = ItemPosition(menuItem.item);

		foreach(SetMenuItem otherMenuItem in menuItems) {
			if(otherMenuItem == menuItem){
				continue;
			}

			Vector3 posB = ItemPosition(otherMenuItem.item);

			float xDistance = posB.x - posA.x;
			float yDistance = posB.y - posA.y;
			float distance = xDistance * xDistance + yDistance * yDistance;

			if(Mathf.Abs(xDistance) >= Mathf.Abs(yDistance)) {
				if(xDistance > 0 && distance < bestRight) {
					bestRight = distance;
					menuItem.right = otherMenuItem;
				}
				if(xDistance < 0 && distance < bestLeft) {
					bestLeft = distance;
					menuItem.left = otherMenuItem;
				}
			}
			if(Mathf.Abs(yDistance) >= Mathf.Abs(xDistance)) {
				if(yDistance > 0 && distance < bestUp) {
					bestUp = distance;
					menuItem.up = otherMenuItem;
				}
				if(yDistance < 0 && distance < bestDown) {
					bestDown = distance;
					menuItem.down = otherMenuItem;
				}
			}
		}

		SetTag setTag = menuItem.item.GetComponent<SetTag>();

		menuItem.up = ManualLink(setTag.manualMenu.up, setTag.manualMenu.noLinkIfBlank, menuItem.up);
		menuItem.down = ManualLink(setTag.manualMenu.down, setTag.manualMenu.noLinkIfBlank, menuItem.down);
		menuItem.left = ManualLink(setTag.manualMenu.left, setTag.manualMenu.noLinkIfBlank, menuItem.left);
		menuItem.right = ManualLink(setTag.manualMenu.right, setTag.manualMenu.noLinkIfBlank, menuItem.right);

		if(setTag.manualMenu.linkNavigationIfBlank) {
			if(menuItem.right == null && setTag.manualMenu.right.Length > 0)
				menuItem.right = MenuItemFromTag(SceneManager.Instance.guiObjects.navigation.right);
			if(menuItem.left == null && setTag.manualMenu.left.Length > 0)
				menuItem.left = MenuItemFromTag(SceneManager.Instance.guiObjects.navigation.left);
			if(menuItem.up == null && setTag.manualMenu.up.Length > 0)
				menuItem.up = MenuItemFromTag(SceneManager.Instance.guiObjects.navigation.up);
			if(menuItem.down == null && setTag.manualMenu.down.Length > 0)
				menuItem.down = MenuItemFromTag(SceneManager.Instance.guiObjects.navigation.down);
		}
	}

	//The first of the hotspot's links in the menu, else none (noLinkIfBlank) or the nearest
	private SetMenuItem ManualLink(SetTag[] links, bool noLinkIfBlank, SetMenuItem nearest) {
		foreach(SetTag link in links) {
			SetMenuItem linkItem = MenuItemFromTag(link);
			if(linkItem != null){
				return linkItem;
			}
			if(noLinkIfBlank){
				nearest = null;
			}
		}
		return nearest;
	}

	private Vector3 ItemPosition(GameObject go) {
		if(go.GetComponent<Renderer>() != null){
			return go.GetComponent<Renderer>().bounds.center;
		}
		return go.transform.position;
	}

	protected SetMenuItem MenuItemFromTag(SetTag tag) {
		if(tag == null){
			return null;
		}
		foreach(SetMenuItem menuItem in menuItems) {
			if(menuItem.item == tag.gameObject){
				return menuItem;
			}
		}
		return null;
	}

	public bool InActiveRegion(GameObject go) {
		if(activeRegion == null){
			return true;
		}
		return activeRegion.OverlapPoint(ItemPosition(go));
	}

	public bool ContainsMenu(Menu menu) {
		if(linkages == null){
			return false;
		}
		foreach(MenuLink link in linkages) {
			if(link.menu == menu){
				return true;
			}
		}
		return false;
	}

	//A linked menu hands the input back; false stays there
	public virtual bool ReturnFromMenu(Menu menu, InputFlag inputDir) {
		//Back never leads into the set
		if(inputDir == InputFlag.BACK || inputDir == InputFlag.BACK_NO_KB){
			return false;
		}

		if(inputDir == InputFlag.LEFT || inputDir == InputFlag.RIGHT) {
			if(menuItems.Count == 0){
				return false;
			}
			//Come in on the side of the menu we came from
			dpad = true;
			Selected = menuItems[inputDir == InputFlag.LEFT ? menuItems.Count - 1 : 0];
		}

		return true;
	}

	public override void OnPush() {
		pushFrame = Time.frameCount;
		if(!dpad && !InputManager.Instance.dpad){
			Selected = ItemUnderCursor(selected);
		}

		if(selected != null && selected.item != null && highlightSelection){
			HighlightSelection(false);
		}
	}

	public override void HandleInput(InputEvent inputEvent) {
		//A menu popped back to during this frame's input must not take the same input again
		if(!Enabled || Time.frameCount == pushFrame){
			return;
		}

		if(useInteractionMenu) {
			//Back goes to the side menu
			if(inputEvent.HasFlag(InputFlag.BACK) || inputEvent.HasFlag(InputFlag.BACK_NO_KB)) {
				if(CheckMenuLinks(new InputEvent((int)(SceneManager.Instance.flipGUI ? InputFlag.RIGHT : InputFlag.LEFT)))) {
					Selected = null;
					HighlightSelection(false);
				}
				return;
			}

			//The triggers scroll the set
			if(inputEvent.HasFlag(InputFlag.RIGHT_TRIGGER_HOLD) || inputEvent.HasFlag(InputFlag.LEFT_TRIGGER_HOLD)) {
				SceneManager.Instance.CheckNavigationForInput(inputEvent);
				return;
			}
		}

		// Store the old selection so we can reselect it if we need to
		SetMenuItem oldSelection = Selected;

		if(Selected != null) {
			if(inputEvent.HasFlag(InputFlag.SELECT)) {
				dpad = true;
				TriggerSelected();
			}
			if(inputEvent.HasFlag(InputFlag.LEFT)) {
				Selected = Selected.left;
				dpad = true;
			}
			if(inputEvent.HasFlag(InputFlag.RIGHT)) {
				Selected = Selected.right;
				dpad = true;
			}
			if(inputEvent.HasFlag(InputFlag.UP)) {
				Selected = Selected.up;
				dpad = true;
			}
			if(inputEvent.HasFlag(InputFlag.DOWN)) {
				Selected = Selected.down;
				dpad = true;
			}
		}
		else if(menuItems.Count > 0 && InputManager.Instance.dpad){
			Selected = menuItems[SceneManager.Instance.flipGUI ? menuItems.Count - 1 : 0];
		}

		if(Selected == null) {
			HighlightSelection(false);
			if(CheckMenuLinks(inputEvent)){
				return;
			}

			// Nothing in that direction and no menu either: keep the old selection
			if(oldSelection == null) {
				if(menuItems.Count == 0){
					return;
				}
				oldSelection = menuItems[SceneManager.Instance.flipGUI ? menuItems.Count - 1 : 0];
			}
			Selected = oldSelection;
			HighlightSelection(false);
		}
		else if(Selected != oldSelection) {
			Selected.triggered = false;
			HighlightSelection(true);
		}
	}

	//Outlines the selection, runs its highlight scripts and prints its name
	protected virtual void HighlightSelection(bool playSound) {
		foreach(SpriteHighlight highlight in highlights){
			highlight.Clear();
		}
		highlights.Clear();

		if(lastSelected != null && lastSelected != selected && lastSelected.item != null) {
			SetTag lastTag = lastSelected.item.GetComponent<SetTag>();
			if(lastTag != null && !string.IsNullOrEmpty(lastTag.unhighlightScript)){
				lastTag.Trigger("unhighlight");
			}
		}

		if(selected != null && selected.item != null) {
			if(playSound && !string.IsNullOrEmpty(toggleSound)){
				AudioManager.Instance.PlaySound(toggleSound);
			}

			SetTag setTag = selected.item.GetComponent<SetTag>();

			HighlightSprites(selected.item, setTag == null || !setTag.noChildHighlights);

			if(setTag != null) {
				if(selected != lastSelected && !string.IsNullOrEmpty(setTag.highlightScript)){
					setTag.Trigger("highlight");
				}
				if(rollover || showInfo){
					SetRollover(setTag.descriptiveName == string.Empty ? selected.item.name : setTag.descriptiveName);
				}
			}
		}

		lastSelected = selected;
	}

	//Children that are hotspots of their own are left out
	private void HighlightSprites(GameObject go, bool children) {
		SpriteHighlight spriteHighlight = go.GetComponent<SpriteHighlight>();
		RagePixelSprite sprite = go.GetComponent<RagePixelSprite>();
		if(spriteHighlight != null && sprite != null) {
			spriteHighlight.Highlight(sprite, highlightColor);
			highlights.Add(spriteHighlight);
		}

		if(!children){
			return;
		}

		foreach(Transform child in go.transform) {
			if(child.gameObject.activeInHierarchy && !child.name.Contains("__Highlight") && child.GetComponent<SetTag>() == null){
				HighlightSprites(child.gameObject, true);
			}
		}
	}

	protected virtual void SetRollover(string item) {
		if(item.StartsWith("<$")) {
			item = Memory.GetString(item.Replace("<", string.Empty).Replace(">", string.Empty).Trim());
			item = item.Replace("\"", string.Empty);
		}

		if(DialogManager.getInstance().dialogTypewriter != null && DialogManager.getInstance().dialogTypewriter.CanDisplayRollover()){
			DialogManager.getInstance().PrintText("<color=128,128,128><cap>" + item + "</color>", true, true);
		}
	}

	//The menu's action, else the interaction menu, else the first interaction
	protected virtual void TriggerSelected() {
		if(selected == null || selected.item == null){
			return;
		}

		SetTag setTag = selected.item.GetComponent<SetTag>();
		if(setTag == null){
			return;
		}

		selected.triggered = true;

		if(!string.IsNullOrEmpty(confirmSound)){
			AudioManager.Instance.PlaySound(confirmSound);
		}

		if(setTag.overrideTrigger != null || currentTag != string.Empty) {
			TriggerTag(setTag, currentTag);
			return;
		}

		if(useInteractionMenu && HasInteraction(setTag)) {
			OpenInteractionMenu(setTag, selected);
			return;
		}

		foreach(string interaction in interactions) {
			if(setTag.ActionList.ContainsKey(interaction)) {
				TriggerTag(setTag, interaction);
				return;
			}
		}
	}

	private void TriggerTag(SetTag setTag, string tag) {
		setTag.TriggerClip(tag);
		setTag.Trigger(tag);
	}

	private bool HasInteraction(SetTag setTag) {
		foreach(string interaction in interactions) {
			if(setTag.ActionList.ContainsKey(interaction)){
				return true;
			}
			if(interaction == "item") {
				foreach(string action in setTag.ActionList.Keys) {
					if(InventoryMenu.HasInventoryForAction(action)){
						return true;
					}
				}
			}
		}
		return false;
	}

	//"item" goes on to the items the hotspot takes
	private void OpenInteractionMenu(SetTag setTag, SetMenuItem menuItem) {
		InteractionMenu interactionMenu = SceneManager.Instance.guiObjects.interactionMenu;

		interactionMenu.activeRegion = activeRegion;

		interactionMenu.onSelect = delegate(string interaction) {
			interactionMenu.Complete();

			if(interaction != "item") {
				TriggerTag(setTag, interaction);
				return;
			}

			InventoryMenu inventoryMenu = SceneManager.Instance.inventoryMenu;
			SceneManager.Instance.LoadInventoryWithSetTag(setTag);

			inventoryMenu.onSelect = delegate(string action) {
				inventoryMenu.onExited = null;
				MenuManager.PopMenuIf(inventoryMenu);
				inventoryMenu.Complete();
				TriggerTag(setTag, action);
			};
			inventoryMenu.onExited = delegate() {
				inventoryMenu.onSelect = null;
				MenuManager.PopMenuIf(inventoryMenu);
				inventoryMenu.Complete();
				menuItem.triggered = false;
			};
		};

		interactionMenu.onExited = delegate() {
			interactionMenu.Complete();
			menuItem.triggered = false;
		};

		interactionMenu.Launch(setTag, interactions, dpad);
	}
}
