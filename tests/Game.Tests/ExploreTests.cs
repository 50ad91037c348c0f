using System.Collections.Generic;
using UnityEngine;
using Xunit;

// Job 6: exploring a set (SunsetApartment and its explore.txt dialogs): hotspots, interactions, side menu, scrolling.
public class ExploreTests
{
	static SetMenu Set { get { return SceneManager.Instance.setMenu; } }

	// A new game, through the set's first dialog, to its set menu.
	static void ToSet()
	{
		GameHarness.NewGameToSet();
		GameHarness.Press("SELECT", 2);
		GameHarness.Press("SELECT", 4);
		GameHarness.Press("SELECT", 3);
	}

	static SetMenu.SetMenuItem Item(string name)
	{
		return Set.menuItems.Find(i => i.item.name == name);
	}

	static SetTag Tag(string name)
	{
		return SceneManager.Instance.GetObject(name)[0].GetComponent<SetTag>();
	}

	static void Presses(params string[] buttons)
	{
		foreach (string button in buttons)
			GameHarness.Press(button);
	}

	[Fact]
	public void MovesBetweenHotspotsRunsTheirInteractionsScrollsAndReachesTheSideMenu()
	{
		ToSet();
		Assert.Equal("Radio", Set.selected.item.name);
		Presses("RIGHT", "RIGHT", "RIGHT", "SELECT");
		Assert.IsType<InteractionMenu>(MenuManager.ActiveMenu());
		Presses("RIGHT", "SELECT", "UP");
		Assert.Equal("Letter", Set.selected.item.name);
		Presses("SELECT", "SELECT");
		GameHarness.Run(2);
		Assert.Contains("An unsent letter.", GameHarness.Screen());
		Presses("SELECT", "RIGHT");
		Assert.Contains("Look right", GameHarness.Screen());
		Presses("SELECT", "SELECT");
		Assert.Equal(-160, Memory.GetFloat("currX"));
		Assert.NotNull(Item("Window"));
		Presses("LEFT");
		Assert.Same(SceneManager.Instance.guiObjects.textMenu, MenuManager.ActiveMenu());
		Assert.Equal("SidebarItems", SceneManager.Instance.sidebar.panelSprite.spriteName);
		Presses("RIGHT");
		Assert.Same(Set, MenuManager.ActiveMenu());
	}
}
