using Xunit;

// Job 1 and 2: from Startup through the splash and the title screen to the main menu and its tabs.
public class LaunchTests
{
	[Fact]
	public void LaunchReachesTheTitleAndThenTheMainMenu()
	{
		GameHarness.Launch();
		GameHarness.Run(8);
		Assert.IsType<StartMenu>(MenuManager.ActiveMenu());

		GameHarness.Press("SELECT", 8);
		PanelMenu main = Assert.IsType<PanelMenu>(MenuManager.ActiveMenu());
		Assert.Equal("MainMenu", main.gameObject.name);
		Assert.Contains("New Game", GameHarness.Screen());
	}
}
