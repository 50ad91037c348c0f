using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

//Runs the dialogs through the GUI's typewriter and dialog menu; the one most recently awake is the instance
public class DialogManager : MonoBehaviour {
	private static DialogManager instance;

	//one cache for every GUI's manager: a new set clears it through the old one
	private static Dictionary<string, TextAsset> assetCache = new Dictionary<string, TextAsset>();

	public Typewriter dialogTypewriter;
	public TextMenu dialogMenu;

	private Tale currentTale;
	private bool updateMemory;
	private bool dialogActive;
	private int passageCount;

	private List<string> choiceTexts = new List<string>();
	private List<string> choiceNodes = new List<string>();

	public static DialogManager getInstance() {
		return instance;
	}

	void Awake() {
		instance = this;
	}

	/// <summary>
	/// Loads Dialogs/language/path and types its passage node (the first passage when node is null or empty).
	/// </summary>
	public void LoadDialog(string path, string node, bool clearLocals = true, string prepend = null, bool pushMenu = true, bool noUpdate = false, bool rollover = false) {
		if(clearLocals) {
			Memory.ClearDialogLocals();
		}

		currentTale = Tale.parseTaleFile(LoadTextAsset(path).text);
		updateMemory = !noUpdate;
		dialogActive = true;

		if(updateMemory) {
			Memory.SetString("currDialog", path);
		}

		if(pushMenu) {
			MenuManager.PushMenuNextFrame(dialogMenu);
		}

		TypeNode(node, prepend, rollover, updateMemory);
	}

	/// <summary>
	/// Goes on to another passage of the current dialog file. A dirty jump is not recorded as the node to continue from.
	/// </summary>
	public void LoadNode(string node, bool dirty) {
		dialogActive = true;
		TypeNode(node, null, false, updateMemory && !dirty);
	}

	private void TypeNode(string node, string prepend, bool rollover, bool record) {
		TalePassage passage = currentTale.createPointer(node).getCurrentPassage();
		string text = passage.runLogic();

		if(record) {
			Memory.SetString("currNode", passage.name);
		}

		choiceTexts.Clear();
		choiceNodes.Clear();
		foreach(TaleLink link in passage.links) {
			AddChoice(link.text, link.passage);
		}
		passageCount++;

		ClearMenu();
		dialogTypewriter.ClearText();
		dialogTypewriter.callbackDialogManagerOnFinish = true;
		dialogTypewriter.SetText(prepend + text + "<end>", 0, false, false, rollover);
	}

	/// <summary>
	/// Adds a choice to the passage being typed; it is offered when the passage has been typed.
	/// </summary>
	public void AddChoice(string text, string node) {
		choiceTexts.Add(text);
		choiceNodes.Add(node);
	}

	/// <summary>
	/// Called by the typewriter at the end of a passage (the &lt;end&gt; tag): offers the choices, or ends the dialog when there are none.
	/// </summary>
	public void finishedTyping() {
		if(!dialogActive) {
			return;
		}
		if(choiceTexts.Count > 0) {
			showMenu(string.Join("\n", choiceTexts.ToArray()), SelectChoice, true);
		}
		else {
			StartCoroutine(FinishNextFrame(passageCount));
		}
	}

	//an <endDialog> of the same passage ends the dialog at the end of this frame, with its own settings
	private IEnumerator FinishNextFrame(int passage) {
		yield return null;
		if(dialogActive && passage == passageCount) {
			finishedDialog(false);
		}
	}

	private void SelectChoice(string selection) {
		int index = choiceTexts.IndexOf(selection);
		if(index == -1) {
			index = dialogMenu.LastHighlighted;
		}
		LoadNode(choiceNodes[index], false);
	}

	//the tags of the chosen line are left to onSelect (the inventory runs an item's menu tags itself) unless runTags
	public void showMenu(string menu, Action<string> onSelect, bool runTags) {
		dialogMenu.SetMenuText(menu, onSelect, !runTags);
		MenuManager.PushMenu(dialogMenu);
	}

	/// <summary>
	/// Ends the dialog: dialog locals are cleared unless preserved; returning to the set pops the dialog menu
	/// and runs the typewriter's finish callback.
	/// </summary>
	public void finishedDialog(bool preserve, bool returnToSet = true) {
		dialogActive = false;

		if(!preserve) {
			Memory.ClearDialogLocals();
		}
		if(updateMemory) {
			Memory.SetString("currDialog", string.Empty);
			Memory.SetString("currNode", string.Empty);
		}

		choiceTexts.Clear();
		choiceNodes.Clear();
		ClearMenu();

		if(returnToSet) {
			MenuManager.PopMenuIf(dialogMenu);
			if(dialogTypewriter.onFinishCallback != null) {
				Action callback = dialogTypewriter.onFinishCallback;
				dialogTypewriter.onFinishCallback = null;
				callback();
			}
		}
	}

	private void ClearMenu() {
		dialogMenu.SetMenuText(string.Empty);
		dialogMenu.textObject.SetText(string.Empty);
	}

	/// <summary>
	/// Shows one line through the typewriter.
	/// </summary>
	public void PrintText(string text, bool rollover, bool immediate) {
		dialogTypewriter.SetText(text, 0, immediate, false, rollover);
	}

	/// <summary>
	/// Does the dialog file hold that passage?
	/// </summary>
	public bool CheckDialog(string path, string node) {
		TextAsset asset = LoadTextAsset(path);
		return asset != null && Tale.parseTaleFile(asset.text).HasPassage(node);
	}

	public void PreLoadTextAsset(string path) {
		LoadTextAsset(path);
	}

	public void ClearAssetCache() {
		assetCache.Clear();
	}

	private TextAsset LoadTextAsset(string path) {
		string resource = "Dialogs/" + Memory.GetString("language") + "/" + path;
		if(!assetCache.ContainsKey(resource)) {
			assetCache.Add(resource, Resources.Load(resource) as TextAsset);
		}
		return assetCache[resource];
	}
}
