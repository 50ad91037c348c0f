/*
 * Presses PAUSE or JOY_START in SunsetApartment and checks the paused flag, the active menu's
 * object name and the screen. ToSetMenu reaches the set menu first. The last test puts the set
 * into each of four states and expects pause to be refused in each one.
 */
using UnityEngine;
using Xunit;

// Job 10: PAUSE in a set opens the pause menu (PanelMenu) between the GUI's doors; back or pause unpauses.
public class PauseTests
{
	// From a new game to the set menu of SunsetApartment (its dialog answered).
	static SetMenu ToSetMenu()
	{
		GameHarness.NewGameToSetMenu();
		return (SetMenu)MenuManager.ActiveMenu();
	}

	static string ActiveMenuName()
	{
		return MenuManager.ActiveMenu().gameObject.name;
	}

	[Fact]
	public void PauseInTheSetShowsThePauseMenuItsOptionsAndBackUnpausesThenItsMainMenuTabLeaves()
	{
		SetMenu set = ToSetMenu();
		GameHarness.Press("PAUSE", 3);
		Assert.True(SceneManager.Instance.Paused);
		Assert.Equal("PauseMenu", ActiveMenuName());
		string screen = GameHarness.Screen();
		Assert.Contains("Main Menu", screen);
		Assert.DoesNotContain("Items", screen);
		// The pause menu hides the set's line and has no Items entry.
		Assert.DoesNotContain("There is still time.", screen);

		GameHarness.Press("DOWN");
		GameHarness.Press("DOWN");
		// The third line opens the options panel, whose object is Top, and BACK returns to the
		// pause menu.
		GameHarness.Press("SELECT");
		Assert.Equal("Top", ActiveMenuName());
		GameHarness.Press("BACK");
		Assert.Equal("PauseMenu", ActiveMenuName());
		GameHarness.Press("BACK", 3);
		Assert.False(SceneManager.Instance.Paused);
		Assert.Same(set, MenuManager.ActiveMenu());
		Assert.Contains("There is still time.", GameHarness.Screen());
		// The second BACK unpauses onto the same SetMenu with its line shown again, and the doors
		// are not left closing.
		Assert.False(SceneManager.Instance.guiObjects.doors.shouldClose);

		GameHarness.Press("JOY_START", 3);
		Assert.Equal("PauseMenu", ActiveMenuName());
		GameHarness.Press("DOWN");
		GameHarness.Press("DOWN");
		GameHarness.Press("DOWN");
		// JOY_START opens the same menu; its fourth line goes to the main menu and clears the
		// pause.
		GameHarness.Press("SELECT", 4);
		Assert.Equal("MainMenu", ActiveMenuName());
		Assert.False(SceneManager.Instance.Paused);
	}

	[Fact]
	public void PauseOnAHeldDialogLineHidesItAndTheDialogGoesOnAfterUnpausing()
	{
		GameHarness.NewGameToSet();
		GameHarness.Press("PAUSE", 3);
		Assert.Equal("PauseMenu", ActiveMenuName());
		// Pausing on a held line hides it. Unpausing shows it again, and SELECT still moves on to
		// the Answer choice.
		Assert.DoesNotContain("The phone will not stop ringing.", GameHarness.Screen());
		GameHarness.Press("PAUSE", 3);
		Assert.False(SceneManager.Instance.Paused);
		Assert.Contains("The phone will not stop ringing.", GameHarness.Screen());
		GameHarness.Press("SELECT", 2);
		Assert.Contains("> Answer", GameHarness.Screen());
	}

	[Theory]
	[InlineData("block_pause")]
	[InlineData("interaction")]
	[InlineData("inventory")]
	[InlineData("keyboard")]
	public void PauseIsRefusedWhereGameplayMenuActiveForbidsIt(string state)
	{
		ToSetMenu();
		if (state == "block_pause") Memory.SetString("$block_pause", "true");
		if (state == "interaction") GameHarness.Press("SELECT");
		if (state == "inventory") SceneManager.Instance.inventoryMenu.SetVisible(true);
		if (state == "keyboard") SceneManager.Instance.keyboard.active = true;
		// Depending on the case, the test sets $block_pause, opens the interaction menu with
		// SELECT, shows the inventory or activates the keyboard before pausing.
		Menu before = MenuManager.ActiveMenu();
		GameHarness.Press("PAUSE", 3);
		Assert.False(SceneManager.Instance.Paused);
		Assert.Same(before, MenuManager.ActiveMenu());
	}
}
