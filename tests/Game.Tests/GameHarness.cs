using System;
using System.IO;
using System.Runtime.CompilerServices;
using UnityEngine;
using Xunit;

// The game as the player starts it, for the tests: one first scene per test run (the managers live on),
// Memory in a temporary folder, and a launch that begins again from Startup with the scene root cleared and the
// mouse back where the program starts it.
public static class GameHarness
{
	/// <summary>
	/// Set by the first Launch, so BuildFirstScene runs once per test run and every later Launch
	/// reuses the managers it made.
	/// </summary>
	static bool built;

	// Before anything touches Memory.
	[ModuleInitializer]
	internal static void UseTemporaryDataFolder()
	{
		// Each run gets a new temporary folder, so values saved by an earlier run never reach
		// these tests.
		Environment.SetEnvironmentVariable("GAME_DATA_PATH", Directory.CreateTempSubdirectory("game-tests").FullName);
	}

	public static void Launch()
	{
		if (!built) {
			built = true;
			Program.BuildFirstScene();
			// The first scene has only just been built, so there is nothing to stop or clear yet.
			return;
		}
		// Coroutines from the previous test would otherwise go on running into the new launch.
		SceneManager.Instance.StopAllCoroutines();
		foreach (Transform child in Camera.main.transform.GetChild(0))
			UnityEngine.Object.Destroy(child.gameObject);
		// The mouse goes back to the corner and one frame runs before Startup is added, so the new
		// launch starts from that position.
		Input.MoveMouse(Vector3.zero);
		PlayerLoop.Step();
		Program.AddStartup();
	}

	// Launches and goes on from the title screen to the main menu.
	public static PanelMenu LaunchToMainMenu()
	{
		Launch();
		Run(8);
		Press("SELECT", 8);
		// Null when the active menu is not a PanelMenu.
		return MenuManager.ActiveMenu() as PanelMenu;
	}

	// A new game from the main menu (no game started before), the opening skipped twice, on through the title card
	// to SunsetApartment, whose first dialog waits on its first line.
	public static void NewGameToSet()
	{
		Memory.SetString("started_game", "false");
		LaunchToMainMenu();
		Press("SELECT", 4);
		Press("SELECT", 0.5f);
		Press("SELECT", 25);
	}

	// NewGameToSet, then that dialog answered and ended: SunsetApartment's set menu takes input.
	public static void NewGameToSetMenu()
	{
		NewGameToSet();
		Press("SELECT", 2);
		Press("SELECT", 4);
		Press("SELECT", 3);
	}

	// The mouse onto the named object's collider and a click, as the player's `click NAME` does.
	public static void Click(string name, float seconds = 1)
	{
		Assert.True(Program.Click(name), "nothing to click named " + name);
		Run(seconds);
	}

	// In the set menu: a hotspot clicked, then its interaction icon (look, use, talk or item).
	public static void Interact(string hotspot, string interaction, float seconds = 4)
	{
		Click(hotspot);
		Click(interaction, seconds);
	}

	public static void Run(float seconds)
	{
		PlayerLoop.Run(seconds);
	}

	public static void Press(string button, float seconds = 1)
	{
		Input.PressButton(button);
		PlayerLoop.Run(seconds);
	}

	public static string Screen()
	{
		return Program.Screenshot();
	}
}
