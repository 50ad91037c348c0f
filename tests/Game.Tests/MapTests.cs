/*
 * Checks MapMenu: opening it from the side menu once CityMap has been looked at, previewing a
 * marker's set and travelling there, how BuildMap links markers by their offsets, goal and
 * character markers, BACK, mouse clicks, and the warp hotspots at the Pier. OpenMap relaunches to
 * the main menu, writes currentSet and the goal flags to Memory, loads the map and waits for it to
 * become the active menu, so each test built on it starts from a known map.
 */
using UnityEngine;
using Xunit;

// Job 11: the overworld map (MapMenu) from the side menu, its markers and travel; warps that replay the acts.
public class MapTests
{
	[Fact]
	public void TheMapOpensFromTheSideMenuPreviewsTheOtherSetAndTravelsThere()
	{
		GameHarness.NewGameToSetMenu();
		// The side menu has no Map line until CityMap is looked at; the pattern matches a whole
		// line of any one character, a space and Map.
		Assert.DoesNotMatch(@"(?m)^. Map\r?$", GameHarness.Screen());

		GameHarness.Interact("CityMap", "look");
		Assert.Matches(@"(?m)^. Map\r?$", GameHarness.Screen());

		// BACK and SELECT open the map with the current set's marker selected.
		GameHarness.Press("BACK");
		GameHarness.Press("SELECT", 3);
		MapMenu map = Assert.IsType<MapMenu>(MenuManager.ActiveMenu());
		Assert.Same(map.locationDict["SunsetApartment"], map.Selected);
		Assert.Contains("Sunset Apartments", GameHarness.Screen());

		// RIGHT previews the Pier, and the display root holds only its clone.
		GameHarness.Press("RIGHT");
		Assert.Contains("The Pier", GameHarness.Screen());
		Assert.StartsWith("Pier(Clone)", map.mapDisplayRoot.transform.GetChild(0).name);
		Assert.Equal(1, map.mapDisplayRoot.transform.childCount);

		// SELECT travels: currentSet becomes Pier and its opening line shows; LEFT on the map
		// leads back to the apartment.
		GameHarness.Press("SELECT", 8);
		Assert.Equal("Pier", Memory.GetString("currentSet"));
		Assert.Contains("Fog rolls in over the pier.", GameHarness.Screen());

		GameHarness.Press("BACK");
		GameHarness.Press("SELECT", 3);
		GameHarness.Press("LEFT");
		GameHarness.Press("SELECT", 10);
		Assert.Contains("The apartment is quiet.", GameHarness.Screen());
	}

	static MapMenu OpenMap(string currentSet, string pierGoal = "false")
	{
		GameHarness.LaunchToMainMenu();
		Memory.SetString("currentSet", currentSet);
		Memory.SetString("$Pier_goal", pierGoal);
		Memory.SetString("$SunsetApartment_goal", "false");
		SceneManager.Instance.LoadMap();
		GameHarness.Run(3);
		return Assert.IsType<MapMenu>(MenuManager.ActiveMenu());
	}

	static string Links(SetMenu.SetMenuItem from, SetMenu.SetMenuItem to)
	{
		// Gives each direction from one item that leads to the other as a letter, in L R U D
		// order, so "RU" means both right and up lead there.
		return (from.left == to ? "L" : "") + (from.right == to ? "R" : "") + (from.up == to ? "U" : "") + (from.down == to ? "D" : "");
	}

	[Theory]
	[InlineData(100, -20, "R", "L")]
	[InlineData(20, 100, "U", "D")]
	[InlineData(50, 45, "RU", "LD")]
	public void MarkersLinkAlongTheLongerAxisAndAlongBothWhenNearlyDiagonal(int dx, int dy, string fromHome, string fromPier)
	{
		MapMenu map = OpenMap("SunsetApartment");
		Transform home = map.locationDict["SunsetApartment"].item.transform;
		// The Pier is placed at an offset from home: 100,-20 links only right and left, 20,100
		// only up and down, and 50,45, nearly diagonal, links both ways. The home marker stays
		// first in menuItems.
		map.locationDict["Pier"].item.transform.position = home.position + new Vector3(dx, dy, 0);
		map.BuildMap();

		SetMenu.SetMenuItem homeItem = map.locationDict["SunsetApartment"], pierItem = map.locationDict["Pier"];
		Assert.Equal(fromHome, Links(homeItem, pierItem));
		Assert.Equal(fromPier, Links(pierItem, homeItem));
		Assert.Same(homeItem, map.menuItems[0]);
	}

	[Theory]
	[InlineData("SunsetApartment", "false", "SunsetApartment")]
	[InlineData("SunsetApartment", "true", "SunsetApartment")]
	[InlineData("Pier", "true", null)]
	public void GoalsMarkTheirSetAndTheCharacterStandsAtTheCurrentSetUnlessAGoalIsThere(string currentSet, string pierGoal, string characterAt)
	{
		MapMenu map = OpenMap(currentSet, pierGoal);

		Transform pier = map.locationDict["Pier"].item.transform;
		int goals = 0;
		// Counts the active goal markers, which must be one only when the Pier has its goal.
		foreach (Transform goal in map.goalMarkerParent.transform)
			goals += goal.gameObject.activeSelf ? 1 : 0;
		Assert.Equal(pierGoal == "true" ? 1 : 0, goals);
		Assert.Equal(pierGoal == "true", pier.GetComponent<MapMarker>().isGoal);
		if (pierGoal == "true")
			Assert.Equal(pier.position + new Vector3(-3, 9, 0), pier.GetComponent<MapMarker>().marker.transform.position);

		Transform character = map.characterMarkerParent.transform.GetChild(0);
		Assert.Equal(characterAt != null, character.gameObject.activeSelf);
		if (characterAt != null) {
			Vector3 at = map.locationDict[characterAt].item.transform.position;
			Assert.Equal(new Vector2(at.x + 2, at.y + 9), (Vector2)character.position);
		}
	}

	[Fact]
	public void BackPutsTheCursorOnTheCurrentSetAndGoesBackThere()
	{
		MapMenu map = OpenMap("Pier");
		GameHarness.Press("LEFT");
		Assert.Same(map.locationDict["SunsetApartment"], map.Selected);

		// After a single frame BACK has moved the selection to the current set, the Pier, and 8
		// seconds later the game is back there.
		Input.PressButton("BACK");
		PlayerLoop.Step();
		Assert.Same(map.locationDict["Pier"], map.Selected);
		GameHarness.Run(8);
		Assert.Equal("Pier", Memory.GetString("currentSet"));
		Assert.Contains("Fog rolls in over the pier.", GameHarness.Screen());
	}

	[Fact]
	public void BackWithTheCurrentSetOffTheMapAndNothingSelectedPutsTheCursorOnTheFirstMarker()
	{
		// An empty currentSet matches no marker, so nothing is selected until BACK picks the first
		// marker, the apartment.
		MapMenu map = OpenMap("");
		Assert.Null(map.Selected);

		GameHarness.Press("BACK");
		Assert.Same(map.menuItems[0], map.Selected);
		Assert.Contains("Sunset Apartments", GameHarness.Screen());
	}

	[Fact]
	public void ClickingAMarkerPreviewsItsSetAndClickingAgainTravels()
	{
		MapMenu map = OpenMap("SunsetApartment");
		// Hovering the Pier's collider selects it; the first click previews it with the go marker
		// while currentSet is unchanged, and the second click travels.
		Vector3 pier = map.locationDict["Pier"].item.GetComponent<BoxCollider2D>().bounds.center;
		Input.MoveMouse(Camera.main.WorldToScreenPoint(pier));
		GameHarness.Run(1);
		Assert.Same(map.locationDict["Pier"], map.Selected);
		Click();
		Assert.Contains("The Pier", GameHarness.Screen());
		Assert.True(map.goMarker.activeSelf);
		Assert.Equal("SunsetApartment", Memory.GetString("currentSet"));
		Click();
		GameHarness.Run(8);
		Assert.Equal("Pier", Memory.GetString("currentSet"));
	}

	static void Click()
	{
		// Press and release a frame apart, then a second for the menu to respond.
		Input.SetMouseButton(0, true);
		PlayerLoop.Step();
		Input.SetMouseButton(0, false);
		GameHarness.Run(1);
	}

	[Theory]
	[InlineData("Clock", "3", "1", "", "11:58pm")]
	[InlineData("Clock", "0", "1", "true", "11:58pm")]
	[InlineData("Ferry", "1", "2", "true", "noon")]
	public void WarpAndAdvanceActReplayTheActSetupsUpToTheChapterAndOpenTheMap(string hotspot, string stored, string chapter, string kept, string time)
	{
		GameHarness.LaunchToMainMenu();
		// Each row sets $chapter to stored before the hotspot's use and expects the resulting
		// chapter, $answered_call and $time: the Clock gives 11:58pm, clearing $answered_call from
		// chapter 3 but keeping it from 0, and the Ferry from chapter 1 gives chapter 2 and noon.
		SceneManager.Instance.LoadSet("Pier");
		GameHarness.Run(6);
		Memory.SetString("$chapter", stored);
		Memory.SetString("$answered_call", "true");
		Memory.SetString("$time", "noon");

		// The hotspot is triggered directly; 4 seconds later the map is active on the apartment
		// and $use_warp is true.
		GameObject.Find(hotspot).GetComponent<SetTag>().Trigger("use");
		GameHarness.Run(4);
		MapMenu map = Assert.IsType<MapMenu>(MenuManager.ActiveMenu());
		Assert.Same(map.locationDict["SunsetApartment"], map.Selected);
		Assert.Equal(chapter, Memory.GetString("$chapter"));
		Assert.Equal(kept, Memory.GetString("$answered_call"));
		Assert.Equal(time, Memory.GetString("$time"));
		Assert.Equal("true", Memory.GetString("$use_warp"));
	}
}
