/*
 * Turns a game object into a menu button whose action is a script string of angle-bracket tags.
 * Start builds the tag table and attaches hover, exit and click callbacks to a CursorCollider,
 * adding one backed by a new BoxCollider2D if none exists. HandleInput covers select or tap input
 * while the menu is enabled. Both paths end in Trigger, which walks triggerScript tag by tag and
 * has each matched Tag open or close a handler on this object. Highlight, Unhighlight and Trigger
 * are virtual hooks for subclasses, and takeInput gates every input path.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public class SingleButton : Menu
{
    /// <summary>
    /// Tag script run on trigger; any text before the first '&lt;' is skipped.
    /// </summary>
    public string triggerScript;
    /// <summary>
    /// Filled once in Start by BuildTags and consulted on every trigger.
    /// </summary>
    private List<Tag> tags;
    /// <summary>
    /// When false, hover, exit, click and HandleInput all return at once; LoadEX clears it when it
    /// starts loading a save, so the button takes no further input.
    /// </summary>
    public bool takeInput = true;

    private void Start()
    {
        this.BuildTags();
        // An existing CursorCollider is reused as is; only when none exists is a BoxCollider2D
        // added and registered as its collider.
        CursorCollider cursorCollider = base.gameObject.GetComponent<CursorCollider>();
        if (cursorCollider == null)
        {
            BoxCollider2D boxCollider2D = base.gameObject.AddComponent<BoxCollider2D>();
            cursorCollider = base.gameObject.AddComponent<CursorCollider>();
            cursorCollider.Colliders.Add(boxCollider2D);
        }
        cursorCollider.triggerOnHold = true;
        cursorCollider.OnMouseEnter = delegate(GameObject enteredObject)
        {
            if (!this.takeInput)
            {
                return;
            }
            // Hover reacts if this menu is enabled or HasEnabledLink is true; in the second case
            // the button is pushed next frame, while the sound and highlight play immediately.
            if (base.Enabled || this.HasEnabledLink())
            {
                if (!base.Enabled)
                {
                    MenuManager.PushMenuNextFrame(this);
                }
                AudioManager.Instance.PlaySound("EXButtonMouseover", 1f, false, 0f, 0f, false, 0f, 0f, string.Empty, 0f, -1f, false);
                this.Highlight();
            }
        };
        cursorCollider.OnMouseExit = delegate(GameObject exitedObject)
        {
            if (!this.takeInput)
            {
                return;
            }
            this.Unhighlight();
        };
        cursorCollider.OnMouseClick = delegate(GameObject clickedObject)
        {
            if (!this.takeInput)
            {
                return;
            }
            AudioManager.Instance.PlaySound("EXButtonPress", 1f, false, 0f, 0f, false, 0f, 0f, string.Empty, 0f, -1f, false);
            this.Trigger();
        };
    }

    /// <summary>
    /// Each entry pairs a tag name with the name of the handler to call and the name of the check
    /// used to match it; adding a tag here is all that exposes a new action to trigger scripts.
    /// </summary>
    private void BuildTags()
    {
        this.tags = new List<Tag>();
        this.tags.Add(new Tag("loadAndPush","LoadAndPushMenu",null,"CheckTagStringWithParameters"));
        this.tags.Add(new Tag("sendMessage","SendMessageToTarget",null,"CheckTagStringWithParameters"));
        this.tags.Add(new Tag("remove","Remove",null,"CheckTagString"));
        this.tags.Add(new Tag("setMode","SetMode",null,"CheckTagStringWithParameters"));
        this.tags.Add(new Tag("loadDialog","LoadDialog",null,"CheckTagStringWithParameters"));
        this.tags.Add(new Tag("loadSet","LoadSet",null,"CheckTagStringWithParameters"));
        this.tags.Add(new Tag("playSound","PlaySound",null,"CheckTagStringWithParameters"));
        this.tags.Add(new Tag("saveGame","SaveGame",null,"CheckTagStringWithParameters"));
        this.tags.Add(new Tag("set","SetVariable",null,"CheckTagStringWithParameters"));
        this.tags.Add(new Tag("mainMenu","GoToMainMenu",null,"CheckTagString"));
        this.tags.Add(new Tag("unpause","UnPause",null,"CheckTagString"));
        this.tags.Add(new Tag("loadSave","LoadSaveFile",null,"CheckTagStringWithParameters"));
        this.tags.Add(new Tag("deselect","Deselect",null,"CheckTagString"));
        this.tags.Add(new Tag("quit","Quit",null,"CheckTagString"));
        this.tags.Add(new Tag("unlock","UnlockGame",null,"CheckTagStringWithParameters"));
        this.tags.Add(new Tag("addInventory","AddInventory",null,"CheckTagStringWithParameters"));
        this.tags.Add(new Tag("removeInventory","RemoveInventory",null,"CheckTagStringWithParameters"));
        this.tags.Add(new Tag("advanceAct","AdvanceAct",null,"CheckTagStringWithParameters"));
        this.tags.Add(new Tag("url","URL",null,"CheckTagStringWithParameters"));
        this.tags.Add(new Tag("pause","Pause",null,"CheckTagString"));
        this.tags.Add(new Tag("setDrink","SetDrink",null,"CheckTagStringWithParameters"));
        this.tags.Add(new Tag("playAnim","PlayAnimation",null,"CheckTagStringWithParameters"));
        this.tags.Add(new Tag("playMusic","PlayMusic",null,"CheckTagStringWithParameters"));
        this.tags.Add(new Tag("advanceLanguage","AdvanceLanguage",null,"CheckTagString"));
        this.tags.Add(new Tag("loadEX","LoadEX",null,"CheckTagString"));
    }

    public override void HandleInput(InputEvent inputEvent)
    {
        if (!base.Enabled || !this.takeInput) return;
        // Select or tap runs the script; any other input is passed to CheckMenuLinks.
        if (inputEvent.HasFlag(InputFlag.SELECT) || inputEvent.HasFlag(InputFlag.TAP))
        {
            this.Trigger();
            return;
        }
        this.CheckMenuLinks(inputEvent);
    }

    public override void OnPop()
    {
        this.Unhighlight();
    }

    /// <summary>
    /// Plays the same sound and highlight as a mouse-over, so gaining focus by a push looks like
    /// hovering.
    /// </summary>
    public override void OnPush()
    {
        AudioManager.Instance.PlaySound("EXButtonMouseover", 1f, false, 0f, 0f, false, 0f, 0f, string.Empty, 0f, -1f, false);
        this.Highlight();
    }

    protected virtual void Highlight()
    {
    }

    protected virtual void Unhighlight()
    {
    }

    /// <summary>
    /// Subclasses override this to add effects and call base to run the script.
    /// </summary>
    protected virtual void Trigger()
    {
        this.CheckLineAgainstTags(this.triggerScript);
    }

    /// <summary>
    /// Repeatedly trims to the next '&lt;', matches one tag and dispatches it. For
    /// "go&lt;remove&gt;" the first pass works on "&lt;remove&gt;", removes it, and the loop ends
    /// because no '&lt;' is left.
    /// </summary>
    private void CheckLineAgainstTags(string checkLine)
    {
        if (checkLine != null && checkLine.IndexOf('<') != -1)
        {
            while (checkLine != null && checkLine.IndexOf('<') != -1)
            {
                int startIndex = 0;
                // Cutting to the first '<' lets CheckTags start at index 0, which is why
                // startIndex is reset to zero on every pass.
                checkLine = checkLine.Substring(checkLine.IndexOf('<'));
                TagCheckResult tcResult;
                if (Tag.CheckTags(this.tags, ref startIndex, checkLine, out tcResult))
                {
                    // Replace removes every copy of the matched text, so identical repeated tags
                    // run only once; the removal also makes each pass shorten the line.
                    checkLine = checkLine.Replace(tcResult.tagString,string.Empty);
                    TAG_RESPONSE response = tcResult.response;
                    if (response == TAG_RESPONSE.VALID)
                    {
                        // VALID opens the tag's handler and VALID_END closes it, both looked up on
                        // this object as non-public instance members; other responses only drop
                        // the text.
                        tcResult.tag.Open(this, tcResult, BindingFlags.Instance | BindingFlags.NonPublic);
                    }
                    else if (response == TAG_RESPONSE.VALID_END)
                    {
                        tcResult.tag.Close(this, BindingFlags.Instance | BindingFlags.NonPublic);
                    }
                }
                else
                {
                    // The first unmatched '<' ends the scan, so later tags never run.
                    checkLine = null;
                }
            }
        }
    }

    /// <summary>
    /// With an existing save the save is loaded and input is switched off; without one SceneManager
    /// starts EX directly.
    /// </summary>
    protected void LoadEX(TagCheckResult result)
    {
        if (Memory.HasSave("EX_Memory"))
        {
            this.takeInput = false;
            base.StartCoroutine(LoadMenu.Load("EX_Memory"));
        }
        else
        {
            SceneManager.Instance.StartEX();
        }
    }
}
