using System;
using UnityEngine;
using Xunit;

// Jobs 9 and 12: save slots of the load panel, load and continue, the save files, the on-screen keyboard.
public class SaveLoadTests : IDisposable
{
	public SaveLoadTests() { ClearSlots(); }

	public void Dispose()
	{
		ClearSlots();
		Memory.SetString("$exSaveOnFlush", "false");
		Memory.SetString("$completed_demo", "false");
	}

	static void ClearSlots()
	{
		foreach (string slot in Memory.SaveFiles()) Memory.Delete(slot);
		Memory.Delete("EX_Memory");
	}

	// Typed keys, one a frame as they come ("\n" is enter, "\b" backspace).
	static void Type(string text)
	{
		foreach (char c in text) {
			Input.Type(c.ToString());
			PlayerLoop.Step();
		}
		GameHarness.Run(1);
	}

	// A new game to the set menu, then the Phone used: its call waits on "Hello?".
	static void CallOnThePhone()
	{
		GameHarness.NewGameToSet();
		GameHarness.Press("SELECT", 2);
		GameHarness.Press("SELECT", 4);
		GameHarness.Press("SELECT", 3);
		GameHarness.Press("RIGHT");
		GameHarness.Press("SELECT");
		GameHarness.Press("RIGHT");
		GameHarness.Press("RIGHT");
		GameHarness.Press("SELECT", 3);
	}

	// From the main menu (Continue tab first) into the load panel.
	static void OpenLoadPanel()
	{
		GameHarness.LaunchToMainMenu();
		GameHarness.Press("DOWN");
		GameHarness.Press("DOWN");
		GameHarness.Press("SELECT");
	}

	[Fact]
	public void SaveUnderATypedNameThenLoadItBackIntoTheSetAndItsDialog()
	{
		CallOnThePhone();
		Memory.SetString("%phone_seen", "true");
		OpenLoadPanel();
		Assert.Contains("Slot Empty", GameHarness.Screen());

		GameHarness.Press("DOWN");
		GameHarness.Press("SELECT");
		Assert.Contains("Save game as:", GameHarness.Screen());
		Type("Evening\n");
		Assert.Equal(new[] { "Evening" }, Memory.SaveFiles());
		Assert.Contains("Prologue", GameHarness.Screen());

		Memory.SetString("%phone_seen", "false");
		Memory.SetString("currNode", string.Empty);
		GameHarness.Press("DOWN");
		GameHarness.Press("SELECT", 16);
		Assert.Equal("SunsetApartment", Memory.GetString("currentSet"));
		Assert.Equal("true", Memory.GetString("%phone_seen"));
		Assert.Equal("Call", Memory.GetString("currNode"));
		Assert.Contains("Hello?", GameHarness.Screen());
	}

	[Fact]
	public void ContinueResumesTheSetDialogNodeAndMusic()
	{
		CallOnThePhone();
		Memory.SetString("%phone_seen", "true");
		GameHarness.LaunchToMainMenu();
		Assert.Equal("ContinueTab", ((PanelMenu)MenuManager.ActiveMenu()).selected.item.name);

		GameHarness.Press("SELECT", 16);
		Assert.Equal("Apartment", Memory.GetString("currMusic"));
		Assert.Equal("true", Memory.GetString("%phone_seen"));
		Assert.Contains("Hello?", GameHarness.Screen());
	}
}
