using UnityEngine;
using Xunit;

// Jobs 5 and 7: a new game through the opening and the title card to the first set, and its dialog.
public class NewGameTests
{
	[Fact]
	public void NewGameSkipsTheOpeningAndReachesTheSetWhoseDialogEndsInTheSetMenu()
	{
		Memory.SetString("$slept_in", "false");
		GameHarness.NewGameToSet();
		Assert.Equal("SunsetApartment", Memory.GetString("currentSet"));
		Assert.Equal("0", Memory.GetString("$chapter"));
		Assert.Contains("The phone will not stop ringing.", GameHarness.Screen());
		Assert.Same(DialogManager.getInstance().dialogMenu, MenuManager.ActiveMenu());

		GameHarness.Press("SELECT", 2);
		Assert.Contains("> Answer", GameHarness.Screen());
		GameHarness.Press("SELECT", 4);
		Assert.Equal("true", Memory.GetString("$answered_call"));
		GameHarness.Press("SELECT", 3);
		Assert.Contains("There is still time.", GameHarness.Screen());
		Assert.IsType<SetMenu>(MenuManager.ActiveMenu());
		Assert.Equal("true", Memory.GetString("started_game"));
	}
}
