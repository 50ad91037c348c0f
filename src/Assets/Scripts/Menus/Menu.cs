using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The base class for all menus
/// </summary>
public abstract class Menu : InputHandler {
	
	/// <summary>
	/// The selected index.
	/// </summary>
	protected int selectedIndex;
	/// <summary>
	/// The highlighted index.
	/// </summary>
	protected int highlightedIndex;
    /// <summary>
    /// Has this menu been registered with the MenuManager
    /// </summary>
    public bool registeredAsMenu = false;
    /// <summary>
    /// Is this menu the 'dominant' link of a two way link
    /// the dominant menu will push the other like a pop-up
    /// </summary>
    public bool dominantLink = false;
    /// <summary>
    /// Surpress the confirm sound from firing automatically on menu click
    /// </summary>
    public bool ignoreConfirmSound = true;
    /// <summary>
    /// The sound to play when confirming a selection
    /// </summary>
	public string confirmSound;
    /// <summary>
    /// The sound to play when moving between menu items
    /// </summary>
    public string toggleSound;
    /// <summary>
    /// The max index.
    /// </summary>
	protected int maxIndex;
    /// <summary>
    /// Loop the menu
    /// </summary>
    public bool wrap = false;
    /// <summary>
    /// Push this menu automatically when its created
    /// </summary>
    public bool pushOnAwake = false;

    /// <summary>
	/// Should the menu item be highlighted.
	/// </summary>
	protected bool highlight = true;
	
	/// <summary>
	/// Enabling turns the highlight back on, while disabling leaves it as it was. UpdateMenu runs
	/// either way.
	/// </summary>
	public override bool Enabled {
		get {
			return base.Enabled;
		}
		set {
            if (value)
                highlight = value;

            base.Enabled = value;
			UpdateMenu();
		}
	}
    /// <summary>
    /// The menus linked to this menu
    /// </summary>
    protected List<MenuLink> linkages;

    /// <summary>
    /// Accessor for the careful
    /// </summary>
    public List<MenuLink> Linkages
    {
        get
        {
            return linkages;
        }
        set
        {
            linkages = value;
        }
    }

    /// <summary>
    /// linked directions in the inspector
    /// </summary>
    public MenuLink[] linkedMenus;

	/// <summary>
	/// Updates the menu.
	/// </summary>
	public virtual void UpdateMenu() {
		
	}
    /// <summary>
    /// Can this menu be pushed, should other menus be able to attempt to push this?
    /// </summary>
    /// <returns>true if it can, false to fail the link (won't change the menu)</returns>
    public virtual bool CanPush() { return true; }

    //We might not want to overide this and instead make a global virtual for the class menu
    public virtual bool CheckMenuLinks(InputEvent inputEvent)
    {
        // Null means links were cleared and not rebuilt, so no link can fire.
        if (linkages == null)
            return false;

        foreach (MenuLink link in linkages)
        {
            if (inputEvent.HasFlag(link.inputDirection) && link.menu != null && link.menu.CanPush())
            {
                //a set menu can naturally exist odd ways based on scene but story mode is special since the back button points to set
                if (link.menu.GetType() == typeof(SetMenu))
                {
                    SetMenu setMenu = link.menu as SetMenu;

                    //Only the set menu can return to the set menu
                    //Need to do a check because of the underlying scene design
                    if (setMenu.ContainsMenu(this))
                    {
                        //The set menu can say no, "Back" into it is an example
                        if (!setMenu.ReturnFromMenu(this, link.inputDirection))
                            return false;
                    }
                }
                //Well then don't just open up the inventory from thin air before its taken out, you can't close it later
                else if (link.menu.GetType() == typeof(InventoryMenu))
                {
                    InventoryMenu invMenu = link.menu as InventoryMenu;

                    // A hidden inventory likewise fails the whole check instead of moving to the
                    // next link.
                    if(!invMenu.isVisible)
                        return false;
                }

                // Pop only if this menu is active, then push the target on the next frame.
                MenuManager.PopMenuIf(this);
                MenuManager.PushMenuNextFrame(link.menu);
                AudioManager.Instance.PlaySound(toggleSound);
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// A link to another menu that is followed on the given input direction
    /// </summary>
    [System.Serializable]
    public class MenuLink
    {
        public Menu menu;
        public InputFlag inputDirection;

        public MenuLink(Menu _menu, InputFlag _inputDir)
        {
            menu = _menu;
            inputDirection = _inputDir;
        }
    }
    
    /// <summary>
    /// Every menu starts registered and disabled, whatever its inspector state.
    /// </summary>
    public override void Awake()
    {
        base.Awake();
        MenuManager.RegisterMenu(this);
        Enabled = false;

        //Has someone already built the linkages(this could still want public visibility in the inspector mind you)
        //You need to always use ClearLinks to create linkages otherwise this will prevent the list from returning to null
        //Having the list return to null allows us to serialize nicely with our inspector variable hack
        if (linkages == null)
            BuildLinkages();
    }
    /// <summary>
    /// Inspector links are appended to what is already there. pushOnAwake acts only when
    /// linkedMenus is not null. It fires again on every rebuild, such as the first LinkMenu after
    /// ClearLinks.
    /// </summary>
    private void BuildLinkages()
    {
        if (linkages == null)
            linkages = new List<MenuLink>();

        if (linkedMenus != null)
        {
            foreach (MenuLink ml in linkedMenus)
                linkages.Add(ml);

            if (pushOnAwake)
                MenuManager.PushMenuNextFrame(this);
        }
    }
    /// <summary>
    /// Cleared on quit so OnDestroy skips UnregisterMenu during shutdown.
    /// </summary>
    private void OnApplicationQuit() {
        registeredAsMenu = false;
    }
    protected override void OnDestroy()
    {
        base.OnDestroy();

        //Handle the race condition when the game is shutting down and unregistering affects a just destroyed manager
        if(registeredAsMenu)
            MenuManager.UnregisterMenu(this);

        base.OnDestroy();
    }
    /// <summary>
	/// Links this menu to another menu
	/// </summary>
	/// <param name='menu'>
	/// Menu to link to
	/// </param>
	/// <param name='inputDir'>
	/// Direction the input flag to use
	/// </param>
	public void LinkMenu(Menu menu, InputFlag inputDir) {
        if (linkages == null)
            BuildLinkages();

		linkages.Add(new MenuLink(menu,inputDir));
	}

    /// <summary>
    /// Clears all the menu links
    /// </summary>
    public void ClearLinks()
    {
        if (linkages != null)
            linkages.Clear();

        // Set the list back to null so the inspector will serialize changes properly
        linkages = null;
    }
    /// <summary>
    /// Does this menu have at least one enabled link
    /// </summary>
    /// <returns></returns>
    public bool HasEnabledLink()
    {
        if (linkages != null)
        {
            foreach (MenuLink ml in linkages)
            {
                if (ml.menu != null && ml.menu.Enabled)
                    return true;
            }
        }
        return false;
    }
	/// <summary>
	/// Unlinks the menu.
	/// </summary>
	/// <param name='menu'>
	/// Menu.
	/// </param>
	public void UnlinkMenu(Menu menu) {
        if (linkages != null)
        {
            // Remove takes the first equal entry, which is the one at i since earlier ones did not
            // match. i-- rechecks the element that slid into i.
            for (int i = 0; i < linkages.Count; i++)
            {
               if (linkages[i].menu == menu)
               {
                    linkages.Remove(linkages[i]);
                    i--;
               }
            }
        }
	}
    /// <summary>
    /// Each menu defines what input methods it can accept
    /// </summary>
    /// <returns>The input flags this menu accepts</returns>
    protected override int InputFlags()
    {
        return (int)(InputFlag.SELECT | InputFlag.DPAD | InputFlag.TOUCH_LEFT | InputFlag.TOUCH_RIGHT);
    }
	/// <summary>
	/// Handles the input.
	/// </summary>
	public override void HandleInput(InputEvent inputEvent) {

        if (maxIndex == 0)
            return;

        highlight = true;
        bool indexUpdated = false;

		if (inputEvent.HasFlag(InputFlag.UP)) {
			highlightedIndex--;
            indexUpdated = true;
		}
		if (inputEvent.HasFlag(InputFlag.DOWN)) {
			highlightedIndex++;
            indexUpdated = true;
		}

        //The wrap flag will choose the index based on a looping mechanism
        int newInd = wrap ? (highlightedIndex + maxIndex) % maxIndex : Mathf.Clamp(highlightedIndex, 0, maxIndex - 1);

        //If the index changed or the index didn't change without direction input
        //we want to check for menu links first otherwise just bang out the toggle sound because
        //the user might need to press again to really select it
        if(highlightedIndex != newInd || (highlightedIndex == newInd) && !indexUpdated)
        {
            highlightedIndex = newInd;
            CheckMenuLinks(inputEvent);
		}
        else
            AudioManager.Instance.PlaySound("toggle");
		// Selection takes the index after this event's movement.
		if (inputEvent.HasFlag(InputFlag.SELECT))
        {
            selectedIndex = highlightedIndex;
			
		}
		UpdateMenu();
    }

    protected void Go(string targetMenu)
    {
        MenuManager.GoToMenu(MenuManager.NameToMenu(targetMenu));
    }

    /// <summary>
    /// Nothing happens unless this is the active menu.
    /// </summary>
    protected void Pop(TagCheckResult result)
    {
        if (MenuManager.ActiveMenu() == this)
        {
            MenuManager.PopMenu();
        }
    }

    protected void Remove(TagCheckResult result)
    {
        Destroy(gameObject);
    }


    /// <summary>
    /// Without a "path" field nothing is created.
    /// </summary>
    protected void LoadObjectAtPath(TagCheckResult result) {

        TagFieldResult tagFields = result.Fields;

        //Is this tag of the correct form?
        if (tagFields.Evaluated.ContainsKey("path"))
        {
            Instantiate(Resources.Load(tagFields.Evaluated["path"]) as GameObject);
        }

    }

    /// <summary>
    /// target and message are both required. messageString, if present, is passed as the message's
    /// argument.
    /// </summary>
    protected void SendMessageToTarget(TagCheckResult result)
    {

        TagFieldResult tagFields = result.Fields;

        //Is this tag of the correct form?
        if (tagFields.Evaluated.ContainsKey("target"))
        {
            string target = tagFields.Evaluated["target"];

            if (tagFields.Evaluated.ContainsKey("message"))
            {
                string message = tagFields.Evaluated["message"];

                if (tagFields.Evaluated.ContainsKey("messageString"))
                    GameObject.Find(target).SendMessage(message, tagFields.Evaluated["messageString"]);
                else
                    GameObject.Find(target).SendMessage(message);
            }
        }

    }

    /// <summary>
    /// The prefab's position acts as an offset from this menu's parent. It is shifted by the parent
    /// position, then reparented, which keeps world position.
    /// </summary>
    protected void LoadAndPushMenu(TagCheckResult result)
    {

        TagFieldResult tagFields = result.Fields;

        if (tagFields.Evaluated.ContainsKey("path"))
        {
            UpdateMenu();
            Menu menu = (Instantiate(Resources.Load(tagFields.Evaluated["path"])) as GameObject).GetComponent<Menu>();
            menu.transform.position = menu.transform.position + this.transform.parent.position;
            menu.transform.parent = this.transform.parent;

            MenuManager.PushMenuNextFrame(menu);
        }

    }


    protected void SetMode(TagCheckResult result)
    {

        TagFieldResult tagFields = result.Fields;

        // setMode is a comma list, and only its first entry goes to SetMenuMode. If that refuses,
        // the dialog ends and each entry found as a node in "default" is loaded in order. The
        // literal value "" skips those nodes.
        string[] modes = tagFields.Evaluated["setMode"].Split(',');

        // "inv" clears the typewriter text before the mode changes.
        bool inv = tagFields.Components.Contains("inv");

        if (inv)
            DialogManager.getInstance().dialogTypewriter.ClearText(false);

        if(!SceneManager.Instance.SetMenuMode(modes[0], inv, true))
        {
            DialogManager.getInstance().finishedDialog(false, true);

            if (tagFields.Evaluated["setMode"] != "\"\"")
            {
                for(int i = 0; i < modes.Length; i++)
                {
                    if (DialogManager.getInstance().CheckDialog("default", modes[i]))
                    {
                        LoadDialogFromMenu("default", modes[i]);
                    }
                }
            }
        }
    }

    /// <summary>
    /// This is broken apart so you could theoretically override menu but not set mode and handle the dialog yourself
    /// </summary>
    /// <param name="path"></param>
    /// <param name="node"></param>
    protected virtual void LoadDialogFromMenu(string path, string node)
    {
        SceneManager.Instance.LoadDialog(path, node);
    }

    protected void LoadDialog(TagCheckResult result)
    {

        // Fields are parsed again from the tag string rather than taken from result.Fields.
        TagFieldResult tagFields = result.tag.GetFieldsFromTag(result.tagString);

        //Is this tag of the correct form?
        if (tagFields.Evaluated.ContainsKey("path"))
        {

            // Without "node" a null node is passed.
            string node = null;

            if (tagFields.Evaluated.ContainsKey("node"))
                node = tagFields.Evaluated["node"];


            LoadDialogFromMenu(tagFields.Evaluated["path"], node);
        }

    }

    protected void AdvanceAct(TagCheckResult result) {
        TagFieldResult tagFields = result.Fields;

        // The act always advances. "set" only adds the title card and set load.
        SceneManager.Instance.AdvanceAct();

        if (tagFields.Evaluated.ContainsKey("set"))
        {
            SceneManager.Instance.LoadTitleCardThenSet(tagFields.Evaluated["set"]);
        }
    }

    protected void LoadSet(TagCheckResult result)
    {

        TagFieldResult tagFields = result.Fields;

        //Is this tag of the correct form?
        if (tagFields.Evaluated.ContainsKey("path"))
        {
            SceneManager.Instance.LoadSet(tagFields.Evaluated["path"]);
        }

    }

    protected void PlaySound(TagCheckResult result)
    {

        TagFieldResult tagFields = result.Fields;

        //Is this tag of the correct form?
        if (tagFields.Evaluated.ContainsKey("name"))
        {
            // random "a,b" gives min a and max b, while a single value gives 0 to that value.
            // TryParse writes 0 on a bad number, so a malformed volume plays at 0, not 1.
            string name = tagFields.Evaluated["name"];
            //"" tells the sound not to 3d link mind you
            string target3d = "";
            float volume = 1.0f;
            float delay = 0.0f;
            float duration = 0.0f;
            bool loop = false;
            bool rand = false;
            float randMin = 0;
            float randMax = 0;
            float dopp = 0.0f;
            float duck = -1f;
            bool persist = false;

            if (tagFields.Evaluated.ContainsKey("target3d"))
                target3d = tagFields.Evaluated["target3d"];

            if (tagFields.Evaluated.ContainsKey("volume"))
                float.TryParse(tagFields.Evaluated["volume"], out volume);

            if (tagFields.Evaluated.ContainsKey("duration"))
                float.TryParse(tagFields.Evaluated["duration"], out duration);

            if (tagFields.Evaluated.ContainsKey("delay"))
                float.TryParse(tagFields.Evaluated["delay"], out delay);

            if (tagFields.Evaluated.ContainsKey("doppler"))
                float.TryParse(tagFields.Evaluated["doppler"], out dopp);

            if (tagFields.Evaluated.ContainsKey("random"))
            {
                rand = true;

                string[] split = tagFields.Evaluated["random"].Trim().Split(',');
                if (split.Length > 1)
                {
                    float.TryParse(split[0], out randMin);
                    float.TryParse(split[1], out randMax);
                }
                else
                    float.TryParse(split[0], out randMax);
            }

            if (tagFields.Evaluated.ContainsKey("duck"))
                float.TryParse(tagFields.Evaluated["duck"], out duck);

            // loop and persist are bare components, not key=value fields.
            if (tagFields.Components.Contains("loop"))
                loop = true;

            if (tagFields.Components.Contains("persist"))
                persist = true;

            AudioManager.Instance.PlaySound(name, volume, loop, duration, delay, rand, randMin, randMax, target3d, dopp, duck, persist);
        }
    }

    protected void SetVariable(TagCheckResult result)
    {

        TagFieldResult tagFields = result.Fields;

        // Every evaluated field becomes a string variable of the same name.
        foreach(string key in tagFields.Evaluated.Keys)
        {
            Memory.SetString(key, tagFields.Evaluated[key]);
        }

    }

    protected void AddInventory(TagCheckResult result)
    {

        TagFieldResult tagFields = result.Fields;

        // Needs id. clip and message are optional and passed as null when absent.
        if (tagFields.Evaluated.ContainsKey("id"))
        {
            string message = null;
            string sound = null;
            if (tagFields.Evaluated.ContainsKey("clip"))
                sound = tagFields.Evaluated["clip"];

            if (tagFields.Evaluated.ContainsKey("message"))
                message = tagFields.Evaluated["message"];

            SceneManager.Instance.inventoryPopup.AddItem(tagFields.Evaluated["id"], message, sound, false);
        }
    }

    protected void PlayAnimation(TagCheckResult result)
    {

        TagFieldResult tagFields = result.Fields;

        //Is this tag of the correct form?
        if (tagFields.Evaluated.ContainsKey("target") && tagFields.Evaluated.ContainsKey("name"))
        {
            string target = tagFields.Evaluated["target"];
            string name = tagFields.Evaluated["name"];
            float duration = 0.0f;
            bool rand = false;
            float randMin = 0;
            float randMax = 0;
            string audioClip = null;

            if (tagFields.Evaluated.ContainsKey("duration"))
                float.TryParse(tagFields.Evaluated["duration"], out duration);

            if (tagFields.Evaluated.ContainsKey("random"))
            {
                rand = true;

                string[] split = tagFields.Evaluated["random"].Trim().Split(',');
                if (split.Length > 1)
                {
                    float.TryParse(split[0], out randMin);
                    float.TryParse(split[1], out randMax);
                }
                else
                    float.TryParse(split[0], out randMax);
            }


            if (tagFields.Evaluated.ContainsKey("audioClip"))
                audioClip = tagFields.Evaluated["audioClip"];

            // Only the first of loop, reverseLoop, pingPong, once and reverse is used. None gives
            // -1.
            RagePixelSprite.AnimationMode? mode = null;

            if (tagFields.Components.Contains("loop"))
                mode = RagePixelSprite.AnimationMode.Loop;
            else if (tagFields.Components.Contains("reverseLoop"))
                mode = RagePixelSprite.AnimationMode.LoopReverse;
            else if (tagFields.Components.Contains("pingPong"))
                mode = RagePixelSprite.AnimationMode.PingPong;
            else if (tagFields.Components.Contains("once"))
                mode = RagePixelSprite.AnimationMode.PlayOnce;
            else if (tagFields.Components.Contains("reverse"))
                mode = RagePixelSprite.AnimationMode.PlayOnceReverse;


            AnimationManager.Instance.NewAnimation(target, name, duration, rand, randMin, randMax, audioClip, !mode.HasValue ? -1 : (int)mode.Value, tagFields.Components.Contains("sync"), tagFields.Components.Contains("add"));

        }
    }

    protected void URL(TagCheckResult result)
    {

        TagFieldResult tagFields = result.Fields;

        //Is this tag of the correct form?
        if (tagFields.Evaluated.ContainsKey("url"))
        {

            // Memory is flushed before leaving for the URL.
            Memory.Flush();

            Application.OpenURL(tagFields.Evaluated["url"]);
        }

    }

    protected void Pause(TagCheckResult result)
    {

        if (!SceneManager.Instance.Paused)
        {
            
            SceneManager.Instance.PauseGame();
            

        }

    }

    protected void PlayMusic(TagCheckResult result)
    {

        TagFieldResult tagFields = result.Fields;

        //Is this tag of the correct form?
        float volume = 1.0f;

        // A bad volume parses to 0. Name and volume are kept in currMusic and currMusicVolume,
        // which LoadMenu.Load reads to restart music after a load.
        if (tagFields.Evaluated.ContainsKey("volume"))
            float.TryParse(tagFields.Evaluated["volume"], out volume);
        if (tagFields.Evaluated.ContainsKey("name"))
        {
            AudioManager.Instance.playMusic(tagFields.Evaluated["name"], volume);
            Memory.SetString("currMusic", tagFields.Evaluated["name"]);
            Memory.SetFloat("currMusicVolume", volume);


        }

    }

    protected void RemoveInventory(TagCheckResult result)
    {

        TagFieldResult tagFields = result.Fields;

        // Needs id. clip and message are optional and passed as null when absent.
        if (tagFields.Evaluated.ContainsKey("id"))
        {
            string message = null;
            string sound = null;

            if (tagFields.Evaluated.ContainsKey("clip"))
                sound = tagFields.Evaluated["clip"];

            if (tagFields.Evaluated.ContainsKey("message"))
                message = tagFields.Evaluated["message"];



            SceneManager.Instance.inventoryPopup.RemoveItem(tagFields.Evaluated["id"], message, sound, false);
        }
    }

    protected void SetDrink(TagCheckResult result)
    {

        TagFieldResult tagFields = result.Fields;

        int index = 0;

        // setDrink is required, and a value that doesn't parse selects drink 0.
        int.TryParse(tagFields.Evaluated["setDrink"], out index);

        DrinkManager.Instance.SetDrink(index);

    }

    /// <summary>
    /// Called when a menu ceases being the active menu. 
    /// </summary>
    public virtual void OnPop() {

    }

    /// <summary>
    /// Called when a menu becomes the active menu. 
    /// </summary>
    public virtual void OnPush() {
        
    }

}
