/*
 * Relaunches the game through GameHarness and checks the way from Startup to the title StartMenu
 * and on to the MainMenu panel, tab movement and the Options panel, and which tabs and labels
 * depend on started_game, $chapter and the demo flag. Most tests set started_game first, because
 * Memory is kept from one test to the next.
 */
using Xunit;

// Jobs 1 and 2: from Startup through the splash and the title screen to the main menu and its tabs.
public class LaunchTests
{
	[Fact]
	public void LaunchReachesTheTitleAndThenTheMainMenu()
	{
		Memory.SetString("started_game", "false");
		GameHarness.Launch();
		// Eight seconds reach the title; SELECT and eight more reach the main menu with NewGameTab
		// selected.
		GameHarness.Run(8);
		Assert.IsType<StartMenu>(MenuManager.ActiveMenu());

		GameHarness.Press("SELECT", 8);
		PanelMenu main = Assert.IsType<PanelMenu>(MenuManager.ActiveMenu());
		Assert.Equal("MainMenu", main.gameObject.name);
		Assert.Equal("v1.0", main.versionLabel.text);
		Assert.Equal("NewGameTab", main.selected.item.name);
	}

	[Fact]
	public void LeftAloneTheTitlePlaysTheOpeningThenTheSplash()
	{
		GameHarness.Launch();
		// Untouched for the title's 8 seconds plus 15, the opening text shows; 20 seconds later it
		// is gone and the title is back.
		GameHarness.Run(8 + 15);
		Assert.Contains("The city hums", GameHarness.Screen());

		GameHarness.Run(20);
		Assert.DoesNotContain("The city hums", GameHarness.Screen());
		Assert.IsType<StartMenu>(MenuManager.ActiveMenu());
	}

	[Fact]
	public void TabsMoveOpenAPanelAndBackOut()
	{
		Memory.SetString("started_game", "false");
		PanelMenu main = GameHarness.LaunchToMainMenu();

		GameHarness.Press("DOWN");
		Assert.Equal("OptionsTab", main.selected.item.name);
		GameHarness.Press("UP");
		Assert.Equal("NewGameTab", main.selected.item.name);
		GameHarness.Press("DOWN");

		// SELECT on OptionsTab opens the Top panel, and BACK closes it to the main menu.
		GameHarness.Press("SELECT");
		Menu options = MenuManager.ActiveMenu();
		Assert.Equal("Top", options.gameObject.name);
		Assert.Contains("Sound Display Controls", GameHarness.Screen());

		GameHarness.Press("BACK");
		Assert.Same(main, MenuManager.ActiveMenu());
		Assert.DoesNotContain("Sound Display Controls", GameHarness.Screen());
	}

	[Fact]
	public void SlotTabShowsOnceAGameWasStarted()
	{
		// With a game started the slot tab flag is set and both Load and Continue show;
		// relaunching with none started hides both.
		Memory.SetString("started_game", "true");
		Memory.SetString("$chapter", "1");
		GameHarness.LaunchToMainMenu();
		Assert.Equal("true", Memory.GetString("SHOW_SLOT_TAB"));
		Assert.Contains("Load", GameHarness.Screen());
		Assert.Contains("Continue", GameHarness.Screen());

		Memory.SetString("started_game", "false");
		GameHarness.LaunchToMainMenu();
		Assert.Equal("false", Memory.GetString("SHOW_SLOT_TAB"));
		Assert.DoesNotContain("Load", GameHarness.Screen());
		Assert.DoesNotContain("Continue", GameHarness.Screen());
	}

	[Fact]
	public void ContinueIsHiddenInADemoPastItsLastChapter()
	{
		Memory.SetString("started_game", "true");
		Memory.SetString("$chapter", "2");
		GameHarness.Launch();
		GameHarness.Run(1);
		// isDemo is set one second in, before the title is left, and cleared once the main menu is
		// up; at chapter 2 the demo hides Continue but keeps Load.
		SceneManager.Instance.isDemo = true;
		GameHarness.Run(7);
		GameHarness.Press("SELECT", 8);
		SceneManager.Instance.isDemo = false;

		Assert.Equal("true", Memory.GetString("HIDE_CONTINUE"));
		Assert.DoesNotContain("Continue", GameHarness.Screen());
		Assert.Contains("Load", GameHarness.Screen());
		Assert.Contains("DEMO", GameHarness.Screen());
	}
}
