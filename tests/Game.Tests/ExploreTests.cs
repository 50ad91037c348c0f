/*
 * Drives the game through GameHarness into SunsetApartment's set menu and checks hotspot
 * navigation, interaction menus, mouse selection, set scrolling kept in Memory, SetTag action
 * scripts and conditionals. The static helpers read the live set menu through
 * SceneManager.Instance, so each test calls NewGameToSetMenu before looking anything up, or builds
 * its own objects. Memory and the singleton managers are shared between tests, which run one at a
 * time across the assembly, so a test that changes a lasting Memory key puts it back.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

// Job 6: exploring a set (SunsetApartment and its explore.txt dialogs): hotspots, interactions, side menu, scrolling.
public class ExploreTests
{
	/// <summary>
	/// Read through the singleton on every access rather than cached, so it follows whatever set
	/// menu SceneManager holds at that moment.
	/// </summary>
	static SetMenu Set { get { return SceneManager.Instance.setMenu; } }

	/// <summary>
	/// First menu item whose hotspot object has this name, or null when the set menu lists none;
	/// tests use the null to check that a hotspot is absent.
	/// </summary>
	static SetMenu.SetMenuItem Item(string name)
	{
		return Set.menuItems.Find(i => i.item.name == name);
	}

	/// <summary>
	/// SetTag on the first object SceneManager finds under this name; the test fails if the lookup
	/// finds nothing.
	/// </summary>
	static SetTag Tag(string name)
	{
		return SceneManager.Instance.GetObject(name)[0].GetComponent<SetTag>();
	}

	/// <summary>
	/// Each button is pressed in turn, with GameHarness.Press's default of one second run after it.
	/// </summary>
	static void Presses(params string[] buttons)
	{
		foreach (string button in buttons)
			GameHarness.Press(button);
	}

	[Fact]
	public void MovesBetweenHotspotsRunsTheirInteractionsScrollsAndReachesTheSideMenu()
	{
		GameHarness.NewGameToSetMenu();
		Assert.Equal("Radio", Set.selected.item.name);
		// Four RIGHTs from Radio reach a hotspot whose SELECT opens its interaction menu.
		Presses("RIGHT", "RIGHT", "RIGHT", "RIGHT", "SELECT");
		Assert.IsType<InteractionMenu>(MenuManager.ActiveMenu());
		// After the second icon's action, UP lands the set menu on Letter.
		Presses("RIGHT", "SELECT", "UP");
		Assert.Equal("Letter", Set.selected.item.name);
		// Two SELECTs and two more seconds bring the letter's description onto the screen.
		Presses("SELECT", "SELECT");
		GameHarness.Run(2);
		Assert.Contains("An unsent letter.", GameHarness.Screen());
		Presses("SELECT", "RIGHT");
		Assert.Contains("Curtain", GameHarness.Screen());
		// The scroll moves the set to currX -160 and brings Window into the menu, although it is
		// absent at the start.
		Presses("SELECT", "RIGHT", "SELECT");
		GameHarness.Run(1);
		Assert.Equal(-160, Memory.GetFloat("currX"));
		Assert.NotNull(Item("Window"));
		// BACK hands input to the side menu, the text menu, shown with the SidebarItems panel.
		Presses("BACK");
		Assert.Same(SceneManager.Instance.guiObjects.textMenu, MenuManager.ActiveMenu());
		Assert.Equal("SidebarItems", SceneManager.Instance.sidebar.panelSprite.spriteName);
		// The text menu's cloned arrow must be visible and playing its point animation; RIGHT then
		// returns input to the set menu.
		RagePixelSprite arrow = SceneManager.Instance.guiObjects.textMenu.transform.Find("Arrow(Clone)").GetComponent<RagePixelSprite>();
		Assert.True(arrow.gameObject.activeSelf);
		Assert.Equal("point", arrow.lastAnimation);
		Presses("RIGHT");
		Assert.Same(Set, MenuManager.ActiveMenu());
	}

	[Fact]
	public void NeighboursFollowPositionsTheRegionAndAHotspotsOwnLinksAsActionsChangeTheSet()
	{
		GameHarness.NewGameToSetMenu();
		// Neighbours follow the hotspots' positions: Lamp above Bed, Dresser to its right, and
		// Door's right neighbour is an item named Right.
		Assert.Same(Item("Lamp"), Item("Bed").up);
		Assert.Same(Item("Dresser"), Item("Bed").right);
		Assert.Equal("Right", Item("Door").right.item.name);
		// Window and Radiator are not menu items at the start, though the Radiator object exists
		// and plays its hiss animation.
		Assert.Null(Item("Window"));
		Assert.Null(Item("Radiator"));
		Assert.Equal("hiss", GameObject.Find("Radiator").GetComponent<RagePixelSprite>().lastAnimation);
		Assert.Same(Item("Lamp"), Item("Radio").right);

		// Using the Drawer relinks Radio's right neighbour from Lamp to Letter.
		Tag("Drawer").Trigger("use");
		Assert.Same(Item("Letter"), Item("Radio").right);
		// LampLight is off until the Lamp is used.
		Assert.False(SceneManager.Instance.GetObject("LampLight")[0].activeSelf);
		Tag("Lamp").Trigger("use");
		Assert.True(SceneManager.Instance.GetObject("LampLight")[0].activeSelf);
		Tag("Radio").Trigger("use");
		Assert.Equal("Radio", Memory.GetString("currMusic"));
		// Window is triggered through its SetTag even though it is not yet a menu item; its use
		// asks the doors to close.
		Tag("Window").Trigger("use");
		Assert.True(SceneManager.Instance.guiObjects.doors.shouldClose);
	}

	// The mouse from the screen's corner onto the centre of the named object's sprite.
	static void MouseOntoSpriteCentre(string name)
	{
		// One frame at the corner first, so that the move onto the sprite is a change of position
		// between frames.
		Input.MoveMouse(Vector3.zero);
		PlayerLoop.Step();
		// The sprite centre is the renderer's world bounds centre, converted to screen pixels by
		// the main camera.
		Input.MoveMouse(Camera.main.WorldToScreenPoint(GameObject.Find(name).GetComponent<Renderer>().bounds.center));
		GameHarness.Run(0.1f);
	}

	[Fact]
	public void TheMouseOnAHotspotsSpriteCentreSelectsItAndSelectOpensItsInteractionMenu()
	{
		GameHarness.NewGameToSetMenu();
		// Hovering alone selects Notepad; SELECT then opens an interaction menu targeting it.
		MouseOntoSpriteCentre("Notepad");
		Assert.Equal("Notepad", Set.selected.item.name);
		GameHarness.Press("SELECT");
		InteractionMenu menu = Assert.IsType<InteractionMenu>(MenuManager.ActiveMenu());
		Assert.Equal("Notepad", menu.targetObject.name);
	}

	[Fact]
	public void AnInteractionIconAnswersAClickAtItsSpriteCentre()
	{
		GameHarness.NewGameToSetMenu();
		MouseOntoSpriteCentre("Notepad");
		GameHarness.Press("SELECT");
		// The look icon is a sprite object too, so the same helper hovers it; the button goes down
		// and up before any frame runs, and the click is still expected to register.
		MouseOntoSpriteCentre("look");
		Input.SetMouseButton(0, true);
		Input.SetMouseButton(0, false);
		GameHarness.Run(3);
		Assert.Contains("A notepad by the phone.", GameHarness.Screen());
	}

	[Fact]
	public void AHotspotReachedWhileALineWaitedAnswersTheNextClick()
	{
		GameHarness.NewGameToSetMenu();
		// Looking at the Lamp leaves its dialog waiting on a line, so the first click on Console
		// only ends it and returns to the set menu, and the second click opens Console's
		// interaction menu.
		GameHarness.Interact("Lamp", "look", 3);
		GameHarness.Click("Console");
		Assert.IsType<SetMenu>(MenuManager.ActiveMenu());
		GameHarness.Click("Console");
		InteractionMenu menu = Assert.IsType<InteractionMenu>(MenuManager.ActiveMenu());
		Assert.Equal("Console", menu.targetObject.name);
	}

	[Fact]
	public void ScrollingIsKeptInMemoryUnlessLocked()
	{
		GameHarness.NewGameToSetMenu();
		NavigationWidget navigation = SceneManager.Instance.guiObjects.navigation;
		// A held right trigger is fed straight into navigation to scroll the set.
		SceneManager.Instance.CheckNavigationForInput(new InputEvent((int)InputFlag.RIGHT_TRIGGER_HOLD));
		GameHarness.Run(2);
		// The scroll records scrollSet and currX -160, marks the street as seen, and leaves only
		// the left arrow showing.
		Assert.True(Memory.GetBool("scrollSet"));
		Assert.Equal(-160, Memory.GetFloat("currX"));
		Assert.Equal("true", Memory.GetString("$seen_street"));
		Assert.True(navigation.left.gameObject.activeSelf);
		Assert.False(navigation.right.gameObject.activeSelf);
		// While the Pigeon's talk dialog runs, the Pigeon is not a menu item; SELECT with three
		// seconds moves the dialog on.
		Tag("Pigeon").Trigger("talk");
		Assert.Null(Item("Pigeon"));
		GameHarness.Press("SELECT", 3);

		// The left arrow scrolls back: scrollSet clears and Bed is a menu item again.
		navigation.left.Trigger(string.Empty);
		GameHarness.Run(2);
		Assert.False(Memory.GetBool("scrollSet"));
		Assert.NotNull(Item("Bed"));

		// With scrollMemoryLocked true, the right arrow's scroll is not recorded; the key is set
		// back to false so it does not carry into later tests, which share Memory.
		Memory.SetString("scrollMemoryLocked", "true");
		navigation.right.Trigger(string.Empty);
		GameHarness.Run(2);
		Memory.SetString("scrollMemoryLocked", "false");
		Assert.False(Memory.GetBool("scrollSet"));
	}

	[Fact]
	public void ActionScriptsRunEveryTagOfALineTagsHeldInVariablesAndAForcedOrOverriddenTrigger()
	{
		// A bare SetTag on a new object, with its action scripts set in code.
		SetTag tag = new GameObject("ScriptedTag", typeof(SetTag)).GetComponent<SetTag>();
		// Both tags of the first line run in order, so $second copies the new value of $first; the
		// second line's tag is whatever $held holds, itself a quoted tag setting $third.
		tag.ActionList["look"] = new[] { "Text <set $first=one> between <set $second=$first>", "<$held>" };
		tag.ActionList["use"] = new[] { "<set $used=yes>" };
		Memory.SetString("$held", "\"<set $third=three>\"");
		tag.Trigger("look");
		Assert.Equal("one", Memory.GetString("$first"));
		Assert.Equal("one", Memory.GetString("$second"));
		Assert.Equal("three", Memory.GetString("$third"));

		Memory.SetString("$used", "no");
		// After ForceTag("use"), triggering look runs use's script.
		tag.ForceTag("use");
		tag.Trigger("look");
		Assert.Equal("yes", Memory.GetString("$used"));

		bool overridden = false;
		// An overrideTrigger replaces the script: use runs the delegate, and $used stays no.
		tag.overrideTrigger = () => overridden = true;
		Memory.SetString("$used", "no");
		tag.Trigger("use");
		Assert.True(overridden);
		Assert.Equal("no", Memory.GetString("$used"));
		// Destroyed so that the scripted tag does not stay in the scene for later tests.
		Object.Destroy(tag.gameObject);
	}

	[Theory]
	[InlineData("EQ", "1.0", "1", false)]
	[InlineData("NEQ", "true", "false", true)]
	[InlineData("LT", "2", "10", true)]
	public void ConditionalsCompareTextForEqualityAndNumbersForOrder(string eval, string stored, string value, bool expected)
	{
		// EQ compares as text, so 1.0 and 1 differ; LT compares as numbers, so 2 is below 10 even
		// though it sorts after 10 as text.
		Memory.SetString("$cond", stored);
		SetOnConditional.ConditionalItem item = new SetOnConditional.ConditionalItem();
		item.variable = "$cond";
		item.eval = (SetOnConditional.ConditionalItem.Evaluator)System.Enum.Parse(typeof(SetOnConditional.ConditionalItem.Evaluator), eval);
		item.value = value;
		Assert.Equal(expected, item.EvaluatesTo());
	}
}
