/*
 * Feeds mouse, key, button and axis input frame by frame through Input and PlayerLoop, and checks
 * what the menus do with it and which InputFlag values the InputManager hands on. Heard captures
 * those flags by adding a TestInput object and reading the "Input Type: " lines it writes to
 * Console.Error while an action runs. Ready relaunches to the main menu before each flag test, and
 * Feed holds a button or axis for a number of frames and then lets it go.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

// Job 23: mouse clicks through CursorCollider, the cursor events, the gamepad through SuperInputMapper,
// the virtual cursor and blocked input, as the InputManager hands them on (heard through TestInput's log).
public class InputDevicesTests
{
	[Fact]
	public void GamepadDpadMovesTheTabsThenTheMouseClicksATabAndATextMenuLine()
	{
		Memory.SetString("started_game", "false");
		PanelMenu main = GameHarness.LaunchToMainMenu();
		// The dpad down, first as a button and then as an axis, moves the tabs two steps from
		// NewGameTab.
		Feed("button JOY_DPAD_DOWN", 1);
		Feed("axis JOY_DPAD_Y 1", 1);
		GameHarness.Run(1);
		Assert.Equal("QuitTab", main.selected.item.name);

		// Clicking OptionsTab both selects it and opens its Top panel; clicking Top/1 highlights
		// Display.
		GameHarness.Click("OptionsTab");
		Assert.Equal("Top", MenuManager.ActiveMenu().gameObject.name);
		Assert.Equal("OptionsTab", main.selected.item.name);

		GameHarness.Click("Top/1");
		Assert.Equal("Display", ((TextMenu)MenuManager.ActiveMenu()).HighlightedText());
		Assert.Contains("Text Speed", GameHarness.Screen());
	}

	[Theory]
	[InlineData("button DOWN", InputFlag.DOWN)]
	[InlineData("button JOY_DPAD_DOWN", InputFlag.DOWN)]
	[InlineData("axis JOY_DPAD_Y 1", InputFlag.DOWN)]
	[InlineData("axis JOY_Y 0.8", InputFlag.DOWN)]
	[InlineData("button JOY_B", InputFlag.SELECT)]
	[InlineData("button JOY_SELECT", InputFlag.BACK)]
	[InlineData("key Menu", InputFlag.PAUSE)]
	[InlineData("axis JOY_ZR_AXIS 0.3", InputFlag.ZR)]
	public void GamepadButtonsKeysAndTriggersGiveTheirFlags(string feed, InputFlag expected)
	{
		Ready();
		// With virtualCursor at 0 and replaceSelectWithTap off, the feed must give exactly one
		// flag besides any CURSOR_MOVE, which is removed before comparing; for example, JOY_Y at
		// 0.8 reads as DOWN, and a ZR axis of 0.3 already gives ZR. virtualCursor is put back to 1
		// in the finally block.
		Memory.SetFloat("virtualCursor", 0);
		InputManager.Instance.replaceSelectWithTap = false;
		try {
			List<int> heard = Heard(() => { Feed(feed, 1); PlayerLoop.Step(); });
			heard.RemoveAll(f => f == (int)InputFlag.CURSOR_MOVE);
			Assert.Equal(new List<int> { (int)expected }, heard);
		}
		finally {
			Memory.SetFloat("virtualCursor", 1);
		}
	}

	[Theory]
	[InlineData("button JOY_ZL")]
	[InlineData("axis JOY_ZL_AXIS 1")]
	public void AHeldTriggerFiresOnceThenHolds(string feed)
	{
		Ready();
		// Held for ten frames, the first frame gives ZL and each of the other nine gives HOLD_ZL,
		// whether ZL is a button or an axis.
		List<int> heard = Heard(() => Feed(feed, 10));
		Assert.Equal((int)InputFlag.ZL, heard[0]);
		Assert.Equal(9, heard.FindAll(f => f == (int)InputFlag.HOLD_ZL).Count);
	}

	// Press, move the mouse `step` pixels a frame for `frames` frames, release: the flag the release gives.
	[Theory]
	[InlineData(1, 0, InputFlag.CURSOR_TAP)]
	[InlineData(40, 0, InputFlag.LONG_CURSOR_TAP)]
	[InlineData(40, 1, InputFlag.END_CURSOR_DRAG)]
	[InlineData(6, 25, InputFlag.CURSOR_FLICK)]
	public void CursorPressesAreTapsLongTapsDragsOrFlicks(int frames, int step, InputFlag expected)
	{
		Ready();
		// The mouse starts at 40,40 with one frame run there, so the press begins without a move.
		Vector3 at = new Vector3(40, 40, 0);
		Input.MoveMouse(at);
		PlayerLoop.Step();
		// Each frame steps and then moves the mouse step pixels right, so it travels frames*step
		// pixels before release: 40 still frames give a long tap, 40 frames at 1 pixel a drag, and
		// 6 frames at 25 pixels (150 in all) a flick.
		List<int> heard = Heard(() => {
			Input.SetMouseButton(0, true);
			for (int f = 0; f < frames; f++) {
				PlayerLoop.Step();
				Input.MoveMouse(at += new Vector3(step, 0, 0));
			}
			Input.SetMouseButton(0, false);
			PlayerLoop.Step();
		});
		// Exactly one of the four end flags may be heard; ON_CURSOR_DRAG comes only with a drag
		// and ON_CURSOR_LONG_TAP only with a long tap.
		InputFlag[] ends = { InputFlag.CURSOR_TAP, InputFlag.LONG_CURSOR_TAP, InputFlag.END_CURSOR_DRAG, InputFlag.CURSOR_FLICK };
		foreach (InputFlag end in ends)
			Assert.Equal(end == expected, heard.Contains((int)end));
		Assert.Equal(expected == InputFlag.END_CURSOR_DRAG, heard.Contains((int)InputFlag.ON_CURSOR_DRAG));
		Assert.Equal(expected == InputFlag.LONG_CURSOR_TAP, heard.Contains((int)InputFlag.ON_CURSOR_LONG_TAP));
	}

	[Fact]
	public void TheStickMovesTheVirtualCursorOntoATabAndSelectClicksIt()
	{
		Memory.SetString("started_game", "false");
		PanelMenu main = GameHarness.LaunchToMainMenu();
		// The mouse is nudged and then put back at zero, so the cursor starts from the screen's
		// corner.
		Input.MoveMouse(new Vector3(1, 1, 0));
		PlayerLoop.Step();
		Input.MoveMouse(Vector3.zero);
		GameHarness.Run(0.1f);
		Vector3 target = Camera.main.WorldToScreenPoint(GameObject.Find("OptionsTab").GetComponent<BoxCollider2D>().bounds.center);
		// The stick is tilted along the slope from the corner to the tab's centre, with Y scaled
		// by target.y/target.x and negated, because a negative JOY_Y moves the cursor up, just as
		// 0.8 gives DOWN.
		Input.SetAxis("JOY_X", 0.6f);
		Input.SetAxis("JOY_Y", -0.6f * target.y / target.x);
		// Frames are stepped until the cursor's screen x reaches the tab's, at most 600 frames.
		for (int f = 0; f < 600 && Camera.main.WorldToScreenPoint(InputManager.Instance.mousePosition).x < target.x; f++)
			PlayerLoop.Step();
		Input.SetAxis("JOY_X", 0);
		Input.SetAxis("JOY_Y", 0);
		GameHarness.Run(0.1f);
		Assert.Equal("OptionsTab", main.selected.item.name);
		Assert.Same(main, MenuManager.ActiveMenu());

		// SELECT while hovering opens Top; replaceSelectWithTap is switched off after the press.
		GameHarness.Press("SELECT");
		InputManager.Instance.replaceSelectWithTap = false;
		Assert.Equal("Top", MenuManager.ActiveMenu().gameObject.name);
	}

	[Fact]
	public void BlockedInputPassesOnlyMovesAndHandsTheRestToTheCutscene()
	{
		GameHarness.Launch();
		// Left alone for the title's 8 seconds plus 15 more, the opening cutscene blocks input.
		GameHarness.Run(8 + 15);
		Assert.True(InputManager.Blocked);
		// While input is blocked only CURSOR_MOVE reaches listeners; the SELECT goes to the
		// cutscene, which asks for a second press to skip.
		List<int> heard = Heard(() => {
			Input.MoveMouse(new Vector3(100, 100, 0));
			PlayerLoop.Step();
			GameHarness.Press("SELECT", 0.5f);
		});
		Assert.Equal(new List<int> { (int)InputFlag.CURSOR_MOVE }, heard);
		Assert.Contains("Press again to skip", GameHarness.Screen());

		// A mouse click is that second press, and after the skip the title StartMenu is back.
		Input.SetMouseButton(0, true);
		PlayerLoop.Step();
		Input.SetMouseButton(0, false);
		GameHarness.Run(8);
		Assert.IsType<StartMenu>(MenuManager.ActiveMenu());
	}

	// The main menu, launched afresh, waiting for input.
	static void Ready()
	{
		Memory.SetString("started_game", "false");
		GameHarness.LaunchToMainMenu();
	}

	// "button NAME", "key NAME" or "axis NAME VALUE", held for that many frames.
	static void Feed(string feed, int frames)
	{
		// The parts are the kind, the name and, for an axis, a value parsed with the invariant
		// culture. A key is pressed once before the frames run, while a button or axis is held
		// through them and released afterwards.
		string[] part = feed.Split(' ');
		if (part[0] == "key") Input.PressKey(Enum.Parse<KeyCode>(part[1]));
		if (part[0] == "button") Input.SetButton(part[1], true);
		if (part[0] == "axis") Input.SetAxis(part[1], float.Parse(part[2], System.Globalization.CultureInfo.InvariantCulture));
		for (int f = 0; f < frames; f++)
			PlayerLoop.Step();
		if (part[0] == "button") Input.SetButton(part[1], false);
		if (part[0] == "axis") Input.SetAxis(part[1], 0);
	}

	// The flags TestInput logs while `act` runs, one entry a flag heard, in order.
	static List<int> Heard(Action act)
	{
		// TestInput lives only while act runs. Console.Error is swapped for a StringWriter and
		// restored in finally even if act throws, and one more frame lets the Destroy take effect.
		GameObject logger = new GameObject("TestInput", typeof(TestInput));
		TextWriter error = Console.Error;
		StringWriter log = new StringWriter();
		Console.SetError(log);
		try {
			act();
		}
		finally {
			Console.SetError(error);
			UnityEngine.Object.Destroy(logger);
			PlayerLoop.Step();
		}
		List<int> heard = new List<int>();
		// "Input Type: " is 12 characters long, so Substring(12) leaves the flag's name.
		foreach (string line in log.ToString().Split('\n'))
			if (line.StartsWith("Input Type: "))
				heard.Add((int)Enum.Parse<InputFlag>(line.Substring(12).Trim()));
		return heard;
	}
}
