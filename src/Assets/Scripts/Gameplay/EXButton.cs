/*
 * Shows an extra menu button only when Memory's "$ach_leadOn" entry equals "true" and otherwise
 * hides it. When shown, the button is linked above the main menu, and an Appear coroutine plays
 * the panel and jewel animations before enabling input.
 */
using UnityEngine;
using System.Collections;

public class EXButton : MonoBehaviour {

    public PanelMenu mainMenu;
    public SingleButton exButton;

	public RagePixelSprite panel;
	public RagePixelSprite jewel;
    
    void Start () {           
        // Input stays off until Appear finishes, so the button can't be pressed mid-reveal.
        exButton.takeInput = false;

        if(Memory.GetString("$ach_leadOn") == "true") {
            EnableButton();
        }
        else {
            DisableButton();
        }
	}

    void EnableButton() {
        mainMenu.LinkMenu(exButton, InputFlag.UP);
        // Re-applies the UP link whenever the menu clears its linkages.
        mainMenu.onClearLinkages = () => mainMenu.LinkMenu(exButton, InputFlag.UP);
        exButton.LinkMenu(mainMenu, InputFlag.DOWN);

        StartCoroutine(Appear());
    }

    void DisableButton() {
        exButton.gameObject.SetActive(false);
    }

    IEnumerator Appear() {
        // Holds the reveal until the main menu accepts input.
        while (!mainMenu.takeInput) {
            yield return new WaitForEndOfFrame();
        }
        panel.PlayNamedAnimation("appear");
        AudioManager.Instance.PlaySound("EXButtonAppear", 1f, false);
        yield return new WaitForSeconds(1);
		jewel.PlayNamedAnimation("appear");
        while(jewel.isPlaying()) {
            yield return new WaitForEndOfFrame();
        }
        exButton.takeInput = true;
    }

}
