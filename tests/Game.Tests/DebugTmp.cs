using Xunit;
using Xunit.Abstractions;
public class DebugTmp {
	readonly ITestOutputHelper o; public DebugTmp(ITestOutputHelper o){this.o=o;}
	[Fact] public void D() {
		GameHarness.NewGameToSet();
		GameHarness.Press("SELECT", 2); GameHarness.Press("SELECT", 4); GameHarness.Press("SELECT", 3);
		SetMenu m = (SetMenu)MenuManager.ActiveMenu();
		foreach (var it in m.menuItems) o.WriteLine(it.item.name + " " + it.neighbors + " R=" + (it.right==null?"-":it.right.item.name));
		GameHarness.Press("RIGHT", 1);
		o.WriteLine(MenuManager.ActiveMenu().name + " " + GameHarness.Screen());
	}
}
