using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

// Jobs 13, 15 and 16: the maintenance puzzle, the glyph puzzle and the maze, each a game on the Laptop in SunsetApartment.
public class PuzzleTests
{
	/// <summary>
	/// Dialog file of the laptop games; the tests below start its MaintMoved node directly with
	/// LoadDialog.
	/// </summary>
	const string File = "SunsetApartment/minigames";

	// A new game to the set menu, the Laptop used, and the laptop's game on that line, run that many seconds. The glyph
	// widget lives outside the scene root, so a widget left by an earlier test goes first, as in a new run of the program.
	static void PlayLaptopGame(int line, float seconds = 4)
	{
		GameHarness.NewGameToSetMenu();
		if (SceneManager.Instance.gw != null) UnityEngine.Object.Destroy(SceneManager.Instance.gw.gameObject);
		GameHarness.Interact("Laptop", "use", 3);
		// The line is the number of DOWN presses from the first entry: 0 is the maintenance game,
		// 1 the map and 2 the glyphs.
		for (int i = 0; i < line; i++) GameHarness.Press("DOWN");
		GameHarness.Press("SELECT", seconds);
	}

	// Runs until the screen matches the pattern (at most that many seconds), then two seconds more for the typing
	// to end; returns the screen then.
	static string RunUntil(string pattern, int seconds)
	{
		// The pattern is tested before each second, so a screen that already matches costs only
		// the two extra seconds.
		for (int i = 0; i < seconds && !Regex.IsMatch(GameHarness.Screen(), pattern); i++) GameHarness.Run(1);
		GameHarness.Run(2);
		return GameHarness.Screen();
	}

	[Fact]
	public void MaintenanceTogglesTwoDoorsThenDekkerMovesToAnOutcome()
	{
		PlayLaptopGame(0);
		MaintenanceChase chase = Assert.IsType<MaintenanceChase>(MenuManager.ActiveMenu());
		// The selection starts on the player's own door, in state 6. These tests take 6 as closed
		// and 5 as open, and a select swaps them.
		Assert.Equal("NS Node [2, 2]", chase.selected.item.name);
		Assert.Equal(6, Memory.GetInt("NS_2_2_State"));

		// Dekker two cells ahead, his one way out the open door south to the cell ahead: his move ends at the door ahead.
		// The own door is toggled second and still hands the turn to Dekker.
		Memory.SetInt("DekkerPositionX", 2);
		Memory.SetInt("DekkerPositionY", 4);
		Memory.SetInt("EW_1_4_State", 7);
		Memory.SetInt("EW_2_4_State", 7);
		Memory.SetInt("NS_2_3_State", 5);

		GameHarness.Press("UP");
		Assert.Equal("EW Node [2, 3]", chase.selected.item.name);
		// The starting state of the door above is not fixed, so it is read first and the toggle is
		// checked against it.
		int door = Memory.GetInt("EW_2_3_State");
		GameHarness.Press("SELECT", 2);
		Assert.Equal(door == 5 ? 6 : 5, Memory.GetInt("EW_2_3_State"));
		// DOWN returns to the own door, and its select opens it from 6 to 5.
		GameHarness.Press("DOWN");
		GameHarness.Press("SELECT", 2);
		Assert.Equal(5, Memory.GetInt("NS_2_2_State"));

		Assert.Contains("The door ahead of you bursts open.", RunUntil("bursts open", 30));
		// Select moves past the burst-open line to game over. The game then hands back to the set
		// menu, which takes clicks again.
		GameHarness.Press("SELECT", 4);
		Assert.Contains("Dekker grabs you. Game over.", GameHarness.Screen());
		Assert.IsType<SetMenu>(MenuManager.ActiveMenu());
		GameHarness.Click("Bed");
		Assert.IsType<InteractionMenu>(MenuManager.ActiveMenu());
	}

	[Fact]
	public void ADoorToggledTwiceIsNoMoveAndTheOwnDoorStaysOpenWithOneSpaceLeft()
	{
		PlayLaptopGame(0);
		GameHarness.Press("UP");
		int door = Memory.GetInt("EW_2_3_State");
		// Two selects on one door restore its state and count as no move, so the game stays on.
		GameHarness.Press("SELECT");
		GameHarness.Press("SELECT", 2);
		Assert.Equal(door, Memory.GetInt("EW_2_3_State"));
		Assert.IsType<MaintenanceChase>(MenuManager.ActiveMenu());

		// With one space left, the own door opens once, a second select is refused and the door
		// stays at 5.
		Memory.SetString("$PlayerSpaces", "1");
		GameHarness.Press("DOWN");
		GameHarness.Press("SELECT", 3);
		GameHarness.Press("SELECT", 3);
		Assert.Contains("That door will not move.", GameHarness.Screen());
		Assert.Equal(5, Memory.GetInt("NS_2_2_State"));
	}

	[Theory]
	[InlineData("north", "The door ahead of you bursts open.")]
	[InlineData("south", "Dekker grabs you.")]
	[InlineData("east", "from the left")]
	[InlineData("west", "from the right")]
	public void DekkerNextDoorBreaksItAndComesFromTheSideThePlayerFaces(string facing, string outcome)
	{
		PlayLaptopGame(0);
		Memory.SetInt("DekkerPositionX", 2);
		Memory.SetInt("DekkerPositionY", 3);
		Memory.SetString("$PlayerOrientation", facing);
		// Starts Dekker's move node without a player turn.
		SceneManager.Instance.LoadDialog(File, "MaintMoved");

		Assert.Contains(outcome, RunUntil(outcome, 10));
		// Only facing north shows a line before game over, and a select passes it.
		if (facing == "north") GameHarness.Press("SELECT", 4);
		Assert.Contains("Game over", GameHarness.Screen());
		// Whatever the facing, the own door ends broken (8) and Dekker ends on row 2, one up from
		// 3.
		Assert.Equal(8, Memory.GetInt("NS_2_2_State"));
		Assert.Equal("true", Memory.GetString("$dekkerDoorExplosion"));
		Assert.Equal(2, Memory.GetInt("DekkerPositionY"));
	}

	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void DekkerWalksThroughAnOpenDoorAndBreaksAClosedOne(bool eastOpen)
	{
		PlayLaptopGame(0);
		Memory.SetInt("EW_0_0_State", eastOpen ? 5 : 6);
		Memory.SetInt("NS_0_0_State", 6);
		// With east open (5), Dekker ends at (1, 0) and neither door changes. With both closed
		// (6), one of them ends at 8.
		MaintenanceChase.activeMenu.UpdateEnemy(1);

		Assert.Contains("Dekker stops at", RunUntil("Dekker stops at", 15));
		if (eastOpen) {
			Assert.Equal(new[] { 1, 0, 5, 6 }, new[] { Memory.GetInt("DekkerPositionX"), Memory.GetInt("DekkerPositionY"), Memory.GetInt("EW_0_0_State"), Memory.GetInt("NS_0_0_State") });
		}
		else {
			Assert.True(Memory.GetInt("EW_0_0_State") == 8 || Memory.GetInt("NS_0_0_State") == 8);
		}
	}

	[Fact]
	public void DekkerMakingABeelineWithOnlyAWallCloserToThePlayerStillMoves()
	{
		// Dekker east of the player, the blank wall of the player's room between them: no closer cell to go to.
		PlayLaptopGame(0);
		Memory.SetInt("DekkerPositionX", 3);
		Memory.SetInt("DekkerPositionY", 2);
		MaintenanceChase.beeline = true;
		MaintenanceChase.activeMenu.UpdateEnemy(1);

		Assert.Contains("Dekker stops at", RunUntil("Dekker stops at", 15));
		// He must not end in column 2, across the wall.
		Assert.NotEqual(2, Memory.GetInt("DekkerPositionX"));
	}

	// The maze's cells in the order MapMazeWidget lays them out (x, then y).
	static MazeMapCell Cell(int x, int y)
	{
		// Five cells a column, so (2, 3) is child 13.
		return SceneManager.Instance.mazeMap.transform.GetChild(x * 5 + y).GetComponent<MazeMapCell>();
	}

	[Fact]
	public void TheTunnelMapShowsTheMazeFromMemoryAndBackClosesIt()
	{
		PlayLaptopGame(1);
		for (int x = 0; x < 5; x++) {
			for (int y = 0; y < 5; y++) {
				string cell = "$tunnel_" + x + "_" + y + "_";
				// A wall is shown wherever the passage is not stored as true, and the exit mark
				// only where FINISH is.
				Assert.Equal(Memory.GetString(cell + "NORTH") != "true", Cell(x, y).north.gameObject.activeSelf);
				Assert.Equal(Memory.GetString(cell + "WEST") != "true", Cell(x, y).west.gameObject.activeSelf);
				Assert.Equal(Memory.GetString(cell + "FINISH") == "true", Cell(x, y).exit.gameObject.activeSelf);
				// The location marker is on (0, 0) only, facing east.
				Assert.Equal(x == 0 && y == 0, Cell(x, y).location.gameObject.activeSelf);
			}
		}
		Assert.Equal("EAST", Cell(0, 0).location.lastAnimation);

		GameHarness.Press("SELECT", 4);
		// Select describes the way east as memory holds it.
		Assert.Contains(Memory.GetString("$tunnel_0_0_EAST") == "true" ? "The way east is open." : "The way east is walled off.", GameHarness.Screen());
		Assert.IsType<MapMazeWidget>(MenuManager.ActiveMenu());
		GameHarness.Press("BACK", 2);
		// Back hides the map's cells and returns to the set menu.
		Assert.False(Cell(0, 0).gameObject.activeSelf);
		Assert.IsType<SetMenu>(MenuManager.ActiveMenu());
	}

	[Theory]
	[InlineData(5, 5)]
	[InlineData(7, 3)]
	[InlineData(1, 6)]
	public void EveryMazeCellIsReachableThroughTwoSidedPassagesAndOneIsTheExit(int width, int height)
	{
		new MazeGenerator().BuildMaze(width, height, "test");
		string[] dirs = { "NORTH", "SOUTH", "EAST", "WEST" };
		// North is +1 in y, south -1.
		int[] dx = { 0, 0, 1, -1 }, dy = { 1, -1, 0, 0 };
		// back[d] is the opposite of dirs[d]: NORTH pairs with SOUTH, EAST with WEST.
		int[] back = { 1, 0, 3, 2 };
		// Cells are numbered y * width + x from (0, 0); with width 7, (3, 2) is 17.
		HashSet<int> seen = new HashSet<int> { 0 };
		Queue<int> queue = new Queue<int>(seen);
		int exits = 0;
		while (queue.Count > 0) {
			// Peek and Dequeue read the same number. x is declared first, so it reads it before
			// the dequeue.
			int x = queue.Peek() % width, y = queue.Dequeue() / width;
			if (Memory.GetString("$test_" + x + "_" + y + "_FINISH") == "true") exits++;
			for (int d = 0; d < 4; d++) {
				if (Memory.GetString("$test_" + x + "_" + y + "_" + dirs[d]) != "true") continue;
				int nx = x + dx[d], ny = y + dy[d];
				Assert.InRange(nx, 0, width - 1);
				Assert.InRange(ny, 0, height - 1);
				// Every passage stays inside the grid and is open from the far side too.
				Assert.Equal("true", Memory.GetString("$test_" + nx + "_" + ny + "_" + dirs[back[d]]));
				if (seen.Add(ny * width + nx)) queue.Enqueue(ny * width + nx);
			}
		}
		// A breadth-first walk from (0, 0) must reach every cell and find exactly one exit. Widths
		// 7 and 1 check a non-square grid and a single column.
		Assert.Equal(width * height, seen.Count);
		Assert.Equal(1, exits);
	}

	// Moves the glyph selection with the d-pad (five glyphs a row, the second row above) and selects each glyph.
	static void SelectGlyphs(GlyphWidget widget, IEnumerable<int> glyphs)
	{
		foreach (int glyph in glyphs) {
			// With no glyph selected, a RIGHT makes a selection before its index is read.
			if (widget.selected == null) GameHarness.Press("RIGHT", 0.1f);
			// Glyph indices run five a row, so 7 is column 2 of row 1.
			int at = Array.IndexOf(widget.glyphSprites, widget.selected.item.GetComponent<RagePixelSprite>());
			for (; at % 5 < glyph % 5; at++) GameHarness.Press("RIGHT", 0.1f);
			for (; at % 5 > glyph % 5; at--) GameHarness.Press("LEFT", 0.1f);
			// There are two rows, so one vertical press at most, and row 1 is reached with UP.
			if (at / 5 != glyph / 5) GameHarness.Press(glyph / 5 == 1 ? "UP" : "DOWN", 0.1f);
			GameHarness.Press("SELECT", 0.1f);
		}
	}

	// The glyphs of the pattern, as the display glyphs were built on them, then as many others as there are wrong ones.
	static List<int> Choice(GlyphWidget widget, int right)
	{
		List<int> pattern = new List<int>(Array.ConvertAll(widget.displayGlyphs, g => g.GetCurrentCellIndex()));
		List<int> choice = pattern.GetRange(0, right);
		// The gaps are filled with the lowest glyphs not in the pattern, so exactly right of the
		// four are correct. With right at 4 the choice is the pattern itself.
		for (int glyph = 0; choice.Count < 4; glyph++) {
			if (!pattern.Contains(glyph)) choice.Add(glyph);
		}
		return choice;
	}

	[Fact]
	public void TheGlyphPatternChosenRightRunsTheSuccessNode()
	{
		PlayLaptopGame(2);
		GlyphWidget widget = Assert.IsType<GlyphWidget>(MenuManager.ActiveMenu());
		SelectGlyphs(widget, Choice(widget, 4));

		Assert.Contains("All 4 glyphs were right.", RunUntil("All 4 glyphs were right", 30));
		Assert.Equal("4", Memory.GetString("$glyphsRight"));
		Assert.False(widget.gameObject.activeSelf);
		Assert.IsType<SetMenu>(MenuManager.ActiveMenu());
	}

	[Theory]
	[InlineData(3)]
	public void AWrongGlyphChoiceCountsTheRightOnesAndIsTriedAgainFromNothing(int right)
	{
		PlayLaptopGame(2);
		GlyphWidget widget = SceneManager.Instance.gw;
		SelectGlyphs(widget, Choice(widget, right));

		Assert.Contains(right + " of 4 glyphs were right.", RunUntil("glyphs were right", 30));
		Assert.Equal(right.ToString(), Memory.GetString("$glyphsRight"));
		// Select after the result returns to the same widget with every glyph turned off.
		GameHarness.Press("SELECT", 3);
		Assert.Same(widget, MenuManager.ActiveMenu());
		Assert.DoesNotContain(widget.glyphSprites, g => g.GetComponent<Glyph>().isActive);
	}

	[Fact]
	public void AGlyphClickedWhileThePuzzleStartsIsIgnored()
	{
		// Only one second after the select, so the click lands while the puzzle is still starting.
		PlayLaptopGame(2, 1);
		TextWriter error = Console.Error;
		StringWriter log = new StringWriter();
		// Error output is caught for the click, and the old writer is put back even if the click
		// throws.
		Console.SetError(log);
		try {
			GameHarness.Click("Glyph(Clone)", 4);
		}
		finally {
			Console.SetError(error);
		}
		Assert.DoesNotContain("Exception", log.ToString());
		Assert.Same(SceneManager.Instance.gw, MenuManager.ActiveMenu());
	}

	[Fact]
	public void WithTheRightGlyphsLockedARetryCountsOnlyTheGlyphsItTurnsOn()
	{
		PlayLaptopGame(2);
		GlyphWidget widget = SceneManager.Instance.gw;
		widget.lockCorrect = true;
		// The pattern is read before any glyph is chosen.
		List<int> pattern = Choice(widget, 4);
		SelectGlyphs(widget, Choice(widget, 3));
		RunUntil("glyphs were right", 30);
		GameHarness.Press("SELECT", 3);

		// The three right ones stay lit for the retry; one of them chosen again stays lit and is still counted.
		SelectGlyphs(widget, new[] { pattern[0], pattern[3] });
		Assert.True(widget.glyphSprites[pattern[0]].GetComponent<Glyph>().isActive);
		Assert.Contains("All 4 glyphs were right.", RunUntil("All 4 glyphs were right", 30));
	}
}
