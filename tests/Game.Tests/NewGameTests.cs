/*
 * Drives new games from the main menu or through GameHarness's shortcuts and checks screen text,
 * memory values and the active menu after each step. The later tests feed tag strings straight to
 * the dialog typewriter and to SceneManager's parser.
 */
using UnityEngine;
using Xunit;

// Jobs 5 and 7: a new game through the opening and the title card to the first set, and its dialogs.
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
		// The opening dialog holds its first line with DialogManager's dialog menu on top.
		Assert.Same(DialogManager.getInstance().dialogMenu, MenuManager.ActiveMenu());

		GameHarness.Press("SELECT", 2);
		Assert.Contains("> Answer", GameHarness.Screen());
		// Choosing Answer sets $answered_call; at the end of the dialog, SetMenu is active and
		// started_game is true.
		GameHarness.Press("SELECT", 4);
		Assert.Equal("true", Memory.GetString("$answered_call"));
		GameHarness.Press("SELECT", 3);
		Assert.Contains("There is still time.", GameHarness.Screen());
		Assert.IsType<SetMenu>(MenuManager.ActiveMenu());
		Assert.Equal("true", Memory.GetString("started_game"));
	}

	[Fact]
	public void OneSkipPressOnlyWarnsASecondEndsTheOpening()
	{
		Memory.SetString("started_game", "false");
		GameHarness.LaunchToMainMenu();
		// With started_game false, the first SELECT starts the opening. The next press only brings
		// up the skip warning, and the one after it leads to the Prologue card.
		GameHarness.Press("SELECT", 5);
		Assert.Contains("The city hums", GameHarness.Screen());
		Assert.DoesNotContain("Press again to skip", GameHarness.Screen());

		GameHarness.Press("SELECT", 0.5f);
		Assert.Contains("Press again to skip", GameHarness.Screen());
		GameHarness.Press("SELECT", 7);
		Assert.Contains("Prologue", GameHarness.Screen());
	}

	[Fact]
	public void StartingOverAStartedGameAsksFirst()
	{
		Memory.SetString("started_game", "true");
		Memory.SetString("$completed_demo", "false");
		GameHarness.LaunchToMainMenu();
		// With started_game true, DOWN on the main menu shows the Start anyway? prompt. Answering
		// it reaches the PanelMenu without the opening.
		GameHarness.Press("DOWN");
		Assert.Contains("Start anyway?", GameHarness.Screen());
		GameHarness.Press("SELECT");
		GameHarness.Press("DOWN");
		GameHarness.Press("SELECT", 2);
		Assert.IsType<PanelMenu>(MenuManager.ActiveMenu());
		Assert.DoesNotContain("The city hums", GameHarness.Screen());
	}

	[Fact]
	public void TypewriterTagsSetPrintChangeCaseHoldAndSkip()
	{
		GameHarness.NewGameToSet();
		// These three presses answer the call and end its dialog, so the typewriter is free for
		// the text set below.
		GameHarness.Press("SELECT", 2);
		GameHarness.Press("SELECT", 4);
		GameHarness.Press("SELECT", 3);
		Typewriter typewriter = DialogManager.getInstance().dialogTypewriter;

		Memory.SetString("$LIST_fruit", "pear, plum");
		// set stores Nina in $who before <$who> prints it, upper and lower change case, and cap
		// turns one into One. A $LIST_ variable prints one of its comma-separated entries.
		typewriter.SetText("<set $who=Nina><$who> saw <upper>two</upper> <lower>MEN</lower>, <cap>one <$LIST_fruit>.");
		GameHarness.Run(4);
		Assert.Equal("Nina", Memory.GetString("$who"));
		Assert.Matches("^Nina saw TWO men, One (pear|plum)\\.$", typewriter.textObject.PlainText);

		DialogManager.getInstance().LoadDialog("SunsetApartment/room", "Call");
		GameHarness.Run(2);
		Assert.Equal("Hello?", typewriter.textObject.PlainText.Trim());
		// The Call node's first line keeps alwaysTalk on. After SELECT the next line turns it off,
		// and its last words appear only a moment later.
		Assert.True(typewriter.alwaysTalk);
		GameHarness.Press("SELECT", 0.6f);
		Assert.StartsWith("A voice:", typewriter.textObject.PlainText);
		Assert.False(typewriter.alwaysTalk);
		Assert.DoesNotContain("MISSING MEN", typewriter.textObject.PlainText);
		GameHarness.Press("SELECT", 0.1f);
		Assert.Contains("You asked about the MISSING MEN.", typewriter.textObject.PlainText);
	}

	[Fact]
	public void ProfileBoxTakesTheLastColourAndHidesANamedSpriteShownOverATarget()
	{
		GameHarness.NewGameToSetMenu();
		Typewriter typewriter = DialogManager.getInstance().dialogTypewriter;
		ProfileBox box = SceneManager.Instance.profileBox;

		typewriter.SetText("<profileBox name=Nina color=255,0,0 colorTime=2>Red.<profileBox color=0,0,255>Blue.");
		GameHarness.Run(4);
		// The second colour replaces the first: 0,0,255 becomes the tint (0, 0, 1, 1).
		Assert.Equal(new Color(0, 0, 1, 1), box.transform.GetChild(0).GetComponent<RagePixelSprite>().tintColor);

		typewriter.SetText("<profileBox target=Bed show>Bed.<profileBox name=Nina>Nina.<profileBox hide>Gone.");
		GameHarness.Run(4);
		// The last tag, hide, leaves the box inactive after the target and name boxes.
		Assert.False(box.gameObject.activeSelf);
	}

	[Fact]
	public void ADuckedSoundRestoresTheTrackVolumeAStoppedRepeatStaysStoppedAndASetLoadLeavesMusicChangeable()
	{
		GameHarness.NewGameToSetMenu();
		SceneManager.Instance.ParseString("<playMusic name=Arcade volume=0.8>");
		GameHarness.Run(2);
		SceneManager.Instance.ParseString("<playSound name=ZapHit duck=0.2>");
		GameHarness.Run(2);
		// Once the ducked ZapHit is over, the Arcade source is back at 0.8 times the music volume
		// setting.
		Assert.Equal(0.8f, Memory.GetFloat("currMusicVolume"));
		Assert.Equal(0.8f * AudioManager.Instance.musicVolume, AudioManager.Instance.transform.Find("Arcade").GetComponent<AudioSource>().volume, 5);

		SceneManager.Instance.ParseString("<playSound name=ZapHit random=1,1>");
		GameHarness.Run(0.5f);
		SceneManager.Instance.ParseString("<stopSound name=ZapHit>");
		GameHarness.Run(0.6f);
		// A repeating sound stopped by stopSound is not playing 0.6 seconds later.
		Assert.Equal(-1, AudioManager.Instance.FindClipForSound("ZapHit", true));

		SceneManager.Instance.ParseString("<playMusic name=Lounge>");
		SceneManager.Instance.LoadSet("SunsetApartment");
		GameHarness.Run(5);
		// After a set load, a new playMusic still takes effect.
		SceneManager.Instance.ParseString("<playMusic name=Arcade>");
		GameHarness.Run(2);
		Assert.NotEqual(-1, AudioManager.Instance.FindClipForSound("Arcade", true));
	}
}
