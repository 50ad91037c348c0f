/*
 * Builds and drives a selectable map of sets. BuildMap gathers the scene objects registered for
 * the "map" action and wraps each in a SetMenuItem with mouse callbacks. It marks goal and jewel
 * locations from Memory, places character markers, links d-pad neighbours, selects the current set
 * and pushes the menu. Mouse and pad input both move Selected, and selection works in two steps:
 * TriggerSelected first highlights an item (setting triggered and loading a preview through
 * SelectMarker), and only a second trigger on the same item calls the base confirm. previewItem
 * keeps the highlighted item so that ResetPreviewWindow can restore its label after hovers end.
 */
using UnityEngine;
using System.Collections.Generic;

public class MapMenu : SetMenu {
	public RagePixelText mapLabel = null;
	public GameObject mapDisplayRoot = null;
	public GameObject goalMarkerParent = null;
	public GameObject characterMarkerParent = null;
	public GameObject goMarker = null;

	public Vector2 goMarkerOffset = new Vector2(32, 28);

	/// <summary>
	/// Keyed by each MapMarker's set name; rebuilt by BuildMap and used to find the current set and
	/// the character locations.
	/// </summary>
	[HideInInspector]
	public Dictionary<string, SetMenuItem> locationDict = new Dictionary<string, SetMenuItem>();

	List<GameObject> goalMarkers = new List<GameObject>();
	List<CharacterMapMarker> characterMarkers = new List<CharacterMapMarker>();

	public Vector2 goalMarkerOffset = new Vector2(-3, 9);
	public Vector2 characterMarkerOffset = new Vector2(2, 9);

	public string jewelStatic;
	public string jewelAnimate;
	public string goalStatic;
	public string goalAnimate;

	public RagePixelSprite previewSnow;

	/// <summary>
	/// The item whose preview is loaded. Hovering changes Selected but not this field, so
	/// ResetPreviewWindow reverts the label to this item.
	/// </summary>
	SetMenuItem previewItem = null;

	/// <summary>
	/// fromStart picks the animated sprites over the static ones for jewels, goals and goal
	/// markers. With no map objects it returns before pushing the menu.
	/// </summary>
	public void BuildMap(bool fromStart = false) {
		currentTag = "map";

		menuItems.Clear();
		locationDict.Clear();
		List<GameObject> objects = SceneManager.Instance.GetObjectsForAction("map");
		if(objects.Count == 0) return;

		int goalIndex = 0;

		// This is dumb, but more than one thing refers to goalMarkers, so....
		goalMarkers.Clear();
		// Goal markers are hidden here and switched on one per goal location in build order, so
		// goalMarkerParent needs at least as many children as there are goals.
		foreach(Transform child in goalMarkerParent.transform)
			goalMarkers.Add(child.gameObject);
		foreach(GameObject marker in goalMarkers)
			marker.SetActive(false);

		// ...also more than one things refers to characterMArkers...
		characterMarkers.Clear();
		foreach(Transform child in characterMarkerParent.transform) {
			CharacterMapMarker marker = child.gameObject.GetComponent<CharacterMapMarker>();
			if(marker != null)
				characterMarkers.Add(marker);
		}

		// The collider pair is added only once, but the click callback is reassigned on every
		// build.
		CursorCollider goCursor = goMarker.GetComponent<CursorCollider>();
		if(goCursor == null) {
			BoxCollider2D goCollider = goMarker.AddComponent<BoxCollider2D>();
			goCursor = goMarker.AddComponent<CursorCollider>();
			goCursor.Colliders.Add(goCollider);
		}

		// Clicking go reselects lastSelected and marks it triggered, so TriggerSelected skips the
		// highlight step and confirms through the base class.
		goCursor.OnMouseClick = clickedObjct => {
			selected = lastSelected;
			selected.triggered = true;
			TriggerSelected();
		};

		// Okay this is super dirty, but GetComponent hasn't actually been called at this point
		// so we've gotta do that manually before things can break. 
		foreach(GameObject go in objects) {
			if(go == null) continue;

			if(!InActiveRegion(go)) continue;

			SetMenuItem smi = new SetMenuItem();
			smi.item = go;
			// Colliders persist across rebuilds; the three callbacks below are overwritten on each
			// build.
			CursorCollider cc = go.GetComponent<CursorCollider>();
			if(cc == null) {
				BoxCollider2D col = go.AddComponent<BoxCollider2D>();
				cc = go.AddComponent<CursorCollider>();
				cc.Colliders.Add(col);
			}

			cc.activeRegion = activeRegion;

			cc.OnMouseEnter = enteredObject =>  {
				if((Enabled || HasEnabledLink()) == true) {
					foreach(SetMenuItem menuItem in menuItems) {
						if(menuItem.item == enteredObject) {
							if(Selected != null && menuItem != null) {
								// The entered item does not take over while the current selection
								// is still under the mouse and has the smaller z. For example,
								// Selected at z 1 and an entered item at z 3 leaves Selected
								// unchanged.
								if((Selected.item.transform.position.z < menuItem.item.transform.position.z) && Selected.item.GetComponent<CursorCollider>().HasMouseOver()) {
									break;
								}
							}

							Selected = menuItem;
							// Hovering a marker other than the previewed one only updates the
							// label and snow; the prefab preview stays until a highlight.
							if(Selected == previewItem) break;
							
							MapMarker hoveredMarker = Selected.item.GetComponent<MapMarker>();
							if(hoveredMarker != null) {
								SelectMarker(hoveredMarker);
							}

							break;
						}
					}
				}
			};

			// Leaving the selected item moves the selection to whichever item still under the
			// mouse has the lowest local z, or to null if there is none. The label then reverts to
			// the previewed item.
			cc.OnMouseExit = exitedObject =>  {
				if(Selected != null) {
					Selected.triggered = false;
					if(Selected.item == exitedObject) {
						if((Enabled || HasEnabledLink()) == true) {
							Selected = null;
							float bestZ = float.MaxValue;
							foreach(SetMenuItem menuItem in menuItems) {
								if(menuItem.item.GetComponent<CursorCollider>() && menuItem.item.GetComponent<CursorCollider>().HasMouseOver()) {
									if(bestZ > menuItem.item.transform.localPosition.z) {
										bestZ = menuItem.item.transform.localPosition.z;
										Selected = menuItem;
									}
								}
							}
						}
					}
				}

				ResetPreviewWindow();
			};

			// Clicks act only on the current selection and go through TriggerSelected, so the
			// first click on an untriggered item highlights it and the next click confirms it.
			cc.OnMouseClick = clickedObject =>  {
				if((Selected != null) && (Selected.item != null) && (clickedObject == Selected.item)) {
					if((Enabled || HasEnabledLink()) == true) {
						TriggerSelected();
					}
				}
			};

			MapMarker marker = smi.item.GetComponent<MapMarker>();
			if(marker != null) {
				// Set names must be unique, because Dictionary.Add throws on a repeated key.
				locationDict.Add(marker.set.name, smi);
				if(Memory.GetString("$"+marker.set.name+"_goal") == "true") {
					marker.isGoal = true;

					if(fromStart) {
						marker.GetComponent<RagePixelSprite>().PlayNamedAnimation(goalAnimate);
					}
					else {
						marker.GetComponent<RagePixelSprite>().PlayNamedAnimation(goalStatic);
					}

					goalMarkers[goalIndex].SetActive(true);
					// Parenting to the marker first applies the offset in the marker's local
					// space. Setting the parent back keeps that world position under
					// goalMarkerParent.
					goalMarkers[goalIndex].transform.parent = marker.transform;
					goalMarkers[goalIndex].transform.localPosition = new Vector3(goalMarkerOffset.x, goalMarkerOffset.y, 0);
					goalMarkers[goalIndex].transform.parent = goalMarkerParent.transform;

					if(marker != null) {
						// Records that this location is occupied, which blocks character placement
						// below.
						marker.marker = goalMarkers[goalIndex];
					}

					if(fromStart) {
						goalMarkers[goalIndex].GetComponent<RagePixelSprite>().PlayNamedAnimation("cycle");
					}

					goalIndex++;
				}
				else {
					marker.isGoal = false;

					if(fromStart) {
						marker.GetComponent<RagePixelSprite>().PlayNamedAnimation(jewelAnimate);
					}
					else {
						marker.GetComponent<RagePixelSprite>().PlayNamedAnimation(jewelStatic);
					}
				}
			}

			menuItems.Add(smi);
		}

		// To fix the distance check, we need to be sure that the item location has truly updated,
		// so we store it here temporarily.
		Memory.SetString("$turing_set", Memory.GetString("currentSet"), false);
		foreach(CharacterMapMarker marker in characterMarkers) {
			// Quotes are stripped so that a quoted stored location still matches a set name.
			string loc = Memory.GetString(marker.setVariable).Replace("\"", string.Empty);
			if(locationDict.ContainsKey(loc)) {

				// If it's occupying a space that doesn't have a goal marker and isn't
				// shunted down due to occupancy, then let's just put them there.
				MapMarker loca = locationDict[loc].item.GetComponent<MapMarker>();
				// Only a non-goal location with no marker takes a character, and the first
				// character claims it. A later character at the same location is neither moved nor
				// activated here.
				if(!loca.isGoal && loca.marker == null) {
					marker.transform.position = new Vector3(loca.transform.position.x+characterMarkerOffset.x,
															loca.transform.position.y+characterMarkerOffset.y,
															marker.transform.position.z);
					marker.gameObject.SetActive(true);
					loca.marker = marker.gameObject;
				}
			}
		}

		// Calculate neighbors for d-pad nav
		// WARNING: This currently can and does leave neighbors isolated at extremes
		//			of the menu choices, so if you try to move in that direction, nothing
		//			will happen.
		foreach(SetMenuItem menuItem in menuItems) {
			// MaxValue starts each search so that the first candidate in each direction wins.
			float bestLeft = float.MaxValue;
			float bestRight = float.MaxValue;
			float bestUp = float.MaxValue;
			float bestDown = float.MaxValue;

			// The renderer's bounds centre is used when there is one, otherwise the transform
			// position.
			Vector3 posA = menuItem.item.transform.position;
			if(menuItem.item.GetComponent<Renderer>() != null)
				posA = menuItem.item.GetComponent<Renderer>().bounds.center;

			foreach(SetMenuItem otherMenuItem in menuItems) {
				if((otherMenuItem == menuItem) || (otherMenuItem.item == menuItem.item)) continue;

				Vector3 posB = otherMenuItem.item.transform.position;
				if(otherMenuItem.item.GetComponent<Renderer>() != null)
					posB = otherMenuItem.item.GetComponent<Renderer>().bounds.center;

				float xDistance = posB.x - posA.x;
				float yDistance = posB.y - posA.y;

				// Near-diagonal pairs, whose |dx| and |dy| differ by less than 10, are candidates
				// both horizontally and vertically. With dx 30 and dy 25 the difference is 5, so
				// the other item can become both right and up.
				bool aProximate = (Mathf.Abs(Mathf.Abs(xDistance)-Mathf.Abs(yDistance)) < 10);

				bool aHorizontal = Mathf.Abs(xDistance) > Mathf.Abs(yDistance);
				bool aVertical = Mathf.Abs(xDistance) < Mathf.Abs(yDistance);

				// The nearest along the axis wins; positive dx goes to right, and zero or negative
				// dx goes to left.
				if(aHorizontal || aProximate) {
					if(xDistance > 0) {
						if(xDistance < bestRight) {
							bestRight = xDistance;
							menuItem.right = otherMenuItem;
						}
					}
					else {
						if(-xDistance < bestLeft) {
							bestLeft = -xDistance;
							menuItem.left = otherMenuItem;
						}
					}
				}
				
				if(aVertical || aProximate) {
					// Positive dy, which is higher on screen, becomes the up link.
					if(yDistance > 0) {
						if(yDistance < bestDown) {
							bestDown = yDistance;
							menuItem.up = otherMenuItem;
						}
					}
					else {
						if(-yDistance < bestUp) {
							bestUp = -yDistance;
							menuItem.down = otherMenuItem;
						}
					}
				}
			}

			// Every map item is expected to carry a SetTag, which is dereferenced below.
			SetTag setTag = menuItem.item.GetComponent<SetTag>();

			// Go through each possible link and store it if noLinkIfBlank
			// isn't true and a menu item was found OR if a link was found
			// (in which case we break).

			foreach(SetTag link in setTag.manualMenu.up) {
				// The first tag that resolves to a menu item overrides the computed link. Without
				// noLinkIfBlank, unresolved tags are skipped and the computed link stays; with it,
				// each unresolved tag clears the link, so if none resolve, the direction has no
				// neighbour.
				if(MenuItemFromTag(link) != null || setTag.manualMenu.noLinkIfBlank) {
					SetMenu.SetMenuItem linkItem = MenuItemFromTag(link);
					if(linkItem != null || setTag.manualMenu.noLinkIfBlank) {
						menuItem.up = linkItem;
						if(linkItem != null) break;
					}
				}
			}
			foreach(SetTag link in setTag.manualMenu.down) {
				if(MenuItemFromTag(link) != null || setTag.manualMenu.noLinkIfBlank) {
					SetMenu.SetMenuItem linkItem = MenuItemFromTag(link);
					if(linkItem != null || setTag.manualMenu.noLinkIfBlank) {
						menuItem.down = linkItem;
						if(linkItem != null) break;
					}
				}
			}
			foreach(SetTag link in setTag.manualMenu.left) {
				if(MenuItemFromTag(link) != null || setTag.manualMenu.noLinkIfBlank) {
					SetMenu.SetMenuItem linkItem = MenuItemFromTag(link);
					if(linkItem != null || setTag.manualMenu.noLinkIfBlank) {
						menuItem.left = linkItem;
						if(linkItem != null) break;
					}
				}
			}
			foreach(SetTag link in setTag.manualMenu.right) {
				if(MenuItemFromTag(link) != null || setTag.manualMenu.noLinkIfBlank) {
					SetMenu.SetMenuItem linkItem = MenuItemFromTag(link);
					if(linkItem != null || setTag.manualMenu.noLinkIfBlank) {
						menuItem.right = linkItem;
						if(linkItem != null) break;
					}
				}
			}

			// A text summary of the final links, with a blank where there is no link.
			menuItem.neighbors = "U: " + ((menuItem.up == null) ? " " : menuItem.up.item.name) + ", ";
			menuItem.neighbors += "D: " + ((menuItem.down == null) ? " " : menuItem.down.item.name) + ", ";
			menuItem.neighbors += "L: " + ((menuItem.left == null) ? " " : menuItem.left.item.name) + ", ";
			menuItem.neighbors += "R: " + ((menuItem.right == null) ? " " : menuItem.right.item.name) + ", ";
		}

		// Sorting happens after linking, so the d-pad links are unaffected; the x order drives
		// shoulder-button stepping.
		menuItems.Sort(delegate(SetMenuItem c1, SetMenuItem c2) { return(c1.item.transform.position.x.CompareTo(c2.item.transform.position.x)); });

		if(menuItems.Count == 0) return;

		// Starts on the current set when it is on the map. A selection left over from an earlier
		// build that is not in the new list is cleared; otherwise it is passed to TriggerSelected.
		string currentSet = Memory.GetString("currentSet");
		if(locationDict.ContainsKey(currentSet)) {
			Selected = locationDict[currentSet];
		}

		if(Selected != null) {
			if(!menuItems.Contains(Selected)) {
				Selected = null;
			}
			else {
				TriggerSelected();
			}
		}

		MenuManager.PushMenuNextFrame(this);
	}

	/// <summary>
	/// The position in the x-sorted list, or -1 when nothing is selected.
	/// </summary>
	int GetSelectedIndex() {
		if(selected != null) return menuItems.IndexOf(selected);
		else return -1;
	}

	public override void HandleInput(InputEvent inputEvent) {
		if(!Enabled) return;

		// On back we want to put the cursor on the current set.
		if(inputEvent.HasFlag(InputFlag.BACK) || inputEvent.HasFlag(InputFlag.BACK_NO_KB)) {
			// If the current set is on the map it becomes the selection. The first TriggerSelected
			// highlights it when it is untriggered, which sets triggered, so the second call
			// confirms it through the base class.
			string curset = Memory.GetString("currentSet");

			if(locationDict.ContainsKey(curset)) {
				Selected = locationDict[curset];
			}

			if(Selected != null && Selected.triggered == false) {
				TriggerSelected();
			}

			if(Selected != null) TriggerSelected();
		}

		// Kept so that a move that lands on null can be undone below.
		SetMenuItem oldSelection = Selected;

		if(Selected != null) {
			if(inputEvent.HasFlag(InputFlag.SELECT)) {
				TriggerSelected();
			}
			if(inputEvent.HasFlag(InputFlag.LEFT)) {
				Selected = Selected.left;
			}
			if(inputEvent.HasFlag(InputFlag.RIGHT)) {
				Selected = Selected.right;
			}
			if(inputEvent.HasFlag(InputFlag.UP)) {
				Selected = Selected.up;
			}
			if(inputEvent.HasFlag(InputFlag.DOWN)) {
				Selected = Selected.down;
			}
			if(inputEvent.HasFlag(InputFlag.LEFT_SHOULDER)) {
				// Shoulder buttons step through the x-sorted list; stepping past either end gives
				// null, which is then reverted.
				int selIndex = GetSelectedIndex();
				if(selIndex != -1) {
					--selIndex;
					if(selIndex >= 0) Selected = menuItems[selIndex];
					else Selected = null;
				}
				else Selected = null;
			}
			if(inputEvent.HasFlag(InputFlag.RIGHT_SHOULDER)) {
				int selIndex = GetSelectedIndex();
				if(selIndex != -1) {
					++selIndex;
					if(selIndex < menuItems.Count) Selected = menuItems[selIndex];
					else Selected = null;
				}
				else Selected = null;
			}
		}
		else if(menuItems.Count > 0) Selected = menuItems[0];

		// When no menu link takes the input and nothing was selected before, the first item is
		// highlighted; in every case a null result falls back to the previous selection.
		if(Selected == null) {
			if(CheckMenuLinks(inputEvent) == false && oldSelection == null) { 
				if(menuItems.Count == 0) return;
				
				oldSelection = menuItems[0];
				Selected = oldSelection;
				HighlightSelection();
			}
			
			Selected = oldSelection;
		}
		else if(Selected != oldSelection) {
			// Clearing triggered and then highlighting leaves the new item triggered, so the next
			// select confirms it.
			Selected.triggered = false;
			HighlightSelection();
		}
	}

	/// <summary>
	/// The first call on an untriggered item only highlights it; a call on a triggered item clears
	/// the flag and confirms through the base class.
	/// </summary>
	protected override void TriggerSelected() {
		if(Selected.triggered == false) {
			HighlightSelection();
		}
		else {
			Selected.triggered = false;
			base.TriggerSelected();
		}
	}

	/// <summary>
	/// Requires a non-null Selected. The previous preview children are destroyed before the new set
	/// prefab is loaded.
	/// </summary>
	protected override void HighlightSelection(bool playSound = true) {
		previewItem = Selected;
		goMarker.SetActive(false);

		Selected.triggered = true;
		
		MapMarker marker = Selected.item.GetComponent<MapMarker>();

		foreach(Transform child in mapDisplayRoot.transform)
			Destroy(child.gameObject);
		
		SelectMarker(marker, true);

		base.HighlightSelection(playSound);
	}

	void SelectMarker(MapMarker marker, bool loadPrefab = false) {
		if(marker != null) {
			mapLabel.SetText(marker.displayName);
			// Centres the label around x 55, truncated to a whole unit. A label 40 wide has
			// extents of 20, giving x = 35.
			mapLabel.transform.localPosition = new Vector3((int)(-mapLabel.GetComponent<Renderer>().bounds.extents.x)+55, 71, -1);
			previewSnow.gameObject.SetActive(true);
			previewSnow.PlayNamedAnimation("cycle");

			// When you hover over different levels, check to see... if it would have been
			// cleaner to make a little struct with all the stuff locations are, but at the
			// time of this writing I'm not heavily motivated to do that.

			// Also, even if you're not outside of a level, a map location's confirm function
			// could start an Actindelope or whatever, so prefabs should only be shown when it
			// would be safe to go to the level.
			if(loadPrefab) {
				GameObject prefab = GameObject.Instantiate(marker.set);
				prefab.transform.parent = mapDisplayRoot.transform;
				// The preview sits at the marker's displayOffset, shifted 40 units toward negative
				// z.
				prefab.transform.localPosition = marker.displayOffset - Vector3.forward*40;
				mapDisplayRoot.GetComponent<ClippingWidget>().ApplyClipping();
				
				
				if(marker.isGoal) {
					marker.GetComponent<RagePixelSprite>().PlayNamedAnimation(goalAnimate);
				}
				else {
					marker.GetComponent<RagePixelSprite>().PlayNamedAnimation(jewelAnimate);
				}

				SceneManager.Instance.BuildSetLists(gameObject, true);
				// The go marker is placed at goMarkerOffset from the marker and keeps its own z.
				goMarker.transform.position = new Vector3(marker.transform.position.x+goMarkerOffset.x,
															marker.transform.position.y+goMarkerOffset.y,
															goMarker.transform.position.z);
				goMarker.SetActive(true);

				// After half a second the snow is hidden and the label is restored to the
				// previewed item.
				this.Invoke("ResetPreviewWindow", 0.5f);
			}
		}
	}

	/// <summary>
	/// Shows the previewed marker's name, or an empty label when there is none. The snow is hidden
	/// only when a marker is found.
	/// </summary>
	void ResetPreviewWindow() {
		string dn = string.Empty;
		if(previewItem != null) {
		 	MapMarker marker = previewItem.item.GetComponent<MapMarker>();
		 	if(marker != null) {
		 		dn = marker.displayName;
		 		previewSnow.gameObject.SetActive(false);
		 	}
		}
		mapLabel.SetText(dn);
		mapLabel.transform.localPosition = new Vector3((int)(-mapLabel.GetComponent<Renderer>().bounds.extents.x)+55, 71, -1);
	}
}
