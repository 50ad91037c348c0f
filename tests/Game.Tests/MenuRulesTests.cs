/*
 * Exercises the menu stack, the tag parser and language-key lookup on the running game. The first
 * test drives the main menu with button presses and reads MenuManager's active menu. The tag tests
 * call Tag directly on strings. The last test switches the stored language and sets English again
 * in its finally block.
 */
using System.Collections.Generic;
using Xunit;

// The rules the launch and the main menu rest on: the menu stack and its links, tag scripts, language keys.
public class MenuRulesTests
{
	[Fact]
	public void LinkedMenusPushEachOtherAndPoppingReturnsToTheMenuBelow()
	{
		Memory.SetString("started_game", "false");
		GameHarness.LaunchToMainMenu();
		GameHarness.Press("DOWN");
		GameHarness.Press("SELECT");
		Menu top = MenuManager.ActiveMenu();

		// DOWN from the opened menu pushes the Sound menu over it, and the covered menu stays
		// disabled while it sits below.
		GameHarness.Press("DOWN");
		Menu sound = MenuManager.ActiveMenu();
		Assert.Same(MenuManager.NameToMenu("Sound"), sound);
		Assert.False(top.Enabled);
		GameHarness.Press("UP");
		Assert.Same(top, MenuManager.ActiveMenu());

		// UP has already left Sound, so PopMenuIf changes nothing when the named menu is not the
		// active one.
		MenuManager.PopMenuIf(sound);
		Assert.Same(top, MenuManager.ActiveMenu());
		// A plain pop removes the top menu, and the menu below becomes active and enabled while
		// the popped one stays disabled.
		MenuManager.PopMenu();
		Assert.NotSame(top, MenuManager.ActiveMenu());
		Assert.False(top.Enabled);
		Assert.True(MenuManager.ActiveMenu().Enabled);
	}

	[Fact]
	public void TagFieldsSplitComponentsFromQuotedParameters()
	{
		Tag tag = new Tag("loadDialog", "LoadDialog", null, "CheckTagStringWithParameters");
		// Bare words become Components and key=value pairs become Evaluated entries; the quotes
		// let the path keep its space.
		TagFieldResult fields = tag.GetFieldsFromTag("<loadDialog path=\"Sets/My Room\" node=Start force>");
		Assert.Equal(new List<string> { "force" }, fields.Components);
		Assert.Equal("Sets/My Room", fields.Evaluated["path"]);
		Assert.Equal("Start", fields.Evaluated["node"]);
	}

	[Fact]
	public void TagCheckPrefersTheLongestIdentifierAndSkipsUnknownTags()
	{
		List<Tag> tags = new List<Tag> {
			new Tag("set", "Set", null, "CheckTagStringWithParameters"),
			new Tag("setText", "SetText", null, "CheckTagStringWithParameters"),
			new Tag("color", "Color", "EndColor", "CheckTagStringWithParameters")
		};
		int index = 0;
		TagCheckResult result;
		// With both set and setText registered, the longer setText wins; index ends at 16, the
		// closing bracket of the 17-character "<setText delay=4>".
		Assert.True(Tag.CheckTags(tags, ref index, "<setText delay=4>Tonight", out result));
		Assert.Equal("setText", result.tag.identifier);
		Assert.Equal(TAG_RESPONSE.VALID, result.response);
		Assert.Equal(16, index);

		index = 0;
		Assert.True(Tag.CheckTags(tags, ref index, "</color> rest", out result));
		Assert.Equal(TAG_RESPONSE.VALID_END, result.response);

		index = 0;
		Assert.True(Tag.CheckTags(tags, ref index, "<wobble>x", out result));
		Assert.Null(result.tag);
		Assert.Equal("<wobble>", result.tagString);

		index = 0;
		Assert.False(Tag.CheckTags(tags, ref index, "plain text", out result));

		index = 0;
		// A < followed by a space opens no tag, so the check fails; CheckToSkipTag then gets
		// whatever index that failed check left.
		Assert.False(Tag.CheckTags(tags, ref index, "< 4 <color=255,0,0>", out result));
		Assert.True(Tag.CheckToSkipTag(ref index, "<wobble> then <color=255,0,0>"));
	}

	[Fact]
	public void LanguageKeysFollowTheLanguageAndFallBack()
	{
		try {
			Memory.SetString("language", "en");
			// A key between @ signs is replaced inside the surrounding text; under fr the English
			// text comes back, and an unknown key is left as written.
			Assert.Equal("New Game!", LanguageManager.Check("@NEW_GAME@!"));

			Memory.SetString("language", "fr");
			Assert.Equal("New Game", LanguageManager.Check("@NEW_GAME@"));
			Assert.Equal("@NO_SUCH_KEY@", LanguageManager.Check("@NO_SUCH_KEY@"));
		}
		finally {
			Memory.SetString("language", "en");
		}
	}
}
