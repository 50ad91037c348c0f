using System.Collections;
using System.Collections.Generic;
using UnityEngine;
/// <summary>
/// This manager stores and manages all the menus in the games. It handles pushing menus onto a stack 
/// and popping them off as well as directly going to a menu.
/// </summary>
public class MenuManager : Manager
{
    private static MenuManager instance;

    /// <summary>
    /// The menus stored in the manager.
    /// </summary>
    protected List<Menu> menus;
    /// <summary>
    /// The active menus in the manager.
    /// </summary>
    protected Stack<Menu> activeMenus;
    protected Dictionary<string, Menu> menusByName;


    public string activeMenu;

    public string fullStack;

    public string allMenus;

    protected override void Init()
    {

        menus = new List<Menu>();
        activeMenus = new Stack<Menu>();
        menusByName = new Dictionary<string, Menu>();



    }
    public static MenuManager Instance
    {
        get { return GetInstance<MenuManager>(ref instance); }
        private set { }
    }

    /// <summary>
    /// Registers the menu with the manager.
    /// </summary>
    /// <param name='menu'>
    /// The menu to register.
    /// </param>
    public static void RegisterMenu(Menu menu)
    {

        // Duplicate object names keep both entries in the list, but the name lookup then returns
        // only the latest menu. New menus start disabled until pushed.
        if (shuttingDown) return;
        Instance.menus.Add(menu);

        if (Instance.menusByName.ContainsKey(menu.gameObject.name))
            Instance.menusByName[menu.gameObject.name] = menu;

        else Instance.menusByName.Add(menu.gameObject.name, menu);
        menu.registeredAsMenu = true;

        menu.Enabled = false;
    }
        
    public static void ClearMenus()
    {

        // Walks backwards because each unregister removes an entry from this list.
        for(int i = Instance.menus.Count - 1; i >= 0; i--)
        {
            UnregisterMenu(Instance.menus[i]);
        }
    }

    /// <summary>
    /// Unregisters the menu from the manager
    /// </summary>
    /// <param name='menu'>
    /// The menu to unregister.
    /// </param>
    public static void UnregisterMenu(Menu menu) {
        if (shuttingDown) return;
        if (Instance.menus.Contains(menu))
        {

            // Popping first lets the menu beneath become enabled and get OnPush before this one is
            // removed.
            if(menu == ActiveMenu())
            {
                PopMenu();
            }

            Instance.menus.Remove(menu);

            foreach(Menu m in Instance.menus)
            {
                m.UnlinkMenu(menu);
            }

            Instance.menusByName.Remove(menu.gameObject.name);
        }
        

    }

    /// <summary>
    /// Pushes a menu onto the top of the active stack.
    /// </summary>
    /// <param name='menu'>
    /// The menu to push.
    /// </param>
    public static void PushMenu(Menu menu) {


        if (shuttingDown) return;

        if (Instance.menus.Contains(menu))
        {
            // Every registered menu is disabled, so only the pushed menu ends up visible.
            Instance.DeactivateMenus();
        
            menu.Enabled = true;

            if (Instance.activeMenus.Count != 0)
            {
                // The previous top gets OnPop even if it is the same menu, which is then removed
                // so it is not stacked twice.
                Instance.activeMenus.Peek().OnPop();

                if (Instance.activeMenus.Peek() == menu)
                    Instance.activeMenus.Pop();
       
            }


            //Bring the called menu to the top of the stack if it exists within we need to clean it up
            if(Instance.activeMenus.Contains(menu))
            {
                // Pulls an existing entry out and restores the others in order, so pushing A onto
                // [A, B, C] (C on top) gives [B, C, A].
                Stack<Menu> tempMenus = new Stack<Menu>();
                while(ActiveMenu() != menu)
                {
                    tempMenus.Push(Instance.activeMenus.Pop());
                }

                Instance.activeMenus.Pop();

                while(tempMenus.Count > 0)
                {
                    Instance.activeMenus.Push(tempMenus.Pop());
                }

            }

            menu.OnPush();
            Instance.activeMenus.Push(menu);
        }

        // Runs even when the menu is not registered, which trims invalid entries off the top.
        Instance.UpdateActiveMenus();
	
	}
    /// <summary>
    /// Bring in a menu for next frame when we don't have a reference to a menu manager
    /// </summary>
    /// <param name="menu"></param>
    public static void PushMenuNextFrame(Menu menu)
    {
        instance.StartCoroutine(PushMenuRoutine(menu));
    }
    protected static IEnumerator PushMenuRoutine(Menu menu)
    {
		// Defers the push until the current frame has rendered. A menu destroyed in between
		// compares equal to null and is skipped.
		yield return new WaitForEndOfFrame();

        //It is okay for the menu to be null I dont check for it everytime though
        if (menu != null)
			PushMenu(menu);
	}

    /// <summary>
    /// Pops the top menu off the active stack and disables it. Setting it to the menu
    /// below it.
    /// </summary>
    public static void PopMenu() {
        //Can't pop if there's nothing there!
        if (Instance.activeMenus.Count == 0)
            return;

        if (shuttingDown) return;

        Menu menu = ActiveMenu();

        Instance.activeMenus.Peek().OnPop();

        Instance.activeMenus.Pop().Enabled = false;
		
		//Let's clear off empty and currently active menus
        //They exist preemptively when there's hierarchies but clean up should occur
		while (Instance.activeMenus.Count!= 0 && (Instance.activeMenus.Peek() == menu || Instance.activeMenus.Peek() == null))
            Instance.activeMenus.Pop();
		
        if (Instance.activeMenus.Count != 0) {
            Instance.activeMenus.Peek().Enabled = true;
            
            Instance.activeMenus.Peek().OnPush();
        }
    } 

    /// <summary>
    /// If a menu is on top of the stack Pop it off, otherwise simply turn it off.
    /// </summary>
    /// <param name="menu"></param>
    public static void PopMenuIf(Menu menu)
    {

        // A menu that is not on top stays in the stack disabled. UpdateActiveMenus later pops it
        // if it reaches the top.
        if (Instance.activeMenus != null && Instance.activeMenus.Count != 0 && Instance.activeMenus.Peek() == menu)
            PopMenu();
        else menu.Enabled = false;

    }

    /// <summary>
    /// Returns the menu on top of the active stack.
    /// </summary>
    /// <returns>
    /// The active menu.
    /// </returns>
    public static Menu ActiveMenu() {

        if (Instance.activeMenus.Count != 0)
            return Instance.activeMenus.Peek();
        else return null;
     
    }

    /// <summary>
    /// Puts the active menu back to its default state, resuing the top of the visible stack.
    /// </summary>
    private void UpdateActiveMenus() {

        if (activeMenus == null ||activeMenus.Count == 0)
            return;

        Menu menu = activeMenus.Peek();
        if (menu != null && menus.Contains(menu) && menu.Enabled) {
            return;
        }

        // Each pop enables the new top, so this usually stops one step later.
        while (activeMenus.Count > 0) {
            if (menu == null || !menus.Contains(menu) || !menu.Enabled) {

                PopMenu();

                if (activeMenus.Count != 0)
                    menu = activeMenus.Peek();
            }
            else { 
                menu.OnPush();
                break;
            }
        }

        for (int i = 0; i < menus.Count; i++) {
		
            if (menus[i] == null) {
                // Stepping back one keeps the next item from being skipped after the removal.
                menus.RemoveAt(i);
                i--;
            }
        }
    }

    /// <summary>
    /// Sets the menu to top of the active 
    /// </summary>
    /// <param name="menu">Menu.</param>
    public static void GoToMenu(Menu menu) {

        if (shuttingDown) return;

		if (!Instance.menus.Contains(menu))
			return;
        
        Instance.UpdateActiveMenus();
        Instance.DeactivateMenus();
        
        menu.Enabled = true;

        // OnPush is not called here, and earlier copies are not removed, so one menu can sit in
        // the stack more than once.
        Instance.activeMenus.Push(menu);
    }

    /// <summary>
    /// Alternative to GoToMenu, allows us to look menus up based on name
    /// </summary>
    /// <param name="menuName"></param>
    /// <returns></returns>
    public static Menu NameToMenu(string menuName)
    {
        if (shuttingDown) return null;
        if (Instance.menusByName.ContainsKey(menuName))
            return Instance.menusByName[menuName];

        return null;
    }

	private void DeactivateMenus() {

        foreach (Menu m in menus)
            m.Enabled = false;
    }

}
