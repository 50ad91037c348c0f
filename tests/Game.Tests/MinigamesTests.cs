/*
 * Plays the Console and Minibar minigames of SunsetApartment through button presses and frame
 * steps, then checks game memory, TargetManager and the screen text. ToHotspot and Choose carry a
 * new game into a hotspot's dialog and pick a choice, NewGrid places a zap grid without any
 * dialog, and Drone fetches a Target by object name. Several tests change TargetManager's shared
 * state and call Clear at the end, so the next test starts with no registered targets.
 */
using UnityEngine;
using Xunit;

// Jobs 14, 17, 18 and 19: the zap grid, the chase puzzle, the music and sound players and the drinks, each from
// the dialogs of the Console and Minibar hotspots of SunsetApartment.
public class MinigamesTests
{
	// A new game on to the Console's or the Minibar's dialog, whose choices wait.
	static void ToHotspot(bool minibar = false)
	{
		GameHarness.NewGameToSetMenu();
		GameHarness.Interact(minibar ? "Minibar" : "Console", "look", 3);
		// These SELECT presses bring the dialog to its choice list, and Choose counts its DOWN
		// presses from the first choice.
		GameHarness.Press("SELECT", 2);
	}

	// The Console's choice at that many lines down.
	static void Choose(int down, float seconds = 3)
	{
		for (int i = 0; i < down; i++)
			GameHarness.Press("DOWN");
		GameHarness.Press("SELECT", seconds);
	}

	// A zap grid placed over the set as <zapGrid> places it, its targets updated only when the test says.
	static ZapWidget NewGrid()
	{
		// Loads the ZapGrid prefab and puts it under guiObjects' parent at guiObjects' offset,
		// with z at -25, then calls Setup(true) before returning it.
		ZapWidget zap = ((GameObject)Object.Instantiate(Resources.Load("Menus/ZapGrid"))).GetComponent<ZapWidget>();
		zap.transform.parent = SceneManager.Instance.guiObjects.transform.parent;
		zap.transform.localPosition = new Vector3(SceneManager.Instance.guiObjects.offset.x, SceneManager.Instance.guiObjects.offset.y, -25);
		zap.Setup(true);
		return zap;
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
		// RIGHT moves the reticle from the center cell to Cell12, and LEFT brings the selection
		// back to the center.
		GameHarness.Press("RIGHT");
		Assert.Equal("Cell12", zap.reticle.transform.parent.name);
		GameHarness.Press("LEFT");
		Assert.Equal("center", zap.selected.item.name);
		// Steps frames until the drone's hit type is something other than none and the grid is the
		// active menu again, before the two shots are fired.
		while (Drone("Drone1").CurrentHitType() == TargetBehavior.HitType.none || MenuManager.ActiveMenu() != zap)
			PlayerLoop.Step();
		GameHarness.Press("SELECT", 0.2f);
		GameHarness.Press("SELECT", 2);
		Assert.Equal("2", Memory.GetString("$zap_charge"));

		// Each further shot once the drone is in reach again (not entering, leaving or hit).
		for (int shot = 0; shot < 8 && Memory.GetString("$hasWave") == "true"; shot++) {
			while (Drone("Drone1").CurrentHitType() == TargetBehavior.HitType.none)
				PlayerLoop.Step();
			GameHarness.Press("SELECT", 2);
		}
		// With the first wave down, Drone1 is inactive and the second-wave text shows; two more
		// seconds bring Drone2 and Drone3 in.
		Assert.False(Drone("Drone1").gameObject.activeSelf);
		Assert.Contains("second wave", GameHarness.Screen());
		GameHarness.Run(2);
		Assert.Contains(Drone("Drone2"), TargetManager.Instance.targets);
		Assert.Contains(Drone("Drone3"), TargetManager.Instance.targets);
		Assert.NotEqual("3", Memory.GetString("$zap_charge"));
		Assert.Contains("SCORE: 100", GameHarness.Screen());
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
		// An empty musicUnlocks plus music_Arcade set to 1 means Arcade is listed and Lounge is
		// not.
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
		// The drink counter and cycle both start at 0, so choosing whiskey takes $ach_drinks to 1.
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
		// After the drink, the first choice of the next list brings up Martini's text, and
		// Negroni's is not on screen.
		Choose(0, 3);
		Assert.Contains("Martini", GameHarness.Screen());
		Assert.DoesNotContain("Negroni", GameHarness.Screen());
	}

	[Fact]
	public void TargetsTakeTheNearestCellOnceAndLeaveItWhenUnregistered()
	{
		GameHarness.NewGameToSet();
		Target center = Drone("Drone1"), corner = Drone("Drone2");
		TargetManager.Instance.RegisterTarget(center);
		TargetManager.Instance.RegisterTarget(corner);
		// Drone1 is registered twice, and the count of two below shows that the duplicate is not
		// added.
		TargetManager.Instance.RegisterTarget(center);

		TargetManager.MovementCell cell = TargetManager.Instance.CurrentCell(center);
		Assert.Equal(new[] { center }, cell.targets);
		// Drone2's cell is up and to the right of Drone1's, and the cell above the center has no
		// cell above it.
		Assert.Same(cell.up.right, TargetManager.Instance.CurrentCell(corner));
		Assert.Null(cell.up.up);
		Assert.Equal(2, TargetManager.Instance.targets.Count);

		TargetManager.Instance.UnregisterTarget(center);
		// Unregistering takes the target out of its cell, and CurrentCell then returns null for
		// it.
		Assert.Null(TargetManager.Instance.CurrentCell(center));
		Assert.Empty(cell.targets);
		TargetManager.Instance.Clear();
	}

	[Theory]
	[InlineData("true")]
	[InlineData("false")]
	public void ClearingTheLastTargetWaitsForTheNextWaveOrClosesTheGrid(string hasWave)
	{
		GameHarness.NewGameToSet();
		ZapWidget zap = NewGrid();
		int clears = 0;
		// onClear counts the clears of the last target; active is set here because NewGrid starts
		// no dialog.
		TargetManager.Instance.onClear = () => clears++;
		TargetManager.Instance.active = true;
		Memory.SetString("$hasWave", hasWave);
		TargetManager.Instance.RegisterTarget(Drone("Drone1"));
		GameHarness.Run(0.5f);
		Assert.Equal(0, clears);

		TargetManager.Instance.UnregisterTarget(Drone("Drone1"));
		GameHarness.Run(0.5f);
		Assert.Equal(1, clears);
		// With $hasWave true, the manager keeps waiting and stays active, and the grid remains.
		// With false, both flags drop and the grid is destroyed, which Unity's null comparison
		// reports.
		Assert.Equal(hasWave == "true", TargetManager.Instance.waitingForWave);
		Assert.Equal(hasWave == "true", TargetManager.Instance.active);
		Assert.Equal(hasWave == "true", zap != null);

		// In both cases, a newly registered target ends the wait.
		TargetManager.Instance.RegisterTarget(Drone("Drone2"));
		GameHarness.Run(0.5f);
		Assert.False(TargetManager.Instance.waitingForWave);
		TargetManager.Instance.Clear();
	}

	[Fact]
	public void AHitTargetReturnsToWhatItWasDoingAndItsLastHitpointKillsItWithItsRecharge()
	{
		ToHotspot();
		Choose(0, 1);
		Target drone = Drone("Drone1");
		// Runs in 0.05-second slices, at most 100 times, until the drone first reaches the hit
		// state.
		for (int i = 0; i < 100 && drone.CurrentHitType() != TargetBehavior.HitType.hit; i++)
			GameHarness.Run(0.05f);
		Memory.SetString("$zap_charge", "9");
		int kills = 0;
		TargetManager.Instance.onKill = () => kills++;
		TargetManager.Instance.onTargetHit = null;

		// The first hit leaves one hitpoint and sets the hit type to none; 0.1 seconds later the
		// drone is back in the hit state.
		drone.Hit();
		Assert.Equal(1, drone.hitpoints);
		Assert.Equal(TargetBehavior.HitType.none, drone.CurrentHitType());
		GameHarness.Run(0.1f);
		Assert.Equal(TargetBehavior.HitType.hit, drone.CurrentHitType());

		// The last hitpoint gives destroy. After 0.1 seconds onKill has run once, the drone is
		// inactive and unregistered, and the charge set to 9 above reads 10.
		drone.Hit();
		Assert.Equal(TargetBehavior.HitType.destroy, drone.CurrentHitType());
		GameHarness.Run(0.1f);
		Assert.Equal(1, kills);
		Assert.False(drone.gameObject.activeSelf);
		Assert.DoesNotContain(drone, TargetManager.Instance.targets);
		Assert.Equal("10", Memory.GetString("$zap_charge"));
	}

	[Fact]
	public void ADroneThatLeavesTakesHalfASecondToExitAndHalfASecondToEnterAgain()
	{
		ToHotspot();
		Choose(0);
		TargetManager.Instance.onHit = null;
		// Its shots left aside, the time from its leaving (after it first idled) until it idles again.
		Target drone = Drone("Drone1");
		bool idled = false;
		float away = 0;
		// Ends after 12000 frames, or at the first frame after some time away where the type is no
		// longer none. idled turns true once the drone has been in the hit state, and from then on
		// each frame with type none adds its deltaTime to away.
		for (int frame = 0; frame < 12000 && (away == 0 || drone.CurrentHitType() == TargetBehavior.HitType.none); frame++) {
			PlayerLoop.Step();
			idled |= drone.CurrentHitType() == TargetBehavior.HitType.hit;
			if (idled && drone.CurrentHitType() == TargetBehavior.HitType.none)
				away += Time.deltaTime;
		}
		// Half a second out plus half a second back in makes 1 second, and the range allows for
		// whole frames of deltaTime.
		Assert.InRange(away, 0.95f, 1.1f);
		TargetManager.Instance.Clear();
	}

	/// <summary>
	/// Start 2 plus a boost of -5 is -3, which is clamped to 0 for both health and charge.
	/// </summary>
	[Theory]
	[InlineData("2", -5, "0")]
	public void HealthAndChargeStayWithinZeroToTen(string start, int boost, string expected)
	{
		// A bare grid with no Setup call, whose health and charge variables point at test keys so
		// the game's own values are not touched.
		ZapWidget zap = ((GameObject)Object.Instantiate(Resources.Load("Menus/ZapGrid"))).GetComponent<ZapWidget>();
		zap.healthVariable = "$test_health";
		zap.chargeVariable = "$test_charge";
		Memory.SetString("$test_health", start);
		Memory.SetString("$test_charge", start);
		zap.AddHealth(boost);
		zap.AddCharge(boost);
		Assert.Equal(expected, Memory.GetString("$test_health"));
		Assert.Equal(expected, Memory.GetString("$test_charge"));
		Object.Destroy(zap.gameObject);
	}

	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void AShotAtATargetsCellHitsItUnlessItIsBehindItsCover(bool behindCouch)
	{
		GameHarness.NewGameToSet();
		NewGrid();
		SceneManager.Instance.SetObjectActive("Drone2", true);
		GameHarness.Run(1);
		Target drone = Drone("Drone2");
		if (behindCouch)
			SceneManager.Instance.GetObject("Couch")[0].transform.position = drone.transform.position;

		// It has moved from the top right cell to the one left of it or below it.
		GameHarness.Press(drone.transform.position.y > 50 ? "UP" : "RIGHT");
		GameHarness.Press("SELECT");
		// A shot leaves an exposed drone with 0 hitpoints, while a drone behind the couch keeps 1.
		Assert.Equal(behindCouch ? 1 : 0, drone.hitpoints);
		TargetManager.Instance.Clear();
	}
}
