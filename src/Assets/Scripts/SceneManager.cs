/*
 * Runs the game's scene flow with coroutines that fade a camera overlay to black, destroy
 * everything under the camera's first child, instantiate prefabs from Resources under it, index
 * the new hierarchy, then fade back in. Sets, title cards, cutscenes, the map, the main menu and
 * the pause menu all follow this fade, clear, load, index, fade order, and input stays blocked
 * through InputManager until each one finishes. LoadObjectToSceneRoot leaves its result in
 * loadedGo, so callers read that field right after yielding to it. The name, action and sprite
 * lookups built from the loaded objects are passed to AnimationManager and AudioManager. Progress
 * and settings go through string, float and bool keys in Memory, and Init must run before anything
 * touches rootObject or the lookups.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;

public class SceneManager: Manager {
	/// <summary>
	/// Length in seconds of ordinary fades; set loads that come from a title card use
	/// TITLE_CARD_FADE_TIME instead.
	/// </summary>
	private const float TRANSITION_FADE_TIME = 0.5f;
	private const float TITLE_CARD_FADE_TIME = 1.0f;

	public const int TRANSITION_STEPS_PER_SECOND = 0;

	/// <summary>
	/// Backing field for Instance, filled through the Manager base class's GetInstance.
	/// </summary>
	private static SceneManager instance;

	public GameObject rootObject;
	/// <summary>
	/// Instance of the current set prefab; scrolling moves it and GetActiveObjectString walks it.
	/// It stays null until a set has loaded.
	/// </summary>
	private GameObject setRoot;

	public GUIObjects guiObjects;

	/// <summary>
	/// Overlay sprite whose tint alpha FadeOverlay animates; Init finds it under OverlayRoot on the
	/// main camera.
	/// </summary>
	private RagePixelSprite transitionOverlay;

	private TextMenu mainMenu;
	private TextMenu dialogMenu;
	/// <summary>
	/// Object most recently created by LoadObjectToSceneRoot. Callers must read it straight after
	/// the yield, before another load replaces it.
	/// </summary>
	private GameObject loadedGo;

	public ProfileBox profileBox;
	public Sidebar sidebar;
	public SetMenu setMenu;
	public InventoryMenu inventoryMenu;
	public KeyboardMenu keyboard;
	public InventoryPopup inventoryPopup;

	public bool Paused = false;

	/// <summary>
	/// Cached comma-separated names of the active set objects, also stored in Memory under
	/// LAST_ACTIVE_OBJECT_STRING.
	/// </summary>
	public string lastActiveObjectString = string.Empty;

	public ScreenShaker screenShaker;

	/// <summary>
	/// Set by AdvanceAct and cleared at the end of AdvanceActRoutine; LoadTitleCardThenSetRoutine
	/// waits for it so the card is picked from the updated $chapter.
	/// </summary>
	public bool advancingAct = false;
	
	public bool flipGUI = false;

	public bool isDemo = false;
	public bool isBeta = false;
	public string versionString = string.Empty;
	public int versionValue = 0;

	public MazeGenerator mg = null;
	public MapMazeWidget mazeMap = null;
	public GlyphWidget gw = null;

	public int maxDemoChapter;
	public int maxBetaChapter;
	
	/// <summary>
	/// True while LoadTitleCardThenSetRoutine runs; the pause, focus and quit handlers skip
	/// Memory.Flush during that time.
	/// </summary>
	public bool playingTransition = false;
	
	public bool inOptions = false;
	
	private PanelMenu pauseMenu = null;
	/// <summary>
	/// Records whether the doors were already set to close when the pause began, so UnPauseRoutine
	/// leaves them shut instead of opening them.
	/// </summary>
	private bool doorsClosedOnPause = false;
	
	/// <summary>
	/// Maps a GameObject name to every indexed object with that name; objects that share a name
	/// share one list.
	/// </summary>
	private Dictionary<string, List<GameObject>> objectList;
	private List<RagePixelSprite> spriteList;
	/// <summary>
	/// Maps each SetTag action key to the active objects tagged with it; "ALL_ACTIONS" collects
	/// tags with at least one interactive action.
	/// </summary>
	private Dictionary<string, List<GameObject>> actionLists;

	/// <summary>
	/// True while the skip prompt is up; quitCutsceneTimer counts down from 3 seconds during that
	/// time and is reset afterwards.
	/// </summary>
	private bool quitCutscene = false;
	private float quitCutsceneTimer = 3.0f;

	private bool scrolling = false;
	/// <summary>
	/// Pending animated scrolls; a single ScrollSceneRoutine drains them in order.
	/// </summary>
	private Queue<scrollObject> scrollQueue = new Queue<scrollObject>();
	
	private bool playingCutscene = false;
	/// <summary>
	/// Set by a second skip input; RunCutscene sees it, ends its wait and clears it again.
	/// </summary>
	private bool killCutscene = false;

	/// <summary>
	/// Frame number of the last GameplayMenuActive call, so only the first call in a frame can
	/// return true.
	/// </summary>
	private int lastFrameRequestPause = -1;

	public SetTag[] Arrows{
		get {
			// Returns an empty array instead of null when no GUI is loaded, so callers can iterate
			// without a check.
			return guiObjects == null ? new SetTag[0] : guiObjects.arrows;
		}
		private set {}
	}

	void OnApplicationPause(bool pauseStatus){
		// Re-read on every pause event because the option can change at runtime; a stored 0 means
		// off.
		Application.runInBackground = Memory.GetFloat("runInBackground") == 0 ? false : true;
		// Refreshes LAST_ACTIVE_OBJECT_STRING first, so the flush below includes the set's current
		// visible objects.
		GetActiveObjectString();
		if(!playingCutscene && !playingTransition){
			Memory.Flush(false, false);
		}
		if(!Application.runInBackground){
			// Game time is frozen only when the app does not run in the background; resuming sets
			// it back to 1.
			Time.timeScale = pauseStatus ? 0 : 1;
		}
	}
	
	void OnApplicationFocus(bool focusStatus){
		Application.runInBackground = Memory.GetFloat("runInBackground") == 0 ? false : true;
		GetActiveObjectString();
		if(!playingCutscene && !playingTransition){
			Memory.Flush(false, false);
		}
		if(!Application.runInBackground){
			// Reverse mapping of OnApplicationPause: losing focus (false) gives a time scale of 0.
			Time.timeScale = focusStatus ? 1 : 0;
		}
	}
	
	void OnApplicationQuit(){
		if(!playingCutscene && !playingTransition){
			// Memory.Restore runs first when Memory asks for it, and only then is the final flush
			// done with true as its first argument.
			if(Memory.ShouldRestore){
				Memory.Restore();
			}
			GetActiveObjectString();
			Memory.Flush(true, false);
		}
	}

	/// <summary>
	/// Outside the options screen this only records Screen.fullScreen into "windowed" (1 when full
	/// screen). Inside it, a stored value that differs from the real state means the option was
	/// toggled, so it is applied. Nonzero selects the last entry of Screen.resolutions in full
	/// screen, and zero selects the middle entry in a window. For example, with 5 resolutions that
	/// is index 4 or index 2.
	/// </summary>
	void Update() {
		if(!inOptions){
			Memory.SetFloat("windowed", Screen.fullScreen ? 1 : 0);
		}
		else if((Memory.GetFloat("windowed") != 0) != Screen.fullScreen){
			if((Memory.GetFloat("windowed") != 0)){
				Screen.SetResolution(Screen.resolutions[Screen.resolutions.Length - 1].width,Screen.resolutions[Screen.resolutions.Length - 1].height,true);
			}
			else{
				Screen.SetResolution(Screen.resolutions[Screen.resolutions.Length / 2].width, Screen.resolutions[Screen.resolutions.Length / 2].height, false);
			}
		}
	}

	public static SceneManager Instance {
		get {
			return GetInstance<SceneManager>(ref instance);
		}
		private set {}
	}

	public List<GameObject> GetObject(string name) {
		// Returns null for an unknown name, while GetObjectsForAction returns an empty list.
		if(objectList.ContainsKey(name))
			return objectList[name];
		return null;
	}

	public void SendInput(InputEvent inputEvent){
		// Works only during a cutscene. The first skip input shows the prompt. Another one while
		// the prompt is up kills the cutscene once the timer is under 2.8, that is, at least about
		// 0.2 seconds after the prompt appeared.
		if(playingCutscene){
			if((inputEvent.HasFlag(InputFlag.BACK)
				|| inputEvent.HasFlag(InputFlag.PAUSE))
				|| inputEvent.HasFlag(InputFlag.TAP)
				|| inputEvent.HasFlag(InputFlag.SELECT)){
				if(!quitCutscene){
					StartCoroutine(QuitCutscene());
				}
				else if(quitCutsceneTimer < 2.8f){
					killCutscene = true;
				}
			}
		}
	}
	
	IEnumerator QuitCutscene(){
		quitCutscene = true;
		if(objectList.ContainsKey("quitCutscene")){
			SetObjectActive("quitCutscene", true);
		}
		
		// Stops after 3 seconds of frames or as soon as a kill is requested.
		while(quitCutsceneTimer > 0.0f && !killCutscene){
			quitCutsceneTimer -= Time.deltaTime;
			yield return new WaitForEndOfFrame();
		}
		
		// Reset for the next prompt. On a kill the prompt object is left alone, because the scene
		// is cleared anyway.
		quitCutsceneTimer = 3.0f;
		quitCutscene = false;
		if(!killCutscene){
			if(objectList.ContainsKey("quitCutscene")){
				SetObjectActive("quitCutscene", false);
			}
		}
	}

	/// <summary>
	/// Adds the ScreenShaker on first use. Setup is called every time because rootObject and
	/// setRoot change with each set.
	/// </summary>
	public ScreenShaker GetSceenShaker() {
		if(screenShaker == null) {
			screenShaker = gameObject.AddComponent<ScreenShaker>();
		}
		screenShaker.Setup(rootObject, setRoot);
		return screenShaker;
	}
	
	/// <summary>
	/// Ignored once a pause menu exists.
	/// </summary>
	public void PauseGame() {
		if(pauseMenu == null){
			StartCoroutine(PauseRoutine());
		}
	}

	/// <summary>
	/// With no set loaded it returns the cached string and writes nothing to Memory.
	/// </summary>
	public string GetActiveObjectString(){
		if(setRoot != null){
			lastActiveObjectString = RecurseGetActiveObjectString(setRoot, true);
		}
		else{
			return lastActiveObjectString;
		}
		Memory.SetString("LAST_ACTIVE_OBJECT_STRING", lastActiveObjectString);
		return lastActiveObjectString;
	}

	/// <summary>
	/// Pre-order walk that writes an active object's name, then the comma-prefixed names of its
	/// active descendants; an inactive object hides its whole subtree. For example, active Root
	/// with active child A (which has active child C) and inactive child B gives "Root,A,C".
	/// </summary>
	public string RecurseGetActiveObjectString(GameObject obj, bool first = false){
		string retVal = string.Empty;
		if(obj.activeInHierarchy){
			if(first){
				retVal = obj.name;
			}
			else{
				retVal = "," + obj.name;
			}
			foreach(Transform tr in obj.transform){
				retVal += RecurseGetActiveObjectString(tr.gameObject);
			}
		}
		return retVal;
	}
	
	public void SplashIntro() {
		StartCoroutine(SplashIntroRoutine());
	}
	
	IEnumerator SplashIntroRoutine() {
		// Configuration is saved before the sfx volume is forced to 1 for the logo sound, and
		// restored after the logo finishes.
		Memory.SaveConfiguration();
		AudioManager.Instance.sfxVolume = 1;
		yield return StartCoroutine(LoadObjectToSceneRoot("brivebex"));
		AudioManager.Instance.PlaySound("BrivebexLogoNoise", 1, false, 0, 0, false, 0, 0, string.Empty, 0);
		
		yield return new WaitForSeconds(0.1f);
		
		// loadedGo here is the splash prefab loaded just above.
		RagePixelSprite logo = loadedGo.GetComponent<RagePixelSprite>();
		logo.PlayNamedAnimation("start");
		
		logo.gameObject.transform.position += new Vector3(133.05f, 33.95f, 0);
		
		while(logo.isPlaying()) {
			yield return new WaitForEndOfFrame();
		}
		
		yield return new WaitForSeconds(2.0f);
		
		Memory.RestoreConfiguration();
		
		// Goes to StartMenu without the theme and with input still blocked (unblock false).
		FadeToMainMenu("StartMenu", false, false, true);
	}
	
	/// <summary>
	/// Blocks input, closes the doors unless they were already closing, loads the pause menu, opens
	/// the doors, runs the menu, and unblocks input only once the menu reports ran.
	/// </summary>
	IEnumerator PauseRoutine() {
		Paused = true;
		InputManager.SetInputBlocked(true);
		
		yield return new WaitForEndOfFrame();
		
		if(guiObjects != null) {
			doorsClosedOnPause = guiObjects.doors.shouldClose;
			if(!doorsClosedOnPause){
				guiObjects.doors.Close();
				
				yield return new WaitForEndOfFrame();

				while(guiObjects.doors.Moving) {
					yield return new WaitForEndOfFrame();
				}
				
				yield return new WaitForSeconds( 0.5f );
			}
		}
		
		yield return StartCoroutine(LoadObjectToSceneRoot("Menus/PauseMenu"));
		pauseMenu = loadedGo.GetComponent<PanelMenu>();
		
		if(guiObjects != null) {
			// Shifted by the GUI offset, the same way sets are placed.
			pauseMenu.transform.localPosition += new Vector3(guiObjects.offset.x, guiObjects.offset.y);
			
			guiObjects.doors.Open();
			
			yield return new WaitForEndOfFrame();

			while(guiObjects.doors.Moving) {
				yield return new WaitForEndOfFrame();
			}
		}
		
		pauseMenu.Run();
		
		while(!pauseMenu.ran) {
			yield return new WaitForEndOfFrame();
		}
		
		InputManager.SetInputBlocked(false);

	}
	
	/// <summary>
	/// When no menu has been created, this only clears the flag.
	/// </summary>
	public void UnpauseGame() {
		if(pauseMenu != null){
			StartCoroutine(UnPauseRoutine());
		}
		else{
			Paused = false;
		}
	}

	private IEnumerator UnPauseRoutine() {
		InputManager.SetInputBlocked(true);
		
		yield return new WaitForEndOfFrame();
		
		if(guiObjects != null) {
			guiObjects.doors.Close();
			
			yield return new WaitForEndOfFrame();

			while(guiObjects.doors.Moving) {
				yield return new WaitForEndOfFrame();
			}
		}
		
		// The menu is removed only after the doors have closed over it.
		MenuManager.PopMenuIf(pauseMenu);
		if(pauseMenu != null)
			Destroy(pauseMenu.gameObject);
		
		// Reopens the doors only if they were open before the pause, which restores the earlier
		// state.
		if(guiObjects != null && !doorsClosedOnPause) {
			yield return new WaitForSeconds(0.5f);
			
			guiObjects.doors.Open();
			
			yield return new WaitForEndOfFrame();

			while(guiObjects.doors.Moving) {
				yield return new WaitForEndOfFrame();
			}
		}
		
		InputManager.SetInputBlocked(false);
		Paused = false;
	}

	protected override void Init() {
		// Every loaded prefab is parented under this first child of the main camera, and
		// ClearSceneRootObjects empties it.
		rootObject =  Camera.main.transform.GetChild(0).gameObject;
		actionLists = new Dictionary<string, List<GameObject>>();
		objectList = new Dictionary<string, List<GameObject>>();
		spriteList = new List<RagePixelSprite>();

		transitionOverlay = Camera.main.transform.FindChild("OverlayRoot").FindChild("TransitionOverlay").GetComponent<RagePixelSprite>();
		
		// A stored 1 selects the right-hand GUI layout.
		flipGUI = Memory.GetFloat("flipGUI") == 1;
	}

	public void FadeToSplashIntro(){
		StartCoroutine(FadeToSplashIntroRoutine());
	}

	public IEnumerator FadeToSplashIntroRoutine(){
		// Audio coroutines and music stop before the fade, so nothing keeps playing into the
		// splash.
		AudioManager.Instance.StopAllCoroutines();
		AudioManager.Instance.stopMusic();
		InputManager.SetInputBlocked(true);
		
		yield return StartCoroutine(FadeOverlay(TRANSITION_FADE_TIME));

		AudioManager.Instance.Clear();
		ClearSceneRootObjects();

		// Fades back in over an empty root; SplashIntro then loads the logo.
		yield return StartCoroutine(FadeOverlay(TRANSITION_FADE_TIME, true));

		SplashIntro();
	}
	
	public void FadeToMainMenu(string menu = "MainMenu", bool playTheme = true, bool unblock = true, bool clear = true) {
		StartCoroutine(FadeToMainMenuRoutine(menu, playTheme, unblock, clear));
	}

	/// <summary>
	/// When clear is true the root is emptied here and again inside LoadMainMenuRoutine.
	/// </summary>
	public IEnumerator FadeToMainMenuRoutine(string menu = "MainMenu", bool playTheme = true, bool unblock = true, bool clear = true) {
		InputManager.SetInputBlocked(true);
		yield return StartCoroutine(FadeOverlay(TRANSITION_FADE_TIME));

		if(clear){
			ClearSceneRootObjects();
		}
		yield return StartCoroutine(LoadMainMenuRoutine(menu, playTheme, clear));
		
		yield return new WaitForSeconds(0.2f);
		yield return StartCoroutine(FadeOverlay(TRANSITION_FADE_TIME, true));
		
		// Drops the previous set's active region so the menu scene has none.
		if(setMenu != null){
			setMenu.activeRegion = null;
		}
		
		// With unblock false the caller must unblock input later, as the splash path does.
		if(unblock){
			InputManager.SetInputBlocked(false);
		}
		
		Paused = false;
	}

	public void LoadMainMenu(string menu = "MainMenu", bool playTheme = true, bool clear = true){
		StartCoroutine(LoadMainMenuRoutine(menu, playTheme, clear));
	}

	public void SaveGame(string saveFile){
		StartCoroutine(SaveGameRoutine(saveFile));
	}

	/// <summary>
	/// Waits half a second, then steps the Memory.Save enumerator by hand, one MoveNext per frame.
	/// Whatever Save yields is not passed to Unity, so any wait it yields lasts just one frame
	/// here.
	/// </summary>
	IEnumerator SaveGameRoutine(string saveFile){
		yield return new WaitForSeconds(0.5f);
		var memSaveRoutine = Memory.Save(saveFile);
		while(memSaveRoutine.MoveNext()){
			yield return new WaitForEndOfFrame();
		}
	}
	public IEnumerator LoadMainMenuRoutine(string menu = "MainMenu", bool playTheme = true, bool clear = true) {
		// Memory is flushed before the scene is torn down.
		Memory.Flush(false, false);
		if(clear){
			ClearSceneRootObjects();
		}
		AudioManager.Instance.Clear();

		// Music and pause blocks left over from gameplay are lifted on the menus.
		Memory.SetString("$block_music", "false");
		Memory.SetString("$block_pause", "false");
		
		if(playTheme){
			AudioManager.Instance.playMusic("TitleScreen", 0.8f, 1.0f, false, false, true, true, false);
		}

		// A pending $block_unlock triggers Memory.Restore once, and the flag is cleared first.
		if(Memory.GetString("$block_unlock") == "true"){

			Memory.SetString("$block_unlock", "false");
			Memory.Restore();
		}

		yield return StartCoroutine(LoadObjectToSceneRoot("Menus/" + menu));
		// Demo overrides beta: isBeta is forced off, so $beta is stored as "false" too.
		if(isDemo){
			isBeta = false;
			Memory.SetString("$demo", "true");
		}
		else{
			Memory.SetString("$demo", "false");
		}

		if(isBeta){
			Memory.SetString("$beta", "true");
		}
		else{
			Memory.SetString("$beta", "false");
		}
		
		Memory.SetString("$use_warp", "false");
	}
	
	/// <summary>
	/// Input is blocked and the navigation scroll values are zeroed until the scroll is done;
	/// CheckScrollValues then lets setScrolling tags set them again. A non-instant request is
	/// queued, and a routine starts only if none is running. An instant one moves the set at once.
	/// </summary>
	public void ScrollScene(Vector2 scroll, bool instant = false, float time = 1.0f) {
		InputManager.SetInputBlocked(true);
		
		guiObjects.navigation.SetScrollValues(0, 0, 0, 0);
		
		if(!instant){
			scrollObject so = new scrollObject();
			so.scroll = scroll;
			so.time = time;
			scrollQueue.Enqueue(so);
			if (!scrolling) {
				StartCoroutine(ScrollSceneRoutine());
			}
		}
		else {
			setRoot.transform.position += new Vector3(scroll.x, scroll.y);
			InputManager.SetInputBlocked(false);
			SetScrollMemory();
			RefreshSetMenu();
			
			CheckScrollComplete();
			CheckScrollValues();
		}
	}

	/// <summary>
	/// Fires "scrollComplete" only on tagged objects that lie inside the set menu's active region.
	/// </summary>
	private void CheckScrollComplete(){
		List<GameObject> validList = GetObjectsForAction("scrollComplete");
		foreach(GameObject go in validList){
			if(setMenu.InActiveRegion(go)){
				go.GetComponent<SetTag>().Trigger("scrollComplete");
			}
		}
	}

	/// <summary>
	/// Stores the set's offset from the GUI origin unless scrollMemoryLocked is "true". For
	/// example, a localPosition of (-320, 0) with offset (0, 0) stores scrollSet true, currX -320
	/// and currY 0; back at the offset, scrollSet becomes false.
	/// </summary>
	private void SetScrollMemory(){
		if(Memory.GetString("scrollMemoryLocked") == "true"){
			return;
		}
		if(setRoot.transform.localPosition.x - guiObjects.offset.x != 0 || setRoot.transform.localPosition.y - guiObjects.offset.y != 0){
			Memory.SetBool("scrollSet", true);
			Memory.SetFloat("currX", setRoot.transform.localPosition.x - guiObjects.offset.x);
			Memory.SetFloat("currY", setRoot.transform.localPosition.y - guiObjects.offset.y);
		}
		else{
			Memory.SetBool("scrollSet", false);
		}
	}
	
	/// <summary>
	/// Each queued step lerps from the start position to start plus scroll over so.time. Positions
	/// are cut to whole units every frame, for example -50.5 becomes -50. The final assignment
	/// snaps to the exact target.
	/// </summary>
	private IEnumerator ScrollSceneRoutine(){
		scrolling = true;
		while (scrollQueue.Count > 0) {
			scrollObject so = scrollQueue.Dequeue();
			Vector3 currPos = setRoot.transform.localPosition;
			Vector3 newPos = currPos + new Vector3(so.scroll.x, so.scroll.y);
			float bucket = 0.0f;
			while (bucket < so.time) {
				// Clamping makes the last frame land exactly on so.time, so the lerp reaches 1 and
				// the loop ends.
				bucket = Mathf.Clamp(bucket + Time.deltaTime, 0.0f, so.time);
				Vector3 targetVector = Vector3.Lerp(currPos, newPos, bucket / so.time);
				targetVector = new Vector3((int)targetVector.x, (int)targetVector.y, (int)targetVector.z);
				setRoot.transform.localPosition = targetVector;
				yield return new WaitForEndOfFrame();
			}
			
			setRoot.transform.localPosition = newPos;
			SetScrollMemory();
			// After each step the lookups are rebuilt and the scroll-complete and scroll-value
			// tags run again.
			RefreshSetMenu(true);
			
			CheckScrollComplete();
			CheckScrollValues();
		}
		
		// Input is unblocked only after the whole queue has drained.
		InputManager.SetInputBlocked(false);
		scrolling = false;
	}
	
	/// <summary>
	/// Audio and animation references are cleared first. Unity destroys the children at the end of
	/// the frame, so they still exist for the rest of this one.
	/// </summary>
	protected void ClearSceneRootObjects() {
		AudioManager.Instance.Clear();
		AnimationManager.Instance.Clear();
		foreach(Transform tr in rootObject.transform){
			DestroyObject(tr.gameObject);
		}
	}
	
	public void LoadMap() {
		InputManager.SetInputBlocked(true);
		StartCoroutine(LoadMapRoutine());
	}

	public void LoadWarp() {
		StartCoroutine(LoadWarpRoutine());
	}
	
	public void LoadTitleCardThenSet(string set, string music = null, float musicVolume = 0) {
		StartCoroutine(LoadTitleCardThenSetRoutine(set, music, musicVolume));
	}

	/// <summary>
	/// Moves the overlay alpha from 0 to 1 (fade out) or from 1 to 0 (fade in) over transitionTime,
	/// then sets the end value exactly. For example, with a time of 0.5 and 0.25 elapsed, a fade
	/// out shows alpha 0.5. Without an overlay it finishes at once.
	/// </summary>
	private IEnumerator FadeOverlay(float transitionTime, bool fadeIn = false) {
		int numSteps = 0;
		if(transitionOverlay != null) {
			float bucket = 0;
			while(bucket < transitionTime) {
				float timeVal = (bucket / transitionTime);
				// When numSteps is positive, the progress is snapped down to a multiple of
				// 1/numSteps; for example, 4 steps turn 0.6 into 0.5.
				if(numSteps > 0){
					timeVal = (int)(timeVal * numSteps);
					timeVal = timeVal / numSteps;
				}
				if(fadeIn){
					timeVal = 1.0f - timeVal;
				}
				transitionOverlay.SetTintColor(new Color(0, 0, 0, timeVal));
				yield return new WaitForEndOfFrame();
				bucket += Time.deltaTime;
			}
			transitionOverlay.SetTintColor(new Color(0, 0, 0, fadeIn ? 0 : 1));
		}
	}
	
	/// <summary>
	/// Waits for any act advance, records the set change, fades out over 2 seconds, fades out the
	/// audio, clears the root and loads the title card. It then plays the card's clip (or
	/// "Transition Jingle"), starts the optional music and fades in. Finally it waits for the clip
	/// and the card to finish before starting the set load.
	/// </summary>
	private IEnumerator LoadTitleCardThenSetRoutine(string set, string music = null, float musicVolume = 0, string titleCard = null) {
		playingTransition = true;
		InputManager.SetInputBlocked(true);

		while(advancingAct)
			yield return new WaitForEndOfFrame();

		Memory.SetString("lastSet", Memory.GetString("currentSet"));
		Memory.SetString("currentSet", set);
		Memory.SetString("currProfile", string.Empty);
		Memory.SetString("currMusic", string.Empty);
		Memory.SetString("currNode", string.Empty);
		Memory.SetString("currDialog", string.Empty);
		// int.TryParse sets actInt to 0 when $chapter does not parse, so an empty chapter asks
		// ActNameFromInt for 0, not -1.
		if(titleCard == null){
			string act = Memory.GetString("$chapter");
			int actInt = -1;
			int.TryParse(act, out actInt);
			titleCard = Utils.ActNameFromInt(actInt);
		}
		
		yield return StartCoroutine(FadeOverlay(2.0f));

		AudioManager.Instance.FadeOutAllAudio(1.0f);
		AudioManager.Instance.playMusic(null, 1.0f, 1.0f, false, false, false, false, false);

		yield return new WaitForSeconds(1.5f);		

		ClearSceneRootObjects();

		yield return StartCoroutine(LoadObjectToSceneRoot("Title Cards/" + titleCard));
		GameObject card = loadedGo;
		TitleCard cardComponent = loadedGo.GetComponent<TitleCard>();
		// Indexing the card lets its SetTags and sounds find their objects.
		BuildSetLists(card);

		yield return new WaitForSeconds(2.2f);

		string clipName = "Transition Jingle";
		float clipDelay = 0;
		if(cardComponent != null && cardComponent.clip != null){
			clipName = cardComponent.clip.name;
			clipDelay = cardComponent.clipDelay;
		}

		// The returned id is polled below to wait for the clip to end.
		int loadClip = AudioManager.Instance.PlaySound(clipName, music == null ? 1 : 0, false, 0, clipDelay, false, 0, 0);
		if(music != null){
			AudioManager.Instance.playMusic(music, musicVolume, 1.0f, false, false, false, true, true);
		}
		
		yield return StartCoroutine(FadeOverlay(1.5f, true));

		if(setMenu != null){
			setMenu.activeRegion = null;
		}

		while(AudioManager.Instance.clipIsPlaying(loadClip))
			yield return 0;

		if(cardComponent != null){
			while(!cardComponent.Finished)
				yield return 0;
		}
		
		yield return new WaitForSeconds(2.0f);

		// LoadSetRoutine is started but not awaited, so playingTransition turns false while the
		// set is still loading. It uses the ordinary fade time because titleCardFade keeps its
		// default of false.
		StartCoroutine(LoadSetRoutine(set));
		playingTransition = false;
	}
	
	/// <summary>
	/// Without a chapter, the full default setup (act -1) loads before the map.
	/// </summary>
	public IEnumerator LoadWarpRoutine() {
		InputManager.SetInputBlocked(true);
		Memory.SetString("$use_warp", "true");
		Memory.SetString("currentSet", "SunsetApartment");

		if(Memory.GetString("$chapter") == string.Empty){
			yield return StartCoroutine(LoadDefaultOptions(-1, false));
		}
		yield return StartCoroutine(LoadMapRoutine());
		AudioManager.Instance.playMusic("TitleScreen", 0.8f, 1.0f, false, false, true, false, false);
	}
	
	/// <summary>
	/// Callers block input beforehand, and this routine unblocks it at the end.
	/// </summary>
	public IEnumerator LoadMapRoutine() {
		yield return StartCoroutine(FadeOverlay(TRANSITION_FADE_TIME));

		ClearSceneRootObjects();

		yield return StartCoroutine(LoadObjectToSceneRoot("OverworldMap"));
		GameObject map = loadedGo;
		BuildSetLists(map);
		// The map is built after indexing, so its objects are already in the lookups.
		map.GetComponent<MapMenu>().BuildMap(true);
		
		yield return StartCoroutine(FadeOverlay(TRANSITION_FADE_TIME, true));
		InputManager.SetInputBlocked(false);
	}

	public void SetHighlightColor(Color color){
		setMenu.highlightColor = color;
	}
	public void SetMenuText(string text){
		StartCoroutine(SetMenuTextNextFrame(text));
	}

	public void AddMenuItem(string text){
		// Appends the option on a new line after the existing ones, or uses it alone when the menu
		// is empty.
		Instance.StartCoroutine(SetMenuTextNextFrame(mainMenu.textOptions != string.Empty ? mainMenu.textOptions + "\n" + text : text));
	}

	/// <summary>
	/// Applied at the end of the frame, so a menu created this frame is set up before its text
	/// changes.
	/// </summary>
	private IEnumerator SetMenuTextNextFrame(string text){
		yield return new WaitForEndOfFrame();
		mainMenu.SetMenuText(text);
	}

	public void SetDefaultMenuText(){
		// The MAP line appears only when $show_rom is "true".
		SetMenuText(
			  (Memory.GetString("$show_rom") == "true" ? "@MAP@<playSound name=PhonePickup persist><sendMessage target=SceneManager message=LoadMap>\n" : string.Empty)
			+ "@ITEMS@<sendMessage target=SceneManager message=LoadInventory><deselect>\n"
			+ "@MENU@<pause>"
			);
		Memory.SetString("currTextMenu", string.Empty);
		// Resets the interaction verbs along with the default text.
		setMenu.interactions = new string[]{ "look", "item", "use", "talk" };
	}

	/// <summary>
	/// Synchronous preparation before the coroutine runs: clears the dialog text only when a GUI
	/// exists, clears the menus and, optionally, the scene locals, resets scrollSet and marks the
	/// game as started.
	/// </summary>
	public void LoadSet(string set, bool fromTitleCard = false, bool clearLocals = true, Action onTransition = null, Action onComplete = null, float x = 0.0f, float y = 0.0f, string setupPath = "", string setupNode = "", string additionalSetup = "", bool blockMusic = false) {
		if(guiObjects != null){
			DialogManager.getInstance().dialogTypewriter.ClearText();
		}
		
		MenuManager.ClearMenus();
		if(clearLocals){
			Memory.ClearSceneLocals();
		}
		Memory.SetBool("scrollSet", false);

		Memory.SetString("started_game", "true");
		
		StartCoroutine(LoadSetRoutine(set, fromTitleCard, clearLocals, onTransition, onComplete, x, y, setupPath, setupNode, additionalSetup, blockMusic));
	}

	public void LoadInventory() {
		inventoryMenu.confirmSound = "text";
		inventoryMenu.toggleSound = "toggle";
		inventoryMenu.Create();
	}
	
	public void LoadInventoryWithSetTag(SetTag setTag) {
		inventoryMenu.confirmSound = "text";
		inventoryMenu.toggleSound = "toggle";
		inventoryMenu.Create(setTag);
	}

	/// <summary>
	/// Fades out, clears everything, loads the GUI for the current side and then the set, records
	/// the set keys, links the menus, indexes the set, and runs the set's setup dialog. It then
	/// calls onTransition, flushes Memory, fades in and calls onComplete.
	/// </summary>
	private IEnumerator LoadSetRoutine(string set, bool titleCardFade = false, bool clearLocals = true, Action onTransition = null, Action onComplete = null, float x = 0.0f, float y = 0.0f, string setupPath = "", string setupNode = "", string additionalSetup = "", bool blockMusic = false) {
		InputManager.SetInputBlocked(true);
		
		yield return StartCoroutine(FadeOverlay(titleCardFade ? TITLE_CARD_FADE_TIME : TRANSITION_FADE_TIME));
		
		AudioManager.Instance.Clear();
		ClearSceneRootObjects();
		ClearSetLists();

		Paused = false;

		DialogManager.getInstance().ClearAssetCache();

		flipGUI = Memory.GetFloat("flipGUI") == 1;

		// The GUI prefab depends on flipGUI; its parts are cached into fields that the later steps
		// use.
		yield return StartCoroutine(LoadObjectToSceneRoot(flipGUI ? "GUIs/DefaultGUIRight" : "GUIs/DefaultGUILeft"));
		GameObject gui = loadedGo;
		guiObjects = gui.GetComponent<GUIObjects>();
		mainMenu = guiObjects.textMenu;
		profileBox = guiObjects.profileBox;
		keyboard = guiObjects.keyboard;
		sidebar = guiObjects.sidebar;
		inventoryPopup = guiObjects.inventoryPopup;
		inventoryMenu = guiObjects.inventoryMenu;
		TargetManager.Instance.Clear();

		yield return StartCoroutine(LoadObjectToSceneRoot("Sets/" + set));
		setRoot = loadedGo;

		// The x and y start scroll is added on top of the GUI offset; a nonzero value is also
		// saved as scroll memory.
		setRoot.transform.position += new Vector3(x + guiObjects.offset.x, y + guiObjects.offset.y);

		if(x != 0 || y != 0){
			SetScrollMemory();
		}

		Memory.SetString("lastSet", Memory.GetString("currentSet"));
		Memory.SetString("currentSet", set);
		Memory.SetString("currProfile", string.Empty);
		Memory.SetString("currMusic", string.Empty); 
		Memory.SetString("currNode", string.Empty);
		Memory.SetString("currDialog", string.Empty);

		AnimationManager.Instance.Clear();

		// The overload at SetMenuMode(string, Color, ...) creates setMenu when it is null, so this
		// must run before setMenu is used below. It also clears inventoryMenu, which was assigned
		// above.
		SetMenuMode(string.Empty);
		
		setMenu.ClearLinks();
		setMenu.activeRegion = guiObjects.activeRegion;

		// The links depend on which side the GUI is on. On the default left GUI, left or a left
		// touch moves from the set menu to the text menu, and right goes back.
		setMenu.LinkMenu(mainMenu, flipGUI ? InputFlag.RIGHT : InputFlag.LEFT);
		setMenu.LinkMenu(mainMenu, flipGUI ? InputFlag.TOUCH_RIGHT : InputFlag.TOUCH_LEFT);
		setMenu.confirmSound = "text";
		setMenu.toggleSound = "toggle";
		mainMenu.LinkMenu(setMenu, flipGUI ? InputFlag.LEFT : InputFlag.RIGHT);
		mainMenu.LinkMenu(setMenu, flipGUI ? InputFlag.TOUCH_LEFT : InputFlag.TOUCH_RIGHT);

		setMenu.highlightColor = Color.white;

		// Indexing runs after the set is placed, so SetTag.CheckAutomatic sees its final position.
		BuildSetLists(setRoot);

		setMenu.useInteractionMenu = true;

		SetMenuMode(string.Empty);
		
		SetDefaultMenuText();

		CheckScrollValues();

		// Setup text lives at Dialogs/<language>/<set>/setup; without that asset all setup is
		// skipped.
		string dialogFileName = "Dialogs/" + Memory.GetString("language") + "/" + set + "/setup";
		ResourceRequest taRequest = Resources.LoadAsync<TextAsset>(dialogFileName);
		while (!taRequest.isDone){
			yield return new WaitForEndOfFrame();
		}
		TextAsset ta = taRequest.asset as TextAsset;
		if(ta != null) {
			Tale setupTale = Tale.parseTaleFile(ta.text);
			TalePointer setupTalePointer = setupTale.createPointer("Root");
			// The Root passage's logic plus additionalSetup is parsed by a Typewriter on this
			// object, which is added if missing.
			string toParse = setupTalePointer.getCurrentPassage().runLogic() + additionalSetup;
			Typewriter parser = gameObject.GetComponent<Typewriter>();
			if(parser == null){
				parser = gameObject.AddComponent<Typewriter>();
			}
			parser.ParseBlock(toParse);
			
			// The Setup node runs as dialog, and loading waits until the typewriter's finish
			// callback fires.
			if(setupTalePointer.containsNode("Setup")){
				DialogManager.getInstance().LoadDialog(set + "/setup", "Setup", clearLocals, null, true, false, false);
				bool setupFinished = false;
				DialogManager.getInstance().dialogTypewriter.onFinishCallback = delegate() {
					setupFinished = true;
				};
				while(!setupFinished){
					yield return new WaitForEndOfFrame();
				}
			}

			// The Descriptive node plays unless the caller supplied both a path and a node.
			if(setupPath == string.Empty || setupNode == string.Empty){
				if(setupTalePointer.containsNode("Descriptive")){
					DialogManager.getInstance().LoadDialog(set + "/setup", "Descriptive", clearLocals, null, true, false, false);
				}
			}
			else{
				DialogManager.getInstance().LoadDialog(setupPath, setupNode, clearLocals, null, true, false, false);
			}
		}
		if(onTransition != null) {
			onTransition();
		}
		
		yield return new WaitForSeconds(0.2f);
		Memory.Flush(false, false);
		yield return StartCoroutine(FadeOverlay(TRANSITION_FADE_TIME, true));
		// When onComplete is given, it is responsible for unblocking input.
		if(onComplete != null) {
			onComplete();
		} else {
			InputManager.SetInputBlocked(false);
		}
		Paused = false;
	}
	
	/// <summary>
	/// Backslashes become slashes and the async load is awaited. The clone is renamed without
	/// "(Clone)" so its name matches objectList keys, moved by the root's world position, parented,
	/// and its local coordinates floored. For example, (10.7, -3.2) becomes (10, -4).
	/// </summary>
	protected IEnumerator LoadObjectToSceneRoot(string path) {
		path = path.Replace("\\", "/");
		ResourceRequest request = Resources.LoadAsync<GameObject>(path);
		while (!request.isDone){
			yield return new WaitForEndOfFrame();
		}
		GameObject prefab = request.asset as GameObject;
		loadedGo = GameObject.Instantiate(prefab);
		loadedGo.name = loadedGo.name.Replace("(Clone)", string.Empty);
		loadedGo.transform.position += rootObject.transform.position;
		loadedGo.transform.parent = rootObject.transform;
		loadedGo.transform.localPosition = new Vector3(Mathf.Floor(loadedGo.transform.localPosition.x), Mathf.Floor(loadedGo.transform.localPosition.y),  Mathf.Floor(loadedGo.transform.localPosition.z));
	}

	private void ClearSetLists() {
		objectList.Clear();
		actionLists.Clear();
		spriteList.Clear();
	}
		
	/// <summary>
	/// With activeObjects, the root's own name is added so the root stays active. PREVIEW_FROM_MENU
	/// is "true" only during a menu walk. The finished sprite and object lists are then handed to
	/// the managers.
	/// </summary>
	public void BuildSetLists(GameObject root, bool fromMenu = false, List<string> activeObjects = null) {
		if(activeObjects != null && !activeObjects.Contains(root.name)){
			activeObjects.Add(root.name);
		}
		if(fromMenu){
			Memory.SetString("PREVIEW_FROM_MENU", "true");
		}
		BuildSetListsRecurse(root, fromMenu, activeObjects);
		if(fromMenu){
			Memory.SetString("PREVIEW_FROM_MENU", "false");
		}
		AnimationManager.Instance.SetSprites( spriteList );
		AudioManager.Instance.SetObjects( objectList );
	}
	
	/// <summary>
	/// In preview mode an object is active only if its name is in activeObjects, unless a
	/// PREVIEW_FROM_MENU conditional overrides that. Otherwise each SetOnConditional's Check sets
	/// the state, and the last one wins. Children are handled before their parent is indexed. Menu
	/// walks rename the children and index nothing.
	/// </summary>
	private void BuildSetListsRecurse(GameObject root, bool fromMenu = false, List<string> activeObjects = null) {
		if(root == null)
			return;

		if(activeObjects != null){
			root.gameObject.SetActive(activeObjects.Contains(root.name));
			SetOnConditional[] myComponents = root.GetComponents<SetOnConditional>();
			foreach(SetOnConditional soc in myComponents){
				foreach(SetOnConditional.ConditionalItem ci in soc.Conditionals){
					if(ci.variable == "PREVIEW_FROM_MENU"){
						root.gameObject.SetActive(ci.EvaluatesTo());
					}
				}
			}
		}
		else{
			foreach(SetOnConditional soc in root.GetComponents<SetOnConditional>()){
				root.gameObject.SetActive(soc.Check());
			}
		}
		
		foreach(Transform tr in root.transform) {
			BuildSetListsRecurse(tr.gameObject, fromMenu, activeObjects);
			if(fromMenu){
				tr.gameObject.name += "(PREVIEW_FROM_MENU)";
			}
		}
		
		if(fromMenu) {
			return;
		}

		// Objects are indexed by name whether or not they are active.
		if(!objectList.ContainsKey(root.name)) {
			objectList.Add(root.name, new List<GameObject>());
		}
		objectList[root.name].Add(root);
		
		RagePixelSprite rp = root.GetComponent<RagePixelSprite>();
		if(rp != null) {
			spriteList.Add(rp);
		}
		
		SetTag tag = root.GetComponent<SetTag>();
		// Only SetTags that are active in the hierarchy enter the action lists.
		if(tag != null && root.activeInHierarchy) {
			foreach(string key in tag.ActionList.Keys) {
				if(!actionLists.ContainsKey(key)) {
					actionLists.Add(key, new List<GameObject>());
				}
				actionLists[key].Add(root);
			}
			if(!actionLists.ContainsKey("ALL_ACTIONS")) {
				actionLists.Add("ALL_ACTIONS", new List<GameObject>());
			}
			// A tag stays out of ALL_ACTIONS only when its single key is scrollComplete, automatic
			// or setScrolling. A tag with just "automatic" is excluded, while "automatic" plus
			// "look" is included, and so is an empty ActionList.
			if((tag.ActionList.Keys.Count > 1) || (!tag.ActionList.ContainsKey("scrollComplete") && !tag.ActionList.ContainsKey("automatic") && !tag.ActionList.ContainsKey("setScrolling"))) {
				actionLists["ALL_ACTIONS"].Add(root);
			}
			
			if(!fromMenu){
				tag.CheckAutomatic();
			}
		}
	}

	/// <summary>
	/// Lets each setScrolling tag apply its scroll limits again.
	/// </summary>
	private void CheckScrollValues(){
		List<GameObject> validList = GetObjectsForAction("setScrolling");
		foreach(GameObject go in validList){
			go.GetComponent<SetTag>().SetScroll();
		}
	}

	/// <summary>
	/// Rebuilds every lookup from setRoot and then reloads the set menu; runs after every scroll
	/// and every refreshed activation.
	/// </summary>
	private void RebuildSetLists(bool fromScroll = false) {
		ClearSetLists();
		BuildSetLists(setRoot);
		setMenu.Reload(fromScroll);
	}
	
	public void PushSetMenu(){
		SetMenuMode(string.Empty);
	}
	
	/// <summary>
	/// Has one entry per object with that name, with a null entry where the object has no
	/// RagePixelSprite.
	/// </summary>
	private List<RagePixelSprite> GetSpriteObject(string name) {
		if(objectList.ContainsKey(name)) {
			List<RagePixelSprite> retVal = new List<RagePixelSprite>();
			List<GameObject> goList = objectList[name];
			foreach(GameObject go in goList) {
				retVal.Add(go.GetComponent<RagePixelSprite>());
			}
			return retVal;
		}
		return null;
	}
	
	/// <summary>
	/// An unknown action gets a new empty list that is not stored.
	/// </summary>
	public List<GameObject> GetObjectsForAction(string action) {
		if(actionLists.ContainsKey(action)) {
			return actionLists[action];
		}
		return new List<GameObject>();
	}

	public void LoadDialog(string dialogFileName, string node, string prepend = null, bool pushMenu = true, bool noUpdate = false, bool rollover = false) {
		DialogManager dm = DialogManager.getInstance();
		dm.LoadDialog(dialogFileName, node, true, prepend, pushMenu, noUpdate, rollover);
	}
	
	/// <summary>
	/// Clears the inventory unless the call comes from it, and keeps the set menu's current
	/// highlight color (white when there is no menu).
	/// </summary>
	public bool SetMenuMode(string tag, bool fromInventory = false, bool push = true, bool useInteractionMenu = false) {
		if(!fromInventory){
			inventoryMenu.Clear();
		}

		return SetMenuMode(tag, setMenu == null ? Color.white : setMenu.highlightColor, false, push, useInteractionMenu);
	}

	public void NewGame() {
		StartCoroutine(NewGameRoutine());
	}

	/// <summary>
	/// Configuration survives ClearProgress. Defaults and date data load, then the opening cutscene
	/// plays and the title card leads into the first set.
	/// </summary>
	private IEnumerator NewGameRoutine() {
		Memory.SaveConfiguration();
		Memory.ClearProgress();
		Memory.RestoreConfiguration();
		yield return StartCoroutine(LoadDefaultOptions());
		yield return StartCoroutine(LoadDate());
		Memory.SetString("currentSet", "SunsetApartment");
		Memory.SetString("completed_demo", "false");
		
		yield return StartCoroutine(RunCutscene("opening"));
		yield return StartCoroutine(LoadTitleCardThenSetRoutine("SunsetApartment"));
		Memory.SetString("started_game", "true");
		Memory.SetString("$achPersist_ironman_failed", "false");
	}
	
	public void StartEX(){
		InputManager.SetInputBlocked(true);
		StartCoroutine(ExRoutine());
	}
	
	/// <summary>
	/// Advances until the chapter reaches 6. For example, a $chapter of "2" runs four advances (3,
	/// 4, 5, 6), while an empty one parses as 0 and runs six.
	/// </summary>
	private IEnumerator ExRoutine() {
		Memory.SetString("$use_warp", "false");
		if(Memory.GetString("started_game") != "true"){
			yield return StartCoroutine(LoadDefaultOptions());	
		}
		
		string act = Memory.GetString("$chapter");
		int actInt = -1;
		int.TryParse(act, out actInt);
		
		while(actInt < 6){
			yield return StartCoroutine(AdvanceActRoutine());
			actInt++;
		}
		
		yield return StartCoroutine(LoadAndParse("Setup/default", "Endless"));
		yield return StartCoroutine(LoadDate());
				
		// A save older than versionValue or a language change reloads the animation, sound, speech
		// and text setup; update true skips the default file.
		if(Memory.GetInt("version") < Instance.versionValue || Memory.GetBool("changedLanguage")){
			Memory.SetBool("changedLanguage", false);
			yield return StartCoroutine(LoadDefaultOptions(-1, true));
		}
		
		Memory.SetString("currentSet", "SunsetApartment");
		yield return StartCoroutine(LoadTitleCardThenSetRoutine("SunsetApartment", null, 0, "Endless"));
		Memory.SetString("started_game", "true");
	}

	public bool PlayingCutscene{
		get {
			return playingCutscene;
		}	
	}

	public void LaunchCutscene(string cutscenePath, Action callback = null){
		StartCoroutine(LaunchCutsceneRoutine(cutscenePath, callback));
	}

	private IEnumerator LaunchCutsceneRoutine(string cutscenePath, Action callback){
		yield return StartCoroutine(RunCutscene(cutscenePath));

		if(callback != null){
			callback();
		}
	}

	/// <summary>
	/// Fades out over 1 second and clears everything. It loads the reference prefab and each object
	/// it lists from the same folder (inactive), then the cutscene GUI. It indexes the whole root,
	/// parses the setup node, fades in, and plays the dialog until its finish callback or a kill.
	/// </summary>
	private IEnumerator RunCutscene(string cutscenePath){
		
		cutscenePath = "Cutscenes/" + cutscenePath;
			
		InputManager.SetInputBlocked(true);

		yield return StartCoroutine(FadeOverlay(1.0f));
		
		ClearSceneRootObjects();
		ClearSetLists();
		AudioManager.Instance.Clear();
		Memory.SetString("$block_music", "false");
		AudioManager.Instance.stopMusic();
		
		yield return StartCoroutine(LoadObjectToSceneRoot(cutscenePath + "/reference"));
		CutsceneReference reference = loadedGo.GetComponent<CutsceneReference>();
		
		// Each listed object is loaded by name from Cutscenes/<path>/<name>.
		foreach(GameObject obj in reference.cutsceneObjects){
			string path = cutscenePath + "/" + obj.name;
			yield return StartCoroutine(LoadObjectToSceneRoot(path));
			loadedGo.SetActive(false);
		}
		
		yield return StartCoroutine(LoadObjectToSceneRoot("GUIs/CutsceneGUI"));
		
		DialogManager.getInstance().ClearAssetCache();
		
		BuildSetLists(rootObject);
		yield return StartCoroutine(LoadAndParse(cutscenePath, "setup"));
		
		yield return StartCoroutine(FadeOverlay(TRANSITION_FADE_TIME, true));
		
		playingCutscene = true;
		
		DialogManager.getInstance().dialogTypewriter.onFinishCallback = delegate() {
			playingCutscene = false;
		};
		
		DialogManager.getInstance().LoadDialog(cutscenePath, null, true, null, true, true);
		
		// A kill ends the wait without the dialog finishing and clears the kill flag for the next
		// cutscene.
		while(playingCutscene){
			if(!killCutscene){
				yield return new WaitForEndOfFrame();
			}
			else{
				playingCutscene = false;
				killCutscene = false;
			}
		}
	}
	
	public void SetupWarp() {
		// Progress is cleared while the configuration is kept.
		Memory.SaveConfiguration();
		Memory.ClearProgress();
		Memory.RestoreConfiguration();
		LoadDefaultOptions();
		LoadWarp();
	}

	/// <summary>
	/// With act -1 it loads the default "setup" passage plus the animation, sound, speech and text
	/// setups, and stores the version. Any other act loads only that act's passage from the default
	/// file. update true skips the default file.
	/// </summary>
	public IEnumerator LoadDefaultOptions(int act = -1, bool update = false) {
		if(!update){
			yield return StartCoroutine(LoadAndParse("Setup/default", act == -1 ? "setup" : Utils.ActNameFromInt(act)));
		}
		
		if(act == -1){
			yield return StartCoroutine(LoadAndParse("Setup/animations", "setup"));
			yield return StartCoroutine(LoadAndParse("Setup/sounds", "setup"));
			yield return StartCoroutine(LoadAndParse("Setup/speech", "setup"));
			yield return StartCoroutine(LoadAndParse("Setup/text", "setup"));	
			Memory.SetInt("version", versionValue);
		}
	}
	
	public IEnumerator LoadDate() {
		yield return StartCoroutine(LoadAndParse("Setup/animations", "date"));
		yield return StartCoroutine(LoadAndParse("Setup/sounds", "date"));
		yield return StartCoroutine(LoadAndParse("Setup/speech", "date"));
		yield return StartCoroutine(LoadAndParse("Setup/text", "date"));
	}
	
	public void ParseString(string toParse) {
		Typewriter parser = gameObject.GetComponent<Typewriter>();
		if(parser == null){
			parser = gameObject.AddComponent<Typewriter>();
		}
		parser.ParseBlock(toParse);
	}
	
	/// <summary>
	/// The path gets the language folder as a prefix, and a missing file or passage does nothing.
	/// The Typewriter is destroyed after parsing, while ParseString keeps it.
	/// </summary>
	private IEnumerator LoadAndParse(string dialogFileName, string setupNode = "setup") {
		dialogFileName = "Dialogs/" + Memory.GetString("language") + "/" + dialogFileName;
		ResourceRequest taRequest = Resources.LoadAsync<TextAsset>(dialogFileName);
		while (!taRequest.isDone){
			yield return new WaitForEndOfFrame();
		}
		TextAsset ta = taRequest.asset as TextAsset;
		if(ta != null) {
			Tale setupTale = Tale.parseTaleFile(ta.text);
			TalePointer setupTalePointer = null;
			if(setupTale.HasPassage(setupNode)){
				setupTalePointer = setupTale.createPointer(setupNode);
				string toParse = setupTalePointer.getCurrentPassage().runLogic();
				Typewriter parser = gameObject.GetComponent<Typewriter>();
				if(parser == null){
					parser = gameObject.AddComponent<Typewriter>();
				}
				parser.ParseBlock(toParse);
				Destroy(parser);
			}
		}
	}

	public void Continue() {
		// Anything other than "true" counts as no game started.
		if(Memory.GetString("started_game") != "true"){
			NewGame();
		}
		else{
			StartCoroutine(LoadMenu.Load());
		}
	}
	
	/// <summary>
	/// Creates the SetMenu under the root on first use with rollover on; useInteractionMenu is
	/// applied only when it is created.
	/// </summary>
	public bool SetMenuMode(string tag, Color color, bool showInfo = false, bool push = true, bool useInteractionMenu = false) {
		if(setMenu == null) {
			setMenu = new GameObject("SetMenu", typeof(SetMenu)).GetComponent<SetMenu>();
			setMenu.useInteractionMenu = useInteractionMenu;
			setMenu.rollover = true;
			setMenu.transform.parent = rootObject.transform;
		}
		setMenu.showInfo = showInfo;
		setMenu.highlightColor = color;
		return setMenu.BuildSetMenu(tag, push);
	}
	
	public void SetScrolling(float left, float right, float up, float down) {
		guiObjects.navigation.SetScrollValues(left, right, up, down);
		RefreshSetMenu();
	}
	
	public void CheckNavigationForInput(InputEvent inputEvent) {
		guiObjects.navigation.CheckInput(inputEvent);
	}
	
	public void AdvanceAct(){
		advancingAct = true;
		StartCoroutine(AdvanceActRoutine());
	}
	
	/// <summary>
	/// Adds 1 to the chapter and wraps to 0 when the act name is "MAX". For example, "3" loads act
	/// 4's options and then stores "4". Passing 6 without a failed ironman flag sets $ach_ironman.
	/// </summary>
	private IEnumerator AdvanceActRoutine(){
		string act = Memory.GetString("$chapter");
		int actInt = -1;
		int.TryParse(act, out actInt);
		actInt++;
		if(Utils.ActNameFromInt(actInt) == "MAX"){
			actInt = 0;
		}
		yield return StartCoroutine(LoadDefaultOptions(actInt, false));
		Memory.SetString("$chapter", actInt.ToString());
		advancingAct = false;
		if(actInt > 6 && Memory.GetString("$achPersist_ironman_failed") != "true"){
			Memory.SetString("$ach_ironman", "true");
		}
	}
	
	/// <summary>
	/// name must be a key of objectList, since the dictionary indexer is used. Only objects whose
	/// parent is active in the hierarchy change. noChildren then turns off their direct children,
	/// and refresh rebuilds the lookups once per changed object.
	/// </summary>
	public void SetObjectActive(string name, bool active, bool refresh = false, bool noChildren = false, bool onlySelf = false) {
		List<GameObject> objectsToChange = objectList[name];
		foreach(GameObject obj in objectsToChange) {
			if(obj != null && obj.transform.parent.gameObject.activeInHierarchy) {
				if(!onlySelf){
					SetObjectRecurse(obj, active);
				}
				else{
					obj.gameObject.SetActive(active);
				}
				if(noChildren){
					foreach(Transform childTransform in obj.transform){
						childTransform.gameObject.SetActive(false);
					}
				}
				if(refresh){
					RefreshSetMenu();
				}
			}
		}
	}
	
	/// <summary>
	/// Children are handled first, then the object itself, and its Collider and CursorCollider
	/// follow the same state.
	/// </summary>
	public void SetObjectRecurse(GameObject root, bool active){
		foreach(Transform tr in root.transform){
			SetObjectRecurse(tr.gameObject, active);
		}
		
		root.SetActive(active);
		if(root.GetComponent<Collider>() != null) {
			root.GetComponent<Collider>().enabled = active;
		}
		if(root.GetComponent<CursorCollider>() != null) {
			root.GetComponent<CursorCollider>().SetActive(active);
		}
	}
	
	/// <summary>
	/// Decides whether a gameplay pause may open now, allowing only the first call in a frame.
	/// Pause blocks, a missing GUI, a visible inventory, an open pause menu or an active keyboard
	/// return false. On the set menu with a dpad, only a pause input without back passes. Glyph
	/// menus always pass, and otherwise only the text, dialog, set, chase or no menu does.
	/// </summary>
	public bool GameplayMenuActive(InputEvent inputEvent = null) {
		bool isPauseInputValid = false;
		if(inputEvent != null){
			isPauseInputValid = inputEvent.HasFlag(InputFlag.PAUSE) && !inputEvent.HasFlag(InputFlag.BACK);
		}
		if(Time.frameCount == lastFrameRequestPause) {
			return false;
		}
		lastFrameRequestPause = Time.frameCount;
		
		if(Memory.GetString("$block_pause").Equals("true")) {
			return false;
		}
		
		if(guiObjects == null) {
			return false;
		}

		if(inventoryMenu.isVisible){
			return false;
		}
		
		Menu currentMenu = MenuManager.ActiveMenu();

		if(currentMenu != null && currentMenu.name == "PauseMenu") {
			return false;
		}
		
		if(currentMenu==setMenu && InputManager.Instance.dpad && !isPauseInputValid)
			return false;

		if(keyboard != null && keyboard.active) {
			return false;
		}
		
		if(currentMenu != null && currentMenu.name.Contains("Glyph")){
			return true;
		}
		
		return
			currentMenu==mainMenu
			||currentMenu==DialogManager.getInstance().dialogMenu
			||currentMenu==setMenu
			||currentMenu==null
			||currentMenu.name.Contains("Chase");

	}
	
	public void RefreshSetMenu(bool fromScroll = false) {
		RebuildSetLists(fromScroll);
	}
	/// <summary>
	/// One queued scroll: the offset to add and its duration in seconds.
	/// </summary>
	public class scrollObject{
		public Vector2 scroll;
		public float time;
	}
}
