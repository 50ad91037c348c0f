/*
 * Makes a set of sprite cells into a menu that aims a reticle and fires at targets. Setup
 * registers this widget with TargetManager, moves the UI and calls BuildSetMenu. That method turns
 * each cell into a menu item with mouse callbacks and direction links, and can mirror those links
 * into a movement grid. Selection moves by mouse or by directional input, and HighlightSelection
 * puts the reticle on the selected cell. TriggerSelected fires: it checks the charge stored in
 * Memory, finds targets under the selected cell's collider, hits them and plays the sound for the
 * strongest hit type. Health and charge live as Memory strings that Update shows as gauge
 * animations and AddHealth and AddCharge change.
 */
using UnityEngine;
using System.Collections.Generic;

public class ZapWidget : SetMenu
{
	[System.Serializable]
	public class ZapCell
	{
		public GameObject sprite;
		public Vector3 offset = Vector3.zero;
	}

	[System.Serializable]
	public class HitSound
	{
		public TargetBehavior.HitType hitType;
		public AudioClip sound;
		public float     volume = 1;
	}

	/// <summary>
	/// Built in Start from hitSounds; a repeated hitType makes Add throw.
	/// </summary>
	private Dictionary<TargetBehavior.HitType, HitSound> hitSoundDict = new Dictionary<TargetBehavior.HitType, HitSound>();

	public ZapCell[] cells;
	public GameObject reticle;
	public GameObject UI;
	public RagePixelSprite health;
	public RagePixelSprite charge;
	public bool canRecharge;

	private RagePixelSprite reticleSprite;

	private bool setup = false;

	/// <summary>
	/// The mouse callbacks act only while this is true.
	/// </summary>
	private bool takeInput = true;

	public string healthVariable = string.Empty;
	public string chargeVariable = string.Empty;

	public AudioClip playerHit;
	public float playerHitVolume = 1;

	/// <summary>
	/// The caller's list: BuildSetMenu appends one MovementCell per cell to it.
	/// </summary>
	public List<TargetManager.MovementCell> movementGrid = null;
	/// <summary>
	/// Maps each item to its movement cell so item links can be copied onto the cells.
	/// </summary>
	private Dictionary<SetMenuItem, TargetManager.MovementCell> movementDict = null;

	public List<HitSound> hitSounds;

	// Use this for initialization
	void Start ()
	{
		foreach (HitSound hit in hitSounds)
			hitSoundDict.Add(hit.hitType, hit);
	}
	
	public void Setup(bool push = true, List<TargetManager.MovementCell> _movementGrid = null)
	{
		TargetManager.Instance.zapWidget = this;

		// The widget stays inactive when push is false.
		gameObject.SetActive(push);

		movementGrid = _movementGrid;

		if (!SceneManager.Instance.flipGUI)
			UI.transform.position -= Vector3.right*265;

		BuildSetMenu(null, push);

		setup = true;
	}

	public override bool BuildSetMenu(string tag, bool push)
	{
		if (movementGrid != null)
			movementDict = new Dictionary<SetMenuItem, TargetManager.MovementCell>();

		foreach (ZapCell cell in cells)
		{
			SetMenuItem newItem = new SetMenuItem();
			newItem.item = cell.sprite;

			if (movementGrid != null)
			{
				TargetManager.MovementCell newCell = new TargetManager.MovementCell();
				// A movement cell sits at the cell sprite position plus its offset.
				newCell.position = cell.sprite.gameObject.transform.position + cell.offset;
				movementDict.Add(newItem, newCell);
				movementGrid.Add(newCell);
			}

			CursorCollider cursor = cell.sprite.GetComponent<CursorCollider>();

			if (cursor == null)
			{
				// Cells without a CursorCollider get a BoxCollider2D and a CursorCollider that
				// uses it.
				BoxCollider2D box = cell.sprite.gameObject.AddComponent<BoxCollider2D>();
				cursor = cell.sprite.gameObject.AddComponent<CursorCollider>();

				cursor.Colliders.Add(box);
			}

			cursor.OnMouseEnter = delegate (GameObject enteredObject)
			{
				if (Enabled && takeInput)
				{
					foreach (SetMenuItem item in menuItems)
					{
						if (item.item == enteredObject)
						{
							selected = item;
							HighlightSelection(true);
							break;
						}
					}
				}
			};

			// On leaving the selected item, highlights are cleared and selection falls to the
			// hovered item with the smallest local z. For example, with items at z 0 and -1 both
			// under the mouse, the one at -1 is picked.
			cursor.OnMouseExit = delegate (GameObject exitedObject)
			{
				if (selected != null && takeInput)
				{
					selected.triggered = false;

					if (selected.item == exitedObject && Enabled)
					{
						selected = null;

						foreach (SpriteHighlight highlight in highlights)
							highlight.Clear();

						float min = float.MaxValue;
						foreach (SetMenuItem item in menuItems)
						{
							if (item.item.GetComponent<CursorCollider>() && item.item.GetComponent<CursorCollider>().HasMouseOver())
							{
								if (min > item.item.transform.localPosition.z)
								{
									min = item.item.transform.localPosition.z;
									selected = item;
								}
							}
						}

						if (selected != null)
							HighlightSelection(true);
					}
				}
			};

			// A click on an item already triggered fires again only once the typewriter has
			// stopped typing and its text is empty.
			cursor.OnMouseClick = delegate (GameObject clickedObject)
			{
				if (clickedObject == null || selected == null || selected.item == null)
					return;
						
				if (clickedObject == selected.item && Enabled && takeInput)
				{
					if (!selected.triggered || (!DialogManager.getInstance().dialogTypewriter.typing && DialogManager.getInstance().dialogTypewriter.Text.Trim().Length == 0))
					{
						TriggerSelected();

						if(DialogManager.getInstance().dialogTypewriter != null)
							DialogManager.getInstance().dialogTypewriter.ignoreNextSet = false;
					}
				}					
			};

			menuItems.Add(newItem);
		}

		// For each direction, the first tag that resolves to an item here becomes the link and
		// ends the scan.
		foreach (SetMenuItem menuItem in menuItems)
		{
			SetTag menuTag = menuItem.item.GetComponent<SetTag>();

			foreach (SetTag mmTag in menuTag.manualMenu.up)
			{
				if (MenuItemFromTag(mmTag) != null || menuTag.manualMenu.noLinkIfBlank)
				{
					SetMenuItem menuLink = MenuItemFromTag(mmTag);

					if ((menuLink != null) || menuTag.manualMenu.noLinkIfBlank)
					{
						menuItem.up = menuLink;
						if (menuLink != null)
							break;
					}
				}
			}

			foreach (SetTag mmTag in menuTag.manualMenu.down)
			{
				if (MenuItemFromTag(mmTag) != null || menuTag.manualMenu.noLinkIfBlank)
				{
					SetMenuItem menuLink = MenuItemFromTag(mmTag);
					
					if ((menuLink != null) || menuTag.manualMenu.noLinkIfBlank)
					{
						menuItem.down = menuLink;
						if (menuLink != null)
							break;
					}
				}
			}

			foreach (SetTag mmTag in menuTag.manualMenu.left)
			{
				if (MenuItemFromTag(mmTag) != null || menuTag.manualMenu.noLinkIfBlank)
				{
					SetMenuItem menuLink = MenuItemFromTag(mmTag);
					
					if ((menuLink != null) || menuTag.manualMenu.noLinkIfBlank)
					{
						menuItem.left = menuLink;
						if (menuLink != null)
							break;
					}
				}
			}

			foreach (SetTag mmTag in menuTag.manualMenu.right)
			{
				if (MenuItemFromTag(mmTag) != null || menuTag.manualMenu.noLinkIfBlank)
				{
					SetMenuItem menuLink = MenuItemFromTag(mmTag);
					
					if ((menuLink != null) || menuTag.manualMenu.noLinkIfBlank)
					{
						menuItem.right = menuLink;
						if (menuLink != null)
							break;
					}
				}
			}

			// When a direction has tags but none resolved, it links to the scene's shared
			// navigation item for that direction.
			if (menuTag.manualMenu.linkNavigationIfBlank)
			{
				if (menuItem.right == null && menuTag.manualMenu.right.Length > 0)
					menuItem.right = MenuItemFromTag(SceneManager.Instance.guiObjects.navigation.right);
				if (menuItem.left == null && menuTag.manualMenu.left.Length > 0)
					menuItem.left = MenuItemFromTag(SceneManager.Instance.guiObjects.navigation.left);
				if (menuItem.up == null && menuTag.manualMenu.up.Length > 0)
					menuItem.up = MenuItemFromTag(SceneManager.Instance.guiObjects.navigation.up);
				if (menuItem.down == null && menuTag.manualMenu.down.Length > 0)
					menuItem.down = MenuItemFromTag(SceneManager.Instance.guiObjects.navigation.down);
			}

			// Produces a string such as "U: top, D:  , L: left, R: right, " listing neighbour
			// names, with a blank for a missing link.
			menuItem.neighbors = "U: " + (menuItem.up == null? " " : menuItem.up.item.name) + ", D: " + (menuItem.down == null? " " : menuItem.down.item.name) + ", L: " + (menuItem.left == null? " " : menuItem.left.item.name) + ", R: " + (menuItem.right == null? " " : menuItem.right.item.name) + ", ";

			if (movementDict != null)
			{
				// Copies the item links onto the movement cells, so grid movement matches menu
				// navigation.
				TargetManager.MovementCell moveCell = movementDict[menuItem];
				if (menuItem.left != null)
					moveCell.left = movementDict[menuItem.left];
				if (menuItem.right != null)
					moveCell.right = movementDict[menuItem.right];
				if (menuItem.up != null)
					moveCell.up = movementDict[menuItem.up];
				if (menuItem.down != null)
					moveCell.down = movementDict[menuItem.down];
			}
		}

		menuItems.Sort(new SetMenuSorter());

		// An empty menu fails unless the interaction menu is in use; otherwise the center cell is
		// selected and the menu is pushed on the next frame.
		if (menuItems.Count == 0 && !useInteractionMenu)
			return false;

		SelectCenter();

		MenuManager.PushMenuNextFrame(this);

		return true;
	}

	public void Hit()
	{
		if ((playerHit) != null)
		AudioManager.Instance.PlaySound(playerHit.name,playerHitVolume);
		// Plays "hit" on each cell, not only the selected one.
		foreach (ZapCell cell in cells)
			cell.sprite.gameObject.GetComponent<RagePixelSprite>().PlayNamedAnimation("hit");
	}

	public void Update()
	{
		if (!setup)   return;
		if (healthVariable != string.Empty)
		{
			if(!health.gameObject.activeSelf)
			{
				health.gameObject.SetActive(true);
				// With no charge gauge, the health gauge moves down 8 units once, when first
				// shown; a lone charge gauge is placed at y 7.
				if(chargeVariable == string.Empty)
				health.gameObject.transform.localPosition -= Vector3.up*8;
			}

			// The stored value is used directly as the animation name.
			health.PlayNamedAnimation(Memory.GetString(healthVariable));
		}

		if (chargeVariable != string.Empty)
		{
			if(!charge.gameObject.activeSelf)
			{
				charge.gameObject.SetActive(true);
				if(healthVariable == string.Empty)
				{
					charge.gameObject.transform.localPosition = Vector3.up*7;
				}
			}
			charge.PlayNamedAnimation(Memory.GetString(chargeVariable));
		}
	}

    public override void OnPush()
    {
        SelectCenter();
    }

    public override void HandleInput(InputEvent inputEvent)
    {
        if (!Enabled) return;
        SetMenuItem oldSelection = Selected;

        if (Selected != null)
        {

            if (inputEvent.HasFlag(InputFlag.SELECT))
                TriggerSelected();
            if (inputEvent.HasFlag(InputFlag.LEFT))
            {
                Selected = Selected.left;
                dpad = true;
            }
            if (inputEvent.HasFlag(InputFlag.RIGHT))
            {
                Selected = Selected.right;
                dpad = true;
            }
            if (inputEvent.HasFlag(InputFlag.UP))
            {
                Selected = Selected.up;
                dpad = true;
            }
            if (inputEvent.HasFlag(InputFlag.DOWN))
            {
                Selected = Selected.down;
                dpad = true;
            }
        }
        else if (menuItems.Count > 0 && dpad)
            SelectCenter();

        // A move onto a missing link tries the menu links; if none apply, the old selection
        // returns, or the center cell if there was none.
        if (Selected == null)
        {
            HighlightSelection(true);
            if (!CheckMenuLinks(inputEvent))
            {
                if (oldSelection == null)
                {
                    if (menuItems.Count == 0)
                    {
                        return;
                    }
                    SelectCenter();
                    oldSelection = Selected;
                }
                Selected = oldSelection;
                HighlightSelection(false);
            }
        }
        else if (Selected != oldSelection)
        {
            Selected.triggered = false;
            HighlightSelection(true);
        }
    }

	protected override void SetRollover(string item)
	{

	}

	public void AddHealth(int boost)
	{
		if(healthVariable != string.Empty)
		{
			int health_ = 0;
			string hstring = Memory.GetString(healthVariable);
			// A missing or unparsable value counts as 0; the result is kept within 0 to 10, so "7"
			// with a boost of 5 stores "10".
			int.TryParse(hstring, out health_);
			health_ = Mathf.Clamp(health_+boost, 0, 10);
			Memory.SetString(healthVariable, health_.ToString());
		}
	}

	public void AddCharge(int boost)
	{
		if(chargeVariable != string.Empty)
		{
			int charge_ = 0;
			string cstring = Memory.GetString(chargeVariable);
			int.TryParse(cstring, out charge_);
			charge_ = Mathf.Clamp(charge_+boost, 0, 10);
			Memory.SetString(chargeVariable, charge_.ToString());
		}
	}

    void SelectCenter()
    {
        foreach (SetMenuItem item in menuItems)
        {
            // Selects the item whose object is named "center"; if none exists, the selection does
            // not change.
            if (item.item.name == "center")
            {
                Selected = item;
                HighlightSelection(false);
                break;
            }
        }
    }

    protected override void TriggerSelected()
	{
		if (reticleSprite == null)
			reticleSprite = reticle.GetComponent<RagePixelSprite>();

		bool empty = false;
		if (chargeVariable != string.Empty)
		{
			int charge_ = 0;
			string cstring = Memory.GetString(chargeVariable);
			int.TryParse(cstring, out charge_);
			// Zero or less charge is an empty shot: a click sound plays, the reticle shows
			// "lowcharge", and only freeHit targets can be hit.
			if(charge_ <= 0)
			{
				AudioManager.Instance.PlaySound("Operating System Click",0.4f);
				empty = true;
			}
		}

		if (empty)
			reticleSprite.PlayNamedAnimation("lowcharge");
		else
			reticleSprite.PlayNamedAnimation("shoot");

		CursorCollider cursor = selected.item.GetComponent<CursorCollider>();

		int hitType = 0;

		bool miss = true;
		bool allFree = true;

		List<Target> hitTargets = new List<Target>();

		for (int i = 0; i < TargetManager.Instance.targets.Count; i++)
		{
			Target target = TargetManager.Instance.targets[i];

			if (empty && !target.freeHit)
				continue;

			// Targets in cover are skipped. A target with a CursorCollider is hit when the
			// collider overlaps the cell's collider; one without is hit when its position lies
			// inside.
			if (target.InCover())
				continue;

			CursorCollider targetCollider = target.GetComponent<CursorCollider>();

			if (targetCollider != null)
			{
				if (cursor.Contains(targetCollider))
				{
					// Keeps the largest hit type as an int, which chooses the hit sound.
					hitType = Mathf.Max(hitType, (int)target.CurrentHitType());
					hitTargets.Add(target);

					miss = false;
					if (!target.freeHit)
						allFree = false;
				}
			}
			else if (cursor.Contains(target.transform.position))
			{
				hitType = Mathf.Max(hitType, (int)target.CurrentHitType());
				hitTargets.Add(target);

				miss = false;
				if (!target.freeHit)
					allFree = false;
			}
		}

		if (TargetManager.Instance.onFire != null && !TargetManager.Instance.waitingForWave)
		{
			// onFire runs on a miss or when any target hit is not free, and never while waiting
			// for a wave.
			if (miss || !allFree)
				TargetManager.Instance.onFire();
		}

		foreach (Target target in hitTargets)
			target.Hit();

		// Empty shots play no hit sound; the charge value is read here but not changed.
		if (hitSoundDict.ContainsKey((TargetBehavior.HitType)hitType) && !empty)
		{
			HitSound sound = hitSoundDict[(TargetBehavior.HitType)hitType];
			AudioManager.Instance.PlaySound(sound.sound.name,sound.volume);
		}
	}

	protected override void HighlightSelection(bool playSound)
	{
		if (selected != null)
		{
			foreach (ZapCell cell in cells)
				if (cell.sprite.gameObject == selected.item)
				{
					reticle.transform.parent = cell.sprite.transform;
					// The reticle takes the cell offset as its local position and a z of -1
					// relative to the cell.
					reticle.transform.localPosition = new Vector3(cell.offset.x, cell.offset.y, -1);
					reticle.SetActive(true);
				}
		}
		else
			reticle.SetActive(false);
	}
}
