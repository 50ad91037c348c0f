/*
 * A save and load panel that pages through save slots by the Memory float "page". Run resets the
 * page and calls Create. Create rebuilds the slot view from Memory's save list (name, date,
 * chapter and a preview of the saved set) and the bottom options: Load, Save and Delete for a used
 * slot, Save alone for an empty one. Save and delete go through a YES/NO warning and the keyboard,
 * and their callbacks save or delete, then call Create and re-push topMenu. The static Load
 * coroutine restores a save into Memory and loads its set. It stops with an error pop-up when a
 * beta or demo build exceeds its chapter cap.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LoadMenu : Panel {
	public TextMenu topMenu;
	public TextMenu bottomMenu;
	
	[Serializable]
	public class SlotDisplay {
		public RagePixelText nameLabel;
		public RagePixelText chapterLabel;
		public RagePixelText dateLabel;
		public GameObject setDisplay;
	}
	
	public int menuPage = 0;
	/// <summary>
	/// Page that the last Create showed; UpdateVariables compares it with Memory to detect a page
	/// change.
	/// </summary>
	public int lastPage = 0;
	public RagePixelSprite loadingSprite;
	public GameObject markerRoot;
	public KeyboardMenu keyboard;
	public GameObject standard;
	public GameObject warning;
	public GameObject overwrite;
	public GameObject delete;
	public TextMenu warningMenu;
	public SlotDisplay slotDisplay;
	
	public string loadMenu = string.Empty;
	public Vector3 displayOffset = Vector3.zero;
	/// <summary>
	/// Number of pages offered by the top control, which spans 0 to page - 1.
	/// </summary>
	public int page = 8;
	
	/// <summary>
	/// Loaded from Resources once and shared by all instances and the static Load.
	/// </summary>
	private static GameObject loadingErrorPopup;
	
	/// <summary>
	/// Static so the static Load can place the error pop-up relative to the panel.
	/// </summary>
	public static Vector3 lastPosition;
	
	/// <summary>
	/// Static handle to loadingSprite so Load can hide it when it shows an error.
	/// </summary>
	private static GameObject currLoadingObject = null;
	
	public override void Run() {
		lastPosition = transform.position;
		Memory.SetFloat("page", 0f);

		if(loadingErrorPopup == null) {
			loadingErrorPopup = Resources.Load("Menus/LoadError") as GameObject;
		}
		
		currLoadingObject = loadingSprite.gameObject;
		Create();
		
		base.Run();
	}
	
	void Create() {
		standard.SetActive(true);
		loadingSprite.gameObject.SetActive(false);
		
		// Removes the previous set preview before a new one may be built.
		foreach (Transform t in slotDisplay.setDisplay.transform) {
			Destroy(t.gameObject);
		}
		
		Memory.UpdateSaveLength();

		// Both controls are bound to the Memory variable "page"; with page = 8 the range is "0,7".
		// The slider's segments stay at 8 whatever page is.
		topMenu.SetMenuText("      Choose  Slot <leftRight variable=page range=0," + (page - 1) + " rounding=1 increment=1 updateTarget=" + gameObject.name + "><slider checkMemory noInvisible increment=1 min=0 segments=8 string=\"„ \" selected=\"Œ \" variable=page updateTarget=" + gameObject.name + " padding=2 radio closeColor=250,147,253 openColor=255,255,255>", null);
			
		string text = string.Empty;
		int memPage = (int) Memory.GetFloat("page");
		
		lastPage = memPage;
		
		// Pages beyond the number of existing saves are treated as empty slots.
		if(memPage < Memory.SaveFiles().Length) {			
			string saveFile = Memory.SaveFiles()[memPage];
			
			text += "Load<loadSave fileName=\"" + saveFile + "\"><deselect>\n";
			text += "Save<save><deselect>\n";
			text += "Delete<delete><deselect>\n";
			
			Memory.SaveDisplayInfo sdi = null;
			
			if(Memory.saveInfo.ContainsKey(saveFile)) {
				sdi = Memory.saveInfo[saveFile];
			}
			
			slotDisplay.nameLabel.SetText(saveFile);
			
			if(sdi != null) {
				// Only the minute is zero-padded, so minute 5 prints "05" while hour 9 prints "9".
				string date = sdi.date.Month.ToString() + "." + sdi.date.Day.ToString() + "." + (sdi.date.Year % 100).ToString() + " | " + sdi.date.Hour + ":" + (sdi.date.Minute < 10 ? "0" + sdi.date.Minute.ToString() : sdi.date.Minute.ToString());
				
				// Extents times two is the label width. Moving right by the old width, setting the
				// text, then moving left by the new width keeps the right edge in place.
				slotDisplay.dateLabel.transform.localPosition += slotDisplay.dateLabel.GetComponent<Renderer>().bounds.extents.x * Vector3.right * 2;
				slotDisplay.dateLabel.SetText(date);
				slotDisplay.dateLabel.transform.localPosition += slotDisplay.dateLabel.GetComponent<Renderer>().bounds.extents.x * Vector3.left * 2;
				
				int chapter = 0;
				// A chapter that fails to parse leaves chapter at 0.
				int.TryParse(sdi.chapter, out chapter);
				slotDisplay.chapterLabel.SetText(Utils.ActNameFromInt(chapter));
				
				if(slotDisplay.setDisplay != null) {
					// The set preview comes from the MapMarker child named after the saved set; a
					// missing marker or component skips it.
					Transform marker = markerRoot.transform.FindChild(sdi.set);

					if(marker != null) {				
						MapMarker mm = marker.gameObject.GetComponent<MapMarker>();
						
						if(mm != null) {
							GameObject go = Instantiate(mm.set);
							
							go.transform.parent = slotDisplay.setDisplay.transform;
							go.transform.localPosition = displayOffset + mm.displayOffset - (Vector3.forward * 40);
							
							slotDisplay.setDisplay.GetComponent<ClippingWidget>().ApplyClipping();
							// $chapter is set to the saved chapter only while BuildSetLists runs,
							// then put back.
							string temp = Memory.GetString("$chapter");
							Memory.SetString("$chapter", sdi.chapter, false);
							
							SceneManager.Instance.BuildSetLists(go, true, sdi.activeObjects);
							Memory.SetString("$chapter", temp, false);
						}
					}
				}
			}
			else {
				// Saves with no display info are labelled "Legacy" and get no chapter text.
				slotDisplay.dateLabel.transform.localPosition += slotDisplay.dateLabel.GetComponent<Renderer>().bounds.extents.x * Vector3.right * 2;
				slotDisplay.dateLabel.SetText("Legacy");
				slotDisplay.dateLabel.transform.localPosition += slotDisplay.dateLabel.GetComponent<Renderer>().bounds.extents.x * Vector3.left * 2;
				
				slotDisplay.chapterLabel.SetText(string.Empty);
			}
		}
		else {
			loadingSprite.gameObject.SetActive(true);
			slotDisplay.chapterLabel.SetText("Slot Empty");
			
			slotDisplay.dateLabel.transform.localPosition += slotDisplay.dateLabel.GetComponent<Renderer>().bounds.extents.x * Vector3.right * 2;
			slotDisplay.dateLabel.SetText(string.Empty);
			
			slotDisplay.nameLabel.SetText(string.Empty);
			
			text += "Save<save><deselect>\n";
		}
		
		bottomMenu.noDelay = true;
		bottomMenu.SetMenuText(text, null);
		
		bottomMenu.OnSelection = selection => {
			// Exiting is blocked while a choice is handled; Create turns it back on through the
			// delayed CanExit.
			canExit = false;
			
			// The page is read again at selection time rather than taken from Create.
			int selMemPage = (int) Memory.GetFloat("page");
			string saveFile = string.Empty;
			
			if(Memory.SaveFiles().Length > selMemPage) {
				saveFile = Memory.SaveFiles()[selMemPage];
			}

			// For Load, the preview is cleared, input is blocked and the loading sprite is shown.
			if(selection.Contains("<loadSave") && loadingSprite != null) {
				foreach(Transform t in slotDisplay.setDisplay.transform) {
					Destroy(t.gameObject);
				}
		
				InputManager.SetInputBlocked(true);
				loadingSprite.gameObject.SetActive(true);
			}
			
			if(selection.Contains("<save>")) {
				string entry = string.Empty;
				string prompt = "<color=255,255,128>" + LanguageManager.ReplaceKey("@SAVE_GAME_AS@") + ":</color>\n";
				
				standard.SetActive(false);

				// An occupied slot asks for overwrite confirmation first; an empty slot goes
				// straight to the keyboard.
				if(saveFile != string.Empty) {
					entry = saveFile;

					RunSaveWarning(prompt, entry);
				}
				else {
					RunSaveKeyboard(prompt, entry);
				}
			}
			else if(selection.Contains("<delete>")) {
				standard.SetActive(false);
				RunDeleteWarning(saveFile);
			}
		};
		
		InputManager.SetInputBlocked(false);
		// canExit becomes true again 0.1 s after each rebuild.
		Invoke("CanExit", 0.1f);
	}
	
	void CanExit() {
		canExit = true;
	}
	
	void RunSaveKeyboard(string prompt, string entry) {
		keyboard.prompt = prompt;
		keyboard.showNumbers = true;
		keyboard.maxLength = 16;
		keyboard.canCancel = true;
		
		keyboard.Create(entry, 10, false);
		
		if(!keyboard.useKeyboard) { // This is necessary to stop the infinite wait due to stuff being SILLY
			loadingSprite.gameObject.SetActive(false);
		}
		
		// A blank name just rebuilds the panel. Otherwise the old entry is deleted, the page is
		// reset, and '!' is appended until the name is unused or 17 characters long. If "Slot"
		// exists, "Slot!" is tried next, and at 17 characters the loop stops even if the name is
		// still taken.
		keyboard.onComplete = saveFile => {
			if(saveFile.Trim() != string.Empty) {
				Memory.Delete(entry);
				
				saveFile = saveFile.Trim();
				Memory.SetFloat("page", 0f);
				
				while(Memory.HasSave(saveFile) && saveFile.Length < 17) {
					saveFile += '!';
				}
				
				StartCoroutine(SaveGameRoutine(saveFile));
			}
			else {
				Create();
			}
			
			MenuManager.PushMenuNextFrame(topMenu);
		};
	}
	
	void RunDeleteWarning(string file) {
		MenuManager.PopMenu(); // can't directly pop to other panels
	
		warning.SetActive(true);
		delete.SetActive(true);
		overwrite.SetActive(false);
		
		warningMenu.UpdateCreationTime();
		warningMenu.SetMenuText("YES\nNO", null);
		
		warningMenu.OnSelection = selection => {
			// The callback is cleared at once so one warning answer is handled only once.
			warningMenu.ClearSelection();
			warningMenu.OnSelection = null;
			
			warning.SetActive(false);
			warningMenu.Enabled = false;
			
			if(selection.Contains("YES")) {
				Memory.Delete(file);
			}
			
			Create();
			MenuManager.PushMenuNextFrame(topMenu);
		};
		
		MenuManager.PushMenuNextFrame(warningMenu);
	}
	
	void RunSaveWarning(string prompt, string entry) {
		MenuManager.PopMenu(); // can't directly pop to other panels
	
		warning.SetActive(true);
		delete.SetActive(false);
		overwrite.SetActive(true);
		
		warningMenu.UpdateCreationTime();
		warningMenu.SetMenuText("YES\nNO", null);
		
		warningMenu.OnSelection = selection => {
			warningMenu.ClearSelection();
			warningMenu.OnSelection = null;
			warningMenu.Enabled = false;
			
			warning.SetActive(false);
			
			if(selection.Contains("YES")) {
				RunSaveKeyboard(prompt, entry);
			}
			else {
				Create();
				MenuManager.PushMenuNextFrame(topMenu);
			}
		};
		
		MenuManager.PushMenuNextFrame(warningMenu);
	}
	
	/// <summary>
	/// A page change plays a sound and rebuilds the panel. Otherwise, on page 0, a synthetic LEFT
	/// event is passed to menu.CheckMenuLinks.
	/// </summary>
	void UpdateVariables() {
		int memPage = (int) Memory.GetFloat("page");
		
		if(memPage != lastPage) {
			AudioManager.Instance.PlaySound("switch", 0.8f, false, 0f, 0f, false, 0f, 0f, string.Empty, 0f, -1f, false);
			Create();
		}
		else if(memPage == 0) {
			menu.CheckMenuLinks(new InputEvent((int)InputFlag.LEFT));
		}
	}
	
	/// <summary>
	/// Blocks input, waits half a second and pauses the scene. With a file, the configuration is
	/// saved before Memory.Load and restored after it, so settings survive the load. Without a
	/// file, Memory.Restore runs only when ShouldRestore is true.
	/// </summary>
	public static IEnumerator Load(string saveFile = null) {
		InputManager.SetInputBlocked(true);
		
		yield return new WaitForSeconds(0.5f);
		
		SceneManager.Instance.Paused = true;
		
		if(saveFile != null) {
			Memory.SaveConfiguration();
			
			Memory.Load(saveFile);

			Memory.RestoreConfiguration();
		}
		else if(Memory.ShouldRestore) {
			Memory.Restore();
		}
		
		// Ironman
		Memory.SetString("$achPersist_ironman_failed", "true", false);
		
		Memory.SetString("$beta", SceneManager.Instance.isBeta ? "true" : "false", false);
		Memory.SetString("$demo", SceneManager.Instance.isDemo ? "true" : "false", false);
		
		// int.TryParse sets actInt to 0 on failure, overwriting -1. When the chapter exceeds the
		// cap, input is unblocked, the loading sprite hidden, the error pop-up placed at (46, 69,
		// -10) from lastPosition and $completed_demo set, and the coroutine ends without loading a
		// set.
		if(SceneManager.Instance.isBeta || SceneManager.Instance.isDemo) {
			string act = Memory.GetString("$chapter");
			int actInt = -1;
			int.TryParse(act, out actInt);
			
			if((SceneManager.Instance.isBeta && actInt > SceneManager.Instance.maxBetaChapter) || (SceneManager.Instance.isDemo && actInt > SceneManager.Instance.maxDemoChapter)) {
				InputManager.SetInputBlocked(false);
				
				if(currLoadingObject != null) {
					currLoadingObject.SetActive(false);
				}
				
				GameObject error = Instantiate(loadingErrorPopup);
				
				error.transform.position = lastPosition + new Vector3(46f, 69f, -10f);
				error.transform.localPosition = Utils.SnapToInt(error.transform.localPosition);
				
				Memory.SetString("$completed_demo", "true", false);
				
				yield break;
			}
		}
			
		string currDialog = Memory.GetString("currDialog");
		// Normalises the stored dialog path: strips "Dialogs/" and maps "default" to "shared".
		if(currDialog.StartsWith("Dialogs/")) {
			currDialog = currDialog.Replace("Dialogs/", string.Empty);
		}
		if(currDialog == "default") {
			currDialog = "shared";
		}
		
		string currNode = Memory.GetString("currNode");
		
		string currProfile = Memory.GetString("currProfile");
		
		string currMusic = Memory.GetString("currMusic");
		string currMenu = Memory.GetString("currTextMenu");
		
		float currMusicVolume = Memory.GetFloat("currMusicVolume");
		
		bool scrollSet = Memory.GetBool("scrollSet");
		
		float currX = 0f;
		float currY = 0f;
		
		// Re-runs the default options after a version bump or language change. Each MoveNext step
		// takes one frame, whatever the inner routine yields.
		if(Memory.GetInt("version") < SceneManager.Instance.versionValue || Memory.GetBool("changedLanguage")) {
			Memory.SetBool("changedLanguage", false);
			
			IEnumerator updateVersion = SceneManager.Instance.LoadDefaultOptions(act: -1, update: true);
			while(updateVersion.MoveNext()) {
				yield return new WaitForEndOfFrame();
			}
		}

		IEnumerator updateDate = SceneManager.Instance.LoadDate();
		while(updateDate.MoveNext()) {
			yield return new WaitForEndOfFrame();
		}

		// The saved scroll position is used only when scrollSet is true; otherwise the set loads
		// at 0, 0.
		if(scrollSet) {
			currX = Memory.GetFloat("currX");
			currY = Memory.GetFloat("currY");
		}
		
		// Input stays blocked until the set finishes loading. The extra setup markup restarts the
		// saved music at the saved volume, followed by the saved profile and text-menu strings.
		SceneManager.Instance.LoadSet(
			Memory.GetString("currentSet"),
			fromTitleCard: false,
			clearLocals: false,
			onTransition: () => { },
			onComplete: () => { InputManager.SetInputBlocked(false); },
			x: currX,
			y: currY,
			setupPath: currDialog.Replace("Dialogs/", string.Empty),
			setupNode: currNode,
			additionalSetup: "<playMusic name=\"" + currMusic + "\" volume=" + currMusicVolume + " force>" + currProfile + currMenu,
			blockMusic: true
		);
	}
	
	/// <summary>
	/// bottomMenu inherits every link of topMenu, then the two are joined vertically.
	/// </summary>
	public override void Trigger() {
		foreach(Menu.MenuLink link in topMenu.Linkages) {
			bottomMenu.LinkMenu(link.menu, link.inputDirection);
		}
		
		bottomMenu.LinkMenu(topMenu, InputFlag.UP);
		topMenu.LinkMenu(bottomMenu, InputFlag.DOWN);
	}
	
	/// <summary>
	/// Waits half a second, shows the loading sprite, steps Memory.Save one frame at a time, then
	/// rebuilds the panel to show the new slot.
	/// </summary>
	IEnumerator SaveGameRoutine(string saveFile) {
		yield return new WaitForSeconds(0.5f);
		
		if(loadingSprite != null) {
			loadingSprite.gameObject.SetActive(true);
		}

		IEnumerator memSaveRoutine = Memory.Save(saveFile);
		
		while(memSaveRoutine.MoveNext()) {
			yield return new WaitForEndOfFrame();
		}
		
		Create();
	}
}
