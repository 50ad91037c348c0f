/*
 * Drives a text-entry menu in one of two modes: an on-screen grid of keys navigated by d-pad and
 * mouse, or typed characters read from the physical keyboard. Create sets up the text field and
 * the allowed character set, and in on-screen mode it also builds the Letter keys. It then calls
 * BuildSetMenu, which turns each key into a SetMenuItem with mouse callbacks and direction links
 * found by GetNeighbors. Key presses, typed text and back input all go through AddString, which
 * edits entry within maxLength and the shift style, then redraws the text and the counter.
 * Complete passes entry to onComplete, destroys the keys and empties the per-session lists, so
 * Create must run again before the next use.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class KeyboardMenu : SetMenu
{
    /// <summary>
    /// With all, the on-screen shift/caps/lower key is built. With upper or lower, that key is left
    /// out and AddString forces the whole entry into that case.
    /// </summary>
    public enum shiftStyle
    {
        all,
        upper,
        lower
    }
    
    List<Letter> letters = new List<Letter>();
    RagePixelText charactersRemaining;
    /// <summary>
    /// Maps each key's GameObject name at build time to its menu item, for example "done" or "9",
    /// so BuildSetMenu can add cross-row links. It is filled before Create toggles Caps, and
    /// toggling Caps renames the key objects.
    /// </summary>
    Dictionary<string, SetMenuItem> KeyDictionary = new Dictionary<string, SetMenuItem>();
    Letter shift;
    public int xSpacing = 11;
    public int ySpacing = 10;
    /// <summary>
    /// Running vertical position for the rows built in Create; each finished row moves it down by
    /// ySpacing.
    /// </summary>
    int currOffset;
    public bool useKeyboard = false;
    /// <summary>
    /// -1 means there is no length limit and no characters-remaining counter.
    /// </summary>
    public int maxLength = -1;
    public Vector2 remainingCharacterOffset = new Vector2(155, -55);

    public string prompt = string.Empty;
    public string entry = string.Empty;
    /// <summary>
    /// True between Create and Complete; back handling in HandleInput and keyboard typing in Update
    /// only act while it is set.
    /// </summary>
    bool created;
    public bool active;

    string blinkString = "| ";
    public bool canCancel = true;

    /// <summary>
    /// Characters that AddString accepts: space, the digits when showNumbers is set, and every
    /// letter in both cases. It is rebuilt on every Create.
    /// </summary>
    string allowedCharacters = string.Empty;

    public shiftStyle style = shiftStyle.all;

    public bool showNumbers = false;

    public RagePixelSpriteSheet spriteSheet;

    public RagePixelText textField;

    public float timeCreated;

    #region Easter Egg Code

    private static Dictionary<string, int> ee;
    #endregion

    protected override int InputFlags()
    {
        return base.InputFlags() | (int)InputFlag.RELEASED;
    }

    public void UpdateCharactersRemaining()
    {
        // Grey while under the limit, red once full. For example, an entry of 5 with maxLength 12
        // shows a grey "5/12", and 12 of 12 shows it in red.
        string color = entry.Length < maxLength ? "<color=128,128,128>" : "<color=255,0,0>";
        charactersRemaining.SetText(color + entry.Length.ToString() + "/" + maxLength.ToString() + "</color>");
        // Places the label left of the configured offset by half its rendered width, and truncates
        // x to whole units.
        charactersRemaining.transform.localPosition = new Vector3((int)(remainingCharacterOffset.x - charactersRemaining.GetComponent<Renderer>().bounds.extents.x), remainingCharacterOffset.y, 0);
    }

    public void Create(string _entry = "", int startingOffset = 0, bool reCreate = false)
    {
        this.currOffset = 0;

        // The counter object is made once and kept across later calls to Create.
        if (maxLength != -1 && charactersRemaining == null)
        {
            charactersRemaining = new GameObject("remainingCharacters").AddComponent<RagePixelText>();
            charactersRemaining.spriteSheet = spriteSheet;
            charactersRemaining.transform.parent = transform;
        }
        // When reCreate is set, startingOffset is ignored and the layout starts at 0.
        if (!reCreate)
            this.currOffset -= startingOffset;
        this.timeCreated = Time.time;
        // The mode is fixed for this session from the input manager. When it is true, no keys are
        // built and Update feeds typed characters instead.
        this.useKeyboard = InputManager.Instance.usingKeyboard;
        this.allowedCharacters = " ";
        this.entry = _entry;
        if (textField == null)
        {
            textField = this.gameObject.AddComponent<RagePixelText>();
            textField.spriteSheet = this.spriteSheet;
        }

        // The prompt line takes the first row, so the keys start one ySpacing below it.
        this.currOffset -= this.ySpacing;
        this.textField.textKerning = 1;
        this.textField.SetText(prompt + entry);
        this.textField.blinkString = blinkString;
        this.textField.blinkRate = 0.5f;
        this.textField.blinkOnNextLine = false;
        this.textField.blinkStyle = RagePixelText.BlinkStyle.cycle;

        if (showNumbers)
        {
            for (int i = 0; i <= 9; i++)
            {
                allowedCharacters += "" + i;
            }
        }
        // Each letter is added as lowercase then uppercase, giving "aAbB...", because key names
        // and typed input can arrive in either case.
        for (char c = 'a'; c <= 'z'; c++)
        {
            allowedCharacters += "" + c + c.ToString().ToUpper();
        }

        if (!this.useKeyboard)
        {
            if (showNumbers)
            {
                for (int i = 0; i <= 9; i++)
                {
                    Letter l = new Letter("" + i, this);
                    // The digit row sits on its own line above the letters, one xSpacing per
                    // digit.
                    l.transform.localPosition = new Vector3(i * this.xSpacing, this.currOffset);
                    this.letters.Add(l);
                    allowedCharacters += "" + i;
                }
                this.currOffset -= this.ySpacing;
            }
            // Letters form two rows of 13. For example, 'n' has pos 13, so it sits in column 0 of
            // the second row, one ySpacing below 'a'.
            for (char c = 'a'; c <= 'z'; c++)
            {
                Letter l = new Letter("" + c, this);
                int pos = c - 'a';
                l.transform.localPosition = new Vector3((pos % 13) * this.xSpacing, -((pos / 13) * ySpacing) + this.currOffset);
                this.letters.Add(l);
            }
            Letter space = new Letter("space", this);
            // The bottom row sits two rows below the top letter row. With a counter shown, the key
            // spacing shrinks from 5 to 4 key widths; with xSpacing 11, delete is at 0, space at
            // 44, caps at 88 and done at 132 (88 when there is no caps key).
            float x = maxLength != -1 ? 4 * this.xSpacing : 5 * this.xSpacing;
            space.transform.localPosition = new Vector3(x, currOffset - 2 * ySpacing);
            this.letters.Add(space);
            space.alwaysCaps = true;
            Letter delete = new Letter("delete", this);
            delete.transform.localPosition = new Vector3(0, currOffset - 2 * ySpacing);
            this.letters.Add(delete);
            delete.alwaysCaps = true;
            if (this.style == shiftStyle.all)
            {
                this.shift = new Letter("caps", this);
                this.shift.transform.localPosition = new Vector3(2 * x, currOffset - 2 * ySpacing);
                this.letters.Add(this.shift);
                shift.alwaysCaps = true;
            }
            Letter done = new Letter("done", this);
            done.transform.localPosition = new Vector3((this.style == shiftStyle.all ? 3 : 2) * x, currOffset - 2 * ySpacing);
            this.letters.Add(done);
            done.alwaysCaps = true;
            // Items are built while every key still has its lowercase name, which the
            // KeyDictionary lookups in BuildSetMenu depend on.
            this.BuildSetMenu(null);
            this.currentTag = "key";
            if (style != shiftStyle.lower)
            {
                // Letters start out uppercase unless the style is lower.
                foreach (Letter l in this.letters)
                    l.Caps = !l.Caps;
            }
            // Forcing Caps on the fixed keys renames their objects to uppercase, for example
            // "DONE". TriggerSelected lowercases names before matching, so these keys still work.
            done.Caps = true;
            delete.Caps = true;
            space.Caps = true;
        }

        // Queues the menu for input on the next frame and unblocks input. The counter is drawn
        // last, once all the objects exist.
        MenuManager.PushMenuNextFrame(this);
        InputManager.SetInputBlocked(false);
        this.created = true;
        this.active = true;
        if (maxLength != -1)
            this.UpdateCharactersRemaining();
    }

    public override void HandleInput(InputEvent inputEvent)
    {
        if (created)
        {
            // Back edits the entry before any menu handling. On the physical keyboard it clears
            // the entry and completes. On screen it deletes one character, or, when the entry is
            // empty and canCancel allows it, completes with an empty entry.
            if (inputEvent.HasFlag(InputFlag.BACK))
            {
                if (useKeyboard)
                {
                    this.entry = string.Empty;
                    this.AddString("\n");
                }
                else if (this.entry.Length == 0)
                {
                    if (this.canCancel)
                        this.AddString("\n");
                }
                else
                {
                    this.AddString("\b");
                }
            }
        }

        if (!Enabled)
            return;

        // In interaction menus, back moves focus to the linked menu instead: rightward when the
        // GUI is flipped, leftward otherwise. The selection is dropped if a link was taken.
        if (useInteractionMenu)
        {
            if (inputEvent.HasFlag(InputFlag.BACK) ||
                inputEvent.HasFlag(InputFlag.BACK_NO_KB))
            {
                if (SceneManager.Instance.flipGUI)
                {
                    // Link Right
                    if (CheckMenuLinks(new InputEvent((int)InputFlag.RIGHT)))
                        Selected = null;
                }
                else
                {
                    // Link Left
                    if (CheckMenuLinks(new InputEvent((int)InputFlag.LEFT)))
                        Selected = null;
                }
                return;
            }
        }


        // Pass on input related to the second row
        // shoulder buttons
        if (inputEvent.HasFlag(InputFlag.RIGHT_TRIGGER_HOLD) ||
            inputEvent.HasFlag(InputFlag.LEFT_TRIGGER_HOLD))
        {
            SceneManager.Instance.CheckNavigationForInput(inputEvent);
            return;
        }

        // Store the old selection so we can reselect it if we need to
        SetMenuItem oldSelection = this.Selected;

        // Each direction replaces Selected with that item's stored neighbor, which may be null. If
        // one event carries several flags, they apply in the order written.
        if (this.Selected != null)
        {
            // Select
            if (inputEvent.HasFlag(InputFlag.SELECT))
            {
                dpad = true;
                this.TriggerSelected();
            }

            // Left
            if (inputEvent.HasFlag(InputFlag.LEFT))
            {
                Selected = this.Selected.left;
                dpad = true;
            }

            // Right
            if (inputEvent.HasFlag(InputFlag.RIGHT))
            {
                Selected = this.Selected.right;
                dpad = true;
            }

            // Up
            if (inputEvent.HasFlag(InputFlag.UP))
            {
                Selected = this.Selected.up;
                dpad = true;
            }

            // Down
            if (inputEvent.HasFlag(InputFlag.DOWN))
            {
                Selected = this.Selected.down;
                dpad = true;
            }

        }
        else if (this.menuItems.Count > 0 && InputManager.Instance.dpad)
            Selected = this.menuItems[(SceneManager.Instance.flipGUI ? this.menuItems.Count - 1 : 0)];

        // A null result means the move left the grid. Links to other menus are tried first;
        // otherwise the previous item is restored, falling back to the first item, or the last
        // when the GUI is flipped.
        if (Selected == null)
        {
            this.HighlightSelection(false);
            if (CheckMenuLinks(inputEvent))
                return;

            // We didn't have a selection, and left/right didn't
            // find a new one.  Reset to the old one, if we had one
            if (oldSelection == null)
            {
                if (this.menuItems.Count == 0)
                    return;
                oldSelection = this.menuItems[(SceneManager.Instance.flipGUI ? this.menuItems.Count - 1 : 0)];
                    
            }
            Selected = oldSelection;
            HighlightSelection(false);
        }
        else if (Selected != oldSelection)
        {
            // Clearing triggered on a newly selected item lets it be clicked again.
            Selected.triggered = false;
            this.HighlightSelection(true);
        }

    }

    /// <summary>
    /// The nearest item that GetNeighbors finds in each direction, or null where there is none.
    /// </summary>
    struct Neighbors
    {
        public SetMenuItem right;
        public SetMenuItem left;
        public SetMenuItem up;
        public SetMenuItem down;
    }

    /// <summary>
    /// The tag argument is not read; items come from the letters list, and keys outside the active
    /// region are skipped.
    /// </summary>
    public override bool BuildSetMenu(string tag, bool push = true)
    {
        // Cache clickable text objects
        foreach (Letter l in letters)
        {
            GameObject center = l.transform.gameObject;
            if (center == null)
                continue;

            if (!InActiveRegion(center))
                continue;

            SetMenuItem item = new SetMenuItem();
            item.item = center;
            // Dictionary.Add throws if two keys share a name, so every key label must be unique.
            this.KeyDictionary.Add(item.item.name, item);

            CursorCollider l_cursorCol = center.GetComponent<CursorCollider>();

            if (l_cursorCol == null)
            {
                // Add a collider so we know where to move the cursor to and from
                BoxCollider2D l_collider = center.AddComponent<BoxCollider2D>();
                
                // Small colliders, such as those on single-character labels, are enlarged to 6 by
                // 6 and offset so the cursor can hit them.
                if (l_collider.size.x < 6)
                {
                    l_collider.size = new Vector2(6, 6);
                    l_collider.offset = new Vector2(2,2);
                }
                
                l_cursorCol = center.AddComponent<CursorCollider>();
                l_cursorCol.Colliders.Add(l_collider);

            }

            // On hover, the entered key is selected unless the current selection has a lower z and
            // is still under the mouse.
            l_cursorCol.OnMouseEnter = (GameObject enteredObject) =>
            {
                if (Enabled)
                {
                    foreach (SetMenuItem entry in this.menuItems)
                    {
                        if (entry.item == enteredObject)
                        {
                            if (Selected != null && entry != null)
                            {
                                if (Selected.item.transform.position.z < entry.item.transform.position.z
                                    && Selected.item.GetComponent<CursorCollider>().HasMouseOver())
                                {
                                    break;
                                }
                            }

                            Selected = entry;
                            this.HighlightSelection(true);
                            break;
                        }
                    }
                }

                
            };

            // When the cursor leaves the selected key, the key with the lowest local z among those
            // still under the mouse is selected. If none is under the mouse, nothing stays
            // selected.
            l_cursorCol.OnMouseExit = (GameObject exitedObject) =>
            {
                if (Selected != null)
                {
                    Selected.triggered = false;
                    if (Selected.item == exitedObject && Enabled)
                    {
                        // Turn off the selection
                        Selected = null;
                        foreach (SpriteHighlight hilt in this.highlights)
                        {
                            hilt.Clear();
                        }

                        // Starts at the largest float so that the first hovered key always wins
                        // the comparison.
                        float lowest = float.MaxValue;
                        foreach (SetMenuItem entry in this.menuItems)
                        {
                            if (entry.item.GetComponent<CursorCollider>() 
                                && entry.item.GetComponent<CursorCollider>().HasMouseOver())
                            {
                                if (lowest > entry.item.transform.localPosition.z)
                                {
                                    lowest = entry.item.transform.localPosition.z;
                                    Selected = entry;
                                }

                            }
                        }
                        if (Selected != null)
                            this.HighlightSelection(true);
                    }
                }

                
            };

            // Clicks only trigger the selected key. A key that was already triggered fires again
            // only when the dialog typewriter is idle and its text is empty.
            l_cursorCol.OnMouseClick = (GameObject clickedObject) =>
            {
                if (clickedObject == Selected.item && Enabled)
                {
                    if (!this.Selected.triggered || (!DialogManager.getInstance().dialogTypewriter.typing && DialogManager.getInstance().dialogTypewriter.Text.Trim() == string.Empty))
                    {
                        this.TriggerSelected();
                        if (DialogManager.getInstance().dialogTypewriter != null)
                        {
                            DialogManager.getInstance().dialogTypewriter.ignoreNextSet = false;
                        }
                    }
                }
            };

            // Add the option to the list
            menuItems.Add(item);

        }

        // Build Neighbors
        foreach (SetMenuItem item in menuItems)
        {
            // The first pass links the nearest key in each direction. A missing link is retried
            // from a far-away start point so that it wraps: a top-row key with no up gets the
            // nearest bottom-row key, and a rightmost key gets the leftmost one.
            Neighbors n = GetNeighbors(item);
            item.right = n.right;
            item.left = n.left;
            item.down = n.down;
            item.up = n.up;
            if (item.up == null)
                item.up = GetNeighbors(item, 0, -1).up;
            if (item.down == null)
                item.down = GetNeighbors(item, 0, 1).down;
            if (item.right == null)
                item.right = GetNeighbors(item, -1, 0).right;
            if (item.left == null)
                item.left = GetNeighbors(item, 1, 0).left;

            // A readable summary of the links, with a space standing for a missing direction.
            item.neighbors = string.Format("U: {0}, D: {1}, L: {2}, R: {3}, ",
                item.up == null ? " " : item.up.item.name,
                item.down == null ? " " : item.down.item.name,
                item.left == null ? " " : item.left.item.name,
                item.right == null ? " " : item.right.item.name);

        }

        // Build horizontal neighbors across rows
        this.KeyDictionary["done"].right = this.KeyDictionary["delete"];
        // The bottom row wraps horizontally between done and delete. Without the caps key, space
        // and done are linked directly to each other.
        this.KeyDictionary["delete"].left = this.KeyDictionary["done"];
        if (this.style != shiftStyle.all)
        {
            this.KeyDictionary["done"].left = this.KeyDictionary["space"];
            this.KeyDictionary["space"].right = this.KeyDictionary["done"];
        }

        // The digit row wraps between 9 and 0 in both directions.
        if (this.showNumbers)
        {
            this.KeyDictionary["0"].left = this.KeyDictionary["9"];
            this.KeyDictionary["9"].right = this.KeyDictionary["0"];
        }


        // With zero items, because every key was outside the active region, nothing is selected or
        // pushed.
        if (this.menuItems.Count == 0)
            return false;

        // Default to first item in containter
        Selected = this.menuItems[0];

        // Check to see if we need to highlight the selection
        // (it is possible, that our selection hasnt changed location)
        if (this.highlightSelection)
        {
            this.HighlightSelection(true);
        }

        // Add to the menu stack so we receive input
        if (push)
            MenuManager.PushMenuNextFrame(this);

        return true;
    }

    /// <summary>
    /// Scans every other item. Right and left take the nearest item with positive or negative dx,
    /// and up and down take the nearest with positive or negative dy. A nonzero override replaces
    /// that start coordinate with ±10000, so the scan finds the key closest to the opposite edge,
    /// which BuildSetMenu uses for wrapping.
    /// </summary>
    Neighbors GetNeighbors(SetMenuItem item, int xOverride = 0, int yOverride = 0)
    {
        float r_min = float.MaxValue;
        float l_min = float.MaxValue;
        float u_min = float.MaxValue;
        float d_min = float.MaxValue;

        Neighbors n = new Neighbors();
        n.down = n.right = n.left = n.up = null;
        Vector3 startPos = item.item.transform.position;
        // Find our neighbors
        foreach (SetMenuItem target in menuItems)
        {
            // If this is us then we don't care about our location
            if (target == item)
                continue;

            Vector3 targetPos = target.item.transform.position;

            // For example, with xOverride -1 the start x becomes -10000, so every target has dx >
            // 0 and the right result is the key nearest that far-left point.
            float dx = targetPos.x - (xOverride != 0 ? Mathf.Sign(xOverride) * 10000 : startPos.x),
                  dy = targetPos.y - (yOverride != 0 ? Mathf.Sign(yOverride) * 10000 : startPos.y),
                  distance = dx * dx + dy * dy;

            // Skips multi-character keys that lie exactly on the diagonal, including ones where dx
            // and dy are both zero.
            if (dx == dy && target.item.name.Length != 1)
                continue;

            
            // A key on the same row is measured by horizontal distance alone and gets dy 0, so it
            // never counts as up or down. The same-column check below does the mirror of this.
            if (targetPos.y == startPos.y && xOverride == 0)
            {
                // Same y position go for x being smallest
                dy = 0;
                distance = Mathf.Abs(dx);
                

            }
            if (targetPos.x == startPos.x && yOverride == 0)
            {
                // Same x position go for y being smallest
                dx = 0;
                distance = Mathf.Abs(dy);
            }
            
            if (dx > 0)
            {
                // target to the right
                if (distance < r_min)
                {
                    r_min = distance;
                    n.right = target;
                }
            }
            else if (dx != 0 && distance < l_min)
            {
                // target is to the left
                l_min = distance;
                n.left = target;
            }

            // Ties for up go to the later item in menuItems, because this test uses <= while the
            // other directions use <.
            if (dy > 0)
            {
                // target is above
                if (distance <= d_min)
                {
                    d_min = distance;
                    n.up = target;
                }
            }
            else if (dy != 0 && distance < u_min)
            {
                // target is below
                u_min = distance;
                n.down = target;
            }

        }
        // Directions with no candidate stay null.
        return n;
    }

    void Update()
    {
        // Keyboard text is ignored for the first half second after Create. Input.inputString holds
        // every character typed this frame and is passed on as one string.
        if (useKeyboard && Time.time - timeCreated > .5f && this.created && Input.inputString != string.Empty)
        {
            AddString(Input.inputString);
        }
    }

    protected override void TriggerSelected()
    {

        if (Selected == null)
            return;

        // Key object names follow Caps, so they are lowercased before matching. Letter keys fall
        // through to default and type their current name, for example "A" when uppercase.
        switch (Selected.item.name.ToLower())
        {
            case "done":
                Complete();
                break;
            case "space":
                AddString(" ");
                break;
            case "delete":
                AddString("\b");
                break;
            // The shift key cycles through three labels. shift turns letters uppercase and
            // relabels to caps; caps relabels to lower and leaves letters uppercase; lower
            // relabels to shift and flips letters back to lowercase.
            case "shift":
                shift.SetText("caps");
                foreach (Letter l in this.letters)
                    l.Caps = !l.Caps;
                break;
            case "caps":
                shift.alwaysCaps = false;
                shift.Caps = false;
                shift.SetText("lower");
                break;
            case "lower":
                shift.alwaysCaps = true;
                shift.SetText("shift");
                foreach (Letter l in this.letters)
                    l.Caps = !l.Caps;
                break;
            default:
                AddString(Selected.item.name);
                // Unless the key is locked at the lower label, typing one letter returns to
                // lowercase with the shift label. This means both shift and the initial uppercase
                // state last for a single character.
                if (this.style == shiftStyle.all && shift.GetText() != "lower")
                {
                    shift.alwaysCaps = true;
                    shift.SetText("shift");
                    foreach (Letter l in this.letters)
                        l.Caps = false;
                }
                break;
        }
        
    }

    /// <summary>
    /// Marks only the Letter whose object is the selected item, then hands off to the base class.
    /// </summary>
    protected override void HighlightSelection(bool playSound)
    {
        if (!Enabled)
            return;
        
        foreach (Letter l in letters)
        {
            l.Highlight = Selected == null ? false : l.transform.gameObject == Selected.item;
        }

        base.HighlightSelection(playSound);
    }

    /// <summary>
    /// Calls onComplete with the entry before the text field is cleared, then destroys every key
    /// object.
    /// </summary>
    public void Complete()
    {
        this.created = false;
        MenuManager.PopMenuIf(this);
        if (textField != null)
        {
            if (onComplete != null)
                onComplete(entry);
            textField.SetText(string.Empty);
            textField.blinkString = string.Empty;
        }
        foreach (SetMenuItem item in menuItems)
        {
            Destroy(item.item);
        }
        if (charactersRemaining != null)
            charactersRemaining.SetText(string.Empty);
        
        // Clearing the lists lets the next Create rebuild from empty; without this,
        // KeyDictionary.Add would throw on repeated names.
        letters.Clear();
        KeyDictionary.Clear();
        menuItems.Clear();
        Selected = null;
        prompt = string.Empty;
        if (this.useKeyboard)
        {
            InputManager.SetInputBlocked(false);
        }
        this.active = false;

    }

    public System.Action<string> onComplete;
    /// <summary>
    /// A newline or carriage return anywhere in the input ends entry. "\b" removes one character
    /// and does nothing on an empty entry. Other input is appended only if allowedCharacters
    /// contains it and the limit allows; otherwise the error sound plays.
    /// </summary>
    public void AddString(string input)
    {
        AudioManager.Instance.PlaySound("Type", 1, false);

        // useKeyboard is cleared before Complete, so Complete's input-unblock branch does not run
        // on this path.
        if (input.Contains("\n") || input.Contains("\r"))
        {
            this.useKeyboard = false;
            Complete();
            return;
        }
        if (input.Contains("\b"))
        {
            if (entry.Length != 0)
                entry = entry.Substring(0, entry.Length - 1);
        }
        else if (!allowedCharacters.Contains(input))
        {
            // Contains checks for a substring, so a multi-character string is accepted only if it
            // appears contiguously in allowedCharacters, such as "aA".
            AudioManager.Instance.PlaySound("Error", 0.5f, false, 0.2f);
        }
        else if (entry.Length < maxLength || maxLength == -1)
        {
            entry += input;
        }
        else
        {
            // At the limit, for example 12 of 12, further characters are refused.
            AudioManager.Instance.PlaySound("Error", 0.5f, false, 0.2f);
        }
        // The upper and lower styles recase the whole entry after every edit.
        switch (this.style)
        {
            case shiftStyle.upper:
                this.entry = this.entry.ToUpper();
                break;
            case shiftStyle.lower:
                this.entry = this.entry.ToLower();
                break;
        }
        this.textField.SetText(prompt + entry);
        if (maxLength != -1)
            UpdateCharactersRemaining();
    }
    /// <summary>
    /// One on-screen key: a RagePixelText object parented to the menu, named after its label and
    /// redrawn whenever its label, Caps or Highlight changes.
    /// </summary>
    class Letter
    {
        string letter;
        RagePixelText text;
        KeyboardMenu parentMenu;
        bool caps;
        bool highlight;
        public bool alwaysCaps;

        public Letter(string _letter, KeyboardMenu menuCallback)
        {
            this.letter = _letter;
            this.parentMenu = menuCallback;
            // The GameObject takes the label as its name, and that name is how keys are matched in
            // KeyDictionary and TriggerSelected.
            this.text = new GameObject(_letter.ToString()).AddComponent<RagePixelText>();
            this.text.spriteSheet = this.parentMenu.spriteSheet;
            this.text.gameObject.AddComponent<SetTag>();
            this.transform.parent = this.parentMenu.gameObject.transform;
            RebuildText();
        }

        public bool Highlight
        {
            get
            {
                return this.highlight;
            }
            set
            {
                this.highlight = value;
                RebuildText();
            }
        }
        public bool Caps
        {
            get
            {
                return this.caps;
            }
            set
            {
                this.caps = value;
                RebuildText();
            }
        }

        /// <summary>
        /// Exposes the text object's transform so keys can be positioned directly; assignments to
        /// it are ignored.
        /// </summary>
        public Transform transform
        {
            get
            {
                return this.text.transform;
            }
            private set
            {
            }
        }

        public string GetText()
        {
            return this.letter;
        }

        public void SetText(string _text)
        {
            this.letter = _text;
            RebuildText();
        }

        private void RebuildText()
        {
            // alwaysCaps only affects the drawn label. The object name, which TriggerSelected
            // types, follows caps alone.
            var displayName = (caps || alwaysCaps)? letter.ToString().ToUpper() : letter.ToString();
            if (this.highlight)
            {
                // Highlighted keys are drawn in yellow.
                displayName = "<color=255,255,0>" + displayName + "</color>";
            }
            this.text.textKerning = 1;
            this.text.SetText(displayName);
            this.text.gameObject.name = caps ? letter.ToString().ToUpper() : letter.ToString();
        }
    }
}
