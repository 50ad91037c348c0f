/*
 * Shows a pop-up verb menu beside a SetTag target, with one icon for each tag the target responds
 * to. Launch places the widget at the pointer or at the target's CursorCollider centre and keeps
 * it inside activeRegion. It then turns on the matching sprites, wires their CursorCollider
 * callbacks, builds d-pad links between them and pushes the menu. Highlighting switches icons
 * between static and active animations and prints a rollover line. Choosing an icon reports its
 * tag through onSelect, and tapping away or pressing back calls onExited. Complete disables the
 * icon colliders, empties menuItems and pops the menu.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class InteractionMenu : SetMenu {
	public SetTag targetObject;
	bool takeInput = true;
	/// <summary>
	/// Indexed by each tag's position in the array passed to Launch, so it needs at least as many
	/// entries as any tags array it is given.
	/// </summary>
	public List<GameObject> interactionSprites = new List<GameObject> {};
	public List<TagIcon> tagIcons = new List<TagIcon> {};
	/// <summary>
	/// Filled from tagIcons in Awake; a repeated tag value makes Dictionary.Add throw there.
	/// </summary>
	public Dictionary<string, TagIcon> tagDictionary = new Dictionary<string, TagIcon>();
	
	/// <summary>
	/// Rebuilt on every Launch; maps each visible icon sprite to its TagIcon for animation names
	/// and for the tag reported by TriggerSelected.
	/// </summary>
	public Dictionary<GameObject, TagIcon> tagIconForObject = new Dictionary<GameObject, TagIcon>();
	
	/// <summary>
	/// True while the pointer rests on an icon; HandleInput uses it to tell a tap on an icon from a
	/// tap outside, which closes the menu.
	/// </summary>
	public bool mouseOverItem;
	
	public Action<string> onSelect;
	public Action onExited;
	
	[Serializable]
	public class TagIcon {
		public string tag;
		public string staticAnim;
		public string activeAnim;
		public Vector2 colliderSize;
	}
	
	/// <summary>
	/// Starts hidden until Launch. The four default verbs added here are what HighlightSelection
	/// falls back to when the target has no RolloverText entry for a tag.
	/// </summary>
	public override void Awake() {
		gameObject.SetActive(false);
		foreach(TagIcon tg in tagIcons) {
			tagDictionary.Add(tg.tag, tg);
		}
		base.Awake();
		
		tagStrings.Add("look", "Look at");
		tagStrings.Add("use", "Use");
		tagStrings.Add("talk", "Talk to");
		tagStrings.Add("item", "Use an item on");
	}
	
	/// <summary>
	/// _dpad picks both the placement rule and whether the first item is highlighted straight away.
	/// </summary>
	public void Launch(SetTag _target, string[] tags, bool _dpad = false) {
		dpad = _dpad;
		mouseOverItem = false;
		menuItems.Clear();
		menuItems = new List<SetMenu.SetMenuItem>();
		gameObject.SetActive(true);
		
		targetObject = _target;
		
		if (!dpad) {
			// Mouse mode: the pointer's world position plus the target's
			// interactionMenuMouseOffset, cast to int, which truncates toward zero (12.7 becomes
			// 12, -3.4 becomes -3).
			Vector3 centerOfWidget = Camera.main.ScreenToWorldPoint((InputManager.Instance.MouseInputPosition + new Vector3(InputManager.Instance.virtualMousePosition.y, InputManager.Instance.virtualMousePosition.x)));
			transform.position = new Vector3((int)(centerOfWidget.x + targetObject.interactionMenuMouseOffset.x), (int)(centerOfWidget.y + targetObject.interactionMenuMouseOffset.y), transform.position.z);
		}
		else {
			Vector3 centerOfWidget = targetObject.GetComponent<CursorCollider>().center;
			transform.position = new Vector3((int)(centerOfWidget.x + _target.interactionMenuOffset.x), (int)(centerOfWidget.y + _target.interactionMenuOffset.y), transform.position.z);
		}
		
		// Keeps the widget at least 30 units inside the left and right edges and 24 inside the
		// bottom and top, measured from the region's position. For a region 200 wide, d.x = 10
		// gives ox = 20, and d.x = 185 gives ox = 170 - 185 = -15. If the region is narrower than
		// 60, the right-edge rule runs second and wins.
		if(activeRegion != null) {
			Vector3 d = transform.position - activeRegion.transform.position;
			float ox = 0f;
			float oy = 0f;
			
			if(d.x < 30f) {	
				ox = 30f - d.x;
			}
			if(d.x > activeRegion.size.x - 30) {
				ox = activeRegion.size.x - 30 - d.x;
			}
			if(d.y < 24f) {	
				oy = 24f - d.y;
			}
			if(d.y > activeRegion.size.y - 24f) {
				oy = activeRegion.size.y - 24 - d.y;
			}
			
			transform.position += new Vector3(ox, oy, 0f);
		}
		
		// Re-snaps after the clamp shift, which can add fractional offsets.
		transform.localPosition = Utils.SnapToInt(transform.localPosition);
		
		// Hides every icon first so icons for tags the target lacks stay hidden.
		foreach(GameObject go in interactionSprites) {
			go.SetActive(false);
		}
		
		tagIconForObject.Clear();
		// The sprite slot follows the tag's index, not the count of icons shown, so icons keep
		// fixed places. With tags {look, use, talk} and only talk available, interactionSprites[2]
		// is the one shown.
		for(int idx = 0; idx < tags.Length; ++idx) {
			string tag = tags[idx];
			bool hasTag = _target.ActionList.ContainsKey(tag);
			
			// The item icon appears when any action key of the target has matching inventory, even
			// if "item" itself is not in ActionList.
			if(tag == "item") {
				foreach(string action in _target.ActionList.Keys) {
					if(InventoryMenu.HasInventoryForAction(action)) {
						hasTag = true;
						break;
					}
				}
			}
			if(hasTag) {
				GameObject currentGo = interactionSprites[idx];
				currentGo.SetActive(true);
				currentGo.GetComponent<Collider2D>().enabled = true;
				// Throws KeyNotFoundException if no TagIcon was configured for this tag.
				TagIcon tagIcon = tagDictionary[tag];
				
				currentGo.GetComponent<RagePixelSprite>().PlayNamedAnimation(tagIcon.staticAnim);
				
				SetMenuItem mi = new SetMenuItem();
				mi.item = currentGo;
				
				tagIconForObject.Add(mi.item, tagIcon);
				
				currentGo.GetComponent<BoxCollider2D>().size = tagIcon.colliderSize;
				CursorCollider col = currentGo.GetComponent<CursorCollider>();
				
				// The CursorCollider is added once and reused; the callbacks below are reassigned
				// on each Launch and replace those from the previous one.
				if(col == null) {
					col = currentGo.AddComponent<CursorCollider>();
					col.Colliders.Add(currentGo.GetComponent<BoxCollider2D>());
				}
				
				col.triggerOnRelease = true;
				
				// When icons overlap, entering a new icon leaves the selection alone if the
				// current one has the smaller z and is still under the pointer, so the lower-z
				// icon wins.
				col.OnMouseEnter = (GameObject enteredObject) => {
					if(Enabled) {
						foreach(SetMenuItem item in menuItems) {
							if (item.item == enteredObject) {
								if(selected != null && item != null) {
									if(selected.item.transform.position.z < item.item.transform.position.z) {
										if(selected.item.GetComponent<CursorCollider>().HasMouseOver()) {
											break;
										}
									}
								}
								
								selected = item;
								mouseOverItem = true;
								
								HighlightSelection(true);
								break;
							}
						}
					}
				};
				// Leaving the selected icon resets its animation and clears highlights. It then
				// reselects, among icons still under the pointer, the one with the smallest local
				// z.
				col.OnMouseExit = (GameObject exitedObject) => {
					if(selected != null) {
						selected.triggered = false;
						if(selected.item == exitedObject) {
							if(Enabled) {
								selected.item.GetComponent<RagePixelSprite>().PlayNamedAnimation(tagIconForObject[selected.item].staticAnim);
								selected = null;
								mouseOverItem = false;
								foreach(SpriteHighlight spriteHighlight in highlights) {
									spriteHighlight.Clear();
								}
								// Starting at float.MaxValue lets the first hovered icon always be
								// taken.
								float z = float.MaxValue;
								foreach(SetMenuItem item in menuItems) {
									if(item.item.GetComponent<CursorCollider>() && item.item.GetComponent<CursorCollider>().HasMouseOver()) {
										if(z > item.item.transform.localPosition.z) {
											z = item.item.transform.localPosition.z;
											selected = item;
											mouseOverItem = true;
										}
									}
								}
								
								if(selected != null) {
									HighlightSelection(true);
								}
							}
						}
					}
				};
				// Fires only for the selected icon, and only if it has not fired yet or the dialog
				// typewriter has finished and shows no text; this stops repeat clicks while a
				// response is being shown.
				col.OnMouseClick = (GameObject clickedObject) => {
					if(selected != null) {
						if(clickedObject == selected.item) {
							if(Enabled) {
								if(!selected.triggered || (!DialogManager.getInstance().dialogTypewriter.typing && DialogManager.getInstance().dialogTypewriter.Text.Trim().Length == 0)) {
									TriggerSelected();
									if(DialogManager.getInstance().dialogTypewriter != null) {
										DialogManager.getInstance().dialogTypewriter.ignoreNextSet = false;
									}
								}
							}
						}
					}
				};
				
				menuItems.Add(mi);
			}
		}
		
		// For each menu item, establish links
		foreach(SetMenuItem item in menuItems) {
			// Each icon sprite needs a SetTag with manualMenu lists. In each direction the first
			// candidate that maps to a current item becomes the link. With noLinkIfBlank,
			// candidates that map to nothing set the link to null and the search goes on, so the
			// result is the first match or null.
			SetTag itemTag = item.item.GetComponent<SetTag>();
			
			foreach(SetTag check in itemTag.manualMenu.up) {
				if(MenuItemFromTag(check) != null || (itemTag.manualMenu.noLinkIfBlank)) {
					SetMenuItem setMenuItem = MenuItemFromTag(check);
					if(setMenuItem != null || (itemTag.manualMenu.noLinkIfBlank)) {
						item.up = setMenuItem;
						if(setMenuItem != null) {
							break;
						}
					}
				}
			}
			
			foreach(SetTag check in itemTag.manualMenu.down) {
				if(MenuItemFromTag(check) != null || (itemTag.manualMenu.noLinkIfBlank)) {
					SetMenuItem setMenuItem = MenuItemFromTag(check);
					if(setMenuItem != null || (itemTag.manualMenu.noLinkIfBlank)) {
						item.down = setMenuItem;
						if(setMenuItem != null) {
							break;
						}
					}
				}
			}
			
			foreach(SetTag check in itemTag.manualMenu.left) {
				if(MenuItemFromTag(check) != null || (itemTag.manualMenu.noLinkIfBlank)) {
					SetMenuItem setMenuItem = MenuItemFromTag(check);
					if(setMenuItem != null || (itemTag.manualMenu.noLinkIfBlank)) {
						item.left = setMenuItem;
						if(setMenuItem != null) {
							break;
						}
					}
				}
			}
			
			foreach(SetTag check in itemTag.manualMenu.right) {
				if(MenuItemFromTag(check) != null || (itemTag.manualMenu.noLinkIfBlank)) {
					SetMenuItem setMenuItem = MenuItemFromTag(check);
					if(setMenuItem != null || (itemTag.manualMenu.noLinkIfBlank)) {
						item.right = setMenuItem;
						if(setMenuItem != null) {
							break;
						}
					}
				}
			}
			
			// Debug summary of the four links, with a space where a link is missing.
			item.neighbors = "U: " + (item.up == null ? " " : item.up.item.name) + ", D: " + (item.down == null ? " " : item.down.item.name) + ", L: " + (item.left == null ? " " : item.left.item.name) + ", R: " + (item.right == null ? " " : item.right.item.name) + ", ";
		}
		
		// With no icons the method returns before pushing, so the object stays active but is not
		// on the menu stack.
		if(menuItems.Count == 0) {
			return;
		}
		
		// In mouse mode the first item is selected but not highlighted, so nothing lights up until
		// hover.
		Selected = menuItems[0];
		if(dpad) {
			HighlightSelection(true);
		}
		
		MenuManager.PushMenuNextFrame(this);
		
		InputManager.SetInputBlocked(false);
	}
	
	/// <summary>
	/// Reports the tag key such as "talk", not the displayed verb.
	/// </summary>
	protected override void TriggerSelected() {
		if(onSelect != null) {
			onSelect(tagIconForObject[selected.item].tag);
		}
	}
	
	/// <summary>
	/// Adds TAP to the base flags so taps outside the icons reach HandleInput.
	/// </summary>
	public override int GetInputFlags() {
		return (int)InputFlag.TAP | base.GetInputFlags();
	}
	
	public override void HandleInput(InputEvent inputEvent) {
		if(Enabled && takeInput) {
			// && binds tighter than ||. The menu exits on a tap, release or drag end that is
			// neither over an icon nor a SELECT, or on either back flag. The base class still gets
			// the event afterwards.
			if((inputEvent.HasFlag(InputFlag.TAP) || inputEvent.HasFlag(InputFlag.RELEASE) || inputEvent.HasFlag(InputFlag.DRAG_END)) && (!mouseOverItem && !inputEvent.HasFlag(InputFlag.SELECT)) || inputEvent.HasFlag(InputFlag.BACK) || inputEvent.HasFlag(InputFlag.BACK_NO_KB)) {
				onExited();
			}
			
			base.HandleInput(inputEvent);
		}
	}
	
	/// <summary>
	/// Grey, capitalised rollover text, printed only when the typewriter allows a rollover.
	/// </summary>
	protected override void SetRollover(string item) {
		if(DialogManager.getInstance().dialogTypewriter.CanDisplayRollover()) {
			DialogManager.getInstance().PrintText("<color=128,128,128><cap>" + item + "</color>", true, true);
		}
	}
	
	public override void OnPush() {
		base.OnPush();
	}
	
	/// <summary>
	/// Returns the previous icon to its static animation and plays the active one on the new icon.
	/// The rollover is "verb name": the target's RolloverText overrides tagStrings, and
	/// descriptiveName overrides the object name, giving for example "Talk to" followed by the
	/// target's name.
	/// </summary>
	protected override void HighlightSelection(bool playSound) {		
		if(lastSelected != null && lastSelected.item != null && tagIconForObject.ContainsKey(lastSelected.item)) {
			lastSelected.item.GetComponent<RagePixelSprite>().PlayNamedAnimation(tagIconForObject[lastSelected.item].staticAnim);
		}
		
		if(selected != null && tagIconForObject.ContainsKey(selected.item)) {
			selected.item.GetComponent<RagePixelSprite>().PlayNamedAnimation(tagIconForObject[selected.item].activeAnim);
			
			string verb = string.Empty;
			string key = tagIconForObject[selected.item].tag;
			
			if(targetObject.RolloverText.ContainsKey(key)) {
				verb = targetObject.RolloverText[key];
			}
			else {
				verb = tagStrings[key];
			}
			
			SetRollover(verb + " " + (targetObject.descriptiveName != string.Empty ? targetObject.descriptiveName : targetObject.gameObject.name));
		}
		
		// Stored before the base call so the next highlight can reset this icon.
		lastSelected = selected;
		base.HighlightSelection(playSound);
	}
	
	/// <summary>
	/// Colliders are disabled so hidden icons can no longer raise enter, exit or click callbacks.
	/// </summary>
	public void Complete() {
		foreach(GameObject go in interactionSprites) {
			go.GetComponent<Collider2D>().enabled = false;
		}
		
		menuItems.Clear();
		
		MenuManager.PopMenuIf(this);
		
		gameObject.SetActive(false);
	}
}
