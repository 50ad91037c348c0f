/*
 * Shows the player's owned items as a selectable sprite grid and runs each item's action or dialog
 * menu when one is picked. A shared catalogue is loaded once from a tab-separated text asset for
 * the current language. Create and Refresh first call Clear, then pick the items whose memory flag
 * is "true", optionally keeping only actions an interactive object accepts. They then instantiate
 * the sprites ten per row, call SetVisible and finally BuildSetMenu, which registers menu entries,
 * mouse handlers and directional neighbours. Input, hiding and popping are each deferred a frame
 * by coroutines so the event that opened or closed the menu is not handled twice.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

using UnityEngine;
using UnityEngine.UI;

public class InventoryMenu : SetMenu
{
	/// <summary>
	/// One catalogue entry; its sprite object exists only after BuildSpriteObject and is destroyed
	/// by the menu's Clear.
	/// </summary>
	public class InventoryItem
	{
		public string id;
		public string spriteName;
		/// <summary>
		/// Resolved sprite text, which may be "sheet,animation" rather than a plain sprite name.
		/// </summary>
		public string currSprite;
		public string itemName;
		public RagePixelSprite sprite;
		public SetTag tag;
		public string menu;
		public string action;

		/// <summary>
		/// The action field is not set here; BuildInventoryList fills it after construction.
		/// </summary>
		public InventoryItem(string _id, string _sprite, string _name, string _menu = null, string frame = null)
		{
			id = _id;
			spriteName = _sprite;
			currSprite = spriteName;
			itemName = _name;
			menu = _menu;
		}

		/// <summary>
		/// A spriteName starting with "$" is a memory key looked up at display time; a comma splits
		/// the result, so "key,spin" sets sprite "key" and plays animation "spin", and any later
		/// parts are ignored.
		/// </summary>
		public GameObject BuildSpriteObject(GameObject baseObject)
		{
			GameObject itemObject = UnityEngine.Object.Instantiate<GameObject>(baseObject);
			sprite = itemObject.GetComponent<RagePixelSprite>();
			currSprite = spriteName;
			if (currSprite.StartsWith("$"))
				currSprite = Memory.GetString(currSprite);

			if (currSprite.Contains(","))
			{
				string[] split = currSprite.Split(',');
				sprite.SetSprite(split[0]);
				sprite.PlayNamedAnimation(split[1]);
			}
			else
				sprite.SetSprite(currSprite);

			tag = itemObject.AddComponent<SetTag>();
			return itemObject;
		}

		/// <summary>
		/// Re-resolves the sprite text the same way without creating anything; with no sprite yet
		/// only currSprite changes.
		/// </summary>
		public void UpdateSprite()
		{
			currSprite = spriteName;
			if (currSprite.StartsWith("$"))
				currSprite = Memory.GetString(currSprite);

			if (currSprite.Contains(","))
			{
				string[] split = currSprite.Split(',');
				if (sprite != null)
				{
					sprite.SetSprite(split[0]);
					sprite.PlayNamedAnimation(split[1]);
				}
			}
			else if (sprite != null)
				sprite.SetSprite(currSprite);
		}
	}

	private struct Neighbors
	{
		public SetMenu.SetMenuItem right;
		public SetMenu.SetMenuItem left;
		public SetMenu.SetMenuItem up;
		public SetMenu.SetMenuItem down;
	}

	/// <summary>
	/// Static, so every InventoryMenu shares one catalogue; inventoryByID holds the same objects
	/// keyed by id.
	/// </summary>
	public static List<InventoryMenu.InventoryItem> inventoryItems;
	public static Dictionary<string, InventoryMenu.InventoryItem> inventoryByID;
	/// <summary>
	/// Items shown right now; list order gives each item's grid slot.
	/// </summary>
	private List<InventoryMenu.InventoryItem> activeItems;

	private List<Tag> tags = new List<Tag>();
	/// <summary>
	/// Maps menu entries back to their item so selection can reach its action, menu and sprite
	/// name.
	/// </summary>
	private Dictionary<SetMenu.SetMenuItem, InventoryMenu.InventoryItem> menuDictionary = new Dictionary<SetMenu.SetMenuItem, InventoryItem>();

	private GameObject baseInventoryItem;
	private SetMenu.SetMenuItem lastPrinted;
	public bool killOnReturn;
	/// <summary>
	/// Kept false until the end of the frame after SetVisible, which stops the event that changed
	/// visibility from also acting on the menu.
	/// </summary>
	private bool takeInput;

	private SetTag interactiveObject;

	public CursorCollider[] backing;

	public System.Action<string> onSelect;
	public System.Action onExited;

	public bool isVisible;

	protected override int InputFlags()
	{
		return base.InputFlags() | (int)InputFlag.BACK | (int)InputFlag.BACK_NO_KB;
	}

	private void Start()
	{
		baseInventoryItem = Resources.Load("InventoryItem") as GameObject;
		if (inventoryItems == null)
			BuildInventoryList();
		// Tags allowed inside a chosen dialog option; each pairs a tag name with a method name
		// that TriggerSelected invokes on this object by reflection, so "kill" reaches Kill.
		tags.Add(new Tag("setMode", "SetMode", null, "CheckTagStringWithParameters"));
		tags.Add(new Tag("loadDialog", "LoadDialog", null, "CheckTagStringWithParameters"));
		tags.Add(new Tag("loadSet", "LoadSet", null, "CheckTagStringWithParameters"));
		tags.Add(new Tag("playSound", "PlaySound", null, "CheckTagStringWithParameters"));
		tags.Add(new Tag("addToInventory", "AddInventory", null, "CheckTagStringWithParameters"));
		tags.Add(new Tag("saveGame", "SaveGame", null, "CheckTagStringWithParameters"));
		tags.Add(new Tag("set", "SetVariable", null, "CheckTagStringWithParameters"));
		tags.Add(new Tag("kill", "Kill", null, "CheckTagString"));
	}

	/// <summary>
	/// Builds the catalogue on first use, refreshes the item's sprite text before returning it, and
	/// returns null for an unknown id.
	/// </summary>
	public static InventoryMenu.InventoryItem GetInventoryItemByID(string id)
	{
		if (inventoryItems == null)
			BuildInventoryList();
		if (inventoryByID.ContainsKey(id))
		{
			inventoryByID[id].UpdateSprite();
			return inventoryByID[id];
		}
		else
			return null;
	}

	/// <summary>
	/// Requires the catalogue to be built already; true when any owned item carries the given
	/// action.
	/// </summary>
	public static bool HasInventoryForAction(string action)
	{
		for (int i = 0; i < inventoryItems.Count; i++)
			if (inventoryItems[i].action == action && Memory.GetString(inventoryItems[i].id) == "true")
				return true;
		return false;
	}

	/// <summary>
	/// Each line is id, sprite, name and menu text separated by tabs, plus an optional action
	/// column. A line "k\tkey\tKey\tm" gets action "key" because the sprite column is the fallback.
	/// Lines with fewer than four columns, or a repeated id, throw.
	/// </summary>
	public static void BuildInventoryList()
	{
		inventoryItems = new List<InventoryMenu.InventoryItem>();
		inventoryByID = new Dictionary<string, InventoryMenu.InventoryItem>();
		TextAsset asset = Resources.Load("Dialogs/" + Memory.GetString("language") + "/data/inventory") as TextAsset;
		string[] lines = asset.text.Split('\n');
		foreach (string line in lines)
		{
			string[] split = line.Split('\t');
			InventoryMenu.InventoryItem item = new InventoryMenu.InventoryItem(split[0], split[1], split[2], split[3], null);
			inventoryItems.Add(item);
			inventoryByID.Add(item.id, item);
			item.action = split.Length > 4 ? split[4] : split[1];
		}
	}

	/// <summary>
	/// Sprites are destroyed only once activeItems exists, so the first call just resets the
	/// selection and the menu maps.
	/// </summary>
	public void Clear()
	{
		if (inventoryItems == null)
			return;
		if (activeItems != null)
		{
			foreach (InventoryMenu.InventoryItem item in inventoryItems)
				if (item.sprite != null)
					Destroy(item.sprite.gameObject);
		}
		selected = null;
		menuDictionary.Clear();
		menuItems.Clear();

		activeItems = new List<InventoryMenu.InventoryItem>();
	}

	/// <summary>
	/// Unlike Create, keeps the current interactive filter and visibility and does not push the
	/// menu.
	/// </summary>
	public void Refresh()
	{
		Clear();
		foreach (InventoryMenu.InventoryItem item in inventoryItems)
			if (Memory.GetString(item.id) == "true" && (interactiveObject == null || interactiveObject.ActionList.ContainsKey(item.action)))
				activeItems.Add(item);
		for (int i = 0; i < activeItems.Count; i++)
		{
			GameObject obj = activeItems[i].BuildSpriteObject(baseInventoryItem);
			obj.transform.parent = transform;
			// Ten per row, 20 units apart; index 13 lands at x 60, y -20.
			obj.transform.localPosition = new Vector3((i % 10) * 20, (i / 10) * -20, 0.0f);
		}
		SetVisible(isVisible);
		BuildSetMenu(null, false);
	}

	/// <summary>
	/// A null setTag shows every owned item; otherwise only items whose action the object's
	/// ActionList contains.
	/// </summary>
	public void Create(SetTag setTag = null)
	{
		interactiveObject = setTag;
		Clear();
		foreach (InventoryMenu.InventoryItem item in inventoryItems)
		{
			if (Memory.GetString(item.id) == "true")
			{
				if (interactiveObject == null || interactiveObject.ActionList.ContainsKey(item.action))
					activeItems.Add(item);
			}
		}

		for (int i = 0; i < activeItems.Count; i++)
		{
			GameObject obj = activeItems[i].BuildSpriteObject(baseInventoryItem);
			obj.transform.parent = transform;
			obj.transform.localPosition = new Vector3((i % 10) * 20, (i / 10) * -20, 0.0f);
		}
		SetVisible(true);
		BuildSetMenu(null, true);
	}

	/// <summary>
	/// Every backing is hidden, then one is chosen by activeItems.Count / 11. With 0 to 10 items
	/// that is backing[0], with 11 to 21 it is backing[1], so the array needs enough entries for
	/// the item count.
	/// </summary>
	public void SetVisible(bool visible)
	{
		foreach (InventoryMenu.InventoryItem item in activeItems)
			item.sprite.gameObject.SetActive(visible);
		foreach (Transform t in transform)
			t.gameObject.SetActive(visible);

		foreach (CursorCollider c in backing)
			c.gameObject.SetActive(false);
		backing[activeItems.Count / 11].gameObject.SetActive(visible);
		isVisible = visible;

		takeInput = false;
		StartCoroutine(DelayInput());
	}

	private IEnumerator DelayInput()
	{
		yield return new WaitForEndOfFrame();
		takeInput = isVisible;
	}

	/// <summary>
	/// Only sprites inside the active region get entries. Items without a CursorCollider get a
	/// BoxCollider2D. One taller than wide by over 2 units, for example 4 by 8, becomes 5 by 8 with
	/// its offset moved 0.5 to the right, so its left edge stays put.
	/// </summary>
	public override bool BuildSetMenu(string tag, bool push)
	{
		foreach (InventoryMenu.InventoryItem iItem in activeItems)
		{
			GameObject item = iItem.sprite.transform.gameObject;
			if (item == null)
				continue;

			if (!InActiveRegion(item))
				continue;
			SetMenu.SetMenuItem menuItem = new SetMenu.SetMenuItem();
			menuDictionary.Add(menuItem, iItem);
			menuItem.item = item;
			CursorCollider wCol = item.GetComponent<CursorCollider>();
			if (wCol == null)
			{
				BoxCollider2D collider = item.AddComponent<BoxCollider2D>();
				if (collider.size.y - collider.size.x > 2.0f)
				{
					collider.size += new Vector2(1.0f, 0.0f);
					collider.offset += new Vector2(0.5f, 0.0f);
				}
				wCol = item.AddComponent<CursorCollider>();
				wCol.Colliders.Add(collider);
			}
			// When sprites overlap, the current selection is kept if it is still under the mouse
			// and has the lower z.
			wCol.OnMouseEnter = delegate(GameObject enteredObject)
			{
				if (Enabled || HasEnabledLink())
				{
					foreach (SetMenu.SetMenuItem mItem in menuItems)
					{
						if (mItem.item == enteredObject)
						{
							if (selected != null && mItem != null && selected.item.transform.position.z < mItem.item.transform.position.z &&
								selected.item.GetComponent<CursorCollider>().HasMouseOver())
								break;
							selected = mItem;
							HighlightSelection(true);
							break;
						}
					}
				}
			};
			// Leaving the selected item picks, among entries still under the mouse, the one with
			// the smallest local z, or leaves nothing selected.
			wCol.OnMouseExit = delegate(GameObject exitedObject)
			{
				if (selected != null)
				{
					selected.triggered = false;
					if (selected.item == exitedObject && Enabled)
					{
						selected = null;
						foreach (SpriteHighlight highlight in highlights)
							highlight.Clear();

						float closestZ = float.MaxValue;
						foreach (SetMenu.SetMenuItem mItem in menuItems)
						{
							if (mItem.item.GetComponent<CursorCollider>() && mItem.item.GetComponent<CursorCollider>().HasMouseOver())
							{
								if (closestZ > mItem.item.transform.localPosition.z)
								{
									closestZ = mItem.item.transform.localPosition.z;
									selected = mItem;
								}
							}
						}
						if (selected != null)
							HighlightSelection(true);
					}
				}
			};

			// A click only counts on the selected item, and a repeat trigger waits until the
			// typewriter is idle with empty text.
			wCol.OnMouseClick = delegate(GameObject clickedObject)
			{
				if (selected == null)
					return;
				if (clickedObject == selected.item)
				{
					if (Enabled || HasEnabledLink())
					{
						if ((!selected.triggered || (!DialogManager.getInstance().dialogTypewriter.typing && DialogManager.getInstance().dialogTypewriter.Text.Trim().Length == 0)))
						{
							TriggerSelected();
							if (DialogManager.getInstance().dialogTypewriter != null)
								DialogManager.getInstance().dialogTypewriter.ignoreNextSet = false;
						}
					}
				}
			};
			menuItems.Add(menuItem);
		}

		// After the direct search, a missing direction wraps around. For up, distances are
		// measured from a point 10000 units below, so the lowest item nearest in column is chosen.
		foreach (SetMenu.SetMenuItem menuItem in menuItems)
		{
			Neighbors n = GetNeighbors(menuItem);
			menuItem.right = n.right;
			menuItem.left = n.left;
			menuItem.down = n.down;
			menuItem.up = n.up;

			// Edge corrections
			if (menuItem.up == null)
			{
				menuItem.up = GetNeighbors(menuItem, yOverride: -1).up;
			}
			if (menuItem.down == null)
			{
				menuItem.down = GetNeighbors(menuItem, yOverride: 1).down;
			}
			if (menuItem.right == null)
			{
				menuItem.right = GetNeighbors(menuItem, xOverride:-1).right;
			}
			if (menuItem.left == null)
			{
				menuItem.left = GetNeighbors(menuItem, xOverride: 1).left;
			}


			// Readable summary of the four links, built from object names with a space for missing
			// ones.
			menuItem.neighbors = "U: " + (menuItem.up == null ? " " : menuItem.up.item.name) +
				", D: " + (menuItem.down == null ? " " : menuItem.down.item.name) +
				", L: " + (menuItem.left == null ? " " : menuItem.left.item.name) +
				", R: " + (menuItem.right == null ? " " : menuItem.right.item.name) + ", ";
		}

		// With nothing to show the menu is not pushed and the caller gets false.
		if (menuItems.Count == 0)
			return false;

		if (push)
			MenuManager.PushMenuNextFrame(this);
		return true;
	}

	public override int GetInputFlags()
	{
		return base.GetInputFlags() | (int)InputFlag.TAP;
	}

	/// <summary>
	/// Back, or a tap that is not a select and falls outside the current backing, exits. A pending
	/// onExited runs once and is cleared; otherwise Complete hides and pops.
	/// </summary>
	public override void HandleInput(InputEvent inputEvent) 
	{
		if (!Enabled || !takeInput)
			return;
		if (inputEvent.HasFlag(InputFlag.BACK) || inputEvent.HasFlag(InputFlag.BACK_NO_KB) ||
			(inputEvent.HasFlag(InputFlag.TAP) && !inputEvent.HasFlag(InputFlag.SELECT) && !backing[activeItems.Count / 11].HasMouseOver()))
		{
			if (onExited != null)
			{
				onExited();
				onExited = null;
			}
			else
				Complete();
			return;
		}
		base.HandleInput(inputEvent);
	}

	/// <summary>
	/// Defaults the highlight to the first entry without playing a sound.
	/// </summary>
	public override void OnPush()
	{
		base.OnPush();
		if (highlightSelection && menuItems.Count > 0)
		{
			if (selected == null)
				selected =menuItems[0];
			HighlightSelection(false);
		}
	}

	/// <summary>
	/// An item on exactly the same row or column scores by plain axis distance, others by squared
	/// distance. So from (0,0), an item at (20,0) scores 20 and beats one at (20,-20), which scores
	/// 800. Ties for up go to the later item; other directions keep the earlier one.
	/// </summary>
	private Neighbors GetNeighbors(SetMenu.SetMenuItem item, int xOverride = 0, int yOverride = 0)
	{
		const float MAX_DISTANCE = float.MaxValue;
		float left = MAX_DISTANCE;
		float right = MAX_DISTANCE;
		float up = MAX_DISTANCE;
		float down = MAX_DISTANCE;

		Vector3 pos = item.item.transform.position;


		Neighbors neighbors = new Neighbors();
		neighbors.down = neighbors.right = neighbors.left = neighbors.up = null;


		foreach (SetMenu.SetMenuItem menuItem in menuItems)
		{
			if (menuItem == item)
				continue;
			Vector3 pos2 = menuItem.item.transform.position;
			float x = pos2.x - (xOverride != 0 ? Mathf.Sign(xOverride) * 10000 : pos.x);
			float y = pos2.y - (yOverride != 0 ? Mathf.Sign(yOverride) * 10000 : pos.y);
			float d2 = x * x + y * y;
			if (x == y && menuItem.item.name.Length != 1)
				continue;
			
			if (pos2.y == pos.y)
			{
				if (xOverride == 0)
				{
					y = 0;
					d2 = Mathf.Abs(x);
				}
			}
			if (pos2.x == pos.x)
			{
				if (yOverride == 0)
				{
					x = 0;
					d2 = Mathf.Abs(y);
				}
			}
			
			if (x > 0)
			{
				if (d2 < right)
				{
					right = d2;
					neighbors.right = menuItem;
				}
			}
			else
			{
				if (x != 0 && d2 < left)
				{
					left = d2;
					neighbors.left = menuItem;
				}
			}

			if (y > 0)
			{
				if (d2 <= up)
				{
					up = d2;
					neighbors.up = menuItem;
				}
			}
			else
			{
				if (y != 0 && d2 < down)
				{
					down = d2;
					neighbors.down = menuItem;
				}
			}
		}
		return neighbors;
	}

	/// <summary>
	/// A pending onSelect receives the item's action once and is cleared. Otherwise an item with
	/// menu text opens it as a dialog menu with "\n" escapes made real; without menu text the grid
	/// is simply shown again.
	/// </summary>
	protected override void TriggerSelected()
	{
		if (!isVisible || !takeInput)
			return;

		if (onSelect != null)
		{
			onSelect(menuDictionary[selected].action);
			onSelect = null;
			return;
		}

		if (menuDictionary[selected].menu != null)
		{
			takeInput = false;
			DialogManager.getInstance().dialogMenu.UpdateCreationTime();
			DialogManager.getInstance().showMenu(menuDictionary[selected].menu.Replace("\\n", "\n"), delegate(string selection)
			{
				// Repeatedly cuts the selection to its next '<', matches a tag, removes the
				// matched text and calls the tag's open or close method on this object. A '<' that
				// matches no tag stops the loop and shows the grid again.
				if (selection.IndexOf('<') != -1)
				{
					do
					{
						int startIndex = 0;
						selection = selection.Substring(selection.IndexOf('<'));
						TagCheckResult result;
						if (Tag.CheckTags(tags, ref startIndex, selection, out result))
						{
							selection = selection.Replace(result.tagString, string.Empty);
							switch (result.response)
							{
								case TAG_RESPONSE.VALID:
									result.tag.Open(this, result, BindingFlags.NonPublic | BindingFlags.Instance);
									break;
								case TAG_RESPONSE.VALID_END:
									result.tag.Close(this, BindingFlags.NonPublic | BindingFlags.Instance);
									break;
								default:
									break;
							}
						}
						else
						{
							selection = null;
							SetVisible(true);
						}
					} while (selection != null && selection.IndexOf('<') != -1);
				}
				else
					SetVisible(true);
			}, false);
		}
		else
			SetVisible(true);
	}

	/// <summary>
	/// When the loaded dialog finishes, a "kill" tag seen earlier makes the menu exit. Otherwise it
	/// is shown and pushed again, after the dialog menu pushed here.
	/// </summary>
	protected override void LoadDialogFromMenu(string path, string node)
	{
		DialogManager.getInstance().dialogTypewriter.onFinishCallback = delegate()
		{
			if (killOnReturn)
			{
				killOnReturn = false;
				if (onExited != null)
					onExited();
				else
					Complete();
			}
			else
			{
				SetVisible(true);
				MenuManager.PushMenuNextFrame(this);
			}
		};
		SceneManager.Instance.LoadDialog(path, node, null, true, true, false);
		MenuManager.PushMenuNextFrame(DialogManager.getInstance().dialogMenu);
	}

	/// <summary>
	/// The item's detail text follows one frame later, after the selection has settled.
	/// </summary>
	protected override void HighlightSelection(bool playSound)
	{
		base.HighlightSelection(playSound);
		StartCoroutine(PrintSelectedNextFrame());
	}

	protected void Kill(TagCheckResult result)
	{
		killOnReturn = true;
	}

	/// <summary>
	/// lastPrinted stops the same item's detail from reloading; the node is the sprite name without
	/// "$", so "$keySprite" loads node "keySprite".
	/// </summary>
	private IEnumerator PrintSelectedNextFrame()
	{
		yield return new WaitForEndOfFrame();
		if (Enabled && selected != null && lastPrinted != selected && isVisible)
		{
			lastPrinted = selected;
			SceneManager.Instance.LoadDialog("detail/inventory", menuDictionary[selected].spriteName.Replace("$", string.Empty), string.Empty, false, false, true);
		}
	}

	private IEnumerator SetVisibleNextFrame(bool visible)
	{
		yield return new WaitForEndOfFrame();
		SetVisible(visible);
	}

	/// <summary>
	/// Hiding and popping both happen next frame, so the current input event finishes while the
	/// menu is still on the stack.
	/// </summary>
	public void Complete(bool clearText = true)
	{
		StartCoroutine(SetVisibleNextFrame(false));
		if (clearText)
			DialogManager.getInstance().dialogTypewriter.ClearText(false);
		StartCoroutine(PopNextFrame());
	}

	private IEnumerator PopNextFrame()
	{
		yield return new WaitForEndOfFrame();
		MenuManager.PopMenuIf(this);
	}
}
