/*
 * Runs a glyph-matching puzzle. A grid of glyph sprites is built from the "Glyph" resource, and a
 * hidden pattern of distinct glyph indices is picked at random. The player toggles glyphs with the
 * mouse or with directional input through the SetMenu base. Once enough glyphs are selected,
 * DisplaySelection reveals the active glyphs one by one in the display slots, locks those that are
 * in the pattern and counts the right ones. A full match runs Victory and onSuccess; otherwise
 * onFail or Continue starts a new round.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// One selectable glyph. isActive is the player's toggle, and lockActive pins the glyph on once it
/// has been confirmed as part of the pattern.
/// </summary>
public class Glyph : MonoBehaviour {

    public RagePixelSprite sprite;
    public bool isActive;
    public bool lockActive;

    public Color activeColor;
    public Color inactiveColor;

    public Color activeHighlightColor;
    public Color inactiveHighlightColor;

    public void ToggleSelection() {
        // A locked glyph stays active: with lockActive true the result is true whether isActive
        // was true or false.
        isActive = (!isActive) || lockActive;

        Highlight();
    }

    public void Highlight() {
        sprite.SetTintColor(isActive ? activeColor : inactiveColor);
    }

    public void HighlightSelection() {
        sprite.SetTintColor(isActive ? activeHighlightColor : inactiveHighlightColor);
    }
}

public class GlyphWidget : SetMenu {

    /// <summary>
    /// Set by Victory; once it is true, TriggerSelected ignores all input.
    /// </summary>
    bool finished = false;

    public int numGlyphs = 10;

    public int spacing = 20;
    public int glyphsPerRow = 5;

    /// <summary>
    /// Glyphs toggled on in this round; reaching patternLength starts the check.
    /// </summary>
    int numGlyphsSelected = 0;
    public RagePixelSprite[] glyphSprites;
    public RagePixelSprite[] displayGlyphs;

    public GameObject display;

    public Color activeColor;
    public Color inactiveColor;

    public Color activeHighlightColor;
    public Color inactiveHighlightColor;

    private bool takeInput = true;

    public System.Action onStart;
    public System.Action onSuccess;
    public System.Action onFail;

    public AudioClip appear;
    public AudioClip disappear;
    public AudioClip success;
    public AudioClip fail;
    public AudioClip processing;
    
    public AudioClip select;
    public AudioClip toggle;

    public bool lockCorrect = false;

    public string numRightVariable = "$correctGlyphs";

    public int patternLength = 4;
    /// <summary>
    /// Distinct indices into glyphs, chosen by BuildSetMenu.
    /// </summary>
    int[] pattern;
    List<Glyph> glyphs;

    public Dictionary<Glyph, SetMenuItem> setMenuItemFromGlpyh;
    public Dictionary<SetMenuItem, Glyph> glyphFromSetMenuItem;

    public bool test = false;

    /// <summary>
    /// Registers with SceneManager and stays hidden until Setup is called.
    /// </summary>
    void Start() {
        SceneManager.Instance.gw = this;
        gameObject.SetActive(false);
    }

    public void Setup() {
        gameObject.SetActive(true);
        BuildSetMenu();
    }

    public override bool BuildSetMenu(string tag = null, bool push = true) {
        pattern = new int[patternLength];

        // Forces two rows; for example, numGlyphs 10 gives 5 per row.
        glyphsPerRow = numGlyphs / 2;

        glyphs = new List<Glyph>();
        glyphSprites = new RagePixelSprite[numGlyphs];

        GameObject gl = Resources.Load("Glyph") as GameObject;

        for (int i = 0; i < numGlyphs; i++) {
            glyphSprites[i] = Instantiate(gl).GetComponent<RagePixelSprite>();
            glyphSprites[i].GoToFrame(i);
            glyphSprites[i].SetTintColor(inactiveColor);

            glyphSprites[i].transform.parent = transform;
            // The column comes from i % glyphsPerRow and the row from i / glyphsPerRow. The (5 -
            // glyphsPerRow) * 0.5 term shifts narrower rows toward the middle of a five-wide
            // layout. With spacing 20 and 5 per row, glyph 7 lands at (40, 20).
            glyphSprites[i].transform.localPosition = new Vector3(spacing * ((i % glyphsPerRow) + ((5 - glyphsPerRow) * 0.5f)), spacing * (i / glyphsPerRow), 0);
            glyphSprites[i].gameObject.SetActive(false);
        }

        setMenuItemFromGlpyh = new Dictionary<Glyph, SetMenuItem>();
        glyphFromSetMenuItem = new Dictionary<SetMenuItem, Glyph>();

        foreach (RagePixelSprite s in glyphSprites) {
            Glyph g = s.gameObject.AddComponent<Glyph>();
            g.sprite = s;

            g.activeColor = activeColor;
            g.inactiveColor = inactiveColor;
            g.activeHighlightColor = activeHighlightColor;
            g.inactiveHighlightColor = inactiveHighlightColor;

            glyphs.Add(g);

            SetMenuItem item = new SetMenuItem();
            setMenuItemFromGlpyh.Add(g, item);
            glyphFromSetMenuItem.Add(item, g);
            item.item = s.gameObject;
            CursorCollider collider = s.gameObject.GetComponent<CursorCollider>();
            // Adds a box collider and a cursor hook only when the prefab lacks them.
            if(collider == null) {
                BoxCollider2D col = s.gameObject.AddComponent<BoxCollider2D>();

                collider = s.gameObject.AddComponent<CursorCollider>();
                collider.Colliders.Add(col);
            }

            collider.OnMouseEnter = (GameObject enteredObject) => {
                if(Enabled && takeInput) {
                    for(int i = 0; i < menuItems.Count; i++) {
                        SetMenu.SetMenuItem item2 = menuItems[i];
                        if(item2.item == enteredObject) {
                            selected = item2;

                            HighlightSelection(true);
                            break;
                        }
                    }
                }
            };

            collider.OnMouseExit = (GameObject exitedObject) => {
                if(selected != null && takeInput) {
                    selected.triggered = false;
                    if (selected.item == exitedObject && Enabled) {
                        var glyph = selected.item.GetComponent<Glyph>();
                        glyph.Highlight();
                        selected = null;
                        foreach (SpriteHighlight highlight in highlights) {
                            highlight.Clear();
                        }

                        // After the mouse leaves a glyph, selection moves to whichever glyph still
                        // under the mouse has the smallest local z.
                        float min = float.MaxValue;
                        for (int i = 0; i < menuItems.Count; i++) {
                            var newitem = menuItems[i];
                            if (newitem.item.GetComponent<CursorCollider>() && newitem.item.GetComponent<CursorCollider>().HasMouseOver()) {
                                if (min > newitem.item.transform.localPosition.z) {
                                    min = newitem.item.transform.localPosition.z;
                                    selected = newitem;
                                }
                            }
                        }
                        if (selected != null) {
                            HighlightSelection(true);
                        }
                    }
                }
            };
            collider.OnMouseClick = (GameObject clickedObject) => {
                if (selected != null && clickedObject == selected.item && Enabled && takeInput) {
                    // An item that is already triggered can be clicked again only while the dialog
                    // typewriter is idle and shows no text.
                    if (!selected.triggered || (!DialogManager.getInstance().dialogTypewriter.typing && DialogManager.getInstance().dialogTypewriter.Text.Trim().Length == 0)) {
                        TriggerSelected();
                        if (DialogManager.getInstance().dialogTypewriter != null) {
                            DialogManager.getInstance().dialogTypewriter.ignoreNextSet = false;
                        }
                    }
                }
            };
            menuItems.Add(item);
        }
        // Links each item to its grid neighbours and uses null at the edges. "up" goes from row 0
        // to the same column in row 1 (i + glyphsPerRow) and "down" goes the reverse way, so only
        // two rows are linked.
        for(int i = 0; i < glyphs.Count; i++) {
            SetMenuItem item = setMenuItemFromGlpyh[glyphs[i]];
            if(i < glyphsPerRow) {
                item.down = null;
            }
            else {
                item.down = setMenuItemFromGlpyh[glyphs[i - glyphsPerRow]];
            }
            if (i >= glyphsPerRow) {
                item.up = null;
            }
            else {
                item.up = setMenuItemFromGlpyh[glyphs[i + glyphsPerRow]];
            }

            if(i % glyphsPerRow == 0) {
                item.left = null;
            }
            else {
                item.left = setMenuItemFromGlpyh[glyphs[i - 1]];
            }
            if((i + 1) % glyphsPerRow == 0) {
                item.right = null;
            }
            else {
                item.right = setMenuItemFromGlpyh[glyphs[i + 1]];
            }
        }

        //Set up the display glyphs 
        int p = 0;
        int j = 0;
        List<int> pickedIncides = new List<int>();
        // Walks j around the glyph indices, starting at 1. Each unused index is taken with a 20%
        // chance until patternLength distinct indices are picked.
        while (p < patternLength) {
            j = (j + 1) % glyphs.Count;

            if (pickedIncides.Contains(j)) {
                continue;
            }

            if (Random.value < 0.2f) {
                pattern[p] = j;
                pickedIncides.Add(j);
                p++;
            }
        }

        displayGlyphs = new RagePixelSprite[patternLength];

        for (int i = 0; i < patternLength; i++) {
            displayGlyphs[i] = Instantiate(gl).GetComponent<RagePixelSprite>();
            displayGlyphs[i].GoToFrame(pattern[i]);

            displayGlyphs[i].transform.parent = transform;
            // All display slots share one position and stay hidden until DisplaySelection shows
            // them.
            displayGlyphs[i].transform.localPosition = new Vector3(spacing * 2, spacing * 0.5f, -5);

            displayGlyphs[i].SetTintColor(inactiveColor);
            displayGlyphs[i].gameObject.SetActive(false);
        }
        menuItems.Sort(new SetMenuSorter());
        if (menuItems.Count == 0 && !useInteractionMenu) {
            return false;
        }
        // After the sort, finds the previously selected item again by its GameObject, so the
        // selection survives a rebuild.
        if (Selected != null) {
            GameObject oldSelected = Selected.item;
            Selected = null;
            foreach (SetMenuItem item in menuItems) {
                if (item.item == oldSelected) {
                    Selected = item;
                    break;
                }
            }
        }
        StartCoroutine(StartGlyphDisplay());

        return true;
    }

    /// <summary>
    /// Reveals the grid glyphs 0.1 s apart. It then hands off to onStart if set, and otherwise
    /// pushes this menu itself.
    /// </summary>
    IEnumerator StartGlyphDisplay() {
        AudioManager.Instance.PlaySound(appear.name, 1f, false);
        for (int i = 0; i < glyphSprites.Length; i++) {
            glyphSprites[i].gameObject.SetActive(true);
            yield return new WaitForSeconds(0.1f);
        }

        if(onStart != null) {
            onStart();
        }
        else {
            MenuManager.PushMenuNextFrame(this);
        }
    }

    /// <summary>
    /// Restores the normal tint on the previous selection before highlighting the new one, then
    /// remembers the new one in lastSelected.
    /// </summary>
    protected override void HighlightSelection(bool playSound) {

        if(lastSelected != null && lastSelected.item != null) {
            Glyph g = lastSelected.item.GetComponent<Glyph>();
            g.Highlight();
        }

        if (selected != null) {
            if(selected.item != null) {
                Glyph g = selected.item.GetComponent<Glyph>();

                g.HighlightSelection();
            }
            AudioManager.Instance.PlaySound(select.name, 1f, false);
        }
        lastSelected = selected;
    }

    public override void HandleInput(InputEvent inputEvent) {
        if (!Enabled) {
            return;
        }
        // This local shadows the field. It holds the selection from before this input, so a move
        // off the grid edge can be undone below.
        SetMenuItem lastSelected = Selected;
        if (Selected != null) {
            if (inputEvent.HasFlag(InputFlag.SELECT)) {
                TriggerSelected();
            }

            if (inputEvent.HasFlag(InputFlag.LEFT)) {
                Selected = Selected.left;

                dpad = true;
            }
            if (inputEvent.HasFlag(InputFlag.RIGHT)) {
                Selected = Selected.right;

                dpad = true;
            }
            if (inputEvent.HasFlag(InputFlag.UP)) {
                Selected = Selected.up;

                dpad = true;
            }
            if (inputEvent.HasFlag(InputFlag.DOWN)) {
                Selected = Selected.down;

                dpad = true;
            }
        }
        else if (menuItems.Count > 0 && dpad) {
            Selected = menuItems[SceneManager.Instance.flipGUI ? menuItems.Count - 1 : 0];
        }

        // The selection became null, for example by stepping past an edge. Menu links get the
        // first chance to handle the input; otherwise the previous item, or the first or last item
        // by flipGUI, is selected again.
        if (Selected == null) {
            HighlightSelection(true);

            if (CheckMenuLinks(inputEvent)) {
                return;
            }

            if (lastSelected == null) {
                if (menuItems.Count == 0) {
                    return;
                }
                lastSelected = menuItems[SceneManager.Instance.flipGUI ? menuItems.Count - 1 : 0];
            }
            Selected = lastSelected;
            HighlightSelection(true);
        }
        else {
            if (Selected != lastSelected) {
                Selected.triggered = false;
                HighlightSelection(true);
            }
        }
    }

    protected override void TriggerSelected() {
        if (!takeInput || finished) {
            return;
        }

        if (selected == null)
            return;
        
        Glyph g = selected.item.GetComponent<Glyph>();

        // A locked active glyph doesn't change the count, since ToggleSelection keeps it on.
        // Toggling an unlocked active glyph takes the count from, for example, 3 to 2.
        if (g.isActive && !g.lockActive) {
            numGlyphsSelected--;
        }
        else if (!g.isActive) {
            numGlyphsSelected++;
        }
        AudioManager.Instance.PlaySound(toggle.name, 1f, false); 

        g.ToggleSelection();

        if (dpad) {
            g.HighlightSelection();
        }

        // Input stays off until Continue turns it back on.
        if (numGlyphsSelected >= patternLength) {
            takeInput = false;
            StartCoroutine(DisplaySelection());
        }
    }

    /// <summary>
    /// Starts a new round. If lockCorrect is false, locked glyphs are unlocked first and then
    /// toggled off like the rest; otherwise they stay locked and active.
    /// </summary>
    public void Continue() {
        foreach (RagePixelSprite s in displayGlyphs) {
            s.gameObject.SetActive(false);
        }
        foreach (Glyph g in glyphs) {
            if ((!lockCorrect) && g.lockActive) {
                g.lockActive = false;
            }

            if (g.isActive) {
                g.ToggleSelection();
            }
        }
        takeInput = true;
        MenuManager.PushMenuNextFrame(this);
    }

    public void Finish() {
        foreach (RagePixelSprite s in displayGlyphs) {
            s.gameObject.SetActive(false);
        }
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Spins glyphIndex through every glyph and shows each one in the current display slot. The
    /// slot settles on an active, not yet shown glyph with chance (displayIndex + 1) /
    /// patternLength. With patternLength 4 that chance rises 0.25, 0.5, 0.75, 1, and the delay
    /// grows by 0.1 s per filled slot.
    /// </summary>
    IEnumerator DisplaySelection() {

        int displayIndex = 0;
        List<int> displayedGlyph = new List<int>();

        displayGlyphs[displayIndex].gameObject.SetActive(true);
        int glyphIndex = 0;

        while (true) {
            displayGlyphs[displayIndex].GoToFrame(glyphIndex);

            if ((Random.value < ((1f / patternLength) * (displayIndex + 1))) && glyphs[glyphIndex].isActive && !displayedGlyph.Contains(glyphIndex)) {
                for (int i = 0; i < patternLength; i++) {
                    // Only glyphs in the pattern get locked, so the count below can subtract the
                    // wrong picks.
                    if (pattern[i] == glyphIndex) {
                        glyphs[glyphIndex].lockActive = true;
                    }
                }

                displayedGlyph.Add(glyphIndex);
                displayIndex++;
            }

            AudioManager.Instance.PlaySound(processing.name, 1f, false);

            yield return new WaitForSeconds((displayIndex + 1) * 0.1f);

            if (displayIndex >= displayGlyphs.Length) {
                // Subtracts every active glyph that is not locked as correct. The remainder is
                // saved as a string under numRightVariable and compared with patternLength.
                foreach (Glyph g in glyphs) {
                    if (g.isActive && !g.lockActive)
                        numGlyphsSelected--;
                }
                Memory.SetString(numRightVariable, "" + numGlyphsSelected);
                if (numGlyphsSelected == patternLength) {
                    StartCoroutine(Victory());
                }

                else {
                    AudioManager.Instance.PlaySound(fail.name, 1f, false);
                    foreach (RagePixelSprite s in displayGlyphs) {
                        s.SetTintColor(Color.red);
                    }

                    yield return new WaitForSeconds(0.25f);

                    foreach (RagePixelSprite s in displayGlyphs) {
                        s.SetTintColor(inactiveColor);
                    }

                    // With lockCorrect, the count keeps the locked correct glyphs, which stay
                    // active through Continue.
                    if (!lockCorrect) {
                        numGlyphsSelected = 0;
                    }

                    if (onFail != null) {
                        onFail();
                    }
                    else {
                        Continue();
                    }
                }

                yield break;
            }
            else {
                displayGlyphs[displayIndex].gameObject.SetActive(true);
            }

            glyphIndex = (glyphIndex + 1) % numGlyphs;
        }
    }

    /// <summary>
    /// Blocks further input, hides the grid in reverse order 0.1 s apart, then blinks the display
    /// glyphs between activeColor and inactiveColor for as long as finished stays true.
    /// </summary>
    IEnumerator Victory() {
        finished = true;
        AudioManager.Instance.PlaySound(success.name, 1f, false);
        if (onSuccess != null) {
            onSuccess();
        }
        AudioManager.Instance.PlaySound(disappear.name, 1f, false);

        for (int i = glyphSprites.Length - 1; i >= 0; i--) {
            glyphSprites[i].gameObject.SetActive(false);
            yield return new WaitForSeconds(0.1f);
        }

        while (finished) {          
            foreach (RagePixelSprite s in displayGlyphs) {
                s.SetTintColor(activeColor);
            }

            yield return new WaitForSeconds(0.5f);

            foreach (RagePixelSprite s in displayGlyphs) {
                s.SetTintColor(inactiveColor);
            }

            yield return new WaitForSeconds(0.25f);
        }
    }
}
