/*
 * Keeps a side panel sprite in step with what the player is looking at, showing a per-entry panel
 * for the highlighted entry of a text menu, or a panel for the current context when that menu is
 * idle. Update picks the target panel each frame and hands it to SwitchToSprite, which prints the
 * panel's rollover text, plays the shared transition animation and starts a short timer. When the
 * timer runs out, Update shows the target panel's sprite and animation. Update also hides or shows
 * the menu and the dialog text object as the scene pauses and resumes.
 */
using UnityEngine;
using System.Collections.Generic;

public class Sidebar : MonoBehaviour {

	[System.Serializable]
	public class Panel
	{
		public string selection;
		public string sprite;
		public string anim;
		public string rollover;
	}

	public TextMenu menu;
	public RagePixelSprite panelSprite;
	public Panel defaultPanel;
	public Panel transitionPanel;

	public List<Panel> panels = new List<Panel>();
	private Dictionary<string, Panel> panelDict = new Dictionary<string, Panel>();

	public RagePixelSprite[] jewels;
	public string jewelAnim;

	/// <summary>
	/// Name of the last panel chosen; a new switch happens only when the trimmed highlighted text
	/// differs from it.
	/// </summary>
	private string lastMenuName = string.Empty;

	/// <summary>
	/// Color.clear has alpha 0, which marks this as not yet captured; the first Update copies the
	/// menu text tint into it with alpha 1.
	/// </summary>
	private Color tintColor = Color.clear;

	void Start()
	{
		// For one particular stored player name, the default panel shows a different sprite.
		if(Memory.GetString("$player_name") == "gartetro")
		{
			defaultPanel.sprite = "TEDTECH";
		}

		foreach (Panel panel in panels)
			panelDict.Add(panel.selection, panel);

		menu.OnHighlightIndex = delegate(int index)
		{
			// Highlighted indexes without a matching jewel are ignored.
			if (index >= 0 && index < jewels.Length)
				jewels[index].PlayNamedAnimation(jewelAnim);
		};

		SwitchToSprite(defaultPanel);
	}

	void SetRollover (string item)
	{
		// A value such as "<$name>" is a Memory key: the brackets are stripped to give "$name",
		// and the stored string is shown with its quotes removed.
		if (item.StartsWith("<$"))
		{
			item = Memory.GetString(item.Replace("<", string.Empty).Replace(">", string.Empty).Trim());
			item = item.Replace("\"", string.Empty);
		}

		if (DialogManager.getInstance().dialogTypewriter != null && DialogManager.getInstance().dialogTypewriter.CanDisplayRollover())
		{	
			// Rollover text is not printed while the inventory menu is visible.
			if (SceneManager.Instance.inventoryMenu != null ? !SceneManager.Instance.inventoryMenu.isVisible : true)
				DialogManager.getInstance().PrintText("<color=128,128,128><cap>" + item + "</color>", true, true);
		}
	}

	/// <summary>
	/// Seconds left in the transition animation; the target panel appears when this crosses zero.
	/// </summary>
	private float transitionTimer = 0;
	/// <summary>
	/// Compared by reference, so Update does not restart a transition to the panel already
	/// targeted.
	/// </summary>
	private Panel targetPanel;

	void Update()
	{
		if (tintColor.a == 0)
			tintColor = new Color(menu.textObject.tintColor.r, menu.textObject.tintColor.g, menu.textObject.tintColor.b, 1);

		if(SceneManager.Instance.Paused)
		{
			// While paused, the dialog text object is hidden unless the typewriter is active, and
			// rollover text is cleared first.
			if(!DialogManager.getInstance().dialogTypewriter.Active())
			{
				if(DialogManager.getInstance().dialogTypewriter.isRollover)
				{
					DialogManager.getInstance().dialogTypewriter.textObject.SetText("");
				}
				DialogManager.getInstance().dialogTypewriter.textObject.gameObject.SetActive(false);
				
			}
			if(menu.gameObject.activeSelf)
			{
				menu.gameObject.SetActive(false);
			}
		}
		else
		{
			if(!menu.gameObject.activeSelf)
			{
				menu.gameObject.SetActive(true);
			}	

			if(!DialogManager.getInstance().dialogTypewriter.textObject.gameObject.activeSelf)
			{
				DialogManager.getInstance().dialogTypewriter.textObject.gameObject.SetActive(true);	
			}	
		}


		// With the menu idle, the panel follows context in priority order: zap widget, inventory
		// menu or popup, pause, then the default panel.
		if (!menu.Enabled && !menu.HasEnabledLink())
		{
			if (TargetManager.Instance.zapWidget != null)
			{
				if (targetPanel != panelDict["BLANK"])
				{
					lastMenuName = "BLANK";
					SwitchToSprite(panelDict["BLANK"]);
				}
			}
			else if (MenuManager.ActiveMenu() == SceneManager.Instance.inventoryMenu || MenuManager.ActiveMenu() == SceneManager.Instance.inventoryPopup)
			{
				if (targetPanel != panelDict["@ITEMS@"])
				{
					lastMenuName = "@ITEMS@";
					SwitchToSprite(panelDict["@ITEMS@"]);
				}
			}
			else if (SceneManager.Instance.Paused)
			{
				if (targetPanel != panelDict["@MENU@"])
				{
					lastMenuName = "@MENU@";
					SwitchToSprite(panelDict["@MENU@"]);
				}
			}
			else if (targetPanel != defaultPanel)
			{
				lastMenuName = string.Empty;
				SwitchToSprite(defaultPanel);
			}
		}
		else if (menu.HighlightedText().Trim() !=  lastMenuName)
		{
			lastMenuName = menu.HighlightedText().Trim();

			if (panelDict.ContainsKey(lastMenuName))
				SwitchToSprite(panelDict[lastMenuName]);
			else
				SwitchToSprite(defaultPanel);
		}

		// The timer fires once: with 0.35 s at 60 frames per second it reaches zero after about 21
		// frames.
		if (transitionTimer > 0)
		{
			transitionTimer -= Time.deltaTime;

			if (transitionTimer <= 0)
			{
				panelSprite.StopAnimation();
				panelSprite.SetSprite(targetPanel.sprite);
				// An empty anim leaves the target sprite static.
				if (targetPanel.anim != string.Empty)
					panelSprite.PlayNamedAnimation(targetPanel.anim);
			}
		}
	}

	void SwitchToSprite(Panel target)
	{
		// The rollover shows at once, not after the transition ends.
		SetRollover(LanguageManager.Check(target.rollover));

		panelSprite.SetSprite(transitionPanel.sprite);
		panelSprite.PlayNamedAnimation(transitionPanel.anim);
		// Calling again mid-transition restarts the timer and replaces the target.
		transitionTimer = 0.35f;
		targetPanel = target;
	}
}
