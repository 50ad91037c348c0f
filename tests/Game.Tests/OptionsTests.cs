/*
 * Tests the Options panel through presses and clicks, TextMenu's field tags on one-line menus
 * built by MenuLine, quitting from the panel and by tag, and the saved Memory file. Defaults
 * resets the first-launch values before each launch. Quits catches Application.quitting around an
 * action. MemoryFileText reads the saved file back through Sobscure.Decrypt.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using UnityEngine;
using Xunit;

// Jobs 3 and 4: the Options panel's lines and the language, quitting; then TextMenu's field rules and Memory's file.
public class OptionsTests
{
	/// <summary>
	/// Path of the file Memory writes; tests delete it or copy it to see what a flush produces.
	/// </summary>
	static string MemoryFile => Path.Combine(Application.persistentDataPath, "Memory.rom");

	// The next launch is a first one, so Startup sets its first settings.
	static void Defaults()
	{
		Memory.SetString("started_game", "false");
		Memory.SetInt("launch_count", 0);
		UnityEngine.Screen.SetResolution(426, 240, false);
	}

	static Menu OpenOptions()
	{
		Defaults();
		GameHarness.LaunchToMainMenu();
		Press("DOWN", "SELECT");
		return MenuManager.ActiveMenu();
	}

	static void Press(params string[] buttons)
	{
		foreach (string button in buttons) GameHarness.Press(button);
	}

	// A one-line text menu of the given script pushed over the main menu.
	static TextMenu MenuLine(string line)
	{
		Defaults();
		GameHarness.LaunchToMainMenu();
		GameObject go = new GameObject("RuleMenu", typeof(RagePixelText));
		go.transform.parent = Camera.main.transform.GetChild(0);
		go.transform.position = Camera.main.transform.position;
		TextMenu menu = go.AddComponent<TextMenu>();
		menu.onExit = string.Empty;
		menu.confirmSound = "text";
		menu.toggleSound = "toggle";
		menu.highlightColor = menu.selectedColor = Color.white;
		menu.SetMenuText(line);
		MenuManager.PushMenu(menu);
		GameHarness.Run(1);
		return menu;
	}

	// Whether the action ends the program (the stand-in raises Application.quitting once, so it is re-armed first).
	static bool Quits(Action action)
	{
		typeof(Application).GetField("quitRequested", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
		bool quit = false;
		Action onQuit = () => quit = true;
		// The handler is removed in finally even when the action throws, so later tests see no
		// leftover subscriber.
		Application.quitting += onQuit;
		try { action(); }
		finally { Application.quitting -= onQuit; }
		return quit;
	}

	static string MemoryFileText()
	{
		return Sobscure.Decrypt(new StringBuilder(File.ReadAllText(MemoryFile))).ToString();
	}

	[Fact]
	public void OptionsLinesChangeTheSettingsAndTheLanguageIsKept()
	{
		try {
			Assert.Equal("Top", OpenOptions().gameObject.name);
			// Music moves to 0.6 and sound effects to 0.9. The bar shows 0.6 as seven # of eleven,
			// and the click test shows 0.3 as four.
			Press("DOWN", "RIGHT", "DOWN", "LEFT");
			Assert.Equal(0.6f, AudioManager.Instance.musicVolume);
			Assert.Equal(0.9f, AudioManager.Instance.sfxVolume);
			Assert.Contains("Music #######----", GameHarness.Screen());

			Press("UP", "UP", "RIGHT", "DOWN", "RIGHT");
			Assert.Equal(2.5f, Typewriter.textSpeed);
			Assert.Contains("Text Speed 2.5", GameHarness.Screen());
			// Three selects turn on text advance and full screen and switch the language to es,
			// which also sets changedLanguage.
			Press("DOWN", "SELECT", "DOWN", "SELECT", "DOWN", "SELECT");
			Assert.True(Typewriter.textAdvance);
			Assert.True(UnityEngine.Screen.fullScreen);
			Assert.Equal("es", Memory.GetString("language"));
			Assert.True(Memory.GetBool("changedLanguage"));
			Assert.Contains("Idioma: Español", GameHarness.Screen());

			Press("UP", "UP", "UP", "UP", "RIGHT", "DOWN", "SELECT", "DOWN", "SELECT", "DOWN", "SELECT");
			Assert.Contains("Cursor virtual", GameHarness.Screen());
			Assert.Equal(0f, Memory.GetFloat("virtualCursor"));
			Assert.Equal(1f, Memory.GetFloat("flipGUI"));
			Assert.Equal(0f, Memory.GetFloat("runInBackground"));

			// A relaunch keeps es and shows the Spanish menu title.
			GameHarness.LaunchToMainMenu();
			Assert.Equal("es", Memory.GetString("language"));
			Assert.Contains("Opciones", GameHarness.Screen());
		}
		finally {
			// Puts the launch values back and reloads DrinkManager after the language changes.
			Defaults();
			GameHarness.LaunchToMainMenu();
			DrinkManager.Instance.Reload();
		}
	}

	[Fact]
	public void QuitTabFlushesMemoryAndEndsTheProgram()
	{
		Defaults();
		GameHarness.LaunchToMainMenu();
		Press("DOWN", "DOWN");
		Assert.Equal("QuitTab", ((PanelMenu)MenuManager.ActiveMenu()).selected.item.name);
		// The file is deleted first, so the check reads only what quitting wrote.
		File.Delete(MemoryFile);
		Memory.SetFloat("musicVolume", 0.7f);
		Assert.True(Quits(() => Press("SELECT")));
		// Each saved value appears as its key, value and .NET type name joined by " : ".
		Assert.Contains("musicVolume : 0.7 : System.Single", MemoryFileText());
	}

	[Fact]
	public void QuitTagFlushesMemoryAndEndsTheProgram()
	{
		MenuLine("Quit<quit>");
		File.Delete(MemoryFile);
		Assert.True(Quits(() => Press("SELECT")));
		Assert.Contains("language : en : System.String", MemoryFileText());
	}

	/// <summary>
	/// The rows cover stepping (0.6 to 0.7) and clamping (0.95 to 1, 0.05 to 0). They also cover
	/// wrapping with loop (3 to 0, 0 to 3), up and down landing on whole steps (1.5 to 2, 0.5 to
	/// 0), and select flipping between off and on.
	/// </summary>
	[Theory]
	[InlineData("<leftRight variable=rule range=0,1 increment=0.1 rounding=10>", 0.6f, "RIGHT", 0.7f)]
	[InlineData("<leftRight variable=rule range=0,1 increment=0.1 rounding=10>", 0.95f, "RIGHT", 1f)]
	[InlineData("<leftRight variable=rule range=0,1 increment=0.1 rounding=10>", 0.05f, "LEFT", 0f)]
	[InlineData("<leftRight variable=rule range=0,3 increment=1 loop>", 3f, "RIGHT", 0f)]
	[InlineData("<leftRight variable=rule range=0,3 increment=1 loop>", 0f, "LEFT", 3f)]
	[InlineData("<upDown variable=rule range=0,3 increment=1>", 1.5f, "UP", 2f)]
	[InlineData("<upDown variable=rule range=0,3 increment=1>", 0.5f, "DOWN", 0f)]
	[InlineData("<select variable=rule off=0 on=1>", 0f, "SELECT", 1f)]
	[InlineData("<select variable=rule off=0 on=1>", 1f, "SELECT", 0f)]
	public void KeyFieldsStepClampLoopAndRound(string script, float before, string button, float after)
	{
		MenuLine("Rule " + script + "<field variable=rule>");
		Memory.SetFloat("rule", before);
		Press(button);
		Assert.Equal(after, Memory.GetFloat("rule"));
		// The field tag prints the value, so the first row shows Rule 0.7.
		Assert.Contains("Rule " + after, GameHarness.Screen());
	}

	// Without wrap, moving off an end that is a header or footer label stays on the nearest item.
	[Theory]
	[InlineData("UP", "> First")]
	[InlineData("DOWN", "> Last")]
	public void MovingOffALabelledEndStaysOnTheNearestItem(string button, string highlighted)
	{
		MenuLine("Header<label>\nFirst\nLast\nFooter<label>");
		// First is highlighted at the start, not the Header label. For DOWN, the first press
		// reaches Last and the second must stay there.
		if (button == "DOWN") Press("DOWN");
		Press(button);
		Assert.Contains(highlighted, GameHarness.Screen());
	}

	[Fact]
	public void AnUnsetPrintedVariablePrintsAsNothing()
	{
		Memory.DeleteKey("$rule_name");
		MenuLine("Name:<$rule_name>.");
		// An unset variable prints nothing between the colon and the full stop.
		Assert.Contains("Name:.", GameHarness.Screen());
	}

	[Fact]
	public void ClickedSliderSegmentAndToggleSetTheirValues()
	{
		OpenOptions();
		GameHarness.Click("musicVolume_slider_3");
		Assert.Equal(0.3f, AudioManager.Instance.musicVolume, 5);
		Assert.Contains("Music ####-------", GameHarness.Screen());

		MenuLine("Rule <toggle variable=rule off=2 on=5>");
		Memory.SetFloat("rule", 2);
		// Each click on the toggle flips rule between its off and on values, 2 and 5.
		GameHarness.Click("rule_toggle");
		Assert.Equal(5f, Memory.GetFloat("rule"));
		Assert.Contains("Rule Œ", GameHarness.Screen());
		GameHarness.Click("rule_toggle");
		Assert.Equal(2f, Memory.GetFloat("rule"));
	}

	[Fact]
	public void FlushedMemoryReloadsEveryValueTypeFromItsObscuredFile()
	{
		// The string holds colons, a semicolon, a comma and a non-ASCII letter, all of which the "
		// : "-separated format must carry through.
		Memory.SetString("rt_string", "a : b ; c, Señal");
		Memory.SetInt("rt_int", -42);
		Memory.SetFloat("rt_float", 0.6f);
		Memory.SetBool("rt_bool", true);
		Memory.Flush(true);
		// The key name is not readable in the raw file.
		Assert.DoesNotContain("rt_string", File.ReadAllText(MemoryFile));
		Directory.CreateDirectory(Application.persistentDataPath + "/Saves");
		File.Copy(MemoryFile, Application.persistentDataPath + "/Saves/roundtrip.rom", true);
		Memory.SetString("rt_string", "changed");
		Memory.DeleteKey("rt_int");
		Memory.SetFloat("rt_float", 0);
		Memory.SetBool("rt_bool", false);

		// The values were changed after the copy, so these asserts pass only if Load read them
		// back from Saves/roundtrip.rom; Delete then removes that save.
		Memory.Load("roundtrip");
		Memory.Delete("roundtrip");
		Assert.Equal("a : b ; c, Señal", Memory.GetString("rt_string"));
		Assert.Equal(-42, Memory.GetInt("rt_int"));
		Assert.Equal(0.6f, Memory.GetFloat("rt_float"));
		Assert.True(Memory.GetBool("rt_bool"));
	}
}
