/*
 * Builds a selectable text menu from newline-separated source text in which markup tags configure
 * each line, and draws it into a RagePixelText object with clickable regions. BuildMenu splits the
 * source into items and runs the preProcess tags once per line to attach widgets, labels and
 * direction or select actions. UpdateMenu redraws the whole text after each state change. When
 * selectedIndex differs from lastSelected, it also runs the selected line's action tags and then
 * OnSelection. Pad and keyboard input arrive through HandleInput and mouse input through the OnCC
 * handlers; both move the highlightedIndex and selectedIndex inherited from Menu, and both are
 * held back until DELAY_INPUT seconds after creationTime unless noDelay is set.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Reflection;

public class TextMenu : Menu {
    #region Menu Item
    /// <summary>
    /// One menu line. line keeps the raw text with every tag still in it and is reparsed at
    /// selection time. plaintext starts as the same text, has each matched preProcess tag removed,
    /// and is what HighlightedText returns.
    /// </summary>
    [Serializable]
    class TextMenuItem {
        public string line;
        /// <summary>
        /// Set by the label tag. Labels are drawn without a click region, and HandleInput,
        /// BuildMenu and DelaySelection step over them when moving the highlight.
        /// </summary>
        public bool label;
        /// <summary>
        /// Set by the reselect tag. Choosing the same item again clears the selection next frame so
        /// it can fire again; when OnSelection is set, the highlight is also dropped before the
        /// callback.
        /// </summary>
        public bool reselectable;
        /// <summary>
        /// Optional inline widget; its Print output is appended after the item's text on every
        /// redraw.
        /// </summary>
        public Field field;
        /// <summary>
        /// Filled by the LeftRight, UpDown and Select tags and run by HandleInput for the
        /// highlighted item, only when the matching flag did not itself move the highlight.
        /// </summary>
        public Action OnLeft;
        public Action OnRight;
        public Action OnUp;
        public Action OnDown;
        public Action OnSelect;

        /// <summary>
        /// Set by the noClick tag; the item is drawn without a click wrapper, so the mouse cannot
        /// highlight or select it.
        /// </summary>
        public bool noClick;
        public string plaintext = string.Empty;
    }
    [Serializable]
    class Field {
        public string variable;
        /// <summary>
        /// Extra width added to each slider click box, parsed from the padding field; only Slider
        /// reads it.
        /// </summary>
        public int padding;
        /// <summary>
        /// Menu that owns this field. Click handlers use it to check that the menu is active, to
        /// redraw it and to play its confirm sound.
        /// </summary>
        public TextMenu parentMenu;
        /// <summary>
        /// Name of a GameObject sent UpdateVariables after a slider click. It stays empty unless
        /// updateTarget was given, and Toggle never reads it.
        /// </summary>
        public string target = string.Empty;
        public virtual string Print() {
            return Memory.GetFloat(variable).ToString();
        }
        public virtual void EnableTextColliders(RagePixelText textObject) {

        }
    }
    [Serializable]
    class Toggle : Field {

        float offValue;
        float onValue;
        public Toggle(float _off, float _on) {
            offValue = _off;
            onValue = _on;
        }
        /// <summary>
        /// Any stored value other than onValue prints as off. The click id variable_toggle is the
        /// key EnableTextColliders looks up, so both methods must build it the same way.
        /// </summary>
        public override string Print() {
            bool on = Memory.GetFloat(variable) == onValue;
            string text = "<click=" + variable + "_toggle,dict>" + (on ? "Œ" : "„") + "</click>";
            return text;
        }
        public override void EnableTextColliders(RagePixelText textObject) {
            // Fetches the collider registered under the click id that Print wrote into the current
            // text.
            RagePixelText.TextCollider cc = textObject.TextColliderDictionary[variable + "_toggle"];
            // Hover events go to the menu with the collider's parent object, whose name the menu's
            // hover handlers parse as an item index.
            cc.cursorCollider.OnMouseEnter = item => { parentMenu.OnCCMouseEnter(item.transform.parent.gameObject); };
            cc.cursorCollider.OnMouseOver = item => { parentMenu.OnCCMouseOver(item.transform.parent.gameObject); };
            cc.cursorCollider.OnMouseExit = item => { parentMenu.OnCCMouseExit(item.transform.parent.gameObject); };
            cc.cursorCollider.OnMouseClick = item => {
                // Clicks are dropped while the menu's object is inactive, so a hidden menu cannot
                // change the stored value.
                if(!parentMenu.gameObject.activeInHierarchy) {
                    return;
                }

                // Every value other than onValue becomes onValue. For example, with off 0 and on
                // 1, a stored 0.5 becomes 1 and a stored 1 becomes 0.
                if (Memory.GetFloat(variable) == onValue) {
                    Memory.SetFloat(variable, offValue);
                }
                else {
                    Memory.SetFloat(variable, onValue);
                }
                // Redraws so Print shows the new state. The redraw also runs EnableTextColliders
                // again, which reassigns these handlers.
                parentMenu.UpdateMenu();

                if (parentMenu.confirmSound != string.Empty)
                    AudioManager.Instance.PlaySound(parentMenu.confirmSound);
            };
        }
    }
    [Serializable]
    class Slider : Field {
        float min;
        float increment;
        int segments;
        /// <summary>
        /// When true, an extra position 0 standing for min is printed; it is transparent at min and
        /// red otherwise. When false, the last position is dropped instead, leaving segments
        /// positions in all.
        /// </summary>
        bool invisible = true;
        bool radio = false;

        string segmentString;
        string selected;

        string openColorString;
        string closeColorString;

        /// <summary>
        /// When true, positions below the numSaveGames Memory int show the selected string and the
        /// rest show segmentString, whatever the stored value is.
        /// </summary>
        bool checkMemory = false;

        public Slider(float _increment, float _min, int _segments, string _segmentString, string _selected, bool _invisible = true, bool _radio = false, string _closeColor = "128,128,128", string _openColor = "", bool _checkMemory = false) {
            min = _min;
            increment = _increment;
            segments = _segments;
            segmentString = _segmentString;
            selected = _selected;
            invisible = _invisible;
            radio = _radio;
            closeColorString = _closeColor;
            openColorString = _openColor;
            checkMemory = _checkMemory;
        }
        /// <summary>
        /// Builds the row in one pass, opening a single closeColor run at the first position past
        /// the value. Example with increment 1, min 0, segments 3, invisible, value 2: positions 0
        /// to 2 print plainly (0 wrapped in red because value is not min), and position 3 opens the
        /// grey run, which is closed after the loop.
        /// </summary>
        public override string Print() {
            bool colorIsClosed = false;
            float value = Memory.GetFloat(variable);
            string text = string.Empty;

            // Read once per print and used only in checkMemory mode.
            int numSaveGames = Memory.GetInt("numSaveGames");

            // The bound is inclusive, so positions run from 0 to segments. With invisible false,
            // the last one is skipped and the count equals segments.
            for (int i = 0; i <= segments; i++) {
                if (!invisible && i == segments) {
                    continue;
                }

                // In radio mode the matching position closes the grey run opened before it and so
                // is drawn uncoloured. The next non-matching position reopens the grey run.
                if (radio && value == increment * i + min) {
                    text += "</color>";
                    colorIsClosed = false;
                }
                if (!colorIsClosed) {
                    if (radio) {
                        if (value != increment * i + min) {
                            text += "<color=" + closeColorString + ">";
                            colorIsClosed = true;
                        }
                    }
                    else {
                        //will only print the open color after the selection was made (hardcoded: value >= increment* i + min)
                        if (value < increment * i + min - increment * 0.1f) {
                            text += "<color=" + closeColorString + ">";
                            colorIsClosed = true;
                        }
                    }
                }
                string check = segmentString;

                // Position 0 in invisible mode is wrapped in its own color tag, which is closed
                // again after its click tag.
                if (i == 0 && invisible) {
                    //don't print - (unsaved selection) if value is zero
                    if (value == min) {
                        text += "<color=0,0,0,0>";
                    }
                    //print - (unsaved selection) if the value was not zero
                    else {
                        text += "<color=255,0,0>";
                    }
                }

                if (!checkMemory) {
                    // With openColor set, positions outside the grey run print the selected string
                    // in openColor; otherwise they print segmentString as it is.
                    if (openColorString != string.Empty && colorIsClosed == false) {
                        text += "<color=" + openColorString + "><click=" + variable + "_slider_" + i + ",dict>" + selected + "</click></color>";
                    }
                    else {
                        text += "<click=" + variable + "_slider_" + i + ",dict>" + check + "</click>";
                    }
                }
                else {
                    // In checkMemory mode the string depends only on the position against
                    // numSaveGames. For example, with 2 save games, positions 0 and 1 show
                    // selected and later ones show segmentString.
                    check = segmentString;
                    if (i < numSaveGames) {
                        check = selected;
                    }
                    if (openColorString != string.Empty && colorIsClosed == false) {
                        text += "<color=" + openColorString + "><click=" + variable + "_slider_" + i + ",dict>" + (check) + "</click></color>";
                    }
                    else {
                        text += "<click=" + variable + "_slider_" + i + ",dict>" + (check) + "</click>";
                    }
                }

                if (i == 0 && invisible) {
                    text += "</color>";
                }
            }
            // Outside radio mode the grey run is opened at most once, so this single close
            // balances it.
            if (colorIsClosed) {
                text += "</color>";
            }
            return text;
        }
        /// <summary>
        /// Must visit the same positions as Print, since each id variable_slider_i is looked up
        /// directly in the collider dictionary.
        /// </summary>
        public override void EnableTextColliders(RagePixelText textObject) {
            for (int i = 0; i <= segments; i++) {
                if (!invisible && i == segments) {
                    continue;
                }
                RagePixelText.TextCollider cc = textObject.TextColliderDictionary[variable + "_slider_" + i];

                // Widens every box of the segment by padding units in x only.
                if (padding != 0) {
                    foreach (BoxCollider2D b2d in cc.cursorCollider.Colliders) {
                        b2d.size += new Vector2(padding, 0);
                    }
                }

                // Declared inside the loop body, so each click closure keeps its own value. For
                // example, min 0 and increment 0.25 give 0.5 for position 2.
                float newValue = i * increment + min;

                // Entering passes playSound false, so sweeping the cursor across segments does not
                // play the toggle sound each time.
                cc.cursorCollider.OnMouseEnter = item => { parentMenu.OnCCMouseEnter(item.transform.parent.gameObject, false); };
                cc.cursorCollider.OnMouseOver = item => { parentMenu.OnCCMouseOver(item.transform.parent.gameObject); };
                cc.cursorCollider.OnMouseExit = item => { parentMenu.OnCCMouseExit(item.transform.parent.gameObject); };
                cc.cursorCollider.OnMouseClick = item => {
                    if(!parentMenu.gameObject.activeInHierarchy) {
                        return;
                    }

                    Memory.SetFloat(variable, newValue);
                    if (target != string.Empty) {
                        // GameObject.Find returns null when no active object has that name, so
                        // target must name an active object for this message to reach it.
                        GameObject.Find(target).SendMessage("UpdateVariables");
                    }
                    parentMenu.UpdateMenu();

                    if (parentMenu.confirmSound != string.Empty)
                        AudioManager.Instance.PlaySound(parentMenu.confirmSound);
                };
            }
        }
    }
    #endregion

    /// <summary>
    /// Action tags. They are parsed from the selected line in UpdateMenu and from onExit on back
    /// input, and their handlers run then.
    /// </summary>
    private List<Tag> tags;
    /// <summary>
    /// Setup tags, run once per line in BuildMenu while setupItem points at that line's item.
    /// </summary>
    private List<Tag> preProcess;
    /// <summary>
    /// When set, tags are still matched and stripped from the text, but their handlers do not run.
    /// </summary>
    private bool ignoreTags = false;

    /// <summary>
    /// Seconds after creationTime during which input, mouse handling and selection coloring are
    /// held back. DelaySelection also waits this long.
    /// </summary>
    public const float DELAY_INPUT = 0.5f;


    public RagePixelText textObject;
    public bool horizontal = false;

    private TextMenuItem[] menuItems;

    public Color highlightColor;
    public Color selectedColor;


    /// <summary>
    /// Last non-empty source given to SetMenuText.
    /// </summary>
    public string textOptions;

    public bool noSelection = false;
    public bool noInitialSelection = false;
    public bool canReselect = false;
    public bool alwaysMouseEnabled = false;

    /// <summary>
    /// Tag text run through the action tags when BACK or BACK_NO_KB arrives.
    /// </summary>
    public string onExit;

    public bool noHighlightForMouse = false;

    public bool selectOnDpad = false;
    public bool reselectOnPush = false;
    /// <summary>
    /// True while a DelaySelection started from SetMenuText is running; SetMenuText does not start
    /// another one while it is set.
    /// </summary>
    public bool delayingSelection = false;
    public bool noDelay = false;

    public Action<string> OnSelection;
    public Action<int> OnHighlightIndex;
    public Action OnUpdateMenu;
    public Action OnCleared;

    public string prepend = string.Empty;

    /// <summary>
    /// float.MinValue until BuildTags or UpdateCreationTime stamps it, so NoDelay is true before
    /// the menu is first built.
    /// </summary>
    private float creationTime = float.MinValue;

    /// <summary>
    /// Selected index that the last redraw already acted on. UpdateMenu runs selection tags only
    /// when selectedIndex differs from it, so setting both to the same index suppresses a run.
    /// </summary>
    private int lastSelected = -1;
    private int lastHighlighted = -1;
    public int LastHighlighted {
        get { return lastHighlighted; }
        set { lastHighlighted = value; }
    }

    /// <summary>
    /// Item currently being parsed in BuildMenu. The preProcess handlers write to it, so they only
    /// make sense while BuildMenu runs.
    /// </summary>
    private TextMenuItem setupItem;

    /// <summary>
    /// Adds SELECT and DPAD to the input flags the base menu requests.
    /// </summary>
    protected override int InputFlags() {
        return base.InputFlags() | (int)(InputFlag.SELECT | InputFlag.DPAD);
    }

    /// <summary>
    /// Enabling sets selectedIndex back to lastSelected, so the redraw sees no change and runs no
    /// tags. Disabling redraws at once outside the delay window; inside it, it starts a
    /// DelaySelection that leaves delayingSelection false. base.Enabled is assigned after these
    /// steps, so the redraw still sees the old state.
    /// </summary>
    public override bool Enabled {
        get { return base.Enabled; }
        set {
            if (value) {
                selectedIndex = lastSelected;
                UpdateMenu();
            }
            else {
                if (NoDelay()) {
                    UpdateMenu();
                }
                else {
                    if (!delayingSelection) {
                        StartCoroutine(DelaySelection(false));
                    }
                }
            }
            base.Enabled = value;
        }
    }

    /// <summary>
    /// Builds the tags only if SetMenuText has not already done so, because BuildTags also rebuilds
    /// the menu.
    /// </summary>
    void Start() {
        if (tags == null) {
            BuildTags();
        }
    }

    /// <summary>
    /// Each Tag pairs a markup name with a handler method name on this class and a check routine
    /// name. Open and Close later receive this instance with non-public instance binding flags,
    /// which cover the private and protected handlers below. The lists are filled before
    /// SetMenuText is called at the end, so that call finds tags non-null and does not come back
    /// here.
    /// </summary>
    void BuildTags() {
        tags = new List<Tag>();
        tags.Add(new Tag("loadAndPush", "LoadAndPushMenu", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("sendMessage", "SendMessageToTarget", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("remove", "Remove", null, "CheckTagString"));
        tags.Add(new Tag("setMode", "SetMode", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("loadDialog", "LoadDialog", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("loadSet", "LoadSet", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("playSound", "PlaySound", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("saveGame", "SaveGame", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("set", "SetVariable", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("mainMenu", "GoToMainMenu", null, "CheckTagString"));
        tags.Add(new Tag("unpause", "UnPause", null, "CheckTagString"));
        tags.Add(new Tag("loadSave", "LoadSaveFile", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("deselect", "Deselect", null, "CheckTagString"));
        tags.Add(new Tag("quit", "Quit", null, "CheckTagString"));
        tags.Add(new Tag("unlock", "UnlockGame", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("addInventory", "AddInventory", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("removeInventory", "RemoveInventory", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("advanceAct", "AdvanceAct", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("url", "URL", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("pause", "Pause", null, "CheckTagString"));
        tags.Add(new Tag("setDrink", "SetDrink", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("playAnim", "PlayAnimation", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("playMusic", "PlayMusic", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("advanceLanguage", "AdvanceLanguage", null, "CheckTagString"));

        preProcess = new List<Tag>();
        preProcess.Add(new Tag("leftRight", "LeftRight", null, "CheckTagStringWithParameters"));
        preProcess.Add(new Tag("select", "Select", null, "CheckTagStringWithParameters"));
        preProcess.Add(new Tag("reselect", "Reselect", null, "CheckTagString"));
        preProcess.Add(new Tag("upDown", "UpDown", null, "CheckTagStringWithParameters"));
        preProcess.Add(new Tag("field", "AddField", null, "CheckTagStringWithParameters"));
        preProcess.Add(new Tag("toggle", "AddToggle", null, "CheckTagStringWithParameters"));
        preProcess.Add(new Tag("slider", "AddSlider", null, "CheckTagStringWithParameters"));
        preProcess.Add(new Tag("label", "SetLabel", null, "CheckTagStringWithParameters"));
        preProcess.Add(new Tag("noClick", "NoClick", null, "CheckTagString"));

        // Token tag that inlines a Memory string into item text through PrintVariable.
        preProcess.Add(new Tag("$", "PrintVariable", null, "CheckTagToken"));

        // Starts the delay window from the moment the tags are built.
        creationTime = Time.time;

        // Falls back to a RagePixelText on the same object when none was assigned.
        if (textObject == null) {
            textObject = GetComponent<RagePixelText>();
        }
        // Builds the menu from the text object's current text. When BuildTags was reached through
        // SetMenuText, the outer call then replaces this menu with its own source.
        SetMenuText(textObject.text);
        return;
    }
    /// <summary>
    /// Reads the Memory string named by the tag's first component and strips one pair of
    /// surrounding double quotes, so a stored "abc" becomes abc. It then replaces the first copy of
    /// the tag string in each item built so far and resets that item's plaintext to its line. Later
    /// items are still null during BuildMenu, hence the null check.
    /// </summary>
    void PrintVariable(TagCheckResult print) {
        string v = Memory.GetString(print.Fields.Components[0]);
        if (v.Length >= 2 && v[0] == '\"' && v[v.Length - 1] == '\"') {
            v = v.Substring(1, v.Length - 2);
        }

        foreach (var m in menuItems) {
            if (m != null) {
                m.line = Utils.ReplaceFirst(m.line, print.tagString, v);
                m.plaintext = m.line;
            }
        }
    }

    /// <summary>
    /// Restarts the input delay window, so NoDelay is false again for DELAY_INPUT seconds.
    /// </summary>
    public void UpdateCreationTime() {
        creationTime = Time.time;
    }

    //By allowing source to be null, this function can be called to reinitialize the menu if needed
    public void SetMenuText(string source, Action<string> callback = null, bool _ignoreTags = false) {
        if (tags == null) {
            BuildTags();
        }

        InputManager.Instance.replaceSelectWithTap = false;

        ignoreTags = _ignoreTags;
        // The callback is replaced on every call, so a call without one removes any earlier
        // OnSelection.
        OnSelection = callback;

        if (source != null && source != string.Empty) {
            textOptions = source;
            BuildMenu(source);
        }
        else {
            menuItems = new TextMenuItem[0];
            if (OnCleared != null) {
                OnCleared();
            }
        }

        if (NoDelay()) {
            if (menuItems.Length != 0) {
                UpdateMenu();
            }
        }
        else {
            if (!delayingSelection) {
                StopCoroutine("DelaySelection");
                StartCoroutine(DelaySelection());
            }
        }
    }

    /// <summary>
    /// This is used to delay highlighting and selecting of menu selections. We use this when I want to avoid having the fade-in accidentally selecting a choice.
    /// http://unitygems.com/coroutine2/
    /// </summary>
    /// <returns></returns>
    IEnumerator DelaySelection(bool stopOtherDelays = true) {
        // Only the SetMenuText path passes true. The Enabled setter passes false, so its delay
        // does not stop a later SetMenuText from starting its own.
        delayingSelection = stopOtherDelays;

        // Clears the highlight and redraws, so nothing appears highlighted during the wait.
        highlightedIndex = -1;
        UpdateMenu();

        if (OnHighlightIndex != null) {
            OnHighlightIndex(highlightedIndex);
        }

        yield return new WaitForSeconds(DELAY_INPUT);

        if (!noInitialSelection) {
            highlightedIndex = 0;
        }
        else {
            highlightedIndex = -1;
        }
        LastHighlighted = highlightedIndex;

        //if theres an initial selection, make sure we don't start on a header (no highlight)
        if (highlightedIndex != -1 && menuItems.Length != 0) {
            // Steps past leading labels. With items label, label, option, the highlight lands on
            // index 2.
            while (menuItems[highlightedIndex].label)
                highlightedIndex++;
        }

        //Mouse overs are not registered until the cursor moves at least one time so refresh manually on confirm
        foreach (RagePixelText.TextCollider tc in textObject.textColliders) {
            tc.cursorCollider.Refresh();
        }

        // Redraws after the collider refresh so the initial highlight shows.
        UpdateMenu();

        // With a pad in use, or mouse highlighting allowed, the initial highlight is reported to
        // OnHighlightIndex and drawn once more.
        if (InputManager.Instance.dpad || !noHighlightForMouse) {
            //this will start the menu with the first option highlighted!
            if (!noInitialSelection) {
                highlightedIndex = highlightedIndex == -1 ? 0 : highlightedIndex;
                LastHighlighted = highlightedIndex;
                if (OnHighlightIndex != null) {
                    OnHighlightIndex(highlightedIndex);
                }
                UpdateMenu();
            }
        }

        delayingSelection = false;
    }

    /// <summary>
    /// Every newline-separated line becomes one item, blank lines included. For each '&lt;',
    /// CheckTags tries the preProcess tags at that point. On a match, every copy of the matched tag
    /// string is removed from toParse and plaintext, and its handler runs with setupItem on the
    /// current item. When nothing matches, plaintext becomes the remainder from that '&lt;' and
    /// parsing of the line stops. line itself keeps all of its tags.
    /// </summary>
    public void BuildMenu(string source) {
        string[] optionHeader = source.Split('\n');

        menuItems = new TextMenuItem[optionHeader.Length];

        for (int i = 0; i < optionHeader.Length; i++) {
            menuItems[i] = new TextMenuItem();

            string toParse = optionHeader[i];
            menuItems[i].line = optionHeader[i];
            menuItems[i].plaintext = menuItems[i].line;
            setupItem = menuItems[i];

            if (toParse.IndexOf("<") != -1) {
                do {
                    //Parse the tags inside the text to create callback functions that are enableable
                    int index = 0;
                    toParse = toParse.Substring(toParse.IndexOf("<"));
                    TagCheckResult result;
                    if (Tag.CheckTags(preProcess, ref index, toParse, out result)) {
                        menuItems[i].plaintext = menuItems[i].plaintext.Replace(result.tagString, string.Empty);
                        toParse = toParse.Replace(result.tagString, string.Empty);
                        switch (result.response) {
                            case TAG_RESPONSE.VALID:
                                if (!ignoreTags)
                                    result.tag.Open(this, result, BindingFlags.Instance | BindingFlags.NonPublic);
                                break;
                            case TAG_RESPONSE.VALID_END:
                                if (!ignoreTags)
                                    result.tag.Close(this, BindingFlags.Instance | BindingFlags.NonPublic);
                                break;
                        }
                    }
                    else {
                        menuItems[i].plaintext = toParse;
                        toParse = null;
                    }
                } while (toParse != null && toParse.IndexOf("<") != -1);
            }
        }

        // maxIndex counts every item, labels and blank lines included.
        maxIndex = menuItems.Length;
        highlight = true;

        highlightedIndex = noInitialSelection ? -1 : 0;

        // Without a pad and with noHighlightForMouse set, the start index is left as it is even if
        // it is a label.
        if (InputManager.Instance.dpad || !noHighlightForMouse) {
            //make sure we don't start on a header (no highlight)
            if (highlightedIndex != -1) {
                while (menuItems[highlightedIndex].label)
                    highlightedIndex++;
            }
        }

        // If lastSelected still holds an index, the next redraw raises OnUpdateMenu once and syncs
        // it to -1; no tags run because the index is -1.
        selectedIndex = -1;
    }

    /// <summary>
    /// Redraws the menu and dispatches selections; it is called after nearly every state change. It
    /// first moves a changed highlight off blank lines. It then runs the selection if selectedIndex
    /// changed. Finally it rebuilds the whole text with color and click markup and rewires the
    /// mouse handlers and field colliders.
    /// </summary>
    public override void UpdateMenu() {
        if (shouldDestroy)
            return;

        if (menuItems == null) {
            return;
        }

        if (menuItems.Length == 0) {
            return;
        }

        if (LastHighlighted != highlightedIndex && highlightedIndex != -1 && highlightedIndex < menuItems.Length) {
            if (OnHighlightIndex != null) {
                OnHighlightIndex(highlightedIndex);
            }
            if (LastHighlighted >= highlightedIndex && highlightedIndex < menuItems.Length && highlightedIndex >= 0) {
                while (menuItems[highlightedIndex].line.Trim().Equals(string.Empty) && highlightedIndex > 0)
                    highlightedIndex--;
            }
            else {
                while (menuItems[highlightedIndex].line.Trim().Equals(string.Empty) && highlightedIndex < menuItems.Length - 1)
                    highlightedIndex++;
            }
        }
        else if (LastHighlighted != highlightedIndex && highlightedIndex == -1 && OnHighlightIndex != null) {
            OnHighlightIndex(highlightedIndex);
        }

        LastHighlighted = highlightedIndex;

        // lastSelected is updated before the tags run, so a selection is dispatched once per
        // change. A tag that changes selectedIndex causes another dispatch on a later redraw.
        if (selectedIndex != lastSelected) {
            if (OnUpdateMenu != null)
                OnUpdateMenu();

            // ignoreConfirmSound suppresses the sound of exactly one selection change and is then
            // reset.
            if (ignoreConfirmSound) {
                ignoreConfirmSound = false;
            }
            else if (confirmSound != null && selectedIndex != -1)
                AudioManager.Instance.PlaySound(confirmSound);

            int i = selectedIndex;

            lastSelected = selectedIndex;

            if (i >= 0 && i < maxIndex) {
                string toParse = menuItems[i].line;
                if (toParse.IndexOf("<") != -1) {
                    do {
                        //Parse the tags inside the text to create callback functions that are enableable
                        int index = 0;
                        toParse = toParse.Substring(toParse.IndexOf("<"));
                        if (toParse.Contains("|")) {
                            //for backwards compatibility, if a menu option has scripting in it, we will ignore all inputs after the |
                            toParse = toParse.Split('|')[0];
                        }
                        TagCheckResult result;
                        // Only the action tags are matched here, so setup tags left in line do not
                        // run a second time on selection.
                        if (Tag.CheckTags(tags, ref index, toParse, out result)) {
                            //Evaluate the tags in the selection
                            toParse = toParse.Replace(result.tagString, string.Empty);
                            switch (result.response) {
                                case TAG_RESPONSE.VALID:
                                    if (!ignoreTags)
                                        result.tag.Open(this, result, BindingFlags.Instance | BindingFlags.NonPublic);
                                    break;
                                case TAG_RESPONSE.VALID_END:
                                    if (!ignoreTags)
                                        result.tag.Close(this, BindingFlags.Instance | BindingFlags.NonPublic);
                                    break;
                            }
                        }
                        else {
                            toParse = null;
                        }
                    } while (toParse != null && toParse.IndexOf("<") != -1);
                }
                if (OnSelection != null) {
                    // For reselectable items the highlight is dropped and a clear is scheduled
                    // before the callback, so choosing the item again registers as a new
                    // selection.
                    if (menuItems[i].reselectable) {
                        highlightedIndex = -1;
                        ClearSelectedNextFrame();
                    }
                    // OnSelection receives the raw line with its tags still in it.
                    OnSelection(menuItems[i].line);
                }
            }
        }

        string p = string.Empty;

        for (int i = 0; i < menuItems.Length; i++) {
            // Literal backslash-n sequences in a line are shown as spaces.
            string t = menuItems[i].line.Replace("\\n", " ");
            if (t.Contains("|")) {
                //for backwards compatibility, if a menu option has scripting in it, we will ignore all inputs after the |
                t = t.Split('|')[0];
            }

            // Each selectable item is wrapped in a click id equal to its index; the mouse handlers
            // parse an index from the hovered object's name.
            t = menuItems[i].noClick || menuItems[i].label ? prepend + t : "<click=" + i + ">" + prepend + t + "</click>";

            // Highlight color takes precedence. Selected color shows only outside the delay window
            // and when noSelection is off.
            if (i == highlightedIndex && highlight) {
                p += BuildColorTag(t, highlightColor);
            }
            else if (i == selectedIndex && NoDelay() && !noSelection) {
                p += BuildColorTag(t, selectedColor);
            }
            else {
                p += t;
            }

            // The field's markup comes after the item's text and outside its highlight color tag.
            if (menuItems[i].field != null) {
                p += menuItems[i].field.Print();
            }

            if (i != menuItems.Length - 1) {
                // Vertical menus separate items with a newline and a split marker, horizontal ones
                // with a single space; nothing follows the last item.
                p += horizontal ? " " : "\n<split>";
            }
        }

        if (textObject != null) {
            // The assembled text passes through LanguageManager.Check before it is displayed.
            textObject.Text = LanguageManager.Check(p);
        }

        if (textObject != null) {
            foreach (RagePixelText.TextCollider tc in textObject.textColliders) {
                // Colliders registered in the dictionary come from the fields' click ids and get
                // their handlers from EnableTextColliders. Only the remaining per-item regions get
                // the generic handlers here.
                if (!textObject.TextColliderDictionary.ContainsValue(tc)) {

                    tc.cursorCollider.OnMouseEnter = (item) => OnCCMouseEnter(item);
                    tc.cursorCollider.OnMouseOver = (item) => OnCCMouseOver(item);
                    tc.cursorCollider.OnMouseExit = (item) => OnCCMouseExit(item);
                    tc.cursorCollider.OnMouseClick = (item) => OnCCMouseClick(item);
                }
            }
        }

        foreach (var m in menuItems) {
            if (m.field != null) {
                m.field.EnableTextColliders(textObject);
            }
        }
    }

    /// <summary>
    /// Parses the hovered object's name into highlightedIndex; a name that is not a number gives 0,
    /// because int.TryParse writes 0 on failure. Setting Enabled to true goes through the Enabled
    /// setter, which redraws.
    /// </summary>
    public void OnCCMouseEnter(GameObject item, bool playSound = true) {

        if (Enabled || HasEnabledLink() || alwaysMouseEnabled) {
            if (NoDelay()) {
                // Resetting LastHighlighted while disabled makes the first hover count as a
                // change, so it plays the sound and enables the menu.
                if (!Enabled) {
                    LastHighlighted = -1;
                }
                int.TryParse(item.name, out highlightedIndex);
                //v--- make sure we don't play a sound every time we're enabling button for selection
                if (LastHighlighted != highlightedIndex) {
                    if (playSound) {
                        AudioManager.Instance.PlaySound(toggleSound);
                    }
                    Enabled = true;
                }
                if (OnHighlightIndex != null) {
                    OnHighlightIndex(highlightedIndex);
                }
            }
        }
    }
    /// <summary>
    /// Handles a cursor that was already over an item when the menu became enabled, since Enter
    /// fired before that. It skips both the sound and the delay check.
    /// </summary>
    public void OnCCMouseOver(GameObject item) {
        if (Enabled || HasEnabledLink() || alwaysMouseEnabled) {
            int.TryParse(item.name, out highlightedIndex);
            if (LastHighlighted != highlightedIndex) {
                Enabled = true;
            }
        }
    }
    /// <summary>
    /// Clears the highlight. If a link is enabled, a dominant menu disables every linked menu and
    /// pushes itself, and any other menu disables itself; the -1 highlight is then redrawn and
    /// reported.
    /// </summary>
    public void OnCCMouseExit(GameObject item) {
        if (Enabled || HasEnabledLink() || alwaysMouseEnabled) {
            if (NoDelay()) {
                if (NoDelay()) {
                    highlightedIndex = -1;
                }

                if (HasEnabledLink()) {
                    if (dominantLink) {
                        foreach (var l in linkages) {
                            l.menu.Enabled = false;
                        }
                        MenuManager.PushMenu(this);
                    }
                    else {
                        Enabled = false;
                    }
                }
                UpdateMenu();
                if (OnHighlightIndex != null) {
                    OnHighlightIndex(highlightedIndex);
                }
            }
        }
    }
    /// <summary>
    /// The clicked object is not read; the click selects whatever hover last highlighted, so a
    /// click with no highlight sets selectedIndex to -1 and runs nothing.
    /// </summary>
    public void OnCCMouseClick(GameObject item) {
        if (!NoDelay()) {
            return;
        }

        if (Enabled || HasEnabledLink()) {
            selectedIndex = highlightedIndex;

            // A reselectable item clicked again, or any click while noSelection is set, is cleared
            // next frame, after the redraw below has run its tags.
            if (highlightedIndex >= 0 && highlightedIndex < menuItems.Length && menuItems[highlightedIndex] != null) {
                if (menuItems[highlightedIndex].reselectable && selectedIndex == lastSelected) {
                    ClearSelectedNextFrame();
                }
                if (noSelection) {
                    ClearSelectedNextFrame();
                }
            }

            UpdateMenu();
        }
    }
    /// <summary>
    /// Public entry to the end-of-frame clear, so callers can reset the selection without touching
    /// the indices directly.
    /// </summary>
    public void ClearSelection() {
        ClearSelectedNextFrame();
    }

    //Used for the cursor when it enters and exits a menu link that is being activated
    public override bool CheckMenuLinks(InputEvent inputEvent) {
        bool linkSucceeded = base.CheckMenuLinks(inputEvent);
        if (linkSucceeded) {
            highlightedIndex = -1;
            if (OnHighlightIndex != null) {
                OnHighlightIndex(-1);
            }
        }

        return linkSucceeded;
    }

    /// <summary>
    /// Handles input from InputManager and Menu
    /// </summary>
    /// <param name="inputEvent">The input event holding the pressed flags.</param>
    public override void HandleInput(InputEvent inputEvent) {
        // Input is accepted only while this object is active, the menu is enabled, MenuManager
        // reports it as the active menu, the delay window has passed and there is at least one
        // item.
        if (!gameObject.activeInHierarchy) {
            return;
        }
        //if we're disabled, we should never be accepting ANY kind of input. You never know how stuff gets
        //turned off when its not supposed to
        if (!Enabled) {
            return;
        }

        if (MenuManager.ActiveMenu() != this) {
            return;
        }

        if (!NoDelay()) {
            return;
        }

        if (menuItems.Length == 0) {
            return;
        }

        // Back runs the onExit tags but does not return, so the same event continues into
        // navigation below.
        if (inputEvent.HasFlag(InputFlag.BACK) || inputEvent.HasFlag(InputFlag.BACK_NO_KB)) {
            if (onExit.Contains("<")) {
                //Parse the tags inside the text to create callback functions that are enableable
                string toParse = onExit;
                do {
                    int index = 0;
                    toParse = toParse.Substring(toParse.IndexOf("<"));
                    TagCheckResult result;
                    if (Tag.CheckTags(tags, ref index, toParse, out result)) {
                        //Evaluate the tags in the selection
                        toParse = toParse.Replace(result.tagString, string.Empty);
                        switch (result.response) {
                            case TAG_RESPONSE.VALID:
                                if (!ignoreTags)
                                    result.tag.Open(this, result, BindingFlags.Instance | BindingFlags.NonPublic);
                                break;
                            case TAG_RESPONSE.VALID_END:
                                if (!ignoreTags)
                                    result.tag.Close(this, BindingFlags.Instance | BindingFlags.NonPublic);
                                break;
                        }
                    }
                    else {
                        toParse = null;
                    }
                } while (toParse != null && toParse.IndexOf("<") != -1);
            }
        }



        if (maxIndex == 0) {
            return;
        }

        highlight = true;

        bool highlightChanged = false;

        // Stepping skips labels and may leave the range, for example reaching -1 from the top; the
        // wrap or clamp below brings it back.
        if (inputEvent.HasFlag(horizontal ? InputFlag.LEFT : InputFlag.UP)) {
            do {
                highlightedIndex--;
            } while (highlightedIndex > -1 && menuItems[highlightedIndex].label);
            highlightChanged = true;
        }
        if (inputEvent.HasFlag(horizontal ? InputFlag.RIGHT : InputFlag.DOWN)) {
            do {
                highlightedIndex++;
            } while (highlightedIndex < menuItems.Length && menuItems[highlightedIndex].label);
            highlightChanged = true;
        }

        bool invokeEnabled = false;

        // With wrap, an index outside the range wraps around: with maxIndex 4, -1 becomes 3 and 4
        // becomes 0. Without wrap it is clamped to 0 through 3.
        int next = wrap ? (highlightedIndex + maxIndex) % maxIndex : Mathf.Clamp(highlightedIndex, 0, maxIndex - 1);
        //without wrap, a label clamped onto at either end is stepped over back toward the items
        while (!wrap && next != highlightedIndex && menuItems[next].label && (highlightedIndex < 0 ? next < maxIndex - 1 : next > 0)) {
            // Example without wrap, items label, A, B: stepping up from A gives -1, which clamps
            // to 0, a label, so next moves on to 1.
            next += highlightedIndex < 0 ? 1 : -1;
        }
        // This branch runs when the step was wrapped or clamped, or when no movement flag moved
        // the highlight. Item actions therefore fire for flags that do not navigate, such as LEFT
        // and RIGHT in a vertical menu, and for SELECT.
        if (highlightedIndex != next || !highlightChanged) {
            highlightChanged = false;
            highlightedIndex = next;

            if (menuItems[highlightedIndex] != null) {
                // The actions run arbitrary code, so both indices are saved here and restored
                // after them. OnHighlightIndex is told about the kept index if either one moved.
                int keptHighlighted = highlightedIndex;
                int keptLastHighlighted = lastHighlighted;

                if (inputEvent.HasFlag(InputFlag.RIGHT)) {
                    if (highlightedIndex < 0 || highlightedIndex > menuItems.Length) {
                        return;
                    }
                    if (menuItems[highlightedIndex].OnRight != null) {
                        menuItems[highlightedIndex].OnRight();
                        highlightChanged = true;
                        // invokeEnabled stops the toggle sound below once an item action has run.
                        invokeEnabled = true;
                    }
                }
                if (inputEvent.HasFlag(InputFlag.LEFT)) {
                    if (highlightedIndex < 0 || highlightedIndex > menuItems.Length) {
                        return;
                    }
                    if (menuItems[highlightedIndex].OnLeft != null) {
                        menuItems[highlightedIndex].OnLeft();
                        highlightChanged = true;
                        invokeEnabled = true;
                    }
                }
                if (inputEvent.HasFlag(InputFlag.UP)) {
                    if (highlightedIndex < 0 || highlightedIndex > menuItems.Length) {
                        return;
                    }
                    if (menuItems[highlightedIndex].OnUp != null) {
                        menuItems[highlightedIndex].OnUp();
                        highlightChanged = true;
                        invokeEnabled = true;
                    }
                }
                if (inputEvent.HasFlag(InputFlag.DOWN)) {
                    if (highlightedIndex < 0 || highlightedIndex > menuItems.Length) {
                        return;
                    }
                    if (menuItems[highlightedIndex].OnDown != null) {
                        menuItems[highlightedIndex].OnDown();
                        highlightChanged = true;
                        invokeEnabled = true;
                    }
                }
                if (inputEvent.HasFlag(InputFlag.SELECT)) {
                    if (highlightedIndex < 0 || highlightedIndex > menuItems.Length) {
                        return;
                    }
                    if (menuItems[highlightedIndex].OnSelect != null) {
                        menuItems[highlightedIndex].OnSelect();
                        highlightChanged = true;
                        invokeEnabled = true;
                    }
                }
                if (highlightedIndex != keptHighlighted || lastHighlighted != keptLastHighlighted) {
                    if (OnHighlightIndex != null) {
                        OnHighlightIndex(keptHighlighted);
                    }
                }
                highlightedIndex = keptHighlighted;
                lastHighlighted = keptLastHighlighted;

                // With wrap, a kept index that differs from LastHighlighted counts as a highlight
                // change for the sound.
                if (wrap && LastHighlighted != highlightedIndex) {
                    highlightChanged = true;
                }
            }

            // Menu links are tried only when nothing changed the highlight; with noSelection, a
            // followed link also leaves the highlight at -1.
            if (!highlightChanged && CheckMenuLinks(inputEvent) && noSelection) {
                highlightedIndex = -1;
            }

            // Landing on a label handles the same event again, which takes another step in the
            // same direction.
            if (highlightedIndex != -1 && menuItems[highlightedIndex].label) {
                HandleInput(inputEvent);
            }
        }
        else {
            if (menuItems[highlightedIndex].label) {
                HandleInput(inputEvent);
            }
        }
        // The toggle sound plays for plain highlight moves, not after an item action and not when
        // selectOnDpad turns moves into selections.
        if (highlightChanged && !invokeEnabled && toggleSound != null && !selectOnDpad) {
            AudioManager.Instance.PlaySound(toggleSound);
        }

        if (highlightedIndex != -1 && highlightedIndex < menuItems.Length) {
            // SELECT, or any handled event while a pad is in use and selectOnDpad is set, commits
            // the highlight as the selection; UpdateMenu at the end then runs its tags.
            if (inputEvent.HasFlag(InputFlag.SELECT)
                    || (InputManager.Instance.dpad && selectOnDpad)) {
                selectedIndex = highlightedIndex;
                // Selecting the same reselectable item again, or any selection while noSelection
                // is set, is cleared next frame, after the redraw below has run its tags.
                if (menuItems[highlightedIndex].reselectable && selectedIndex == lastSelected) {
                    ClearSelectedNextFrame();
                }
                if (noSelection) {
                    ClearSelectedNextFrame();
                }
            }
        }

        UpdateMenu();
    }

    /// <summary>
    /// Waits until the end of the frame so the current redraw still sees and acts on the selection.
    /// It then sets selection, lastSelected and highlight to -1 together, so the redraw it triggers
    /// runs no tags.
    /// </summary>
    protected void ClearSelectedNextFrame() {
        StartCoroutine(ClearSelectedNextFrameRoutine());
    }
    protected IEnumerator ClearSelectedNextFrameRoutine() {
        yield return new WaitForEndOfFrame();

        lastSelected = -1;
        selectedIndex = -1;
        highlightedIndex = -1;

        UpdateMenu();
    }

    /// <summary>
    /// Returns the highlighted item's plaintext, or an empty string when nothing is highlighted or
    /// neither this menu nor a link is enabled.
    /// </summary>
    public string HighlightedText() {
        if (highlightedIndex != -1 && highlightedIndex < menuItems.Length) {
            if (Enabled || HasEnabledLink()) {
                return menuItems[highlightedIndex].plaintext;
            }
        }
        return string.Empty;
    }

    /// <summary>
    /// Destroys each text collider's cursor object before the base teardown runs.
    /// </summary>
    protected override void OnDestroy() {
        if (textObject != null && textObject.textColliders != null) {
            foreach (RagePixelText.TextCollider tc in textObject.textColliders) {
                Destroy(tc.cursorCollider.gameObject);
            }
        }
        base.OnDestroy();
    }

    /// <summary>
    /// Resets the highlight. With a pad or mouse highlighting allowed, it highlights lastSelected
    /// when reselectOnPush is set and a selection exists, and index 0 otherwise. With selectOnDpad
    /// and a pad, it also commits that index as the selection.
    /// </summary>
    public override void OnPush() {
        if (menuItems != null && menuItems.Length != 0) {
            LastHighlighted = -1;
            highlightedIndex = -1;
            //Mouse overs are not registered until the cursor moves at least one time so refresh manually on confirm
            //This also holds for a menu link getting pushed

            if (InputManager.Instance.dpad || !noHighlightForMouse) {
                if (lastSelected != -1 && reselectOnPush) {
                    highlightedIndex = lastSelected;
                }
                else {
                    highlightedIndex = 0;
                }

                UpdateMenu();

                LastHighlighted = highlightedIndex;
                if (OnHighlightIndex != null) {
                    OnHighlightIndex(highlightedIndex);
                }

                if (selectOnDpad && InputManager.Instance.dpad) {
                    selectedIndex = highlightedIndex;
                    // lastSelected is set to the same index, so the next redraw treats the
                    // selection as already handled and runs no tags for it.
                    lastSelected = selectedIndex;
                    if (menuItems[highlightedIndex].reselectable && selectedIndex == lastSelected) {
                        ClearSelectedNextFrame();
                    }
                    if (noSelection) {
                        ClearSelectedNextFrame();
                    }
                }
            }
        }

        base.OnPush();
    }

    /// <summary>
    /// Drops the highlight, turns off a TextMenuHighlighter on the same object if one is present,
    /// and redraws.
    /// </summary>
    public override void OnPop() {
        LastHighlighted = -1;
        highlightedIndex = -1;
        if (this == null) {
            return;
        }
        TextMenuHighlighter tmh = gameObject.GetComponent<TextMenuHighlighter>();
        if (tmh != null) {
            tmh.DisableAll();
        }

        UpdateMenu();
    }

    /// <summary>
    /// True when noDelay is set or at least DELAY_INPUT seconds have passed since creationTime; for
    /// example, with creationTime 10 it stays false until Time.time reaches 10.5.
    /// </summary>
    bool NoDelay() {
        if (noDelay) {
            return true;
        }
        return Time.time - creationTime >= DELAY_INPUT;
    }

    /// <summary>
    /// Scales each 0 to 1 channel to 0 to 255 by truncation, so r 0.5 gives 127, and wraps the text
    /// in a color tag written as r,g,b,a.
    /// </summary>
    string BuildColorTag(string embeddedText, Color color) {
        return "<color="
            + (int)(color.r * 255) + ","
            + (int)(color.g * 255) + ","
            + (int)(color.b * 255) + ","
            + (int)(color.a * 255) + ">"
            + embeddedText + "</color>";
    }

    #region AdditionalTags
    void NoClick(TagCheckResult result) {
        setupItem.noClick = true;
    }
    /// <summary>
    /// Reads variable, range, increment, optional rounding, loop and updateTarget, and installs
    /// OnRight and OnLeft closures that step the Memory float by increment. range must hold two
    /// comma-separated numbers. In loop mode, stepping past max jumps to min and stepping below min
    /// jumps to max.
    /// </summary>
    void LeftRight(TagCheckResult result) {
        TagFieldResult fresult = result.Fields;
        string variableName = fresult.Evaluated["variable"];

        string[] range = fresult.Evaluated["range"].Split(',');
        string updateTarget = string.Empty;
        float min = 0;
        float max = 0;
        float increment = 0;
        int rounding = 1;
        if (fresult.Evaluated.ContainsKey("rounding")) {
            int.TryParse(fresult.Evaluated["rounding"], out rounding);
        }
        bool loop = false;
        if (fresult.Components.Contains("loop")) {
            loop = true;
        }

        if (fresult.Evaluated.ContainsKey("updateTarget")) {
            updateTarget = fresult.Evaluated["updateTarget"];
        }

        float.TryParse(range[0], out min);
        float.TryParse(range[1], out max);
        float.TryParse(fresult.Evaluated["increment"], out increment);

        setupItem.OnRight = () => {
            float newValue = Memory.GetFloat(variableName) + increment;
            if (loop) {
                while (newValue > max)
                    newValue = min;
                if (confirmSound != string.Empty)
                    AudioManager.Instance.PlaySound(confirmSound);
            }
            else {
                if (newValue > max) {
                    newValue = max;
                }
                else if (newValue < min) {
                    newValue = min;
                }
                else {
                    if (confirmSound != string.Empty)
                        AudioManager.Instance.PlaySound(confirmSound);
                }
            }
            // Snaps the result by truncation after adding a tenth of an increment. For example,
            // with rounding 10 and increment 0.1, 0.29999 becomes (int)(0.30999*10)/10 = 0.3; the
            // default rounding of 1 yields whole numbers.
            newValue = (int)((newValue + increment * 0.1f) * rounding) / (float)rounding;
            Memory.SetFloat(variableName, newValue);
            if (updateTarget != string.Empty) {
                GameObject.Find(updateTarget).SendMessage("UpdateVariables");
            }
        };
        setupItem.OnLeft = () => {
            float newValue = Memory.GetFloat(variableName) - increment;
            if (loop) {
                if (newValue < min)
                    newValue = max;
                if (confirmSound != string.Empty)
                    AudioManager.Instance.PlaySound(confirmSound);
            }
            else {
                if (newValue > max) {
                    newValue = max;
                }
                if (newValue < min) {
                    newValue = min;
                }
                else {
                    if (confirmSound != string.Empty)
                        AudioManager.Instance.PlaySound(confirmSound);
                }
            }
            newValue = (int)((newValue + increment * 0.1f) * rounding) / (float)rounding;
            Memory.SetFloat(variableName, newValue);
            if (updateTarget != string.Empty) {
                GameObject.Find(updateTarget).SendMessage("UpdateVariables");
            }
        };
    }
    /// <summary>
    /// Installs an OnSelect that sets the value to on when it equals off, and to off in every other
    /// case; with on 1 and off 0, a stored 0.5 becomes 0. Both on and off must be present as keys.
    /// </summary>
    void Select(TagCheckResult result) {
        TagFieldResult fresult = result.Fields;
        string variableName = fresult.Evaluated["variable"];

        float off = 0;
        float on = 1;

        float.TryParse(fresult.Evaluated["on"], out on);
        float.TryParse(fresult.Evaluated["off"], out off);

        string updateTarget = string.Empty;
        if (fresult.Evaluated.ContainsKey("updateTarget")) {
            updateTarget = fresult.Evaluated["updateTarget"];
        }

        setupItem.OnSelect = () => {
            float newValue = Memory.GetFloat(variableName);
            if (newValue == off) {
                newValue = on;
            }
            else {
                newValue = off;
            }

            Memory.SetFloat(variableName, newValue);
            if (updateTarget != string.Empty) {
                GameObject.Find(updateTarget).SendMessage("UpdateVariables");
            }
        };
    }
    /// <summary>
    /// Installs OnUp and OnDown closures that step by increment, wrap by the range width in loop
    /// mode, snap to a multiple of increment counted from zero, then clamp to the range. For
    /// example, with min 0, max 1 and increment 0.25, OnUp from 1 gives 1.25, which wraps to 0.25.
    /// </summary>
    void UpDown(TagCheckResult result) {
        TagFieldResult fresult = result.Fields;
        string variableName = fresult.Evaluated["variable"];

        string[] range = fresult.Evaluated["range"].Split(',');
        string updateTarget = string.Empty;
        bool loop = false;
        if (fresult.Components.Contains("loop")) {
            loop = true;
        }

        if (fresult.Evaluated.ContainsKey("updateTarget")) {
            updateTarget = fresult.Evaluated["updateTarget"];
        }

        float min = 0;
        float max = 0;
        float increment = 0;

        float.TryParse(range[0], out min);
        float.TryParse(range[1], out max);
        float.TryParse(fresult.Evaluated["increment"], out increment);

        setupItem.OnUp = () => {
            float newValue = Memory.GetFloat(variableName) + increment;

            if (loop) {
                while (newValue > max) {
                    newValue -= (max - min);
                }
            }
            // The 0.1 added before truncation keeps values just under a multiple from dropping a
            // step; 0.9999 with increment 0.25 gives (int)4.0996 = 4, so 1.
            newValue = (int)(newValue / increment + 0.1f);
            newValue *= increment;
            Memory.SetFloat(variableName, Mathf.Clamp(newValue, min, max));
            if (updateTarget != string.Empty) {
                GameObject.Find(updateTarget).SendMessage("UpdateVariables");
            }
        };
        setupItem.OnDown = () => {
            float newValue = Memory.GetFloat(variableName) - increment;

            if (loop) {
                while (newValue < min) {
                    newValue += (max - min);
                }
            }
            // Same snapping as OnUp. With min 0, max 1 and increment 0.25, OnDown from 0 gives
            // -0.25, which wraps to 0.75 and stays 0.75.
            newValue = (int)(newValue / increment + 0.1f) * increment;

            Memory.SetFloat(variableName, Mathf.Clamp(newValue, min, max));
            if (updateTarget != string.Empty) {
                GameObject.Find(updateTarget).SendMessage("UpdateVariables");
            }
        };
    }
    /// <summary>
    /// Attaches a plain Field that prints the variable's value. variable is required; updateTarget
    /// and padding are optional.
    /// </summary>
    void AddField(TagCheckResult result) {
        TagFieldResult fresult = result.Fields;

        setupItem.field = new Field();

        if (fresult.Evaluated.ContainsKey("updateTarget")) {
            setupItem.field.target = fresult.Evaluated["updateTarget"];
        }
        setupItem.field.variable = fresult.Evaluated["variable"];
        setupItem.field.parentMenu = this;
        if (fresult.Evaluated.ContainsKey("padding")) {
            int.TryParse(fresult.Evaluated["padding"], out setupItem.field.padding);
        }
    }
    /// <summary>
    /// Attaches a Toggle; off, on and variable are required keys, and updateTarget and padding are
    /// optional.
    /// </summary>
    void AddToggle(TagCheckResult result) {
        TagFieldResult fresult = result.Fields;

        float off = 0;
        float on = 0;
        float.TryParse(fresult.Evaluated["off"], out off);
        float.TryParse(fresult.Evaluated["on"], out on);

        setupItem.field = new Toggle(off, on);
        if (fresult.Evaluated.ContainsKey("updateTarget")) {
            setupItem.field.target = fresult.Evaluated["updateTarget"];
        }
        setupItem.field.variable = fresult.Evaluated["variable"];
        setupItem.field.parentMenu = this;
        if (fresult.Evaluated.ContainsKey("padding")) {
            int.TryParse(fresult.Evaluated["padding"], out setupItem.field.padding);
        }
    }
    /// <summary>
    /// Attaches a Slider. noInvisible, radio and checkMemory are bare flags, while increment, min,
    /// segments, string and variable are required keys. selected defaults to the string value,
    /// closeColor to 128,128,128 and openColor to empty.
    /// </summary>
    void AddSlider(TagCheckResult result) {
        TagFieldResult fresult = result.Fields;

        float increment = 0;
        float min = 0;
        int segments;
        bool invisibleSegment = !fresult.Components.Contains("noInvisible");
        bool radio = fresult.Components.Contains("radio");

        float.TryParse(fresult.Evaluated["increment"], out increment);
        float.TryParse(fresult.Evaluated["min"], out min);
        int.TryParse(fresult.Evaluated["segments"], out segments);
        string closeColor = fresult.Evaluated.ContainsKey("closeColor") ? fresult.Evaluated["closeColor"] : "128,128,128";
        string openColor = fresult.Evaluated.ContainsKey("openColor") ? fresult.Evaluated["openColor"] : string.Empty;

        string segmentString = fresult.Evaluated["string"];
        string check = segmentString;
        if (fresult.Evaluated.ContainsKey("selected")) {
            check = fresult.Evaluated["selected"];
        }
        Slider slider = new Slider(increment, min, segments, segmentString, check, invisibleSegment, radio, closeColor, openColor, fresult.Components.Contains("checkMemory"));
        setupItem.field = slider;
        if (fresult.Evaluated.ContainsKey("updateTarget")) {
            setupItem.field.target = fresult.Evaluated["updateTarget"];
        }
        setupItem.field.variable = fresult.Evaluated["variable"];
        setupItem.field.parentMenu = this;
        if (fresult.Evaluated.ContainsKey("padding")) {
            int.TryParse(fresult.Evaluated["padding"], out setupItem.field.padding);
        }
    }
    protected void GoToMainMenu(TagCheckResult result) {
        SceneManager.Instance.FadeToMainMenu("MainMenu", true, true, true);
    }
    protected void UnPause(TagCheckResult result) {
        SceneManager.Instance.UnpauseGame();
    }
    /// <summary>
    /// fileName is required. Loading runs as a coroutine on this menu's object.
    /// </summary>
    protected void LoadSaveFile(TagCheckResult result) {
        StartCoroutine(LoadMenu.Load(result.Fields.Evaluated["fileName"]));
    }
    protected void SetLabel(TagCheckResult result) {
        setupItem.label = true;
    }
    protected void Deselect(TagCheckResult result) {
        ClearSelectedNextFrame();
    }
    protected void Reselect(TagCheckResult result) {
        setupItem.reselectable = true;
    }
    /// <summary>
    /// Flushes Memory before asking the application to quit.
    /// </summary>
    protected void Quit(TagCheckResult result) {
        Memory.Flush(false, false);
        Application.Quit();
    }
    protected void UnlockGame(TagCheckResult result) {
        //opening menu tags are not coroutines, so the unlock runs in its own routine
        StartCoroutine(UnlockRoutine(result));
    }
    protected void AdvanceLanguage(TagCheckResult result) {
        LanguageManager.AdvanceLanguage();
    }


    /// <summary>
    /// Polls three Memory strings once per frame until at least one reads true, blocking input only
    /// around the reads. Each outcome that is true runs the script stored under its matching Memory
    /// key through a temporary Typewriter and then plays the named sound if one was given, so more
    /// than one outcome runs if several flags are set in the same frame.
    /// </summary>
    IEnumerator UnlockRoutine(TagCheckResult result) {
        TagFieldResult fr = result.Fields;
        if (fr.Components.Contains("renewPurchases")) {
        }

        bool failure = false;
        bool success = false;
        bool cancelled = false;
        do {
            InputManager.SetInputBlocked(true);
            success = Memory.GetString("$UNLOCK") == "true";
            failure = Memory.GetString("iap_fail") == "true";
            cancelled = Memory.GetString("iap_cancel") == "true";
            InputManager.SetInputBlocked(false);
            yield return new WaitForEndOfFrame();
        } while (!failure && !success && !cancelled);

        if (success) {
            if (Memory.GetString("$on_iap_success") != string.Empty) {
                string toParse = Memory.GetString("$on_iap_success");

                // A throwaway Typewriter on a new GameObject parses the stored script, and its
                // object is destroyed straight after.
                Typewriter temp = new GameObject().AddComponent<Typewriter>();
                temp.ParseBlock(toParse);
                Destroy(temp.gameObject);
            }

            if (fr.Evaluated.ContainsKey("successSound"))
                AudioManager.Instance.PlaySound(fr.Evaluated["successSound"]);
        }
        if (failure) {
            if (Memory.GetString("$on_iap_failure") != string.Empty) {
                string toParse = Memory.GetString("$on_iap_failure");

                Typewriter temp = new GameObject().AddComponent<Typewriter>();
                temp.ParseBlock(toParse);
                Destroy(temp.gameObject);
            }

            if (fr.Evaluated.ContainsKey("failSound"))
                AudioManager.Instance.PlaySound(fr.Evaluated["failSound"]);
        }
        if (cancelled) {
            if (Memory.GetString("$on_iap_cancel") != string.Empty) {
                string toParse = Memory.GetString("$on_iap_cancel");

                Typewriter temp = new GameObject().AddComponent<Typewriter>();
                temp.ParseBlock(toParse);
                Destroy(temp.gameObject);
            }

            if (fr.Evaluated.ContainsKey("cancelSound"))
                AudioManager.Instance.PlaySound(fr.Evaluated["cancelSound"]);
        }
    }
    #endregion
}
