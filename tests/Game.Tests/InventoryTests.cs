/*
 * Plays the items flow from SunsetApartment's set menu: an item found through a hotspot's dialog,
 * read and turned into another item from the items menu, used on a hotspot and removed. The other
 * tests check the item list, which items each action can use, and what losing an item does to the
 * set menu's mode. Ownership is a Memory string per item id, "true" or "false", which the tests
 * set directly; BuildInventoryList runs before the static lookups are asked.
 */
using UnityEngine;
using Xunit;

// Job 8: items given and taken by dialogs with the popup, the items menu (@ITEMS@) and using an item on a hotspot.
public class InventoryTests
{
	[Fact]
	public void AnItemIsFoundReadReplacedUsedOnAHotspotAndLost()
	{
		GameHarness.NewGameToSetMenu();
		// Looking at the Dresser gives the Envelope through the inventory popup, which SELECT then
		// dismisses.
		GameHarness.Interact("Dresser", "look", 3);
		Assert.Contains("Envelope added to items", GameHarness.Screen());
		Assert.Same(SceneManager.Instance.inventoryPopup, MenuManager.ActiveMenu());
		GameHarness.Press("SELECT", 2);

		// Two BACKs and a SELECT open the items menu, showing the envelope's description.
		GameHarness.Press("BACK");
		GameHarness.Press("BACK");
		GameHarness.Press("SELECT", 3);
		Assert.Same(SceneManager.Instance.inventoryMenu, MenuManager.ActiveMenu());
		Assert.Contains("Something small rattles inside.", GameHarness.Screen());
		// Opening the envelope turns it into the Brass key, leaving a single item.
		GameHarness.Press("SELECT");
		Assert.Contains("> Open", GameHarness.Screen());
		GameHarness.Press("SELECT", 3);
		Assert.Contains("Envelope has become Brass key", GameHarness.Screen());
		GameHarness.Press("SELECT", 3);
		Assert.Same(SceneManager.Instance.inventoryMenu, MenuManager.ActiveMenu());
		Assert.Single(SceneManager.Instance.inventoryMenu.menuItems);
		GameHarness.Press("BACK");

		// In the Cabinet's interaction menu LEFT reaches the item icon; the key is used, the reply
		// shows, the key is removed, and no owned item takes the key action any more.
		GameHarness.Click("Cabinet");
		GameHarness.Press("LEFT");
		Assert.Contains("Use an item on Cabinet", GameHarness.Screen());
		GameHarness.Press("SELECT", 2);
		Assert.Contains("Too small for a door.", GameHarness.Screen());
		GameHarness.Press("SELECT", 3);
		Assert.Contains("Brass key removed from items", GameHarness.Screen());
		GameHarness.Press("SELECT", 3);
		Assert.Contains("photos of the missing men", GameHarness.Screen());
		Assert.False(InventoryMenu.HasInventoryForAction("key"));
	}

	[Fact]
	public void TheItemListIsReadFromTheLanguagesDataAndAnItemWithoutActionTakesItsSprite()
	{
		InventoryMenu.BuildInventoryList();
		InventoryMenu.InventoryItem key = InventoryMenu.GetInventoryItemByID("$inv_key");
		Assert.Equal("Brass key", key.itemName);
		Assert.Equal("key", key.action);
		Assert.Equal("envelope", InventoryMenu.GetInventoryItemByID("$inv_envelope").action);
		// An id that is not on the list gives null.
		Assert.Null(InventoryMenu.GetInventoryItemByID("$inv_none"));
	}

	[Theory]
	[InlineData("true", "key", true)]
	[InlineData("false", "key", false)]
	public void AnActionHasInventoryOnlyWhenAnItemWithItIsOwned(string keyOwned, string action, bool expected)
	{
		// Only the key takes the key action, so with the envelope not owned the answer follows the
		// key alone.
		InventoryMenu.BuildInventoryList();
		Memory.SetString("$inv_envelope", "false");
		Memory.SetString("$inv_key", keyOwned);
		Assert.Equal(expected, InventoryMenu.HasInventoryForAction(action));
	}

	[Theory]
	[InlineData(false, "$inv_key", false, "")]
	[InlineData(true, "$inv_key", false, "")]
	[InlineData(false, "$inv_envelope", false, "key")]
	[InlineData(false, "$inv_key", true, "key")]
	public void LosingTheItemOfTheSetMenuModeReturnsTheSetMenuToAllHotspots(bool replace, string id, bool silent, string mode)
	{
		GameHarness.NewGameToSetMenu();
		Memory.SetString("$inv_envelope", "true");
		Memory.SetString("$inv_key", "true");
		// Both items are owned and the set menu is put in key mode, which SetMenuMode reports as
		// possible.
		Assert.True(SceneManager.Instance.SetMenuMode("key", true));
		// Only a loss of the key that shows the popup sets currentTag back to "": losing the
		// envelope keeps key mode because the key still has it, and a silent removal of the key
		// leaves key mode in place too.
		if (replace)
			SceneManager.Instance.inventoryPopup.ReplaceItem(id, "$inv_envelope", null, null, silent);
		else
			SceneManager.Instance.inventoryPopup.RemoveItem(id, null, null, silent);
		Assert.Equal("false", Memory.GetString(id));
		Assert.Equal(mode, SceneManager.Instance.setMenu.currentTag);
		Assert.Equal(!silent, SceneManager.Instance.Paused);
		// The popup pauses the game; after 1.5 seconds SELECT dismisses it and play resumes.
		if (!silent) {
			GameHarness.Run(1.5f);
			GameHarness.Press("SELECT");
			Assert.False(SceneManager.Instance.Paused);
		}
	}

	[Fact]
	public void TheItemsOfAHotspotAreTheOwnedItemsWhoseActionItTakes()
	{
		GameHarness.NewGameToSetMenu();
		Memory.SetString("$inv_envelope", "true");
		Memory.SetString("$inv_key", "true");
		// The Cabinet lists only the owned items whose action its tag takes, one of the two, while
		// LoadInventory lists both.
		SceneManager.Instance.LoadInventoryWithSetTag(GameObject.Find("Cabinet").GetComponent<SetTag>());
		Assert.Single(SceneManager.Instance.inventoryMenu.menuItems);
		SceneManager.Instance.LoadInventory();
		Assert.Equal(2, SceneManager.Instance.inventoryMenu.menuItems.Count);
	}
}
