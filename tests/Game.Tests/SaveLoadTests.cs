/*
 * Integration tests that drive the game through GameHarness to check save slots, the load panel,
 * Continue, the save files and their meta data, the EX slot on flush, the demo's chapter limit and
 * the on-screen keyboard. The constructor and Dispose wipe every save around each test, and
 * Dispose also resets the flags some tests raise. The helpers get the game into a known place (a
 * running Phone call, the load panel) or perform a step the tests repeat: typing, or finishing a
 * save.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

// Jobs 9 and 12: save slots of the load panel, load and continue, the save files, the on-screen keyboard.
public class SaveLoadTests : IDisposable
{
	public SaveLoadTests() { ClearSlots(); }

	public void Dispose()
	{
		ClearSlots();
		// Clears the flags set by the EX flush and demo tests so the next test starts from a
		// normal game.
		Memory.SetString("$exSaveOnFlush", "false");
		Memory.SetString("$completed_demo", "false");
	}

	static void ClearSlots()
	{
		// Deletes the named slots first. EX_Memory needs its own delete because SaveFiles leaves
		// it out, as the flush and file-listing tests assert.
		foreach (string slot in Memory.SaveFiles()) Memory.Delete(slot);
		Memory.Delete("EX_Memory");
	}

	// Typed keys, one a frame as they come ("\n" is enter, "\b" backspace).
	static void Type(string text)
	{
		// Hands the whole string to the game, then runs the harness once so the caller's
		// assertions see the typed input.
		Program.Type(text);
		GameHarness.Run(1);
	}

	static void Save(string slot)
	{
		var save = Memory.Save(slot);
		// Save returns an enumerator, so stepping it to the end finishes the save at once, with no
		// frame loop.
		while (save.MoveNext()) { }
	}

	// The set menu, then the Phone used: its call waits on "Hello?".
	static void CallOnThePhone()
	{
		GameHarness.NewGameToSetMenu();
		GameHarness.Interact("Phone", "use", 3);
	}

	// From the main menu (Continue tab first) into the load panel.
	static void OpenLoadPanel()
	{
		GameHarness.LaunchToMainMenu();
		// From the Continue tab, two downs reach the load entry.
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
		// A fresh game has no saves, so the panel shows only empty slots.
		Assert.Contains("Slot Empty", GameHarness.Screen());

		GameHarness.Press("DOWN");
		GameHarness.Press("SELECT");
		Assert.Contains("Save game as:", GameHarness.Screen());
		Type("Evening\n");
		Assert.Equal(new[] { "Evening" }, Memory.SaveFiles());
		Assert.Contains("Prologue", GameHarness.Screen());

		// Both values are cleared after saving, so they can only come back from the saved file
		// when it is loaded.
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
		// With a save present, the main menu opens on Continue, so one SELECT resumes it.
		Assert.Equal("ContinueTab", ((PanelMenu)MenuManager.ActiveMenu()).selected.item.name);

		GameHarness.Press("SELECT", 16);
		Assert.Equal("Apartment", Memory.GetString("currMusic"));
		Assert.Equal("true", Memory.GetString("%phone_seen"));
		Assert.Contains("Hello?", GameHarness.Screen());
	}

	[Fact]
	public void OverwriteWithATakenNameAppendsBangAndDeleteRemovesTheSlot()
	{
		Memory.SetString("started_game", "true");
		Save("Morning");
		// The second save is taken with a different chapter value, so the two slots differ in
		// their meta data.
		Memory.SetString("$chapter", "0");
		Save("Evening");
		OpenLoadPanel();
		Assert.Contains("Evening", GameHarness.Screen());

		GameHarness.Press("DOWN");
		GameHarness.Press("DOWN");
		GameHarness.Press("SELECT");
		Assert.Contains("Overwrite this save?", GameHarness.Screen());
		GameHarness.Press("SELECT");
		// Seven backspaces erase the prefilled "Evening", which is 7 letters. The name typed after
		// it is already taken, so the slot is stored as "Morning!" and "Evening" is gone.
		Type("\b\b\b\b\b\b\bMorning\n");
		Assert.Equal(new[] { "Morning!", "Morning" }, Memory.SaveFiles());

		GameHarness.Press("RIGHT");
		Assert.Contains("Morning\n", GameHarness.Screen());
		// Three downs reach the Delete entry. Confirming removes only "Morning", which leaves the
		// banged copy.
		GameHarness.Press("DOWN");
		GameHarness.Press("DOWN");
		GameHarness.Press("DOWN");
		GameHarness.Press("SELECT");
		Assert.Contains("Delete this save?", GameHarness.Screen());
		GameHarness.Press("SELECT");
		Assert.Equal(new[] { "Morning!" }, Memory.SaveFiles());
	}

	[Fact]
	public void SaveFilesListNamedSlotsWithTheirMetaAndLegacySlotsWithout()
	{
		GameHarness.Launch();
		Memory.SetString("currentSet", "SunsetApartment");
		Memory.SetString("$chapter", "2");
		Save("Dusk");
		string saves = Application.persistentDataPath + "/Saves/";
		// The copied .rom has no .meta next to it, so "Old" is listed as a legacy slot with no
		// entry in saveInfo.
		File.Copy(saves + "Dusk.rom", saves + "Old.rom");
		// Even an empty EX_Memory.rom in the folder is neither listed nor counted in numSaveGames.
		File.WriteAllText(saves + "EX_Memory.rom", "");

		string[] slots = Memory.SaveFiles();
		Array.Sort(slots);
		Assert.Equal(new[] { "Dusk", "Old" }, slots);
		Assert.Equal(2, Memory.GetInt("numSaveGames"));
		Assert.Equal("SunsetApartment", Memory.saveInfo["Dusk"].set);
		Assert.Equal("2", Memory.saveInfo["Dusk"].chapter);
		Assert.False(Memory.saveInfo.ContainsKey("Old"));

		Memory.Delete("Dusk");
		Assert.False(Memory.HasSave("Dusk"));
		// Deleting a slot removes its .meta file as well as the save.
		Assert.False(File.Exists(saves + "Dusk.meta"));
		Assert.Equal(new[] { "Old" }, Memory.SaveFiles());
	}

	[Fact]
	public void FlushInAnExGameSavesTheExSlotInstead()
	{
		GameHarness.Launch();
		Memory.SetString("$exSaveOnFlush", "true");
		// With $exSaveOnFlush on, the flush writes EX_Memory and no named slot.
		Memory.Flush(true);
		GameHarness.Run(1);
		Assert.True(Memory.HasSave("EX_Memory"));
		Assert.Empty(Memory.SaveFiles());
	}

	[Fact]
	public void ADemoSavePastItsChapterShowsTheLoadErrorInsteadOfLoading()
	{
		Memory.SetString("started_game", "true");
		Memory.SetString("$chapter", "2");
		// A save at chapter 2 lies past the demo's end. Loading it raises the error popup, sets
		// $completed_demo and builds no set, so guiObjects stays null.
		Save("Late");
		GameHarness.LaunchToMainMenu();
		GameHarness.Press("DOWN");
		GameHarness.Press("SELECT");
		GameHarness.Press("DOWN");
		GameHarness.Press("SELECT", 2);
		Assert.Contains("past the end of the demo", GameHarness.Screen());
		Assert.IsType<Popup>(MenuManager.ActiveMenu());
		Assert.Equal("true", Memory.GetString("$completed_demo"));
		Assert.True(SceneManager.Instance.guiObjects == null);
		GameHarness.Press("SELECT");
		Assert.DoesNotContain("past the end of the demo", GameHarness.Screen());
	}

	[Fact]
	public void ADialogKeyboardTakesTypedTextIntoItsVariableAndTheDialogGoesOn()
	{
		GameHarness.NewGameToSetMenu();
		GameHarness.Interact("SignPad", "use", 3);
		Assert.Contains("Sign the pad:", GameHarness.Screen());
		// The counter shows the typed length against the limit of 12.
		Assert.Contains("0/12", GameHarness.Screen());

		Type("Nina7\n");
		GameHarness.Run(2);
		Assert.Equal("Nina7", Memory.GetString("$signature"));
		// The length is stored as a string: "Nina7" has 5 characters.
		Assert.Equal("5", Memory.GetString("$signature_length"));
		Assert.Contains("Nina signs the pad: Nina7.", GameHarness.Screen());
	}

	[Fact]
	public void TheDialogKeyboardByDpadTypesLettersShiftSpaceDeleteAndDone()
	{
		GameHarness.NewGameToSetMenu();
		GameHarness.Click("SignPad");
		GameHarness.Press("RIGHT");
		GameHarness.Press("JOY_B", 3);
		Assert.Contains("DELETE", GameHarness.Screen());

		// A, b, delete, space, shift (to caps), v (as V), done
		foreach (string b in "D B R B D D B R B R B U B D R B".Split(' '))
			GameHarness.Press(b == "B" ? "JOY_B" : "JOY_DPAD_" + new[] { "UP", "DOWN", "RIGHT" }["UDR".IndexOf(b)]);
		GameHarness.Run(2);
		Assert.Equal("A V", Memory.GetString("$signature"));
		Assert.Equal("3", Memory.GetString("$signature_length"));
		Assert.Contains("Nina signs the pad: A V.", GameHarness.Screen());
	}

	// The typed characters the keyboard takes: letters, space, digits only with numbers, up to maxLength, in its style.
	[Theory]
	[InlineData(KeyboardMenu.shiftStyle.all, false, 4, "ab1_c-de", "abcd", "4/4")]
	[InlineData(KeyboardMenu.shiftStyle.upper, true, 3, "a1!b2", "A1B", "3/3")]
	[InlineData(KeyboardMenu.shiftStyle.lower, false, -1, "Ab C9D", "ab cd", null)]
	public void TheKeyboardTakesAllowedCharactersUpToItsLengthInItsStyle(KeyboardMenu.shiftStyle style, bool numbers, int maxLength, string typed, string expected, string counter)
	{
		GameHarness.NewGameToSetMenu();
		KeyboardMenu keyboard = SceneManager.Instance.keyboard;
		string result = null;
		keyboard.style = style;
		keyboard.showNumbers = numbers;
		keyboard.maxLength = maxLength;
		// onComplete is the only way the test reads what the keyboard returns.
		keyboard.onComplete = entry => result = entry;
		keyboard.Create();
		GameHarness.Run(1);
		Type(typed);
		if (counter != null) Assert.Contains(counter, GameHarness.Screen());
		Type("\n");
		Assert.Equal(expected, result);
	}

	[Fact]
	public void BackOnTheTypedKeyboardCompletesItOnceWithNothing()
	{
		GameHarness.NewGameToSetMenu();
		KeyboardMenu keyboard = SceneManager.Instance.keyboard;
		int completed = 0;
		string result = null;
		keyboard.canCancel = true;
		keyboard.onComplete = entry => { completed++; result = entry; };
		keyboard.Create();
		GameHarness.Run(1);
		Type("abc");
		// With canCancel set, BACK discards the typed "abc" and completes exactly once with an
		// empty string.
		GameHarness.Press("BACK");
		Assert.Equal(1, completed);
		Assert.Equal(string.Empty, result);
	}
}
