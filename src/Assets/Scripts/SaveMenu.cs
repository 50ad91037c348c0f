/*
 * Builds a paged save-game menu as tagged text for TextMenu, five saves per page with a page
 * selector once there are more than five. A selection hands over to KeyboardMenu for a file name
 * and saves under it. The page lives in Memory under "page", and the updateTarget tags name this
 * object so UpdateVariables rebuilds the text. The object destroys itself after a save or an empty
 * name.
 */
using UnityEngine;
using System.Collections;
using System;

public class SaveMenu : MonoBehaviour {
	public TextMenu menu;
	public KeyboardMenu keyboard;

    public GameObject saving;

    public string loadMenu = string.Empty;


    void Start() {
        Memory.SetFloat("page", 0);
        Create();
    }
	void UpdateVariables() {
		Create();
	}

	void Create() {
        int numPages;
        string menuText = null;
        if (Memory.SaveFiles().Length > 5) {
            // Highest page index, for example 12 saves give 12/5 - 1 = 1, then the remainder 2
            // adds one, so pages 0 to 2.
            numPages = (Memory.SaveFiles().Length / 5) - 1;
            if (Memory.SaveFiles().Length % 5 != 0) {
                numPages++;
            }
            string numPagesStr = numPages.ToString();
            menuText += (LanguageManager.ReplaceKey("@PAGE@") + " <leftRight variable=page range=0," + numPagesStr + " rounding=1 increment=1 updateTarget=" + gameObject.name + ">" +
                 "<slider noInvisible increment=1 min=0 segments=" + (numPages + 1) + " string=„ variable=page updateTarget=" + gameObject.name + " padding=2 radio>\n");
        }

        //draw these items
        int drawnOnPage = 0;
        if (Memory.GetFloat("page") <= 0) {
            menuText += ("<color=255,255,0>+</color>" + LanguageManager.ReplaceKey("@NEW_SAVE@") + "\n");
        } else {
            menuText += ("\n");
        }

        // Page p lists saves p*5 to p*5 + 4, so page 1 shows indices 5 to 9.
        for (int i = (int)(Memory.GetFloat("page")) * 5; i < Memory.SaveFiles().Length && i < (int)(Memory.GetFloat("page"))*(5) + 5; i++) {
            drawnOnPage++;
            menuText += (Memory.SaveFiles()[i] + "\n");
        }
		
		// Without a page row this blank line takes its place, and the loop below pads short pages
		// to five rows, keeping the menu height the same.
		if(Memory.SaveFiles().Length <= 5){
			menuText += ("\n");
		}
		
        for (int i = drawnOnPage; i < 5; i++) {
            menuText += ("\n");
        }
        menuText += ("\n+" + LanguageManager.ReplaceKey("@BACK@") + (loadMenu != string.Empty ? " <loadAndPush path="+loadMenu+">" : string.Empty) + "<remove>");


        menu.SetMenuText(menuText);
		menu.OnSelection = delegate(string selection) {
			// The page row and the back row are handled by their own tags.
			if (selection.Contains("<leftRight") || selection.Contains("<remove>")) {
				return;
			}
			
			string text = string.Empty;
            string promptText = "<color=255,255,128>" + LanguageManager.ReplaceKey("@SAVE_GAME_AS@") + ":</color>\n";

			// The new-save row contains "+", so it starts from empty text; any other row prefills
			// the keyboard with the chosen save name.
			if (!selection.Contains("+")) {
				text = selection;
			}

			menu.SetMenuText(string.Empty);
			menu.Enabled = false;

			keyboard.prompt = promptText;
            keyboard.showNumbers = true;
            keyboard.maxLength = 24;
            keyboard.canCancel = true;
			keyboard.Create(text);
			keyboard.onComplete = delegate(string saveFile) {
				// A blank name closes the menu without saving.
				if (saveFile.Trim() != string.Empty) {
                    saveFile = saveFile.Trim();
                    if (saving != null) {
                        saving.SetActive(true);
                    }
                    StartCoroutine(SaveGameRoutine(saveFile));
				} else {
                    StartCoroutine(DestroyNextFrame());
                }
			};
		};
	}

    IEnumerator SaveGameRoutine(string saveFile) {
        yield return new WaitForSeconds(0.5f);
        // The Memory.Save enumerator is advanced by hand, one step per frame.
        IEnumerator memSaveRoutine = Memory.Save(saveFile);
        while (memSaveRoutine.MoveNext()) {
            yield return new WaitForEndOfFrame();
        }
        StartCoroutine(DestroyNextFrame());
    }

    IEnumerator DestroyNextFrame() {
        yield return new WaitForEndOfFrame();
        Destroy(gameObject);
    }

	void Update() {
	}
}
