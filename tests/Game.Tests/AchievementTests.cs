using UnityEngine;
using Xunit;

// Jobs 20, 21 and 22: achievements set in content and kept across a new game, the refused purchase of the full
// game under the demo limit, and the EX mode started from the main menu's EX button.
public class AchievementTests
{
	[Fact]
	public void AnAchievementEarnedInContentAndTheAchPersistValuesOutliveANewGame()
	{
		// Memory outlives each test in a run, so every value the test reads is set here first.
		Memory.SetString("$ach_leadOn_achieved", "false");
		Memory.SetString("$ach_leadOn", "false");
		Memory.SetString("$achPersist_Martini", "false");
		Memory.SetString("$ach_tooSophisticated", "0");
		GameHarness.NewGameToSetMenu();
		GameHarness.Interact("Notepad", "look");
		Assert.Equal("true", Memory.GetString("$ach_leadOn_achieved"));
		// Earning the achievement leaves no forced update pending.
		Assert.False(AchievmentManager.Instance.ForceUpdate);
		SceneManager.Instance.ParseString("<set $drink_name=Martini><drinkDrink>");
		Assert.Equal("true", Memory.GetString("$ach_sophisticatedTaste_achieved"));
		Assert.Equal("1", Memory.GetString("$ach_tooSophisticated_stats"));

		// A second new game: ordinary $ values such as $answered_call are reset, while $ach_ and
		// $achPersist_ values are kept.
		GameHarness.NewGameToSet();
		Assert.Equal(string.Empty, Memory.GetString("$answered_call"));
		Assert.Equal("true", Memory.GetString("$ach_leadOn"));
		Assert.Equal("true", Memory.GetString("$ach_leadOn_achieved"));
		Assert.Equal("true", Memory.GetString("$achPersist_Martini"));
		Assert.Equal("1", Memory.GetString("$ach_tooSophisticated_stats"));
		// Put back so later launches show no EX button; it appears only with $ach_leadOn true.
		Memory.SetString("$ach_leadOn", "false");
	}

	[Fact]
	public void ThePurchaseIsRefusedItsFailureScriptRunsAndTheDemoLimitStays()
	{
		// The full game stays locked, so the demo limit applies.
		Memory.SetString("$FULL_GAME_UNLOCK", "false");
		GameHarness.NewGameToSetMenu();
		// Set after the new game has started, since a new game resets ordinary $ values.
		Memory.SetString("$on_iap_failure", "<set $iap_failure_shown=true>");
		GameHarness.Interact("Flyer", "look");
		GameHarness.Press("SELECT", 2);
		GameHarness.Press("SELECT", 3);
		GameHarness.Press("SELECT", 3);
		Assert.Contains("The store refused the purchase.", GameHarness.Screen());
		// The failure flag is stored without a leading $.
		Assert.Equal("true", Memory.GetString("iap_fail"));
		Assert.Equal("true", Memory.GetString("$iap_failure_shown"));
		Assert.NotEqual("true", Memory.GetString("$FULL_GAME_UNLOCK"));

		// The refusal unlocks nothing, so a fresh launch is still the demo.
		GameHarness.LaunchToMainMenu();
		Assert.True(SceneManager.Instance.isDemo);
		Assert.Contains("DEMO", GameHarness.Screen());
	}

	[Fact]
	public void APurchaseAfterARefusedOneIsNotReadAsFailedWhenTheStoreSellsIt()
	{
		GameHarness.NewGameToSetMenu();
		Memory.SetString("$on_iap_failure", "<set $iap_failure_shown=true>");
		// Values left over from a refused purchase; a sale must neither read them as a failure nor
		// run the failure script.
		Memory.SetString("iap_fail", "true");
		Memory.SetString("$iap_failure_shown", "false");
		Store.AnswerBought = true;
		try {
			GameHarness.Interact("Flyer", "look");
			GameHarness.Press("SELECT", 2);
			GameHarness.Press("SELECT", 3);
			GameHarness.Press("SELECT", 3);
		} finally {
			// Restored in finally so every other test sees the store refuse.
			Store.AnswerBought = false;
		}
		Assert.Contains("The full game is yours.", GameHarness.Screen());
		Assert.Equal("true", Memory.GetString("$FULL_GAME_UNLOCK"));
		Assert.Equal("false", Memory.GetString("$iap_failure_shown"));
		// The game is locked again for the tests after this one.
		Memory.SetString("$FULL_GAME_UNLOCK", "false");
		Memory.SetString("$UNLOCK", "false");
	}

	[Fact]
	public void TheEXButtonShowsOnlyWithLeadOnAndStartsEXThroughTheEndlessCard()
	{
		Memory.SetString("$ach_leadOn", "false");
		GameHarness.LaunchToMainMenu();
		// Without $ach_leadOn the main menu has no EX button at all.
		Assert.Null(GameObject.Find("EXButton"));

		Memory.SetString("$ach_leadOn", "true");
		Memory.SetString("started_game", "false");
		Memory.SetString("$answered_call", "false");
		// No EX save is left over from another test.
		Memory.Delete("EX_Memory");
		GameHarness.LaunchToMainMenu();
		GameHarness.Press("UP", 3);
		Assert.Equal("EXButton", MenuManager.ActiveMenu().gameObject.name);
		GameHarness.Press("SELECT", 6);
		Assert.Contains("Endless", GameHarness.Screen());
		GameHarness.Run(25);
		Assert.Equal("6", Memory.GetString("$chapter"));
		Assert.Equal("SunsetApartment", Memory.GetString("currentSet"));
		Assert.Contains("The phone will not stop ringing.", GameHarness.Screen());

		// The frame run below must not write an EX save; what was saved is then deleted.
		Memory.SetString("$exSaveOnFlush", "false");
		Memory.SetString("$ach_leadOn", "false");
		GameHarness.Run(1);
		Memory.Delete("EX_Memory");
	}

	[Fact]
	public void AfterTheEXSaveStopsAtTheDemoLimitTheEXButtonTakesNoSecondSelect()
	{
		GameHarness.Launch();
		Memory.SetString("$ach_leadOn", "true");
		Memory.SetString("started_game", "true");
		Memory.SetString("$chapter", "6");
		// The save is run to the end here rather than as a coroutine, so it is on disk before the
		// relaunch.
		var save = Memory.Save("EX_Memory");
		while (save.MoveNext()) { }
		GameHarness.LaunchToMainMenu();
		GameHarness.Press("DOWN");
		GameHarness.Press("DOWN");
		foreach (string button in new[] { "UP", "UP", "UP" }) GameHarness.Press(button);
		Assert.Equal("EXButton", MenuManager.ActiveMenu().gameObject.name);
		GameHarness.Press("SELECT", 2);
		Assert.Contains("past the end of the demo", GameHarness.Screen());
		GameHarness.Press("SELECT");
		// The second select after the notice must leave the menu where it was.
		GameHarness.Press("SELECT", 2);
		Assert.DoesNotContain("past the end of the demo", GameHarness.Screen());
		Assert.Equal("EXButton", MenuManager.ActiveMenu().gameObject.name);

		Memory.SetString("$completed_demo", "false");
		Memory.SetString("$ach_leadOn", "false");
		Memory.Delete("EX_Memory");
	}
}
