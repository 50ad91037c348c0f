/*
 * Builds the title menu's entries from saved state and shows the build labels, then waits for the
 * doors to open before giving the menu input.
 */
using UnityEngine;
using System.Collections;

public class MainMenu : MonoBehaviour {

    public TextMenu menu;
    public TextMenu links;

    public RagePixelText demoLabel;
    public RagePixelText betaLabel;
    public RagePixelText versionLabel;

    public DoorWidget doors;

    // Use this for initialization
    void Start () {
        StartCoroutine(RunMainMenu());
    }
	
    IEnumerator RunMainMenu()
    {
	
        // Starts as null; string concatenation treats null as empty, so the first entry appended
        // becomes the whole string.
        string menuString = null;
	
	    // Continue appears only for a started game whose demo is not marked completed; Load
	    // appears only when save files exist.
	    if(Memory.GetString("started_game") == "true" && Memory.GetString("$completed_demo") != "true"){
        	menuString += "@CONTINUE@<sendMessage target=SceneManager message=Continue>\n";
        }
        
	    menuString += "@NEW_GAME@<sendMessage target=SceneManager message=NewGame>\n";
	    
	    if(Memory.SaveFiles().Length != 0){
            menuString += "@LOAD_GAME@<loadAndPush path=Menus/LoadMenuMain>\n";
	    }
        
	    menuString += "@OPTIONS@<loadAndPush path=Menus/OptionsMenuMain>\n";
        menuString += "@QUIT@<quit>\n";
        
        menu.SetMenuText(menuString, null, false);
        
        if(SceneManager.Instance.isDemo)
            demoLabel.gameObject.SetActive(true);
        else if(SceneManager.Instance.isBeta)
            betaLabel.gameObject.SetActive(true);
		
		versionLabel.SetText(SceneManager.Instance.versionString);
  
        // The menu is pushed only after a one-second pause, the door opening, and the doors coming
        // to rest.
        yield return new WaitForSeconds(1);
        doors.Open(false);
        yield return new WaitForSeconds(.1f);
        while(doors.Moving)
        {
            yield return new WaitForEndOfFrame();
        }
        MenuManager.PushMenu(menu);
    }
}
