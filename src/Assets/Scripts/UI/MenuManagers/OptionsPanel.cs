/*
 * Options screen where a top menu switches between sound, display and controls submenus. Run marks
 * the scene manager as in options and opens on the sound submenu. It also installs a selection
 * handler that maps each label to its submenu.
 */
using UnityEngine;

public class OptionsPanel : Panel {
	public TextMenu topMenu;
	public TextMenu soundMenu;
	public TextMenu textMenu;
	public TextMenu controlsMenu;

	public override void Run() {
		SceneManager.Instance.inOptions = true;

		menu = topMenu;

		topMenu.selectOnDpad = true;
		topMenu.reselectOnPush = true;

		SetSubmenu(soundMenu);

		topMenu.OnSelection = delegate(string selection) {
			switch(selection) {
				case "Sound":
					SetSubmenu(soundMenu);
					break;
				case "Display":
					SetSubmenu(textMenu);
					break;
				case "Controls":
					SetSubmenu(controlsMenu);
					break;
			}
		};

		base.Run();
	}

	/// <summary>
	/// All links are cleared both ways and all three submenus hidden before the chosen one is shown
	/// and linked. Down from the top menu and up from the submenu therefore only ever connect this
	/// one pair.
	/// </summary>
	public void SetSubmenu(TextMenu submenu) {
		//Unlink and deactivate
		soundMenu.UnlinkMenu(topMenu);
		textMenu.UnlinkMenu(topMenu);
		controlsMenu.UnlinkMenu(topMenu);

		soundMenu.gameObject.SetActive(false);
		textMenu.gameObject.SetActive(false);
		controlsMenu.gameObject.SetActive(false);

		//Delink the selected one but don't deactivate
		topMenu.UnlinkMenu(soundMenu);
		topMenu.UnlinkMenu(textMenu);
		topMenu.UnlinkMenu(controlsMenu);

		submenu.gameObject.SetActive(true);

		topMenu.LinkMenu(submenu, InputFlag.DOWN);
		submenu.LinkMenu(topMenu, InputFlag.UP);
	}

	public override void Trigger() {

	}
}
