using UnityEngine;
using System;

#if !UNITY_WINRT
#endif


public class Startup : MonoBehaviour
{
	public bool demo;
	public bool beta;
	public int maxDemoChapter = 1;
	public int maxBetaChapter = 2;
	public bool clearAll;
	public bool goToWarp;
	public bool skipLogo;
	public bool crt;
	public bool copyBakedSavesOnLaunch;
	public string version;
	public int versionValue;

	/// <summary>
	/// Some starting variables, and then kicks off the game
	/// </summary>
	void Start ()
	{
		if (crt)
			Camera.main.gameObject.GetComponent<postVHSPro>().enabled = true;

		Utils.CheckPlatform(); 

		

		IAPManager.Instance.RequestReceipts();
		SceneManager mgr = SceneManager.Instance;
		Memory.SetFloat("windowed", Screen.fullScreen ? 1 : 0);
		mgr.lastActiveObjectString = Memory.GetString("LAST_ACTIVE_OBJECT_STRING");

		if(Memory.GetString("$FULL_GAME_UNLOCK") == "true")
			demo = false;

		mgr.isBeta = beta;
		mgr.isDemo = demo;
		mgr.maxDemoChapter = maxDemoChapter;
		mgr.maxBetaChapter = maxBetaChapter;
		mgr.versionString = version;
		mgr.versionValue = versionValue;

		Cursor.visible = false;
		if (clearAll)
		{
			Memory.ClearProgress();
			Memory.ClearSaves();
		}
			



		SuperInputMapper.LogJoysticks();

		DateTime today = DateTime.Today;
		Memory.SetString("$currMonth", today.Month.ToString());
		Memory.SetString("$currDay", today.Day.ToString());

		if (Memory.GetInt("launch_count") < 1)
		{
		    //Setting here means fallbacks in place if a developer build selects [y] on first run
			if (copyBakedSavesOnLaunch)
				Memory.CopyBakedSavesToPersistentPath();
			Memory.SetFloat("virtualCursor", 1);
			Memory.SetFloat("flipGUI", 0);
			Memory.SetFloat("runInBackground", 1);
			Memory.SetString("language", "en");
			AudioManager.Instance.musicVolume = 0.5f;
			AudioManager.Instance.sfxVolume = 1;
			Typewriter.textSpeed = 2;
			Typewriter.textAdvance = false;
		}
		
		Memory.SetInt("launch_count", Memory.GetInt("launch_count") + 1); //Increment the launch count
		
		if (goToWarp)
		{
		    //Developer option
			mgr.LoadWarp();
		}
		
		else if (!skipLogo)
		{
		    //The start of the game, the if the default choice
			mgr.SplashIntro();
		}
		else
		{
		    //Developer option
			InputManager.SetInputBlocked(false);
			mgr.LoadMainMenu("MainMenu", true, true);
		}
	}
}
