using UnityEngine;
using Xunit;

// Jobs 14, 17, 18 and 19: the zap grid, the chase puzzle, the music and sound players and the drinks, each from
// the dialogs of the Console and Minibar hotspots of SunsetApartment.
public class MinigamesTests
{
	// A new game on to the Console's (up from the Bed) or, with right, the Minibar's dialog, whose choices wait.
	static void ToHotspot(bool minibar = false)
	{
		GameHarness.NewGameToSet();
		GameHarness.Press("SELECT", 2);
		GameHarness.Press("SELECT", 4);
		GameHarness.Press("SELECT", 3);
		GameHarness.Press("UP");
		if (minibar)
			GameHarness.Press("RIGHT");
		GameHarness.Press("SELECT");
		GameHarness.Press("SELECT", 3);
		GameHarness.Press("SELECT", 2);
	}

	// The Console's choice at that many lines down.
	static void Choose(int down, float seconds = 3)
	{
		for (int i = 0; i < down; i++)
			GameHarness.Press("DOWN");
		GameHarness.Press("SELECT", seconds);
	}

	static Target Drone(string name)
	{
		return SceneManager.Instance.GetObject(name)[0].GetComponent<Target>();
	}

	[Fact]
	public void ZapGridFiresAtTheCenterUntilTheFirstWaveFallsAndTheSecondComes()
	{
		ToHotspot();
		Choose(0);
		ZapWidget zap = Assert.IsType<ZapWidget>(MenuManager.ActiveMenu());
		Assert.Contains(Drone("Drone1"), TargetManager.Instance.targets);
		Assert.Equal("center", zap.selected.item.name);

		for (int shot = 0; shot < 8 && Memory.GetString("$hasWave") == "true"; shot++)
			GameHarness.Press("SELECT", 2);
		Assert.False(Drone("Drone1").gameObject.activeSelf);
		Assert.Contains("second wave", GameHarness.Screen());
		GameHarness.Run(2);
		Assert.Contains(Drone("Drone2"), TargetManager.Instance.targets);
		Assert.Contains(Drone("Drone3"), TargetManager.Instance.targets);
		Assert.NotEqual("3", Memory.GetString("$zap_charge"));
	}

	[Fact]
	public void ChasePuzzleRunsToTheExitAndItsWinDialogClosesIt()
	{
		ToHotspot();
		Choose(1);
		Assert.IsType<ChaseWidget>(MenuManager.ActiveMenu());
		foreach (string step in new[] { "RIGHT", "RIGHT", "RIGHT", "RIGHT", "DOWN" })
			GameHarness.Press(step, 0.2f);
		GameHarness.Press("DOWN", 3);
		Assert.Contains("You made it out!", GameHarness.Screen());
		Assert.Null(GameObject.Find("ChaseWidget(Clone)"));
	}

	[Fact]
	public void JukeboxListsOnlyUnlockedTracksPlaysOneAndBackUnpauses()
	{
		Memory.SetString("musicUnlocks", string.Empty);
		Memory.SetInt("music_Arcade", 1);
		ToHotspot();
		Choose(2);
		Assert.IsType<MusicTuner>(MenuManager.ActiveMenu());
		Assert.True(SceneManager.Instance.Paused);
		Assert.Contains("Arcade", GameHarness.Screen());
		Assert.DoesNotContain("Lounge", GameHarness.Screen());

		GameHarness.Press("SELECT");
		Assert.NotEqual(-1, AudioManager.Instance.FindClipForSound("Arcade", true));
		GameHarness.Press("BACK", 2);
		Assert.False(SceneManager.Instance.Paused);
		GameHarness.Press("SELECT", 2);
		Assert.IsType<SetMenu>(MenuManager.ActiveMenu());
	}

	[Fact]
	public void SoundTestListsEverySoundTheContentShips()
	{
		ToHotspot();
		Choose(3);
		Assert.IsType<MusicTuner>(MenuManager.ActiveMenu());
		Assert.Contains("ZapHit", GameHarness.Screen());
		Assert.Contains("Operating System Click", GameHarness.Screen());
	}

	[Fact]
	public void MinibarDrinksSetTheDrinkAndCountItThenCycleTwoOthers()
	{
		Memory.SetString("$ach_drinks", "0");
		Memory.SetString("$drink_cycle", "0");
		ToHotspot(true);
		Assert.Contains("Absinthe", GameHarness.Screen());
		Choose(1, 4);
		Assert.Equal("whiskey", Memory.GetString("$drink_name"));
		Assert.Equal("1", Memory.GetString("$ach_drinks"));
		Assert.Equal("true", Memory.GetString("$achPersist_whiskey"));
		Assert.Contains("Whiskey Sour", GameHarness.Screen());

		GameHarness.Press("SELECT", 2);
		Choose(0, 3);
		Assert.Contains("Martini", GameHarness.Screen());
		Assert.DoesNotContain("Negroni", GameHarness.Screen());
	}
}
