/*
 * Reveals dialogue one character at a time into a RagePixelText and runs the angle-bracket tags
 * embedded in that dialogue as the cursor reaches them. Those tags drive sound, animation, menus,
 * puzzles and saved variables. SetText and AddText turn each request into a TypeCall through
 * QueueTyping. RunTypeQueue starts one Type coroutine at a time, and only once nothing is typing,
 * holding or blocking input. Type walks the shared text buffer with writerIndex, so handlers that
 * cut the buffer at writerIndex and requeue the rest (Delay, AddTextTag, SetTextTag, Keyboard,
 * ProfileBox) end the current call and hand the remainder to a new one. A player press sets
 * goToSet, which Type and many handlers read to drop waits and finish the text at once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class Typewriter : InputHandler
{
    /// <summary>
    /// Read by HasDelay. Input is ignored until this many seconds after startDelayTime. For
    /// example, SetText at time 10 with a delay of 2 gives startDelayTime 12, so presses are
    /// ignored until 12.5.
    /// </summary>
    public static float SKIP_DELAY = 0.5f;
    /// <summary>
    /// QueueTyping divides the per-character time and the start delay of skippable calls by
    /// textSpeed times this value. With textSpeed 1, a base of 0.05 s becomes about 0.0455 s per
    /// character.
    /// </summary>
    public static float SPEED_MOD = 1.1f;

    /// <summary>
    /// Player text speed, stored in Memory under "textSpeed". Only the setter clamps to the 0.5–3.5
    /// range, so assigning 5 stores 3.5. The getter returns whatever Memory holds.
    /// </summary>
    public static float textSpeed
    {
        get { return Memory.GetFloat("textSpeed"); }
        set { Memory.SetFloat("textSpeed", Mathf.Clamp(value, .5f, 3.5f)); }
    }

    /// <summary>
    /// Stored in Memory as the float 1 or 0, and it reads true only for exactly 1. When true, a TAP
    /// no longer skips text in HandleInput, and SetTextTag ignores the hold component.
    /// </summary>
    public static bool textAdvance
    {
        get { return (Memory.GetFloat("textAdvance") == 1); }
        set { Memory.SetFloat("textAdvance", value ? 1 : 0); }
    }

    /// <summary>
    /// While true, HandleInput will not set goToSet, so text cannot be skipped. Type overwrites it
    /// with each call's own noSkip value. The inventory handlers set it for popups that are not
    /// silent, and the keyboard completion callback clears it.
    /// </summary>
    public bool NoSkip
    {
        get { return noSkip; }
        set { noSkip = value; }
    }

    /// <summary>
    /// Display target. Awake reads its current text and position, and Type writes the revealed
    /// prefix of the buffer into it.
    /// </summary>
    public RagePixelText textObject;


    //Gets the text as a string. Set to set new text.
    public string Text
    {
        // Returns what is currently displayed, which during typing is only the part revealed so
        // far, not the full buffer. Setting the property goes through SetText, so the new value is
        // queued and typed rather than shown at once.
        get { return textObject.text;}
        set { SetText(value); }
    }

    /// <summary>
    /// The whole text of the current call, still containing any unprocessed tags. writerIndex
    /// indexes into it, and tag handlers shorten it, rewrite it or replace parts of it while Type
    /// is running.
    /// </summary>
    private string text = string.Empty;

    /// <summary>
    /// Position of the next character to reveal. Type resets it to 0 for replacing calls.
    /// PrintVariable moves it back to where a tag began.
    /// </summary>
    private int writerIndex = 0;
    /// <summary>
    /// typing is true from early in Type until Type finishes, and holding is true while a hold
    /// waits for a press. RunTypeQueue and Type both wait on these two flags before starting the
    /// next call.
    /// </summary>
    public bool typing;
    public bool holding;
    /// <summary>
    /// QueueTyping copies these layout flags into each TypeCall when it is queued, so changing them
    /// affects only calls queued afterwards.
    /// </summary>
    public bool centerX;
    public bool centerY;
    public bool scrollUp;

    /// <summary>
    /// Set from each call's rollover argument when it starts typing. CanDisplayRollover returns it
    /// while the writer is busy, so a rollover may only replace text that is itself a rollover.
    /// </summary>
    public bool isRollover;
    /// <summary>
    /// Skip request. HandleInput sets it, and Type, the hold loop, EndTypingHelper and several
    /// handlers read it to remove waits, delays and fades. Replacing calls clear it so that one
    /// press does not carry into the next block.
    /// </summary>
    public bool goToSet;
    /// <summary>
    /// Case state for Type. The upper and lower tags set one lock and clear the other, their close
    /// handlers release them, and nextCharCap uppercases a single character before clearing itself.
    /// </summary>
    public bool lockLowercase;
    public bool lockUppercase;
    public bool nextCharCap = false;
        

    /// <summary>
    /// Cleared while the on-screen keyboard is open. While false, HandleInput ignores everything,
    /// RunTypeQueue does not start calls, and Type waits before typing.
    /// </summary>
    public bool takeInput = true;

    /// <summary>
    /// Animation names the profile box switches to while speaking and when a call finishes
    /// speaking. EnableTalk can replace both.
    /// </summary>
    public string talkAnim = "talk";

    public string stopAnim = "stop";
    /// <summary>
    /// Sound played when a press skips text. An empty string disables it.
    /// </summary>
    public string textSound = "text";

    /// <summary>
    /// talk is set per call by the talk and noTalk components. alwaysTalk is set by EnableTalk and
    /// lasts until DisableTalk or ClearText. staticTalk keeps the profile animation fixed while
    /// speaking. tempTalkAnim lets a one-off animation finish before the talk animation resumes.
    /// </summary>
    public bool talk;
    public bool staticTalk;
    public bool tempTalkAnim;
    public bool alwaysTalk;

    /// <summary>
    /// Per-character waits in Type. Typing pauses while the named profile animation is playing or
    /// while the audio clip at this index is playing. -1 and the empty string mean there is nothing
    /// to wait on.
    /// </summary>
    public string waitAnim = string.Empty;
    public int waitAudio = -1;

    /// <summary>
    /// When true, the next select press only clears this flag instead of skipping. ClearText sets
    /// it, so the first press after clearing is absorbed.
    /// </summary>
    public bool ignoreNextSet;
    /// <summary>
    /// A decorative writer ignores all input, and its start delays are not scaled by text speed.
    /// </summary>
    public bool decorative;

    /// <summary>
    /// Turns off the pauses after punctuation and the silencing of speech on punctuation and
    /// whitespace.
    /// </summary>
    public bool noCharacterDelay;

    /// <summary>
    /// Start of the input-blocking window checked by HasDelay. SetText sets it, and so does the end
    /// of a hold.
    /// </summary>
    public float startDelayTime;

    /// <summary>
    /// One-shot action run by the callback tag or by EndDialogNextFrame. Each clears it after
    /// running it, so it fires at most once per assignment.
    /// </summary>
    public Action onFinishCallback;

    /// <summary>
    /// Base seconds per character before QueueTyping scales it. Delay and AddTextTag set it to zero
    /// while skipping, and it stays zero until ClearText, AddTextTag or SetTextTag restores the
    /// default.
    /// </summary>
    public float timePerCharacter = DEFAULT_TIME_PER_CHARACTER;

    public const float DEFAULT_TIME_PER_CHARACTER = .05f;

    /// <summary>
    /// Tag table filled by BuildTags and passed to Tag.CheckTags.
    /// </summary>
    List<Tag> tags;

    /// <summary>
    /// Pending typing requests, consumed in order by RunTypeQueue.
    /// </summary>
    Queue<TypeCall> typeQueue = new Queue<TypeCall>();

    bool noSkip;

    /// <summary>
    /// Base local position added to the computed position when centering or scrolling. Awake copies
    /// the text object's position into it if it is still zero, so a zero value cannot be set
    /// deliberately.
    /// </summary>
    public Vector3 textOffset;

    /// <summary>
    /// When set, the end tag tells DialogManager that typing has finished, through EndTypingHelper.
    /// </summary>
    public bool callbackDialogManagerOnFinish;

    /// <summary>
    /// True while a RunTypeQueue coroutine is active, so QueueTyping starts only one. Clearing it
    /// also makes the running loop stop.
    /// </summary>
    private bool runningQueue;

    // Use this for initialization
    public override void Awake()
    {
        // Builds the tag table only if it is missing, but ParseBlock rebuilds it anyway.
        if (tags == null)
            BuildTags();
        if (textObject != null)
        {
            if (textOffset == Vector3.zero)
                textOffset = textObject.transform.position;

            textObject.blinkStyle = RagePixelText.BlinkStyle.cycle;
            // Requeues the authored text so it types out through the normal queue, running its
            // tags, instead of appearing all at once.
            SetText(textObject.text);
        }
        base.Awake();

    }

    void BuildTags()
    {
        // Each Tag gets a tag name, the name of a handler method in this class to run on open, an
        // optional close handler name and the name of the check routine used to match it. The "$"
        // tag is matched as a token, and talk, upper and lower are the only tags with close
        // handlers. The list is rebuilt from scratch on every call.
        tags = new List<Tag>();
        tags.Add(new Tag("add", "AddTextTag", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("addText", "AddTextTag", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("set", "SetVariable", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("setText", "SetTextTag", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("setColor", "SetColor", null, "CheckTagStringWithParameters"));

        tags.Add(new Tag("sendMessage", "SendMessageToTarget", null, "CheckTagStringWithParameters"));

        tags.Add(new Tag("profileBox", "ProfileBox", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("playAnim", "PlayAnimation", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("stopAnim", "StopAnimation", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("playSound", "PlaySound", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("stopSound", "StopSound", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("playMusic", "PlayMusic", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("stopMusic", "StopMusic", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("end", "End", null, "CheckTagString"));
        tags.Add(new Tag("show", "ShowObject", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("hide", "HideObject", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("refresh", "RefreshSetMenu", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("endDialog", "EndDialog", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("endMenu", "EndMenu", null, "CheckTagString"));
        tags.Add(new Tag("say", "Say", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("gotoDialog", "GoToNodeOrDialog", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("loadSet", "LoadSet", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("$", "PrintVariable", null, "CheckTagToken"));
        tags.Add(new Tag("talk", "EnableTalk", "DisableTalk", "CheckTagStringWithParameters"));
        tags.Add(new Tag("stopTalk", "DisableTalk", null, "CheckTagString"));
        tags.Add(new Tag("goToMainMenu", "GoToMainMenu", null, "CheckTagString"));
        tags.Add(new Tag("selectionMenu", "SelectionMenu", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("customTextMenu", "SetMenuText", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("scroll", "Scroll", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("keyboard", "Keyboard", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("advanceAct", "AdvanceAct", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("populateDrinks", "PopulateDrinks", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("purchase", "UnlockGame", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("addInventory", "AddInventory", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("removeInventory", "RemoveInventory", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("replaceInventory", "ReplaceInventory", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("move", "Move", null, "CheckTagStringWithParameters"));

        tags.Add(new Tag("chasePuzzle", "ChasePuzzle", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("maintenancePuzzle", "MaintenancePuzzle", null, "CheckTagStringWithParameters"));

        tags.Add(new Tag("maze", "Maze", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("glyph", "Glyph", null, "CheckTagStringWithParameters"));

        tags.Add(new Tag("setDrink", "SetDrink", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("drinkDrink", "DrinkDrink", null, "CheckTagString"));
        tags.Add(new Tag("addDrink", "AddDrink", null, "CheckTagString"));
        tags.Add(new Tag("cycleDrinks", "CycleDrinks", null, "CheckTagStringWithParameters"));

        tags.Add(new Tag("shake", "Shake", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("cap", "Cap", null, "CheckTagString"));
        tags.Add(new Tag("upper", "Upper", "UpperStop", "CheckTagString"));
        tags.Add(new Tag("lower", "Lower", "LowerStop", "CheckTagString"));
        tags.Add(new Tag("lock", "LockState", null, "CheckTagString"));
        tags.Add(new Tag("unlock", "UnlockState", null, "CheckTagString"));

        tags.Add(new Tag("musicPlayer", "MusicTuner", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("sfxPlayer", "SFXTuner", null, "CheckTagStringWithParameters"));

        tags.Add(new Tag("zapGrid", "ZapGrid", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("callback", "Callback", null, "CheckTagString"));
        tags.Add(new Tag("addTarget", "AddTarget", null, "CheckTagStringWithParameters"));

        tags.Add(new Tag("preloadFile", "PreloadFile", null, "CheckTagStringWithParameters"));

        tags.Add(new Tag("doors", "Doors", null, "CheckTagStringWithParameters"));

        tags.Add(new Tag("runCutscene", "RunCutscene", null, "CheckTagStringWithParameters"));

        tags.Add(new Tag("quit", "Quit", null, "CheckTagString"));

        tags.Add(new Tag("reportAch", "ReportAch", null, "CheckTagString"));
    }


    void RunCutscene(TagCheckResult result)
    {
        // Runs only when a name is given. The default end action fades back to the main menu. A
        // macro field is used only if it starts with "$": it is looked up in Memory, unquoted, and
        // passed to ParseString when the cutscene ends.
        TagFieldResult fields = result.Fields;

        if (fields.Evaluated.ContainsKey("name"))
        {
            string name = fields.Evaluated["name"];

            Action endAction = () => { SceneManager.Instance.FadeToMainMenu("MainMenu"); };

            if (fields.Evaluated.ContainsKey("macro"))
            {
                string macro = fields.Evaluated["macro"];
                if (macro.StartsWith("$"))
                {
                    macro = Memory.GetString(macro);
                    macro = Utils.StripQuotes(macro);
                    endAction = () => { SceneManager.Instance.ParseString(macro); };
                }
            }

            SceneManager.Instance.LaunchCutscene(name, endAction);
        }
    }

    void Cap(TagCheckResult result)
    {
        // Type uppercases the next character that is not '>' and then clears this flag, so it
        // affects exactly one character.
        nextCharCap = true;
    }

    void Upper(TagCheckResult result)
    {
        // Upper and lower locks exclude each other: each opening tag clears the other lock.
        lockLowercase = false;
        lockUppercase = true;
    }

    void UpperStop()
    {
        // Close handler for the upper tag. It releases only the uppercase lock.
        lockUppercase = false;
    }

    void Lower(TagCheckResult result)
    {
        lockUppercase = false;
        lockLowercase = true;
    }

    void LowerStop()
    {
        lockLowercase = false;
    }

    void Delay(float delay)
    {
        // Splits the buffer at writerIndex. Type's loop runs while writerIndex is below the buffer
        // length, so truncating here ends the current call after this character. The remainder is
        // queued through AddText as an appended call that waits `delay` first. For example, typing
        // "Hi. There" reaches writerIndex 3 after the '.', leaving "Hi." on screen and queuing "
        // There".
        string newLine = text.Substring(writerIndex);
        text = text.Substring(0, writerIndex);
        ignoreNextSet = false;
        // While skipping, the remainder is queued with no delay and no per-character time, so it
        // appears immediately.
        if (goToSet && !NoSkip)
        {
            delay = 0;
            timePerCharacter = 0;
        }
        AddText(newLine, delay);
    }

    void Keyboard(TagCheckResult result)
    {
        // The keyboard prompt comes from the "prompt" field. Counting its newlines lets Create
        // offset the keyboard by that many text lines.
        TagFieldResult fields = result.tag.GetFieldsFromTag(result.tagString);
        int linesUsed = 0;
        if (fields.Evaluated.ContainsKey("prompt"))
        {
            SceneManager.Instance.keyboard.prompt = fields.Evaluated["prompt"];
            linesUsed = fields.Evaluated["prompt"].Count(x => x == '\n');
        }

        // The components numbers, upper and lower choose the key layout. A maxLength field that is
        // missing becomes -1, and one that fails to parse becomes 0, because int.TryParse outputs
        // 0 on failure.
        SceneManager.Instance.keyboard.showNumbers = fields.Components.Contains("numbers");

        if (fields.Evaluated.ContainsKey("maxLength"))
        {
            int.TryParse(fields.Evaluated["maxLength"], out SceneManager.Instance.keyboard.maxLength);
        }
        else
        {
            SceneManager.Instance.keyboard.maxLength = -1;
        }

        // Keeps the text after the tag for later and cuts the buffer there. The immediate empty
        // SetText then clears the display before the keyboard appears.
        string newText = text.Substring(writerIndex + 1);
        text = text.Substring(0, writerIndex);
        SetText(string.Empty, 0, true);

        // Runs when entry is done. It restores input, stores the trimmed entry under the output
        // variable and its length, as a string, under output_length, and then queues the saved
        // remainder.
        SceneManager.Instance.keyboard.onComplete = (input) =>
            {
                takeInput = true;
                if (fields.Evaluated.ContainsKey("output"))
                {
                    input = input.Trim();
                    Memory.SetString(fields.Evaluated["output"] + "_length", input.Length.ToString());
                    Memory.SetString(fields.Evaluated["output"], input);
                }
                talk = false;
                NoSkip = false;
                QueueTyping(newText);
            };

        if (fields.Components.Contains("upper"))
            SceneManager.Instance.keyboard.style = KeyboardMenu.shiftStyle.upper;
        else if (fields.Components.Contains("lower"))
            SceneManager.Instance.keyboard.style = KeyboardMenu.shiftStyle.lower;
        else
            SceneManager.Instance.keyboard.style = KeyboardMenu.shiftStyle.all;

        // The optional "entry" field fills the keyboard with starting text. A value beginning with
        // "$" is looked up in Memory first, and surrounding quotes are removed in either case.
        string defaultText = string.Empty;
        //at this point, lookup the rhgt text from active game.
        if (fields.Evaluated.ContainsKey("entry"))
        {

            defaultText = fields.Evaluated["entry"];
            if (defaultText.StartsWith("$"))
            {
                defaultText = Memory.GetString(defaultText);
            }

            defaultText = Utils.StripQuotes(defaultText);
        }

        // With takeInput false, HandleInput, RunTypeQueue and Type all stall until the onComplete
        // callback above sets it again.
        InputManager.SetInputBlocked(true);
        takeInput = false;
        SceneManager.Instance.keyboard.canCancel = false;
        SceneManager.Instance.keyboard.Create(defaultText, linesUsed * textObject.textLeading);
    }

    void Quit(TagCheckResult result)
    {
        // Flushes Memory before quitting so that saved state is written first.
        Memory.Flush(false);
        Application.Quit();
    }

    void AddTextTag(TagCheckResult result)
    {
        writerIndex++; //for some reason, the writer index ends up being one behind, adjust to account for this.
        // Restores the default per-character time before the tag's own timePerCharacter field is
        // applied.
        timePerCharacter = DEFAULT_TIME_PER_CHARACTER;
        // Keeps the text typed so far and requeues everything after writerIndex as an appended
        // call. The current Type call ends because the buffer now stops at writerIndex.
        string newText = text.Substring(writerIndex);
        text = text.Substring(0, writerIndex);
        ignoreNextSet = false;

        TagFieldResult fields = result.tag.GetFieldsFromTag(result.tagString);

        float delay = 0;
        talk = false;

        if (fields.Components.Contains("talk"))
            talk = true;

        if (fields.Evaluated.ContainsKey("clips"))
        {
            AudioManager.Instance.SetTalkFolder(fields.Evaluated["clips"]);
        }

        // A delay field is read only when no skip is pending, so a skip continues straight through
        // this tag.
        if (fields.Evaluated.ContainsKey("delay") && !goToSet)
        {
            float.TryParse(fields.Evaluated["delay"].Trim(), out delay);
        }

        bool hold = false;
        if (fields.Components.Contains("hold"))
            hold = true;

        // timePerCharacter changes only if the value parses. A bad value leaves the default that
        // was just restored.
        if (fields.Evaluated.ContainsKey("timePerCharacter"))
        {
            float newTimePerCharacter = timePerCharacter;
            if (float.TryParse(fields.Evaluated["timePerCharacter"].Trim(), out newTimePerCharacter))
            {
                timePerCharacter = newTimePerCharacter;
            }
        }

        // The continue component cancels a pending skip, so the text after this tag types at
        // normal speed even if the player was skipping.
        if (fields.Components.Contains("continue"))
            goToSet = false;

        bool isNoSkip = false;
        if (fields.Components.Contains("noSkip"))
            isNoSkip = true;

        // Checks the NoSkip currently in force, not this tag's own noSkip. That flag only takes
        // effect when the queued call starts.
        if (goToSet && !NoSkip)
        {
            delay = 0;
            timePerCharacter = 0;
        }
        // Passes the current isRollover along, so appended text keeps the rollover state of the
        // text it extends.
        QueueTyping(newText, delay, true, result.Fields.Components.Contains("immediate"), isRollover, false, isNoSkip, hold);
    }

    void SetVariable(TagCheckResult result)
    {
        TagFieldResult fields = result.Fields;

        // Every evaluated field is a variable assignment, with the field name as the variable. A
        // value starting with "$" copies that variable's stored value. For example, <set
        // score=$best> stores Memory's "$best" under "score". The force component is passed on to
        // Memory.SetString.
        foreach (string variable in fields.Evaluated.Keys)
        {
            if (fields.Evaluated[variable].Length > 0 && fields.Evaluated[variable][0] == '$')
                Memory.SetString(variable, Memory.GetString(fields.Evaluated[variable]), fields.Components.Contains("force"));
            else
                Memory.SetString(variable, fields.Evaluated[variable], fields.Components.Contains("force"));

        }
    }

    void EnableTalk(TagCheckResult result)
    {
        TagFieldResult fields = result.Fields;

        // The static component stops Type from switching the profile animation while speaking, so
        // only sound plays.
        if (fields.Components.Contains("static"))
            staticTalk = true;
        else
            staticTalk = false;

        // A new talk animation stops whatever the profile box is playing, so the next spoken
        // character can start it.
        if (fields.Evaluated.ContainsKey("anim"))
        {
            talkAnim = fields.Evaluated["anim"];
            if (SceneManager.Instance.profileBox.IsPlaying())
                SceneManager.Instance.profileBox.Stop();
        }
        if (fields.Evaluated.ContainsKey("stop"))
        {
            stopAnim = fields.Evaluated["stop"];
            // While skipping, the new stop animation is played at once, because Type will not get
            // to play it between characters.
            if (goToSet)
                SceneManager.Instance.profileBox.PlayAnimation(stopAnim, false);
        }

        // Talk clips come from the "clips" folder if one is given, otherwise from "default".
        if (fields.Evaluated.ContainsKey("clips"))
            AudioManager.Instance.SetTalkFolder(fields.Evaluated["clips"]);
        else
            AudioManager.Instance.SetTalkFolder("default");

        // Keeps speech on for every following call until DisableTalk, which is also this tag's
        // close handler.
        alwaysTalk = true;
    }

    void DisableTalk()
    {
        // Close handler for talk and handler for stopTalk. It turns off both talk flags and
        // silences talking audio at once.
        alwaysTalk = false;

        talk = false;
        AudioManager.Instance.StopTalking();
    }


    void SetTextTag(TagCheckResult result)
    {
        // Like AddTextTag, except the remainder goes through SetText with addLine false. Type then
        // resets writerIndex and clears the display, so the text after this tag replaces the
        // screen. SetText also restarts the input-delay window.
        timePerCharacter = DEFAULT_TIME_PER_CHARACTER;
        writerIndex++;
        string newText = text.Substring(writerIndex);
        text = text.Substring(0, writerIndex);

        TagFieldResult fields = result.tag.GetFieldsFromTag(result.tagString);

        talk = false;
        float delay = 0;

        bool auto = false;
        if (fields.Components.Contains("auto"))
            auto = true;

        bool hold = false;
        // hold takes priority over delay, and is honoured only when textAdvance is off. A delay is
        // read only when no hold applies.
        if (fields.Components.Contains("hold") && !textAdvance)
        {
            hold = true;
        }
        else if (fields.Evaluated.ContainsKey("delay"))
        {
            float.TryParse(fields.Evaluated["delay"], out delay);
        }

        // talk turns speech on for this call. noTalk also clears alwaysTalk, which ends a talk
        // that EnableTalk started.
        if (fields.Components.Contains("talk"))
            talk = true;
        else if (fields.Components.Contains("noTalk"))
        {
            talk = false;
            alwaysTalk = false;
        }

        if (fields.Evaluated.ContainsKey("talkFolder"))
        {
            AudioManager.Instance.SetTalkFolder(fields.Evaluated["talkFolder"]);
        }

        // The timePerCharacter field replaces the default only if it parses.
        if (fields.Evaluated.ContainsKey("timePerCharacter"))
        {
            float newTimePerCharacter = timePerCharacter;
            if (float.TryParse(fields.Evaluated["timePerCharacter"], out newTimePerCharacter))
            {
                timePerCharacter = newTimePerCharacter;
            }
        }

        if (fields.Components.Contains("continue"))
            goToSet = false;

        bool isNoSkip = false;
        if (fields.Components.Contains("noSkip"))
            isNoSkip = true;

        // The auto component makes Type set a maximum width of 266 for this call. immediate makes
        // the call start without waiting and type with no per-character pauses.
        SetText(newText, delay, result.Fields.Components.Contains("immediate"), auto, false, isNoSkip, hold);
    }

    void PrintVariable(TagCheckResult result)
    {

        // The first component is the variable name, such as "$name". Its stored value is unquoted
        // before use.
        string value = Memory.GetString(result.Fields.Components[0]);
        value = Utils.StripQuotes(value);

        // A "$LIST_" variable holds a comma-separated list. Tabs and newlines are removed, blank
        // entries are dropped, and one entry is picked at random. For example, Random.value 0.4237
        // gives 423 % 3 = 0, the first of three entries. A single leading space is then trimmed.
        if (result.Fields.Components[0].StartsWith("$LIST_"))
        {
            value = value.Replace("\t", string.Empty);
            value = value.Replace("\n", string.Empty);

            string[] split = value.Split(',');
            List<string> usefulSplits = new List<string>();

            foreach (string segment in split)
            {
                if (segment.Trim() != string.Empty) 
                    usefulSplits.Add(segment);
            }


            value = usefulSplits[(int)(UnityEngine.Random.value * 1000) % usefulSplits.Count]; //shift above 1000 in case there's not many in the list

            if (value[0] == ' ') value = value.Substring(1);
        }

        //this replaces the first instance of the tag with the variables text
        writerIndex = text.IndexOf(result.tagString);
        // The tag text in the buffer is replaced by the value, and writerIndex moves to where the
        // tag started. Type then types the inserted value, including any tags it contains.
        text = Utils.ReplaceFirst(text, result.tagString, value);
    }

    void LoadSet(TagCheckResult result)
    {
        TagFieldResult fields = result.Fields;
        // path is required. x and y default to 0 and stay 0 if they fail to parse. continueNode
        // and continuePath stay empty when absent.
        if (fields.Evaluated.ContainsKey("path"))
        {
            float x = 0;
            float y = 0;
            string addInfo = string.Empty;
            if (fields.Evaluated.ContainsKey("x"))
                float.TryParse(fields.Evaluated["x"], out x);

            if (fields.Evaluated.ContainsKey("y"))
                float.TryParse(fields.Evaluated["y"], out y);

            string continueNode = string.Empty;
            string continuePath = string.Empty;

            if (fields.Evaluated.ContainsKey("continueNode"))
                continueNode = fields.Evaluated["continueNode"];
            if (fields.Evaluated.ContainsKey("continuePath"))
                continuePath = fields.Evaluated["continuePath"];

            if (fields.Evaluated.ContainsKey("additionalSetup"))
            {
                // Square brackets and pipes in additionalSetup become '<', '>' and '=', which lets
                // tag markup be written inside a field. A result starting with "$" is then looked
                // up in Memory.
                addInfo = fields.Evaluated["additionalSetup"].Replace("[", "<").Replace("]", ">").Replace("|", "=");

                if (addInfo.StartsWith("$"))
                    addInfo = Memory.GetString(addInfo);
            }

            SceneManager.Instance.LoadSet(fields.Evaluated["path"], false, true, null, null, x, y, continuePath, continueNode, addInfo);
        }
    }

    void End(TagCheckResult end)
    {

        // Does nothing unless callbackDialogManagerOnFinish was set, so the end tag is a no-op for
        // ordinary text.
        if (callbackDialogManagerOnFinish)
        {
            StartCoroutine(EndTypingHelper());
        }
    }

    IEnumerator EndTypingHelper()
    {
        //wait for skip
        if (goToSet)
        {
            // If the text was skipped, the skip is consumed and a second press is awaited, so the
            // player sees the finished text before the dialog is told typing is done. The blink
            // marker is then removed.
            goToSet = false;
            while (!goToSet)
                yield return 0;
            goToSet = false;
            textObject.blinkString = string.Empty;
        }

        DialogManager dm = DialogManager.getInstance();
        dm.finishedTyping();
        // Cleared after notifying, so each request produces exactly one finishedTyping call.
        callbackDialogManagerOnFinish = false;
    }

    public void ClearText(bool ignoreSetText = false)
    {
        // Stops every coroutine on this component, including any running Type and RunTypeQueue,
        // then empties the queue and resets all typing state. Setting ignoreNextSet means the next
        // select press after clearing only clears that flag.
        StopAllCoroutines();
        typeQueue.Clear();
        runningQueue = false;
        typing = false;
        holding = false;
        goToSet = false;
        text = string.Empty;
        textObject.SetText(string.Empty);
        timePerCharacter = DEFAULT_TIME_PER_CHARACTER;
        alwaysTalk = false;
        ignoreNextSet = true;
    }

    void EndDialog(TagCheckResult end)
    {
        // The dialog is ended at the end of the frame, through EndDialogNextFrame, not
        // immediately.
        StartCoroutine(EndDialogNextFrame(end));
    }

    void Callback(TagCheckResult result)
    {
        // Runs and drops the one-shot callback. Later callback tags do nothing until a new one is
        // assigned.
        if (onFinishCallback != null)
        {
            onFinishCallback();
            onFinishCallback = null;
        }
    }

    IEnumerator EndDialogNextFrame(TagCheckResult end)
    {
        // Waits for the end of the frame. Then it runs the one-shot callback, tells DialogManager
        // the dialog finished (the preserve component is passed on), reloads the set menu and
        // finally clears the text.
        yield return new WaitForEndOfFrame();
        if (onFinishCallback != null)
        {
            onFinishCallback();
            onFinishCallback = null;
        }

        DialogManager.getInstance().finishedDialog(end.Fields.Components.Contains("preserve"));

        if (SceneManager.Instance.setMenu != null)
            SceneManager.Instance.setMenu.Reload(false);

        ClearText();

        // If Memory is still locked for restoring and "$block_unlock" is not "true", the state is
        // unlocked here and a warning is logged.
        if (Memory.ShouldRestore && Memory.GetString("$block_unlock") != "true")
        {
            Memory.UnlockState();
            Debug.LogWarning("Sam Says: Hey, you locked somewhere without making sure you unlocked! Don't worry, I've made sure the memory is unlocked for ya, but try to find out where the unlock should go! ;)");
        }
    }
    
    public bool CanDisplayRollover()
    {
        // Without a text object a rollover is never allowed. When typing, holding, running the
        // queue, showing rendered width or holding a non-blank buffer, the result is isRollover.
        // Only a fully idle, empty writer returns true unconditionally.
        if (textObject != null)
        {
            if (typing || holding  || runningQueue || textObject.GetComponent<Renderer>().bounds.size.x != 0 || text.Trim().Length != 0)
                return isRollover;
            return true;
        }
        return false;
    }
    

    void EndMenu(TagCheckResult end)
    {
        // Ends the dialog at once, without preserving it, and without clearing text or running the
        // callback as EndDialog does.
        DialogManager.getInstance().finishedDialog(false);
    }

    public void SetText(string newText, float delay = 0, bool immediate = false, bool auto = false, bool rollover = false, bool isNoSkip = false, bool hold = false)
    {
        // Restarts the input-delay window even when nothing is queued. A replacing call is queued
        // only while the object is active and not marked shouldDestroy.
        startDelayTime = delay + Time.time;
        if (gameObject.activeSelf && !shouldDestroy && gameObject != null)
            QueueTyping(newText, delay, false, immediate, rollover, auto, isNoSkip, hold);
    }

    public void AddText(string newText, float delay = 0)
    {
        // Appends to the current text, keeping the current rollover and NoSkip state. It never
        // holds.
        QueueTyping(newText, delay, true, false, isRollover, false, NoSkip, false);
    }

    /// <summary>   Parse a text block containing tags.
    /// </summary>
    /// <param name="newText">  The new text.</param>

    public void ParseBlock(string newText)
    {
        // Runs every tag in a block without typing or displaying anything. CheckTags takes index
        // by reference and moves it past a recognised tag. Any other character just advances the
        // index, so plain text is ignored. The tag table is rebuilt on every call.
        BuildTags();

        int index = 0;
        if (newText.Length > 0)
        {
            do
            {
                char foundCharacter = newText[index];

                TagCheckResult tagCheck;

                if (foundCharacter == '<' && Tag.CheckTags(tags, ref index, newText, out tagCheck))
                {
                    switch (tagCheck.response)
                    {
                        case TAG_RESPONSE.VALID_END:
                            {
                                tagCheck.tag.Close(this);
                                break;
                            }
                        case TAG_RESPONSE.VALID:
                            {
                                tagCheck.tag.Open(this, tagCheck);
                                break;
                            }
                    }
                }
                else
                {
                    index++;
                }
            }
            while (index < newText.Length);
        }
    }

    void QueueTyping(string newText, float delay = 0, bool addLine = false, bool immediate = false, bool rollover = false, bool auto = false, bool isNoSkip = false, bool hold = false)
    {
        TypeCall newCall = new TypeCall();
        // A literal backslash followed by n in the source text becomes a real newline.
        newCall.newText = newText.Replace("\\n", "\n");
        newCall.delay = delay;
        newCall.addLine = addLine;
        newCall.immediate = immediate;
        newCall.rollover = rollover;
        newCall.auto = auto;
        newCall.centerX = centerX;
        newCall.centerY = centerY;
        newCall.scrollUp = scrollUp;
        // Non-skippable calls use three quarters of the base time and ignore the text speed. Other
        // calls divide by textSpeed times SPEED_MOD. For example, 0.05 at textSpeed 2 gives 0.05 /
        // 2.2 ≈ 0.0227 s, while noSkip gives 0.0375 s. The start delay is scaled the same way.
        newCall.tpc = isNoSkip ? .75f * timePerCharacter : timePerCharacter / (textSpeed * SPEED_MOD);
        newCall.delay = isNoSkip ? .75f * delay : delay / (textSpeed * SPEED_MOD);

        // A decorative writer keeps the delay as given, but its per-character time is still
        // scaled.
        if (decorative)
            newCall.delay = delay;

        newCall.textOffset = textOffset;
        newCall.noSkip = isNoSkip;
        newCall.hold = hold;
        typeQueue.Enqueue(newCall);
        // Only one queue runner exists at a time. A new one starts only after the previous one has
        // finished or ClearText has stopped it.
        if (!runningQueue)
        {
            runningQueue = true;
            StartCoroutine(RunTypeQueue());
        }
    }

    IEnumerator RunTypeQueue()
    {
        // StartCoroutine runs Type synchronously up to its first yield. By then Type has set
        // typing or holding, so the next pass of this loop waits instead of starting a second
        // call. When the queue empties, the runner ends and clears runningQueue.
        while (typeQueue.Count > 0 && runningQueue)
        {
            //Stop running the queue if there's text typing, being held, or blocking the queue
            while ((typing || holding || !takeInput) && runningQueue)
            {
                //just keep waiting
                yield return 0;
            }
            if (runningQueue && typeQueue.Count > 0)
                StartCoroutine(Type(typeQueue.Dequeue()));
        }
        runningQueue = false;
    }


    /// <summary>
    /// Snapshot of one typing request. tpc and delay are already scaled, and the layout flags and
    /// offset are the ones in force when the request was queued.
    /// </summary>
    class TypeCall
    {
        public string newText;
        public float delay;
        public bool addLine;
        public bool immediate;
        public bool rollover;
        public bool auto;
        public float tpc;
        public Vector3 textOffset;
        public bool centerX;
        public bool centerY;
        public bool scrollUp;
        public bool noSkip;
        public bool hold;
    }

    /// <summary>   Injests the text 
    /// </summary>

    IEnumerator Type(TypeCall call)
    {
        // Types one queued call. It waits its turn, runs an optional hold, waits the start delay,
        // and then reveals the buffer one character at a time. Tags are run as they are reached,
        // case rules are applied, and the call speaks, pauses after punctuation and repositions
        // the text. Tag handlers may shorten the buffer or queue more calls while this runs.
        string newText = call.newText;
        float delay = call.delay;
        bool addLine = call.addLine;
        bool immediate = call.immediate;
        bool rollover = call.rollover;
        bool thisCenterX = call.centerX;
        bool thisCenterY = call.centerY;
        bool thisScrollUp = call.scrollUp;
        bool auto = call.auto;
        float thisTPC = call.tpc;
        Vector3 thisOffset = call.textOffset;

        int scrollUpOffset = 0;


        AudioManager.Instance.StopTalking();


        // Immediate calls and skips do not wait for the previous call to finish.
        while ((typing || holding || !takeInput) && !immediate && !goToSet)
        {
            //Unlock once finished or if you gotoset
            yield return 0;
        }

        // A replacing call clears any pending skip, so a press aimed at the previous text does not
        // skip this one. Appended calls keep it, so a single press skips through the whole
        // message.
        if (!addLine)
        {
            goToSet = false;
        }

        // A hold shows a prompt and waits for a press before this call types. The confirm sound is
        // not played while skipping. The delay is dropped, and the skip that reached the hold is
        // consumed so it cannot also dismiss the hold.
        if (call.hold && !immediate)
        {
            if (!goToSet)
                AudioManager.Instance.PlaySound("back", .5f, false, 0, .5f);

            SceneManager.Instance.profileBox.Idle();
            delay = 0;
            goToSet = false;

            //remove the trailing whitespace
            int removeIndex = 0;
            string rawText = textObject.text;
            if (rawText.Trim().Length > 0)
            {
                while (char.IsWhiteSpace(rawText[rawText.Length - 1 - removeIndex]) || rawText[rawText.Length - 1 - removeIndex] == '\n')
                {
                    removeIndex++;
                }
            }

            textObject.SetText(rawText.Substring(0, rawText.Length - (removeIndex)) + " ");

            //blinkrate needs to be below this, otherwise the Set in the line above can cause a pop to blink.
            textObject.blinkString = "Ω≈Ç≈";
            textObject.blinkRate = .2f;



            noSkip = false; //can't be permanent, but needs to be set for the hold.

            holding = true;
            // A press (goToSet) or a cleared holding flag ends the hold. While the scene is
            // paused, the text object is hidden and is shown again on resume.
            while (!goToSet && holding)
            {
                if (SceneManager.Instance.Paused)
                {
                    if (textObject.gameObject.activeSelf)
                        textObject.gameObject.SetActive(false);
                }
                else
                {
                    if (!textObject.gameObject.activeSelf)
                        textObject.gameObject.SetActive(true);
                }

                yield return new WaitForEndOfFrame();
            }

            holding = false;
            goToSet = false;

            // Restarts the input-delay window, so the press that ended the hold cannot immediately
            // skip the text that follows.
            startDelayTime = delay + Time.time;
        }

        textObject.blinkString = string.Empty;


        // auto calls get a maximum width of 266, and all other calls reset it to 0.
        if (auto)
        {
            textObject.maxWidth = 266;
        }
        else
        {
            textObject.maxWidth = 0;
        }

        // From here this call counts as typing. Its noSkip and rollover settings become the
        // writer's current ones.
        typing = true;
        NoSkip = call.noSkip;
        isRollover = rollover;

        float delayed = 0;

        // A delay shorter than one frame uses WaitForSeconds. Longer delays are counted frame by
        // frame so a skip press can cut them short. A skip during a replacing call's delay is
        // consumed here.
        if (!goToSet)
        {
            if (delay < Time.deltaTime)
            {
                yield return new WaitForSeconds(delay);
            }
            else
            {
                while (delayed < delay && !goToSet)
                {
                    yield return new WaitForEndOfFrame();
                    delayed += Time.deltaTime;
                }
            }

            if (goToSet && !addLine)
                goToSet = false;
        }

        // Appended calls extend the buffer. Replacing calls swap it out, reset the cursor and
        // blank the display.
        text = addLine ? text + newText : newText;

        if (!addLine)
        {
            writerIndex = 0;
            textObject.Text = string.Empty;
        }

        if (newText.Length > 0)
        {
            // Display text from before the latest update. The talk check compares against it to
            // tell whether the last step changed any visible text.
            string lastText = textObject.text;
            do
            {
                // While the scene is paused, speech and the profile animation stop and the text is
                // hidden. Both resume after the pause ends.
                if (SceneManager.Instance.Paused)
                {
                    AudioManager.Instance.StopTalking();
                    SceneManager.Instance.profileBox.Stop();

                    textObject.gameObject.SetActive(false);

                    while (SceneManager.Instance.Paused)
                    {
                        yield return 0;
                    }

                    textObject.gameObject.SetActive(true);
                    SceneManager.Instance.profileBox.Resume();
                }

                // Tag handlers can shorten the buffer below writerIndex, so this check stops the
                // loop safely.
                if (writerIndex >= text.Length)
                    break;

                char character = text[writerIndex];
                TagCheckResult result;

                // A '<' that starts a recognised tag runs the open or close handler. CheckTags
                // receives writerIndex by reference and may move it.
                if (character == '<' && Tag.CheckTags(tags, ref writerIndex, text, out result))
                {
                    switch (result.response)
                    {
                        case TAG_RESPONSE.VALID_END:
                            {
                                result.tag.Close(this);
                                break;
                            }
                        case TAG_RESPONSE.VALID:
                            {
                                result.tag.Open(this, result);
                                break;
                            }
                    }
                }
                else
                {



                    // Case rules skip '>'. A lock rewrites the buffer character in place, and then
                    // Cap uppercases it once. With both an uppercase lock and Cap, the character
                    // simply stays uppercase.
                    if (character != '>')
                    {
                        if (lockUppercase)
                        {
                            StringBuilder textBuilder = new StringBuilder(text);
                            textBuilder[writerIndex] = char.ToUpper(character);
                            text = textBuilder.ToString();
                        }

                        else if (lockLowercase)
                        {
                            StringBuilder textBuilder = new StringBuilder(text);
                            textBuilder[writerIndex] = char.ToLower(character);
                            text = textBuilder.ToString();
                        }

                        if (nextCharCap)
                        {
                            nextCharCap = false;

                            StringBuilder textBuilder = new StringBuilder(text);
                            textBuilder[writerIndex] = char.ToUpper(character);
                            text = textBuilder.ToString();
                        }
                    }


                    writerIndex++;


                    // Waits the per-character time only when it is positive and the call is
                    // neither skipped nor immediate.
                    if (thisTPC > 0 && !goToSet && !immediate)
                    {
                        //Use up all the time per character if not finishing up
                        yield return new WaitForSeconds(thisTPC);
                    }

                    // Punctuation, whitespace and dashes do not trigger talk sounds or the talk
                    // animation. noCharacterDelay keeps every character eligible.
                    bool canTalk = true;
                    if (!noCharacterDelay && !immediate)
                    {
                        switch (character)
                        {
                            case ':':
                            case ';':
                            case '?':
                            case '\t':
                            case '\n':
                            case '\r':
                            case ',':
                            case '.':
                            case ' ':
                            case '!':
                            case '—':
                                canTalk = false;
                                break;
                        }
                    }

                    // Unless skipping, typing pauses after this character until the waitAnim
                    // animation stops and the waitAudio clip ends. Both waits are cleared once
                    // satisfied, so each applies only once.
                    if (!goToSet)
                    {
                        while (!goToSet && waitAnim != string.Empty && waitAnim == SceneManager.Instance.profileBox.CurrentAnimation() && SceneManager.Instance.profileBox.IsPlaying())
                            yield return new WaitForEndOfFrame();
                        waitAnim = string.Empty;

                        while (!goToSet && waitAudio != -1)
                        {
                            if (AudioManager.Instance.clipIsPlaying(waitAudio))
                                yield return new WaitForEndOfFrame();
                            else
                                waitAudio = -1;
                        }
                    }

                    // Speech needs talk or alwaysTalk, a non-immediate call with a positive time,
                    // and a change in visible text.
                    if ((talk || alwaysTalk) && !immediate && thisTPC > 0)
                    {
                        if (textObject.text.Trim() != lastText.Trim())
                        {
                            if (SceneManager.Instance.profileBox != null &&
                                !staticTalk && SceneManager.Instance.profileBox.CurrentAnimation() != talkAnim)
                            {
                                // A one-off animation started with the talk component plays
                                // through, and tempTalkAnim clears when it stops. Otherwise the
                                // code waits for the current animation unless idles are running,
                                // then starts the talk animation if this character can talk.
                                if (tempTalkAnim)
                                {
                                    if (!SceneManager.Instance.profileBox.IsPlaying())
                                        tempTalkAnim = false;

                                }
                                else
                                {
                                    while (SceneManager.Instance.profileBox.IsPlaying() && !SceneManager.Instance.profileBox.playIdles)
                                        yield return new WaitForEndOfFrame();

                                    if (canTalk)
                                        SceneManager.Instance.profileBox.PlayAnimation(talkAnim, false);
                                }
                            }

                            if (canTalk)
                                AudioManager.Instance.Talk();
                        }
                    }

                    lastText = textObject.text;
                    // The display always shows the buffer up to writerIndex. Pushing it through
                    // Text and repositioning happen only when the call is not being skipped and
                    // has a nonzero per-character time. Otherwise the final push after the loop
                    // shows the whole result at once.
                    textObject.text = text.Substring(0, writerIndex);

                    if (!goToSet && thisTPC != 0f)
                    {
                        textObject.Text = textObject.text;

                        // On a newline with scrollUp, the vertical offset becomes the rendered
                        // height (twice the extents, truncated to an int), which pushes earlier
                        // lines up.
                        if (thisScrollUp && character == '\n')
                            scrollUpOffset = (int)textObject.GetComponent<Renderer>().bounds.extents.y * 2;

                        // The live centering flags decide whether to reposition, while the call's
                        // snapshot decides how. Centring on X shifts left by half the rendered
                        // width. Centring on Y shifts up by half the height, otherwise the scroll
                        // offset applies.
                        if (centerX || centerY || scrollUp)
                        {
                            textObject.transform.localPosition = new Vector3(thisCenterX ? (int)-textObject.GetComponent<Renderer>().bounds.extents.x : 0, thisCenterY ? (int)textObject.GetComponent<Renderer>().bounds.extents.y : scrollUpOffset, 0) + thisOffset;
                        }
                    }

                    // A punctuation pause is made by calling Delay, which ends this call and
                    // queues the rest. The amount passed is 22 times the per-character time after
                    // ? . and !, and 12 times after : ; , and a dash. For example, 22 × 0.0455 ≈
                    // 1.0.
                    if (!noCharacterDelay && !immediate && !goToSet)
                    {
                        switch (character)
                        {
                            case '?':
                            case '.':
                            case '!':
                                Delay(thisTPC * 22);
                                break;

                            case ':':
                            case ';':
                            case ',':
                            case '—':
                                Delay(thisTPC * 12);
                                break;
                        }
                    }
                }
            }
            while (writerIndex < text.Length);
            textObject.Text = textObject.text;
        }
        // Once finished, talking stops. After one frame, if the profile box is still on the talk
        // animation, it switches to the stop animation.
        AudioManager.Instance.StopTalking();

        if (SceneManager.Instance.profileBox != null)
        {
            yield return new WaitForEndOfFrame();
            if (SceneManager.Instance.profileBox.CurrentAnimation() == talkAnim && talkAnim != string.Empty)
            {
                SceneManager.Instance.profileBox.PlayAnimation(stopAnim, false);
            }
        }

        // Clearing typing lets RunTypeQueue and any waiting Type call move on.
        typing = false;
    }

    void ProfileBox(TagCheckResult result)
    {
        // The options are applied in a fixed order: clearIdle, idles, target, waitAnim, idle,
        // show, name, sprite, anim, stop, hide, pattern, color and spriteColor. This order decides
        // which one wins, for example a pattern field overriding the "lines" pattern set by name.
        TagFieldResult fields = result.Fields;

        if (fields.Components.Contains("clearIdle"))
        {
            SceneManager.Instance.profileBox.ClearIdle();
        }

        // Idles need both idleAnims and idlePause. An idleRange that is not exactly two
        // comma-separated values returns from the whole handler, skipping every later option.
        // Without idleRange the range is 1 to 5.
        if (fields.Evaluated.ContainsKey("idleAnims") && fields.Evaluated.ContainsKey("idlePause"))
        {
            string[] anims = fields.Evaluated["idleAnims"].Trim().Split(',');
            string pause = fields.Evaluated["idlePause"];

            if (fields.Evaluated.ContainsKey("idleRange"))
            {
                float min = 0;
                float max = 0;

                string[] vals = fields.Evaluated["idleRange"].Trim().Split(',');
                if (vals.Length != 2)
                    return;

                float.TryParse(vals[0], out min);
                float.TryParse(vals[1], out max);

                SceneManager.Instance.profileBox.SetIdles(anims, pause, min, max);
            }
            else
            {
                SceneManager.Instance.profileBox.SetIdles(anims, pause, 1, 5);
            }
        }

        if (fields.Evaluated.ContainsKey("target"))
        {
            SceneManager.Instance.profileBox.SetTarget(fields.Evaluated["target"]);
        }

        if (fields.Evaluated.ContainsKey("waitAnim"))
        {
            waitAnim = fields.Evaluated["waitAnim"];
        }

        if (fields.Components.Contains("idle"))
        {
            SceneManager.Instance.profileBox.Idle();
        }

        if (fields.Components.Contains("show"))
            SceneManager.Instance.profileBox.Show();

        if (fields.Evaluated.ContainsKey("name"))
        {
            SceneManager.Instance.profileBox.SetPattern("lines");

            string name = fields.Evaluated["name"];
            // A name starting with "$" is looked up in Memory and unquoted before it is shown.
            if (name.StartsWith("$"))
            {
                name = Memory.GetString(name);
                name = Utils.StripQuotes(name);
            }
            SceneManager.Instance.profileBox.Show(name);
        }
        if (fields.Evaluated.ContainsKey("sprite"))
        {
            // Setting a sprite first clears the target.
            SceneManager.Instance.profileBox.SetTarget(string.Empty);
            SceneManager.Instance.profileBox.SetSprite(fields.Evaluated["sprite"]);
        }

        // The anim field is ignored while skipping. A comma-separated value plays the animations
        // as a sequence.
        if (fields.Evaluated.ContainsKey("anim") && !goToSet)
        {
            string animationName = fields.Evaluated["anim"];

            if (animationName.Contains(","))
            {
                SceneManager.Instance.profileBox.PlayAnimations(animationName.Split(','));
            }
            else
            {
                SceneManager.Instance.profileBox.PlayAnimation(animationName, false);
            }

            // While speaking, the talk component marks the animation as temporary so Type lets it
            // finish. Otherwise typing waits on it through waitAnim, and Delay(0) cuts the buffer
            // and requeues the rest.
            if (talk || alwaysTalk)
            {
                if (fields.Components.Contains("talk"))
                {
                    tempTalkAnim = true;
                }
                else
                {
                    waitAnim = animationName;
                    if (waitAnim.Contains(","))
                    {
                        waitAnim = waitAnim.Replace(",", string.Empty);
                    }
                    Delay(0);
                }
            }
        }

        if (fields.Components.Contains("stop"))
            SceneManager.Instance.profileBox.Stop();

        if (fields.Components.Contains("hide"))
            SceneManager.Instance.profileBox.Hide(false);

        if (fields.Evaluated.ContainsKey("pattern"))
        {
            SceneManager.Instance.profileBox.SetPattern(fields.Evaluated["pattern"]);
        }


        if (fields.Evaluated.ContainsKey("color"))
        {
            float duration = 0;
            // colorTime fades the change, but is ignored while skipping so the colour changes
            // instantly.
            if (fields.Evaluated.ContainsKey("colorTime") && !goToSet)
            {
                float.TryParse(fields.Evaluated["colorTime"], out duration);
            }

            // Colours are "r,g,b" or "r,g,b,a" in 0–255, scaled to 0–1. Alpha defaults to 255. For
            // example, "255,128,0" gives (1, 0.502, 0, 1).
            string[] col = fields.Evaluated["color"].Split(',');
            int r = 255, g = 255, b = 255, a = 255;
            int.TryParse(col[0], out r);
            int.TryParse(col[1], out g);
            int.TryParse(col[2], out b);

            if (col.Length == 4)
                int.TryParse(col[3], out a);

            // With a highlight field, both colours are set together with the same fade time.
            if (fields.Evaluated.ContainsKey("highlight"))
            {
                string[] hCol = fields.Evaluated["highlight"].Split(',');
                int hr = 255, hg = 255, hb = 255, ha = 255;
                int.TryParse(hCol[0], out hr);
                int.TryParse(hCol[1], out hg);
                int.TryParse(hCol[2], out hb);

                if (hCol.Length == 4)
                    int.TryParse(hCol[3], out ha);


                SceneManager.Instance.profileBox.SetColors(new Color(r / 255f, g / 255f, b / 255f, a / 255f), new Color(hr / 255f, hg / 255f, hb / 255f, ha / 255f), duration);
            }
            else
            {
                SceneManager.Instance.profileBox.SetColor(new Color(r / 255f, g / 255f, b / 255f, a / 255f), duration);
            }
        }

        // Sprite tint uses the same format and colorTime rule as color.
        if (fields.Evaluated.ContainsKey("spriteColor"))
        {
            float duration = 0;
            if (fields.Evaluated.ContainsKey("colorTime") && !goToSet)
            {
                float.TryParse(fields.Evaluated["colorTime"], out duration);
            }

            string[] col = fields.Evaluated["spriteColor"].Split(',');
            int r = 255, g = 255, b = 255, a = 255;
            int.TryParse(col[0], out r);
            int.TryParse(col[1], out g);
            int.TryParse(col[2], out b);

            if (col.Length == 4)
                int.TryParse(col[3], out a);

            SceneManager.Instance.profileBox.SetSpriteColor(new Color(r / 255f, g / 255f, b / 255f, a / 255f), duration);
        }

    }

    private void ShowObject(TagCheckResult result)
    {
        TagFieldResult fields = result.Fields;

        // noChildren and self are passed through to SetObjectActive. refresh rebuilds the set menu
        // after showing.
        bool noChild = fields.Components.Contains("noChildren");
        bool self = fields.Components.Contains("self");

        if (fields.Evaluated.ContainsKey("target"))
            SceneManager.Instance.SetObjectActive(fields.Evaluated["target"], true, false, noChild, self);

        if (fields.Components.Contains("refresh"))
            SceneManager.Instance.RefreshSetMenu();

    }

    private void HideObject(TagCheckResult result)
    {
        TagFieldResult fields = result.Fields;
        // Hides the target, and refreshes the set menu if asked to.
        if (fields.Evaluated.ContainsKey("target"))
            SceneManager.Instance.SetObjectActive(fields.Evaluated["target"], false);

        if (fields.Components.Contains("refresh"))
            SceneManager.Instance.RefreshSetMenu();
    }

    private void RefreshSetMenu(TagCheckResult result)
    {
        SceneManager.Instance.RefreshSetMenu();

        // The push component also pushes the set menu after refreshing it.
        if (result.Fields.Components.Contains("push"))
        {
            SceneManager.Instance.PushSetMenu();
        }
    }

    private void GoToNodeOrDialog(TagCheckResult result)
    {
        TagFieldResult fields = result.Fields;

        string node = null, path = null;

        // A path ends the current dialog and loads that file, at the node if one is given. A node
        // alone loads within the current dialog and passes dirty on.
        if (fields.Evaluated.ContainsKey("node"))
            node = fields.Evaluated["node"];

        if (fields.Evaluated.ContainsKey("path"))
        {
            talk = false;
            path = fields.Evaluated["path"];
            DialogManager.getInstance().finishedDialog(false,false);
            SceneManager.Instance.LoadDialog(path, node, null, false);
        }
        else if (node != null)
        {
            DialogManager.getInstance().LoadNode(node, fields.Components.Contains("dirty"));
        }
        // Cleared so the next press skips normally in the newly loaded text.
        ignoreNextSet = false;
    }

    void SetColor(TagCheckResult result)
    {
        TagFieldResult fields = result.Fields;
        // Needs both color and target. The colour uses the same 0–255 format as the profile box,
        // and duration defaults to 0.
        if (fields.Evaluated.ContainsKey("color") && fields.Evaluated.ContainsKey("target"))
        {
            float duration = 0;
            if (fields.Evaluated.ContainsKey("duration"))
            {
                float.TryParse(fields.Evaluated["duration"], out duration);
            }

            string[] col = fields.Evaluated["color"].Split(',');
            int r = 255, g = 255, b = 255, a = 255;
            int.TryParse(col[0], out r);
            int.TryParse(col[1], out g);
            int.TryParse(col[2], out b);

            if (col.Length == 4)
                int.TryParse(col[3], out a);

            AnimationManager.Instance.SetColor(fields.Evaluated["target"], new Color(r / 255f, g / 255f, b / 255f, a / 255f), duration);
        }
    }

    void SetMenuText(TagCheckResult result)
    {
        TagFieldResult fields = result.Fields;

        //parse from tag.

        int index = 0;
        // Collects item0, item1, and so on, stopping at the first missing index. Fields item0 and
        // item2 without item1 give only item0. Items are joined with newlines, and brackets and
        // pipes are converted to tag characters.
        string customMenu = string.Empty;
        while (true)
        {
            if (fields.Evaluated.ContainsKey("item" + index.ToString()))
            {
                if (customMenu != string.Empty)
                    customMenu += "\n";
                customMenu += fields.Evaluated["item" + index.ToString()].Replace('[', '<').Replace(']', '>').Replace('|', '=');
                index++;
            }
            else
            {
                break;
            }
        }

        //generate custom menu
        if (customMenu != string.Empty)
        {
            // The full tag is saved under "currTextMenu" before the menu is built, and only when
            // at least one item was found.
            Memory.SetString("currTextMenu", result.tagString);
            SceneManager.Instance.SetMenuText(customMenu);
        }


    }

    void AddInventory(TagCheckResult result)
    {
        TagFieldResult fields = result.Fields;

        // Requires an id. A popup that is not silent sets NoSkip, so presses cannot skip the text
        // while the popup shows. The next call that starts typing resets NoSkip.
        if (fields.Evaluated.ContainsKey("id"))
        {
            string message = null;
            string clip = null;

            if (fields.Evaluated.ContainsKey("clip"))
                clip = fields.Evaluated["clip"];

            if (fields.Evaluated.ContainsKey("message"))
                message = fields.Evaluated["message"];

            bool silent = fields.Components.Contains("silent");

            if (!silent)
                NoSkip = true;

            SceneManager.Instance.inventoryPopup.AddItem(fields.Evaluated["id"], message, clip, silent);
        }
    }

    void RemoveInventory(TagCheckResult result)
    {
        TagFieldResult fields = result.Fields;

        // Same rules as AddInventory, but removes the item.
        if (fields.Evaluated.ContainsKey("id"))
        {
            string message = null;
            string clip = null;

            if (fields.Evaluated.ContainsKey("clip"))
                clip = fields.Evaluated["clip"];

            if (fields.Evaluated.ContainsKey("message"))
                message = fields.Evaluated["message"];

            bool silent = fields.Components.Contains("silent");

            if (!silent)
                NoSkip = true;
            SceneManager.Instance.inventoryPopup.RemoveItem(fields.Evaluated["id"], message, clip, silent);
        }
    }

    void ReplaceInventory(TagCheckResult result)
    {
        TagFieldResult fields = result.Fields;

        // Requires both old and new ids. A popup that is not silent blocks skipping, as with the
        // other inventory tags.
        if (fields.Evaluated.ContainsKey("old") && fields.Evaluated.ContainsKey("new"))
        {
            string message = null;
            string clip = null;

            if (fields.Evaluated.ContainsKey("clip"))
                clip = fields.Evaluated["clip"];

            if (fields.Evaluated.ContainsKey("message"))
                message = fields.Evaluated["message"];

            bool silent = fields.Components.Contains("silent");

            if (!silent)
                NoSkip = true;
            SceneManager.Instance.inventoryPopup.ReplaceItem(fields.Evaluated["old"], fields.Evaluated["new"], message, clip, silent);
        }
    }

    void Move(TagCheckResult result)
    {
        TagFieldResult fields = result.Fields;

        // Applies to every active object matching the target, adding a PixelMover where one is
        // missing. Inactive or destroyed matches are skipped.
        if (fields.Evaluated.ContainsKey("target"))
        {
            List<GameObject> objects = SceneManager.Instance.GetObject(fields.Evaluated["target"]);

            foreach (GameObject target in objects)
            {
                if (target != null && target.activeInHierarchy)
                {
                    PixelMover mover = target.GetComponent<PixelMover>();

                    if (mover == null)
                        mover = target.AddComponent<PixelMover>();

                    // clear also turns off default looping before clearing the path.
                    if (fields.Components.Contains("clear"))
                    {
                        mover.loopDefault = false; //new clears should not loop.
                        mover.Clear();
                    }

                    if (fields.Evaluated.ContainsKey("animSpeed"))
                        float.TryParse(fields.Evaluated["animSpeed"], out mover.animSpeedMod);


                    if (fields.Evaluated.ContainsKey("addPoint"))
                    {
                        float time = 0;
                        float randomTime = 0;

                        bool wait = fields.Components.Contains("wait");
                        string animation = string.Empty;
                        float zDepth = 0;

                        // A point is relative unless the absolute component is present. addPoint
                        // is "x,y". An anim value with commas becomes a set of random animations,
                        // and a plain value plays a single one.
                        bool relative = !fields.Components.Contains("absolute");

                        bool flipx = fields.Components.Contains("flipX");
                        bool flipY = fields.Components.Contains("flipY");

                        PixelMover.MovePoint point = new PixelMover.MovePoint();

                        string[] val = fields.Evaluated["addPoint"].Split(',');
                        float.TryParse(val[0], out point.point.x);
                        float.TryParse(val[1], out point.point.y);

                        if (fields.Evaluated.ContainsKey("time"))
                        {
                            float.TryParse(fields.Evaluated["time"], out time);
                        }

                        if (fields.Evaluated.ContainsKey("randomTime"))
                        {
                            float.TryParse(fields.Evaluated["randomTime"], out randomTime);
                        }

                        if (fields.Evaluated.ContainsKey("zDepth"))
                        {
                            float.TryParse(fields.Evaluated["zDepth"], out zDepth);
                        }

                        if (fields.Evaluated.ContainsKey("anim"))
                        {
                            animation = fields.Evaluated["anim"];
                        }

                        point.time = time;
                        point.randomTime = randomTime;
                        point.wait = wait;
                        point.zDepth = zDepth;
                        point.relative = relative;

                        point.flipHorizontal = flipx;
                        point.flipVertical = flipY;

                        if (animation.Contains(","))
                        {
                            point.randomAnimations = animation.Split(',');
                        }
                        else
                        {
                            point.animationToPlay = animation;
                        }

                        // default adds the point to the mover's default path, and otherwise the
                        // mover moves to the point.
                        if (fields.Components.Contains("default"))
                            mover.AddNewDefaultPoint(point);
                        else
                            mover.Move(point);
                    }

                    // pause sets the paused flag. pauseAtEnd takes priority over play. play can
                    // switch looping on or off with loop or once and then resumes.
                    if (fields.Components.Contains("pause"))
                    {
                        mover.paused = true;
                    }
                    if (fields.Components.Contains("pauseAtEnd"))
                    {
                        mover.pauseAtLoopEnd = true;
                    }
                    else if (fields.Components.Contains("play"))
                    {
                        if (fields.Components.Contains("loop"))
                            mover.loopDefault = true;
                        else if (fields.Components.Contains("once"))
                            mover.loopDefault = false;
                        mover.Resume();
                    }
                }
            }
        }
    }

    void MaintenancePuzzle(TagCheckResult result)
    {
        TagFieldResult fields = result.Fields;

        // clear resets the puzzle and returns.
        if (fields.Components.Contains("clear"))
        {
            MaintenanceChase.Clear();
            return;
        }

        // generate and set both bind every puzzle event to a dialog node in the given file, and
        // generate also builds a new puzzle first.
        if (fields.Components.Contains("generate") || fields.Components.Contains("set"))
        {
            if (fields.Components.Contains("generate"))
                MaintenanceChase.Generate();

            string file = fields.Evaluated["file"];
            string playerMoved = fields.Evaluated["playerMoved"];
            string playerCellAffected = fields.Evaluated["playerCellAffected"];
            string playerCellBlocked = fields.Evaluated["playerCellBlocked"];
            string dekkerFront = fields.Evaluated["dekkerFront"];
            string dekkerBack = fields.Evaluated["dekkerBack"];
            string dekkerLeft = fields.Evaluated["dekkerLeft"];
            string dekkerRight = fields.Evaluated["dekkerRight"];
            string dekkerMove = fields.Evaluated["dekkerMove"];

            MaintenanceChase.onPlayerMoves = () => { SceneManager.Instance.LoadDialog(file, playerMoved);};
            MaintenanceChase.onPlayerCellAffected = () => { SceneManager.Instance.LoadDialog(file, playerCellAffected); };
            MaintenanceChase.onPlayerCellBlocked = () => { SceneManager.Instance.LoadDialog(file, playerCellBlocked); };
            MaintenanceChase.dekkerFront = () => { SceneManager.Instance.LoadDialog(file, dekkerFront); };
            MaintenanceChase.dekkerBack = () => { SceneManager.Instance.LoadDialog(file, dekkerBack); };
            MaintenanceChase.dekkerLeft = () => { SceneManager.Instance.LoadDialog(file, dekkerLeft); };
            MaintenanceChase.dekkerRight = () => { SceneManager.Instance.LoadDialog(file, dekkerRight); };
            MaintenanceChase.dekkerMove = () => { SceneManager.Instance.LoadDialog(file, dekkerMove); };
        }
        else
        {
            // Reuses the active widget or loads one. It is parented beside the GUI objects and
            // placed at their offset plus the widget's own position, at z -15, snapped to whole
            // units.
            MaintenanceChase widget = MaintenanceChase.activeMenu;
            if (widget == null)
                widget = (Instantiate(Resources.Load("Menus/MaintenanceWidget") as GameObject)).GetComponent<MaintenanceChase>();

            Vector3 pos = widget.transform.position;
            widget.transform.parent = SceneManager.Instance.guiObjects.transform.parent;
            widget.transform.localPosition = new Vector3(SceneManager.Instance.guiObjects.offset.x, SceneManager.Instance.guiObjects.offset.y, -15) + pos;
            widget.transform.localPosition = Utils.SnapToInt(widget.transform.localPosition);


            // moveEnemy moves the enemy in the parsed direction with player input off. Without it,
            // the widget is shown and takes input. It is pushed as a menu on the next frame in
            // both cases.
            if (fields.Evaluated.ContainsKey("moveEnemy"))
            {
                int dir = 0;
                int.TryParse(fields.Evaluated["moveEnemy"], out dir);

                widget.takeInput = false;
                widget.UpdateEnemy(dir);
            }
            else
            {
                widget.takeInput = true;
                widget.Display(true);
            }

            MaintenanceChase.activeMenu = widget;
            MenuManager.PushMenuNextFrame(widget);
        }
    }

    void ChasePuzzle(TagCheckResult result)
    {
        TagFieldResult fields = result.Fields;
        // close pops and destroys the existing chase widget, found by its instance name, and then
        // returns.
        if (fields.Components.Contains("close"))
        {
            Menu m = MenuManager.NameToMenu("ChaseWidget(Clone)");
            if (m != null)
            {

                MenuManager.PopMenuIf(m);
                GameObject.Destroy(m.gameObject);
            }
            return;
        }

        // Each outcome maps to a node in the widget's own tutorial dialogue file. The widget is
        // parented beside this writer and offset to the GUI origin at z +85, then snapped.
        string win = fields.Evaluated["win"];
        string trap = fields.Evaluated["trap"];
        string escape = fields.Evaluated["escape"];
        string fail = fields.Evaluated["fail"];
        string failResume = fields.Evaluated["failResume"];

        ChaseWidget newMenu = (Instantiate(Resources.Load("Menus/ChaseWidget") as GameObject)).GetComponent<ChaseWidget>();

        newMenu.onWin = () => { SceneManager.Instance.LoadDialog(newMenu.tutorialDialogueFile, win); };
        newMenu.onTrapped = () => { SceneManager.Instance.LoadDialog(newMenu.tutorialDialogueFile, trap); };
        newMenu.onEscape = () => { SceneManager.Instance.LoadDialog(newMenu.tutorialDialogueFile, escape); };
        newMenu.onFail = () => { SceneManager.Instance.LoadDialog(newMenu.tutorialDialogueFile, fail); };
        newMenu.onFailResume = () => { SceneManager.Instance.LoadDialog(newMenu.tutorialDialogueFile, failResume); };

        newMenu.transform.parent = transform.parent;
        newMenu.transform.localPosition += new Vector3(SceneManager.Instance.guiObjects.offset.x, SceneManager.Instance.guiObjects.offset.y, 85);
        newMenu.transform.localPosition = Utils.SnapToInt(newMenu.transform.localPosition);
        MenuManager.PushMenuNextFrame(newMenu);
    }

    void ZapGrid(TagCheckResult result)
    {
        TagFieldResult fields = result.Fields;

        // end clears all targets and returns without creating a grid.
        if (fields.Components.Contains("end"))
        {
            TargetManager.Instance.Clear(false);
            return;
        }

        ZapWidget newMenu = (Instantiate(Resources.Load("Menus/ZapGrid") as GameObject)).GetComponent<ZapWidget>();
        newMenu.transform.parent = SceneManager.Instance.guiObjects.transform.parent;
        newMenu.transform.localPosition = new Vector3(SceneManager.Instance.guiObjects.offset.x, SceneManager.Instance.guiObjects.offset.y, -25);
        newMenu.transform.localPosition = Utils.SnapToInt(newMenu.transform.localPosition);

        if (fields.Evaluated.ContainsKey("path"))
        {
            string path = fields.Evaluated["path"];

            // With a path, each TargetManager callback is reset to null before the optional node
            // is bound, so a callback from an earlier grid does not survive. Without a path, the
            // callbacks are left as they were.
            TargetManager.Instance.onClear = null;

            if (fields.Evaluated.ContainsKey("clearNode"))
                TargetManager.Instance.onClear = () => { SceneManager.Instance.LoadDialog(path, fields.Evaluated["clearNode"]); };

            TargetManager.Instance.onHit = null;
            if (fields.Evaluated.ContainsKey("hitNode"))
                TargetManager.Instance.onHit = () => { SceneManager.Instance.LoadDialog(path, fields.Evaluated["hitNode"]); };

            TargetManager.Instance.onKill = null;
            if (fields.Evaluated.ContainsKey("killNode"))
                TargetManager.Instance.onKill = () => { SceneManager.Instance.LoadDialog(path, fields.Evaluated["killNode"]); };

            TargetManager.Instance.onFire = null;
            if (fields.Evaluated.ContainsKey("fireNode"))
                TargetManager.Instance.onFire = () => { SceneManager.Instance.LoadDialog(path, fields.Evaluated["fireNode"]); };

            if (fields.Evaluated.ContainsKey("healthVariable"))
            {
                newMenu.healthVariable = fields.Evaluated["healthVariable"];
            }
            if (fields.Evaluated.ContainsKey("chargeVariable"))
            {
                newMenu.chargeVariable = fields.Evaluated["chargeVariable"];
            }

            TargetManager.Instance.onTargetHit = null;
            if (fields.Evaluated.ContainsKey("targetHitNode"))
                TargetManager.Instance.onTargetHit = () => { SceneManager.Instance.LoadDialog(path, fields.Evaluated["targetHitNode"]); };
        }
        // Recharging is on only with the canRecharge component. The manager is activated before
        // the grid is set up.
        newMenu.canRecharge = fields.Components.Contains("canRecharge");
        TargetManager.Instance.active = true;
        newMenu.Setup(true);
    }

    void AddTarget(TagCheckResult result)
    {
        TagFieldResult fields = result.Fields;

        // Registers every matching object that has a Target component. Objects without one are
        // skipped.
        if (fields.Evaluated.ContainsKey("addTarget"))
        {

            List<GameObject> objects = SceneManager.Instance.GetObject(fields.Evaluated["addTarget"]);

            foreach (GameObject go in objects)
            {

                if (go != null)
                {
                    Target target = go.GetComponent<Target>();

                    if (target != null)
                    {
                        TargetManager.Instance.RegisterTarget(target);
                    }
                }
            }
        }
    }

    void SelectionMenu(TagCheckResult result)
    {
        TagFieldResult fields = result.Fields;

        // Sets the highlight colour in the usual 0–255 format, and optionally the confirm and
        // toggle sounds of the set menu.
        if (fields.Evaluated.ContainsKey("color"))
        {
            string[] col = fields.Evaluated["color"].Split(',');
            int r = 255, g = 255, b = 255, a = 255;
            int.TryParse(col[0], out r);
            int.TryParse(col[1], out g);
            int.TryParse(col[2], out b);

            if (col.Length == 4)
                int.TryParse(col[3], out a);

            SceneManager.Instance.SetHighlightColor(new Color(r / 255f, g / 255f, b / 255f, a / 255f));
        }

        if (fields.Evaluated.ContainsKey("confirm"))
        {
            SceneManager.Instance.setMenu.confirmSound = fields.Evaluated["confirm"];
        }

        if (fields.Evaluated.ContainsKey("toggle"))
        {
            SceneManager.Instance.setMenu.toggleSound = fields.Evaluated["toggle"];
        }
    }

    void PlayMusic(TagCheckResult result)
    {
        TagFieldResult fields = result.Fields;
        float vol = 1;

        if (fields.Evaluated.ContainsKey("volume"))
            float.TryParse(fields.Evaluated["volume"], out vol);

        if (fields.Evaluated.ContainsKey("name"))
        {
            // time is a fade length turned into a rate. For example, time 2 gives rate 0.5. A time
            // of zero or less, or one that fails to parse, leaves the rate at 1.
            float rate = 1;

            if (fields.Evaluated.ContainsKey("time"))
            {
                float time = 1;
                float.TryParse(fields.Evaluated["time"], out time);
                if (time > 0)
                    rate = 1 / time;
            }

            AudioManager.Instance.playMusic(fields.Evaluated["name"], vol, rate, fields.Components.Contains("crossFade"),fields.Components.Contains("sync"), false, fields.Components.Contains("force"));
        }
    }

    void StopMusic(TagCheckResult result)
    {
        AudioManager.Instance.stopMusic(result.Fields.Components.Contains("force"));
    }

    void PlayAnimation(TagCheckResult result)
    {
        TagFieldResult fields = result.Fields;
        if (fields.Evaluated.ContainsKey("target") && fields.Evaluated.ContainsKey("name"))
        {
            string target = fields.Evaluated["target"];
            string anim = fields.Evaluated["name"];

            float duration = 0;
            bool random = false;
            float randomMin = 0;
            float randomMax = 0;
            string audio = null;

            if (fields.Evaluated.ContainsKey("duration"))
                float.TryParse(fields.Evaluated["duration"], out duration);

            // random as "a,b" gives the range a to b, and a single value sets only the maximum,
            // with the minimum left at 0.
            if (fields.Evaluated.ContainsKey("random"))
            {
                random = true;
                string[] range = fields.Evaluated["random"].Trim().Split(',');
                if (range.Length > 1)
                {
                    float.TryParse(range[0], out randomMin);
                    float.TryParse(range[1], out randomMax);
                }
                else
                {
                    float.TryParse(range[0], out randomMax);
                }
            }

            if (fields.Evaluated.ContainsKey("audioClip"))
            {
                audio = fields.Evaluated["audioClip"];
            }

            // Animation modes are checked in the order loop, reverseLoop, pingPong, once, reverse.
            // Without any of them, -1 is passed on.
            RagePixelSprite.AnimationMode? mode = null;
            if (fields.Components.Contains("loop"))
                mode = RagePixelSprite.AnimationMode.Loop;
            else if (fields.Components.Contains("reverseLoop"))
                mode = RagePixelSprite.AnimationMode.LoopReverse;
            else if (fields.Components.Contains("pingPong"))
                mode = RagePixelSprite.AnimationMode.PingPong;
            else if (fields.Components.Contains("once"))
                mode = RagePixelSprite.AnimationMode.PlayOnce;
            else if (fields.Components.Contains("reverse"))
                mode = RagePixelSprite.AnimationMode.PlayOnceReverse;

            AnimationManager.Instance.NewAnimation(target, anim, duration, random, randomMin, randomMax, audio, !mode.HasValue ? -1 : (int)mode.Value, fields.Components.Contains("sync"), fields.Components.Contains("add"));
        }

        // flipX and flipY toggle the flip on every sprite with the target's name and rebuild its
        // mesh, even when no animation name is given.
        if (fields.Components.Contains("flipX"))
        {
            string target = fields.Evaluated["target"];
            RagePixelSprite[] sprites = AnimationManager.Instance.FindSpritesWithName(target);

            foreach (RagePixelSprite sprite in sprites)
            {
                sprite.flipHorizontal = !sprite.flipHorizontal;
                sprite.refreshMesh();
            }
        }

        if (fields.Components.Contains("flipY"))
        {
            string target = fields.Evaluated["target"];
            RagePixelSprite[] sprites = AnimationManager.Instance.FindSpritesWithName(target);

            foreach (RagePixelSprite sprite in sprites)
            {
                sprite.flipVertical = !sprite.flipVertical;
                sprite.refreshMesh();
            }
        }
    }

    void StopAnimation(TagCheckResult result)
    {
        TagFieldResult fields = result.Fields;
        if (fields.Evaluated.ContainsKey("target"))
        {
            AnimationManager.Instance.StopAnimation(fields.Evaluated["target"]);
        }
    }

    protected void GoToMainMenu(TagCheckResult result)
    {
        // Music stops during the fade unless continueMusic is present.
        SceneManager.Instance.FadeToMainMenu("MainMenu", !result.Fields.Components.Contains("continueMusic"));

    }

    void PlaySound(TagCheckResult result)
    {
        TagFieldResult fields = result.Fields;

        // wait does not play anything. It records the clip index so Type pauses typing until that
        // clip ends.
        if (fields.Evaluated.ContainsKey("wait"))
        {
            waitAudio = AudioManager.Instance.FindClipForSound(fields.Evaluated["wait"]);
        }
        else if (fields.Evaluated.ContainsKey("name"))
        {
            string name = fields.Evaluated["name"];
            string target = string.Empty;
            float volume = 1;
            float fadeTime = 0;
            float delay = 0;
            bool random = false;
            float randomMin = 0;
            float randomMax = 0;
            float duckVolume = -1;
            float doppler = 0;
            bool persist = false;
            bool loop = false;

            // single skips playback when the sound is already playing.
            if (fields.Components.Contains("single") && AudioManager.Instance.FindClipForSound(name, true) != -1)
            {
                return;
            }

            //parse arguments
            if (fields.Evaluated.ContainsKey("target3d"))
            {
                target = fields.Evaluated["target3d"];
            }

            if (fields.Evaluated.ContainsKey("volume"))
            {
                float.TryParse(fields.Evaluated["volume"], out volume);
            }

            if (fields.Evaluated.ContainsKey("duration"))
            {
                float.TryParse(fields.Evaluated["duration"], out fadeTime);
            }

            if (fields.Evaluated.ContainsKey("delay"))
            {
                float.TryParse(fields.Evaluated["delay"], out delay);
            }

            if (fields.Evaluated.ContainsKey("doppler"))
            {
                float.TryParse(fields.Evaluated["doppler"], out doppler);
            }

            if (fields.Evaluated.ContainsKey("random"))
            {
                random = true;
                string[] range = fields.Evaluated["random"].Trim().Split(',');
                if (range.Length > 1)
                {
                    float.TryParse(range[0], out randomMin);
                    float.TryParse(range[1], out randomMax);
                }
                else
                {
                    float.TryParse(range[0], out randomMax);
                }
            }

            
            if (fields.Evaluated.ContainsKey("duck"))
            {
                float.TryParse(fields.Evaluated["duck"], out duckVolume);
            }

            if (fields.Components.Contains("loop"))
            {
                loop = true;
            }

            if (fields.Components.Contains("persist"))
            {
                persist = true;
            }


            // set fades the volume of an existing clip instead of starting a new one. Otherwise
            // all parsed options go to PlaySound, with duck left at -1 when absent.
            if (fields.Components.Contains("set"))
            {
                AudioManager.Instance.SetClipVolume(name, volume, fadeTime);
            }
            else
            {
                AudioManager.Instance.PlaySound(name, volume, loop, fadeTime, delay, random, randomMin, randomMax, target, doppler, duckVolume, persist);
            }
        }
    }

    void StopSound(TagCheckResult result)
    {
        TagFieldResult fields = result.Fields;

        if (fields.Evaluated.ContainsKey("name"))
        {
            AudioManager.Instance.StopSound(fields.Evaluated["name"]);
        }
    }


    public override void HandleInput(InputEvent inputEvent)
    {
        // Input is ignored while the keyboard blocks it, for decorative writers, during the
        // SKIP_DELAY window and while the game is paused.
        if (!takeInput)
            return;

        if (decorative)
            return;

        if (HasDelay())
            return;

        if (SceneManager.Instance.Paused)
            return;

        // Select always counts as an advance press, and TAP counts only when textAdvance is off. A
        // press while ignoreNextSet is set only clears the flag. A skippable writer that is typing
        // or holding non-blank text sets goToSet, and plays the skip sound only if something is
        // visible or typing.
        if (inputEvent.HasFlag(InputFlag.SELECT) || (inputEvent.HasFlag(InputFlag.TAP) && !textAdvance))
        {
            if (text != null)
            {
                if (!ignoreNextSet && !NoSkip)
                {
                    if (typing || text.Trim().Length > 0)
                    {
                        goToSet = true;

                        if (textObject != null && textSound != string.Empty)
                        {

                            if (typing || textObject.text.Trim() != string.Empty)
                                AudioManager.Instance.PlaySound(textSound, 1);
                        }
                    }
                }
            }
            ignoreNextSet = false;
        }

        if (inputEvent.HasFlag(InputFlag.PAUSE))
        {
            if (SceneManager.Instance.GameplayMenuActive(inputEvent))
            {
                // Pausing is refused only during non-skippable typing or holding, in which case a
                // short sound plays instead.
                if ((!typing && !holding) || !noSkip)
                    SceneManager.Instance.PauseGame();
                else
                    AudioManager.Instance.PlaySound("Type",.5f);
            }
        }
    }

    void Scroll(TagCheckResult result)
    {
        TagFieldResult fields = result.Fields;

        Vector2 value = Vector2.zero;
        bool instant = false;
        float time = 1;

        // time defaults to 1. An x or y offset that is not zero scrolls the scene.
        if (fields.Evaluated.ContainsKey("time"))
            float.TryParse(fields.Evaluated["time"], out time);

        if (fields.Evaluated.ContainsKey("x"))
            float.TryParse(fields.Evaluated["x"], out value.x);

        if (fields.Evaluated.ContainsKey("y"))
            float.TryParse(fields.Evaluated["y"], out value.y);

        if (fields.Components.Contains("instant"))
            instant = true;


        // lock records the scroll as locked in Memory. unlock clears that record and, if it was
        // locked, scrolls back to zero instantly using the same time.
        if (fields.Components.Contains("lock"))
        {
            Memory.SetString("scrollMemoryLocked", "true");
        }
        else if (fields.Components.Contains("unlock"))
        {
            string locked = Memory.GetString("scrollMemoryLocked");
            Memory.SetString("scrollMemoryLocked", "false");
            if (locked == "true")
                SceneManager.Instance.ScrollScene(Vector2.zero, true, time);
        }

        if (value.x != 0 || value.y != 0)
            SceneManager.Instance.ScrollScene(value, instant, time);
    }

    void SendMessageToTarget(TagCheckResult result)
    {
        TagFieldResult fields = result.Fields;

        // Sends the message to the first object found by that name, with messageString as its
        // argument if present.
        if (fields.Evaluated.ContainsKey("target"))
        {
            string target = fields.Evaluated["target"];
            
            if (fields.Evaluated.ContainsKey("message"))
            {
                string message = fields.Evaluated["message"];

                if (fields.Evaluated.ContainsKey("messageString"))
                    GameObject.Find(target).SendMessage(message, fields.Evaluated["messageString"]);
                else
                    GameObject.Find(target).SendMessage(message);
            }
        }

    }

    void AdvanceAct(TagCheckResult result)
    {
        TagFieldResult fields = result.Fields;
        // The act always advances. A set field then loads the title card and that set, with
        // optional music and a volume that defaults to 0.
        SceneManager.Instance.AdvanceAct();

        if (fields.Evaluated.ContainsKey("set"))
        {
            string music = null;
            float volume = 0;
            if (fields.Evaluated.ContainsKey("music"))
            {
                music = fields.Evaluated["music"];
            }
            if (fields.Evaluated.ContainsKey("volume"))
            {
                float.TryParse(fields.Evaluated["volume"], out volume);
            }
            SceneManager.Instance.LoadTitleCardThenSet(fields.Evaluated["set"], music, volume);
        }
    }

    bool HasDelay()
    {
        // True while less than SKIP_DELAY seconds have passed since startDelayTime, including the
        // future portion when a delay was given.
        return (Time.time - startDelayTime) < SKIP_DELAY;
    }

    protected override int InputFlags()
    {
        // The writer listens only for tap, select and pause input.
        return (int)InputFlag.TAP | (int)InputFlag.SELECT | (int)InputFlag.PAUSE;
    }

    void PopulateDrinks(TagCheckResult result)
    {
        TagFieldResult fields = result.Fields;

        if (fields.Evaluated.ContainsKey("node"))
        {
            DrinkManager.Instance.BuildDrinkMenu(fields.Evaluated["node"]);
        }
    }

    void CycleDrinks(TagCheckResult result)
    {
        TagFieldResult fields = result.Fields;

        // Needs both node and count. A count that fails to parse becomes 0.
        if (fields.Evaluated.ContainsKey("node") && fields.Evaluated.ContainsKey("count"))
        {
            int count = 1;
            int.TryParse(fields.Evaluated["count"], out count);
            DrinkManager.Instance.CycleDrinkMenu(fields.Evaluated["node"], count);
        }
    }

    void Shake(TagCheckResult result)
    {
        TagFieldResult fields = result.Fields;
        ScreenShaker shaker = SceneManager.Instance.GetSceenShaker();

        // Defaults are speed 1, distance 1, duration 1 and horizontal only, forced. shakeY
        // switches to vertical only and shakeXY adds vertical. set stops the shake from being
        // forced. in, out and inout choose the easing, with the first match winning.
        float speed = 1;
        float distance = 1;
        float length = 1;
        bool shakeX = true;
        bool shakeY = false;

        bool force = true;
        ScreenShaker.ScreenShake.ShakeEasing easing = ScreenShaker.ScreenShake.ShakeEasing.NONE;

        if (fields.Evaluated.ContainsKey("speed"))
            float.TryParse(fields.Evaluated["speed"], out speed);
        if (fields.Evaluated.ContainsKey("distance"))
            float.TryParse(fields.Evaluated["distance"], out distance);
        if (fields.Evaluated.ContainsKey("duration"))
            float.TryParse(fields.Evaluated["duration"], out length);
        if (fields.Components.Contains("set"))
            force = false;

        if (fields.Components.Contains("shakeY"))
        {
            shakeX = false;
            shakeY = true;
        }
        else if (fields.Components.Contains("shakeXY"))
        {
            shakeY = true;
        }

        if (fields.Components.Contains("in"))
        {
            easing = ScreenShaker.ScreenShake.ShakeEasing.EASE_IN;
        }
        else if (fields.Components.Contains("out"))
        {
            easing = ScreenShaker.ScreenShake.ShakeEasing.EASE_OUT;
        }
        else if (fields.Components.Contains("inout"))
        {
            easing = ScreenShaker.ScreenShake.ShakeEasing.EASE_INOUT;
        }

        shaker.AddScreenShake(speed, distance, length, shakeX, shakeY, force, easing);
    }

    protected void UnlockGame(TagCheckResult result)
    {
        IAPManager.Instance.RequestUnlock();
    }

    void MusicTuner(TagCheckResult result)
    {
        // Pauses the scene before pushing the tuner menu. The menu is placed at the GUI offset,
        // snapped, and raised 10 units. test makes it play every track.
        SceneManager.Instance.Paused = true;
        MusicTuner menu = (Instantiate(Resources.Load("Menus/MusicTuner") as GameObject)).GetComponent<MusicTuner>();

        menu.transform.parent = transform.parent;
        menu.transform.position += new Vector3(SceneManager.Instance.guiObjects.offset.x, SceneManager.Instance.guiObjects.offset.y, 0);
        menu.transform.localPosition = Utils.SnapToInt(menu.transform.localPosition);

        menu.transform.localPosition += Vector3.up * 10;

        if (result.Fields.Components.Contains("test"))
            menu.playAll = true;

        MenuManager.PushMenu(menu);
    }

    void SFXTuner(TagCheckResult result)
    {
        // Uses the same MusicTuner component with sfx set, loaded from a different prefab. It is
        // placed at the GUI offset without the snap and raise the music tuner gets.
        SceneManager.Instance.Paused = true;
        MusicTuner menu = (Instantiate(Resources.Load("Menus/SFXTuner") as GameObject)).GetComponent<MusicTuner>();

        menu.transform.parent = transform.parent;
        menu.transform.position += new Vector3(SceneManager.Instance.guiObjects.offset.x, SceneManager.Instance.guiObjects.offset.y, 0);
        if (result.Fields.Components.Contains("test"))
            menu.playAll = true;
        menu.sfx = true;
        MenuManager.PushMenu(menu);
    }

    public bool Active()
    {
        // True while a call is typing or waiting in a hold.
        return typing || holding;
    }

    void Maze(TagCheckResult result)
    {
        TagFieldResult fields = result.Fields;



        // draw takes "x,y" and draws that cell of the map, facing the direction stored in
        // "$tunnelOrientation". Values it does not recognise face north. The map widget is created
        // on first use and positioned relative to the GUI offset.
        if (fields.Evaluated.ContainsKey("draw"))
        {
            string draw = fields.Evaluated["draw"];

            string[] split = draw.Split(',');

            MazeGenerator.MazeDirections dir = MazeGenerator.MazeDirections.NORTH;

            int cellx = 0;
            int celly = 0;

            int.TryParse(split[0], out cellx);
            int.TryParse(split[1], out celly);

            switch (Memory.GetString("$tunnelOrientation"))
            {
                case "north":
                default:
                    break;
                case "south":
                    dir = MazeGenerator.MazeDirections.SOUTH;
                    break;
                case "east":
                    dir = MazeGenerator.MazeDirections.EAST;
                    break;
                case "west":
                    dir = MazeGenerator.MazeDirections.WEST;
                    break;
            }

            //first check if maze exists... is
            if (SceneManager.Instance.mazeMap == null)
            {
                SceneManager.Instance.mazeMap = (new GameObject()).AddComponent<MapMazeWidget>();
                SceneManager.Instance.mazeMap.transform.parent = transform.parent;
                SceneManager.Instance.mazeMap.transform.localPosition = new Vector3(SceneManager.Instance.guiObjects.offset.x + 108, SceneManager.Instance.guiObjects.offset.y + 50, 50);
            }

            SceneManager.Instance.mazeMap.Draw(cellx, celly, dir, "tunnel", 5, 5, 13);

            return;
        }


        // Otherwise a maze is built with defaults of width 5, height 5, cell size 10 and name
        // "tunnel", reusing the shared generator. cellSize is assigned after BuildMaze.
        string name = "tunnel";
        int width = 5;
        int height = 5;
        int cellSize = 10;

        if (fields.Evaluated.ContainsKey("width"))
        {
            int.TryParse(fields.Evaluated["width"], out width);
        }

        if (fields.Evaluated.ContainsKey("height"))
        {
            int.TryParse(fields.Evaluated["height"], out height);
        }

        if (fields.Evaluated.ContainsKey("cellSize"))
        {
            int.TryParse(fields.Evaluated["cellSize"], out cellSize);
        }

        if (fields.Evaluated.ContainsKey("name"))
        {
            name = fields.Evaluated["name"];
        }

        if (SceneManager.Instance.mg == null)
        {
            SceneManager.Instance.mg = new MazeGenerator();
        }

        MazeGenerator maze = SceneManager.Instance.mg;

        maze.BuildMaze(width, height, name);

        maze.cellSize = cellSize;

    }

    void Glyph(TagCheckResult result)
    {
        // The glyph widget is created once and reused.
        if (SceneManager.Instance.gw == null)
        {
            SceneManager.Instance.gw = ((GameObject)Instantiate(Resources.Load("GlyphWidget"))).GetComponent<GlyphWidget>();
        }

        GlyphWidget glyph = SceneManager.Instance.gw;


        TagFieldResult fields = result.Fields;

        if (fields.Components.Contains("setup"))
        {

            // setup needs path together with startNode, successNode and failNode. A missing one
            // logs a warning and returns before Setup, leaving any callbacks already bound in
            // place. numGlyphs and outputVariable are optional.
            if (fields.Evaluated.ContainsKey("startNode") && fields.Evaluated.ContainsKey("path"))
            {
                if (fields.Evaluated.ContainsKey("numGlyphs"))
                {
                    int.TryParse(fields.Evaluated["numGlyphs"], out glyph.numGlyphs);
                }

                glyph.onStart = () => { SceneManager.Instance.LoadDialog(fields.Evaluated["path"], fields.Evaluated["startNode"]); };
            }
            else
            {
                Debug.LogWarning("Need start node for glyph puzzle");
                return;
            }

            if (fields.Evaluated.ContainsKey("successNode") && fields.Evaluated.ContainsKey("path"))
            {
                glyph.onSuccess = () =>
                {
                    SceneManager.Instance.LoadDialog(fields.Evaluated["path"], fields.Evaluated["successNode"]);
                };
            }
            else
            {
                Debug.LogWarning("Need success node for glyph puzzle");
                return;
            }

            if (fields.Evaluated.ContainsKey("failNode") && fields.Evaluated.ContainsKey("path"))
            {
                glyph.onFail = () => { SceneManager.Instance.LoadDialog(fields.Evaluated["path"], fields.Evaluated["failNode"]); };
            }
            else
            {
                Debug.LogWarning("Need fail node for glyph puzzle");
                return;
            }

            if (fields.Evaluated.ContainsKey("outputVariable"))
            {
                glyph.numRightVariable = fields.Evaluated["outputVariable"];
            }

            glyph.Setup();
        }
        else if (fields.Components.Contains("end"))
        {
            glyph.Finish();
        }
        else if (fields.Components.Contains("continue"))
        {
            glyph.Continue();
        }
    }

    void PreloadFile(TagCheckResult result)
    {
        if (result.Fields.Evaluated.ContainsKey("path"))
            DialogManager.getInstance().PreLoadTextAsset(result.Fields.Evaluated["path"]);
    }

    void SetDrink(TagCheckResult result)
    {
        int selection = 0;
        // The value comes from the field named setDrink, and 0 is used if it fails to parse.
        int.TryParse(result.Fields.Evaluated["setDrink"], out selection);

        DrinkManager.Instance.SetDrink(selection);
    }

    void DrinkDrink(TagCheckResult result)
    {
        // Counts distinct drinks. The first time a given drink is drunk, it is marked in
        // "$achPersist_" plus its name, and a shared counter goes up by one and is written to both
        // achievement variables. For example, "2" becomes "3". Repeat drinks change nothing.
        string drink = Memory.GetString("$drink_name");
        if (Memory.GetString("$achPersist_" + drink) != "true")
        {
            Memory.SetString("$achPersist_" + drink, "true");
            float count = 0;
            string tooSophisticated = Memory.GetString("$ach_tooSophisticated");
            if (tooSophisticated != string.Empty)
            {
                float.TryParse(tooSophisticated, out count);
            }
            count++;
            Memory.SetString("$ach_tooSophisticated", count.ToString());
            Memory.SetString("$ach_sophisticatedTaste", count.ToString());
        }
    }

    void AddDrink(TagCheckResult result)
    {
        DrinkManager.Instance.AddDrink();
    }

    void Doors(TagCheckResult result)
    {
        // open and close may both appear in one tag, with open applied first. immediate skips the
        // animation. Nothing happens without GUI objects.
        if (result.Fields.Components.Contains("open") && SceneManager.Instance.guiObjects != null)
        {
            SceneManager.Instance.guiObjects.doors.Open(result.Fields.Components.Contains("immediate"));
        }

        if (result.Fields.Components.Contains("close") && SceneManager.Instance.guiObjects != null)
        {
            SceneManager.Instance.guiObjects.doors.Close(result.Fields.Components.Contains("immediate"));
        }
    }

    void LockState(TagCheckResult result)
    {
        // Locks Memory state. EndDialogNextFrame unlocks it and logs a warning if a dialog ends
        // while it is still locked.
        Memory.LockState();
    }

    void UnlockState(TagCheckResult result)
    {
        Memory.UnlockState();
    }

    void ReportAch(TagCheckResult result)
    {
        // Makes the achievement manager refresh its achievements on its next update.
        AchievmentManager.Instance.ForceUpdate = true;
    }
}
