/*
 * Main or pause menu built from tabs, where each tab opens a panel under panelRoot. Outside pause
 * mode, RunMainMenu first plays a door animation. It then sets the save-slot and continue flags in
 * Memory, lets each tab set up, waits for deploying tabs and adds them as items with mouse
 * handlers, links neighbours, and pushes this menu. Highlighting a tab previews its panel through
 * SetPanel, which clones the panel and schedules ResetPanel. Triggering makes the previewed panel
 * active, links its menu to the right and hands focus to it. Back, or pause in pause mode, unloads
 * the panel and goes back to the first tab.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class PanelMenu : SetMenu {
	public PanelTab[] tabs;
	public DoorWidget doors;
	public bool pauseMenu;
	public Transform panelRoot;
	/// <summary>
	/// Never destroyed by SetPanel; it is shown while a panel swaps in and hidden again when
	/// ResetPanel completes.
	/// </summary>
	public Panel defaultPanel;

	/// <summary>
	/// Invoked every time SetPanel clears the links, before the old panel is hidden.
	/// </summary>
	public Action onClearLinkages;

	public GameObject demoLabel;
	public GameObject betaLabel;

	public RagePixelText versionLabel;

	/// <summary>
	/// Gates the mouse handlers; it stays false until RunMainMenu finishes and while TriggerRoutine
	/// is running.
	/// </summary>
	public bool takeInput = false;

	/// <summary>
	/// The panel the user triggered, as opposed to displayPanel, which is whatever is shown: either
	/// a fresh clone for a hovered tab or the active panel shown again.
	/// </summary>
	public Panel activePanel = null;
	public PanelTab activeTab = null;

	public Panel displayPanel = null;

	/// <summary>
	/// Holds only the items made by AddTabToSetMenu, so looking up any other item throws
	/// KeyNotFoundException.
	/// </summary>
	public Dictionary<SetMenu.SetMenuItem, PanelTab> tabDict = new Dictionary<SetMenu.SetMenuItem, PanelTab>();

	public bool ran = false;

	/// <summary>
	/// In pause mode only the default panel runs here; the tab setup sequence in RunMainMenu is
	/// left for a call to Run.
	/// </summary>
	void Start() {
		if(!pauseMenu) Run();
		else {
			defaultPanel.Run();
		}
	}

	public void Run() {
		StartCoroutine(RunMainMenu());
	}

	IEnumerator RunMainMenu() {
		defaultPanel.Run();
		if(!pauseMenu) {
			if(SceneManager.Instance.isDemo) demoLabel.gameObject.SetActive(true);
			else if(SceneManager.Instance.isBeta) betaLabel.gameObject.SetActive(true);

			versionLabel.SetText(SceneManager.Instance.versionString);

			//Play doors opening
			doors.Appear();
			yield return new WaitForSeconds(1f);
			doors.Open(false);
			yield return new WaitForSeconds(.1f);

			//Wait till doors are done
			while(doors.Moving) yield return new WaitForEndOfFrame();
		}

		//Check to see if we need to show/hide save file tab
		if(Memory.UpdateSaveLength() > 0 || Memory.GetString("started_game").Equals("true")) {
			Memory.SetString("SHOW_SLOT_TAB", "true");
		} else {
			Memory.SetString("SHOW_SLOT_TAB", "false");
		}

		//Check to see if we need to hide the continue option
		Memory.SetString("HIDE_CONTINUE", "false");
		if (SceneManager.Instance.isBeta || SceneManager.Instance.isDemo) {
			string act = Memory.GetString("$chapter");
			int actInt = -1;
			// TryParse writes 0 when it fails, so a missing or non-numeric chapter compares as 0.
			// For example, "3" in a demo with maxDemoChapter 2 sets HIDE_CONTINUE.
			int.TryParse(act, out actInt);

			if ((SceneManager.Instance.isBeta && actInt > SceneManager.Instance.maxBetaChapter) || (SceneManager.Instance.isDemo && actInt > SceneManager.Instance.maxDemoChapter)) {
				Memory.SetString("HIDE_CONTINUE", "true");
			}
		}

		//Let tabs establish a few things
		//Most notably which ones to deploy
		foreach(PanelTab tab in tabs) {
			tab.Setup();
			if(tab.willDeploy) {
				// Setup has already started Deploy, which reads animTime on every frame, so
				// halving it speeds up the rest of the slide. Tabs then deploy one after another,
				// because the loop waits for each one.
				tab.animTime *= .5f;
				while(!tab.deployed) yield return new WaitForEndOfFrame();
				AddTabToSetMenu(tab);
			}
		}

		//Establish menu links
		foreach(SetMenu.SetMenuItem item in menuItems)
			LinkNeighbors(item);

		//Enable input
		takeInput = true;

		//Select first option
		Selected = menuItems[0];
		HighlightSelection(true);

		//Push this menu
		MenuManager.PushMenu(this);
		InputManager.SetInputBlocked(false);

		ran = true;
	}

	void AddTabToSetMenu(PanelTab tab) {
		GameObject tabAsItem = tab.tab;
		var menuItem = new SetMenu.SetMenuItem();
		menuItem.item = tabAsItem;
		tabDict.Add(menuItem, tab);

		CursorCollider collider = tabAsItem.GetComponent<CursorCollider>();
		if(collider == null) {
			BoxCollider2D box = tabAsItem.GetComponent<BoxCollider2D>();
			if(box == null) {
				box = tabAsItem.AddComponent<BoxCollider2D>();
			}
			collider = tabAsItem.AddComponent<CursorCollider>();
			collider.Colliders.Add(box);
		}
		collider.triggerOnHold = true;

		collider.activeRegion = this.activeRegion;

		// Entering an item pushes this menu next frame if it is disabled, switches to mouse mode
		// and selects the entered item.
		collider.OnMouseEnter = delegate(GameObject enteredObject) {
			if(!takeInput) return;
			if(!Enabled) MenuManager.PushMenuNextFrame(this);

			dpad = false;

			// find which object the cursor is in...
			foreach(SetMenu.SetMenuItem item in menuItems) {
				if(item.item == enteredObject) {
					// only jump to an object if it is the top object
					if(Selected != null && Selected.item != null && item != null) {
						// A lower z counts as being on top: the current selection stays when it
						// sits in front of the entered item and the cursor is still over it.
						if(Selected.item.transform.position.z < item.item.transform.position.z
						&& Selected.item.GetComponent<CursorCollider>().HasMouseOver()) {
							break;
						}
					}

					Selected = item;
					HighlightSelection(true);
					break;
				}
			}
		};

		collider.OnMouseExit = delegate (GameObject exitedObject) {
			if(!takeInput) return;

			if(Selected != null) {
				Selected.triggered = false;
				dpad = false;

				// only do this if we're actually exiting our option
				if(Selected.item == exitedObject) {
					if(Enabled || HasEnabledLink()) {
						//Check for other menu buttons we're hovering over
						Selected = null;
						HighlightSelection(true);

						// Among the items still under the cursor, the one with the lowest local z
						// wins; for example, hovered items at z 2 and -1 give -1.
						var closestZ = float.MaxValue;
						foreach(SetMenu.SetMenuItem item in menuItems) {
							if(item.item.GetComponent<CursorCollider>()
							&& item.item.GetComponent<CursorCollider>().HasMouseOver()) {
								if(closestZ > item.item.transform.localPosition.z) {
									// only highlight the thing nearest the top
									closestZ = item.item.transform.localPosition.z;
									Selected = item;
								}
							}
						}

						if(Selected != null) {
							if(rollover) {
								var setTag = selected.item.GetComponent<SetTag>();
								if(setTag != null) {
									// The rollover uses the tag's descriptive name and falls back
									// to the object name when that is empty.
									SetRollover(setTag.descriptiveName == string.Empty ? Selected.item.name : setTag.descriptiveName);
								}
							}
							HighlightSelection(true);
						} else {
							if(rollover) SetRollover(string.Empty);
						}
					}
				}
			}
		};

		collider.OnMouseClick = delegate (GameObject clickedObject) {
			if(!takeInput) return;

			if(Selected != null && Selected.item != null && clickedObject == Selected.item) {
				if(Enabled || HasEnabledLink()) {
					// A click fires when the item is not triggered yet, or when the dialog
					// typewriter exists, is not typing and holds only whitespace.
					if(!Selected.triggered || (DialogManager.getInstance().dialogTypewriter != null &&
					!DialogManager.getInstance().dialogTypewriter.typing &&
					DialogManager.getInstance().dialogTypewriter.Text.Trim().Length == 0)) {
						TriggerSelected();
						if(DialogManager.getInstance().dialogTypewriter != null)
							DialogManager.getInstance().dialogTypewriter.ignoreNextSet = false;
					}
				}
			}
		};

		menuItems.Add(menuItem);
	}

	/// <summary>
	/// For each direction, the tags are walked in order and the first one that maps to a menu item
	/// becomes the link. Each item needs a SetTag. With noLinkIfBlank, an unmatched tag sets the
	/// link to null but the scan goes on, so a later match still wins and no match leaves null.
	/// Without it, unmatched tags are skipped and the old link stays.
	/// </summary>
	void LinkNeighbors(SetMenu.SetMenuItem item) {
		var itemTag = item.item.GetComponent<SetTag>();

		//Linked up
		foreach(SetTag linkup in itemTag.manualMenu.up) {
			if((MenuItemFromTag(linkup) != null) || itemTag.manualMenu.noLinkIfBlank) {
				SetMenu.SetMenuItem linked = MenuItemFromTag(linkup);
				if(linked != null || itemTag.manualMenu.noLinkIfBlank) {
					item.up = linked;
					if(linked != null) break;
				}
			}
		}

		//Linked down
		foreach(SetTag linkdown in itemTag.manualMenu.down) {
			if((MenuItemFromTag(linkdown) != null) || itemTag.manualMenu.noLinkIfBlank) {
				SetMenu.SetMenuItem linked = MenuItemFromTag(linkdown);
				if(linked != null || itemTag.manualMenu.noLinkIfBlank) {
					item.down = linked;
					if(linked != null) break;
				}
			}
		}

		//Linked left
		foreach(SetTag linkleft in itemTag.manualMenu.left) {
			if((MenuItemFromTag(linkleft) != null) || itemTag.manualMenu.noLinkIfBlank) {
				SetMenu.SetMenuItem linked = MenuItemFromTag(linkleft);
				if(linked != null || itemTag.manualMenu.noLinkIfBlank) {
					item.left = linked;
					if(linked != null) break;
				}
			}
		}

		//Linked right
		foreach(SetTag linkright in itemTag.manualMenu.right) {
			if((MenuItemFromTag(linkright) != null) || itemTag.manualMenu.noLinkIfBlank) {
				SetMenu.SetMenuItem linked = MenuItemFromTag(linkright);
				if(linked != null || itemTag.manualMenu.noLinkIfBlank) {
					item.right = linked;
					if(linked != null) break;
				}
			}
		}
	}

	public override void OnPush() {
		// With nothing selected, mouse mode does nothing, while d-pad mode selects the first item
		// and makes its tab the active one.
		if(selected == null) {
			if(dpad) {
				selected = menuItems[0];
				activeTab = tabDict[selected];
			} else return;
		}

		if(activeTab == null && dpad) activeTab = tabDict[selected];

		//Tab hover
		if(tabDict[selected] == activeTab) {
			// The active tab is shown as selected; any other tab only gets a highlight.
			activeTab.Select();
		} else {
			HighlightSelection(true);
		}
	}

	/// <summary>
	/// Refreshes the tab the same way as OnPush when focus comes back, and returns true in every
	/// case.
	/// </summary>
	public override bool ReturnFromMenu(Menu menu, InputFlag inputDir) {
		//Tab hover
		if(tabDict[selected] == activeTab) {
			activeTab.Select();
		} else {
			HighlightSelection(true);
		}

		return true;
	}

	protected override void HighlightSelection(bool playSound) {
		var wasActiveTab = false;
		// Does nothing when the selection has not changed since the last call.
		if(lastSelected != null && lastSelected == selected)
			return;

		if(lastSelected != null) {
			if(tabDict[lastSelected] == activeTab) wasActiveTab = true;

			lastSelected.triggered = false;
			tabDict[lastSelected].Deselect();
			lastSelected = null;
		}

		if(selected != null) {
			if(playSound) AudioManager.Instance.PlaySound(toggleSound);

			lastSelected = selected;
			tabDict[selected].Highlight();
			//If the new selection is currently selected, keep the panel as is
			//If the new selection is different from the active one, change
			//Exception for a nothing-selection condition
			if(tabDict[selected] == activeTab) {
				if(activePanel == null || !activePanel.gameObject.activeInHierarchy) {
					SetPanel(null);
				}
			} else {
				SetPanel(tabDict[selected].panel);
			}
		} else if(!wasActiveTab)
			SetPanel(null);
	}

	/// <summary>
	/// Leaves options mode, clears the links, shows the default panel, hides the active panel, and
	/// destroys every other child of panelRoot except the default and active panels. A new panel is
	/// cloned and ResetPanel runs after 0.4 s; with null, the active panel is shown again and
	/// ResetPanel runs after 0.2 s. With null and no active panel, only the default panel remains.
	/// </summary>
	void SetPanel(Panel panel) {
		SceneManager.Instance.inOptions = false;

		linkages.Clear();
		if(onClearLinkages != null)
			onClearLinkages();

		//Reset default panel
		defaultPanel.gameObject.SetActive(true);

		if(activePanel != null) {
			activePanel.gameObject.SetActive(false);
		}

		//Panel swap and position reset
		foreach(Transform child in panelRoot) {
			if(child.gameObject != defaultPanel.gameObject) {
				if(activePanel != null && child.gameObject == activePanel.gameObject) continue;
				Destroy(child.gameObject);
			}
		}

		//Position object
		if(panel != null) {
			displayPanel = Instantiate(panel.gameObject).GetComponent<Panel>();

			displayPanel.transform.parent = panelRoot;
			displayPanel.transform.localPosition = Vector3.zero;

			// resetting marks a pending ResetPanel so TriggerRoutine can take it over.
			resetting = true;
			Invoke("ResetPanel", .4f);
		} else if(activePanel != null) {
			activePanel.gameObject.SetActive(true);
			displayPanel = activePanel;

			resetting = true;
			Invoke("ResetPanel", .2f);
		}
	}

	bool resetting = false;
	bool shouldTrigger = false;
	bool killReset = false;

	void ResetPanel() {
		// TriggerRoutine sets killReset; the pending call then only runs the clone and clears the
		// flag, which releases the waiting coroutine. resetting stays true until TriggerRoutine's
		// own ResetPanel call finishes.
		if(killReset) {
			killReset = false;
			displayPanel.Run();
			return;
		}

		if(displayPanel == null) return;

		// Once the panel is active, its menu is linked to the right and back to this menu on the
		// left.
		if(displayPanel == activePanel) {
			if(displayPanel.menu != null) {
				LinkMenu(displayPanel.menu, InputFlag.RIGHT);
				displayPanel.menu.LinkMenu(this, InputFlag.LEFT);

				//Reslect if still selected
				var reslect = false;
				// Marking the tab triggered before Deselect keeps the jewel on its selected
				// animation and only changes the tint.
				if(!activeTab.triggered) {
					activeTab.triggered = true;
					activeTab.Deselect();
					reslect = true;
				}

				// In mouse mode, or when the tab was just marked, focus moves to the panel's menu
				// on the next frame and this menu is disabled.
				if(!InputManager.Instance.dpad || reslect) {
					MenuManager.PopMenuIf(this);
					Enabled = false;
					MenuManager.PushMenuNextFrame(displayPanel.menu);
				}
			}

			// Only TriggerRoutine sets shouldTrigger, so showing the active panel again through
			// SetPanel(null) does not trigger it a second time.
			if(shouldTrigger)
				displayPanel.Trigger();
			shouldTrigger = false;
		} else {
			displayPanel.Run();
		}

		defaultPanel.gameObject.SetActive(false);
		resetting = false;
	}

	/// <summary>
	/// Clears the active panel, tab and selection. SetPanel(null) then leaves only the default
	/// panel, after which the first item is selected and highlighted and this menu is pushed next
	/// frame.
	/// </summary>
	void UnloadPanel() {
		SceneManager.Instance.inOptions = false;
		activePanel = null;
		if(activeTab != null) {
			activeTab.triggered = false;
			activeTab.Deselect();
			activeTab = null;
		}

		if(Selected != null)
			Selected.triggered = false;
		selected = null;

		SetPanel(null);
		Selected = menuItems[0];
		HighlightSelection(true);

		//Push this menu
		MenuManager.PushMenuNextFrame(this);
	}

	/// <summary>
	/// Mouse input is blocked until the coroutine finishes.
	/// </summary>
	protected override void TriggerSelected() {
		takeInput = false;
		StartCoroutine(TriggerRoutine());
	}

	IEnumerator TriggerRoutine() {
		// If a delayed ResetPanel is pending, this waits frame by frame until that call has run
		// the panel and cleared killReset.
		if(resetting) {
			killReset = true;
			while(killReset)
				yield return new WaitForEndOfFrame();
		}

		//Select tab
		if(activeTab != null) {
			activeTab.triggered = false;
			activeTab.Deselect();
		}

		selected.triggered = true;
		var tab = tabDict[selected];
		activeTab = tab;
		activeTab.triggered = false;

		AudioManager.Instance.PlaySound(confirmSound);

		tab.Select();
		// The panel previewed by the highlight becomes active, and ResetPanel runs right away
		// instead of after the delay.
		activePanel = displayPanel;
		shouldTrigger = true;
		ResetPanel();

		//Enable input
		takeInput = true;
	}

	/// <summary>
	/// Adds pause and both back flags to the base flags so that these inputs reach this menu.
	/// </summary>
	protected override int InputFlags() {
		return base.InputFlags() | (int)(InputFlag.PAUSE | InputFlag.BACK | InputFlag.BACK_NO_KB);
	}

	public override void HandleInput(InputEvent inputEvent) {
		// While disabled, only back or pause are handled, and they unload the active panel if it
		// allows exiting.
		if(!Enabled) {
			if(inputEvent.HasFlag(InputFlag.BACK) || inputEvent.HasFlag(InputFlag.BACK_NO_KB) ||
				inputEvent.HasFlag(InputFlag.PAUSE)) {
				if(activePanel != null && activePanel.canExit) {
					UnloadPanel();
				}
			}
			return;
		}

		// In pause mode, back or pause from the tab list unloads the panel and resumes the game.
		if(pauseMenu) {
			if(inputEvent.HasFlag(InputFlag.BACK) || inputEvent.HasFlag(InputFlag.BACK_NO_KB) ||
				inputEvent.HasFlag(InputFlag.PAUSE)) {
				UnloadPanel();
				SceneManager.Instance.UnpauseGame();
				return;
			}
		}

		//Handle settable menu stuff
		SetMenu.SetMenuItem lastSel = Selected;

		// lastSel keeps the previous selection so a move that leads nowhere can be undone below.
		if(Selected != null) {
			if(inputEvent.HasFlag(InputFlag.SELECT)) {
				dpad = true;
				TriggerSelected();
			}

			//Left-right-up-down
			if(inputEvent.HasFlag(InputFlag.LEFT)) {
				// If an event carries several directions and an earlier one led to no neighbour,
				// it returns here and skips the fallback below.
				if(Selected == null) return;
				Selected = Selected.left;
				dpad = true;
			}
			if(inputEvent.HasFlag(InputFlag.RIGHT)) {
				if(Selected == null) return;
				Selected = Selected.right;
				dpad = true;
			}
			if(inputEvent.HasFlag(InputFlag.UP)) {
				if(Selected == null) return;
				Selected = Selected.up;
				dpad = true;
			}
			if(inputEvent.HasFlag(InputFlag.DOWN)) {
				if(Selected == null) return;
				Selected = Selected.down;
				dpad = true;
			}
		} else if(menuItems.Count > 0) {
			// With nothing selected, keyboard or d-pad input picks the first item, or the last one
			// when flipGUI is set.
			if(InputManager.Instance.dpad || InputManager.Instance.usingKeyboard)
				Selected = menuItems[SceneManager.Instance.flipGUI ? (menuItems.Count - 1) : 0];
		}

		if(Selected == null) {
			// A move that leads to nothing first tries a linked menu in that direction. If there
			// is none, the previous selection comes back, with the first item as a last resort in
			// d-pad or keyboard mode. If a link took focus, lastSelected is restored and the tabs
			// are deselected without a rollover.
			if(!CheckMenuLinks(inputEvent)) {
				//Make sure SOMETHING gets selected
				//Either way, select the old one
				if(lastSel == null) {
					if(menuItems.Count == 0) return;
					lastSel = lastSelected;
				}
				Selected = lastSel;
				if(Selected == null) {
					if(InputManager.Instance.dpad || InputManager.Instance.usingKeyboard) {
						Selected = menuItems[0];
						HighlightSelection(true);
					}
				}
			} else {
				//Set selected to last one, don't roll over (not dpad to interact with tabs)
				Selected = lastSelected;
				if(activeTab != null) activeTab.Deselect();
				else {
					foreach(PanelTab tab in tabs) tab.Deselect();
				}
				if(Selected == null) {
					if(InputManager.Instance.dpad || InputManager.Instance.usingKeyboard) {
						Selected = menuItems[0];
						HighlightSelection(true);
					}
				}
			}
		} else {
			// Only a real change clears triggered and highlights, and highlighting also previews
			// the tab's panel.
			if(Selected != lastSel) {
				Selected.triggered = false;
				HighlightSelection(true);
			}
		}
	}
}
