using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

// The start: builds what Unity's first scene holds, runs the frame loop, takes commands on standard input
// (up down left right select back pause, type TEXT, click NAME, key NAME, hold BUTTON SECONDS, axis NAME VALUE,
// gamepad [NAME], testinput, wait SECONDS, quit) and prints the screen after each one when it changed.
// The game starts at the first other command, so that a gamepad named first is connected at launch.
public static class Program
{
	static readonly Dictionary<string, string> buttons = new Dictionary<string, string> {
		{ "up", "UP" }, { "down", "DOWN" }, { "left", "LEFT" }, { "right", "RIGHT" },
		{ "select", "SELECT" }, { "back", "BACK" }, { "pause", "PAUSE" }
	};

	static bool quitting, started;
	static string lastScreen = string.Empty;

	public static void Main()
	{
		Application.quitting += () => quitting = true;
		string line;
		while (!quitting && (line = Console.ReadLine()) != null) {
			line = line.Trim();
			if (line.Length == 0 || line.StartsWith("#")) continue;
			string[] parts = line.Split(new[] { ' ' }, 2);
			string command = parts[0].ToLowerInvariant();
			string arg = parts.Length > 1 ? parts[1] : string.Empty;
			if (command == "gamepad") { Input.ConnectJoysticks(arg.Length > 0 ? arg : "Gamepad"); continue; }
			Start();
			float seconds = 1f;
			if (buttons.ContainsKey(command)) Input.PressButton(buttons[command]);
			else if (command == "type") Type(arg);
			else if (command == "click") { if (!Click(arg)) continue; }
			else if (command == "key") { if (!Key(arg)) continue; }
			else if (command == "hold") Hold(arg);
			else if (command == "axis") Input.SetAxis(arg.Split(' ')[0], float.Parse(arg.Split(' ')[1], System.Globalization.CultureInfo.InvariantCulture));
			else if (command == "testinput") new GameObject("TestInput").AddComponent<TestInput>();
			else if (command == "wait") seconds = float.Parse(arg, System.Globalization.CultureInfo.InvariantCulture);
			else if (command == "quit") { Application.Quit(); break; }
			else { Console.WriteLine("? unknown command: " + line); continue; }
			Run(seconds);
		}
		Start();
		if (!quitting) Application.Quit();
	}

	static void Start()
	{
		if (started) return;
		started = true;
		BuildFirstScene();
		Run(1f);
	}

	// Unity's first scene: the camera with the scene root and the transition overlay, and Startup's inspector values.
	public static void BuildFirstScene()
	{
		GameObject camera = new GameObject("Main Camera", typeof(Camera), typeof(CameraResize));
		camera.GetComponent<Camera>().orthographicSize = 80;
		new GameObject("SceneRoot").transform.parent = camera.transform;
		GameObject overlayRoot = new GameObject("OverlayRoot");
		overlayRoot.transform.parent = camera.transform;
		GameObject overlay = new GameObject("TransitionOverlay", typeof(RagePixelSprite));
		overlay.transform.parent = overlayRoot.transform;

		AddStartup();
	}

	public static Startup AddStartup()
	{
		Startup startup = new GameObject("Startup").AddComponent<Startup>();
		startup.version = "v1.0";
		startup.versionValue = 100;
		startup.copyBakedSavesOnLaunch = true;
		startup.demo = true;
		return startup;
	}

	public static bool Click(string name)
	{
		GameObject target = GameObject.Find(name);
		BoxCollider2D box = target == null ? null : target.GetComponentInChildren<BoxCollider2D>();
		if (box == null) {
			Console.WriteLine("? nothing to click named " + name);
			return false;
		}
		Input.MoveMouse(Camera.main.WorldToScreenPoint(box.bounds.center));
		PlayerLoop.Step();
		Input.SetMouseButton(0, true);
		PlayerLoop.Step();
		Input.SetMouseButton(0, false);
		return true;
	}

	// A key (KeyCode name) down for one frame.
	static bool Key(string name)
	{
		KeyCode key;
		if (Enum.TryParse(name, true, out key)) {
			Input.PressKey(key);
			return true;
		}
		Console.WriteLine("? unknown key " + name);
		return false;
	}

	// A button (a command's button or a virtual button such as JOY_B; `mouse` = the mouse button) held for SECONDS.
	static void Hold(string arg)
	{
		string[] parts = arg.Split(' ');
		string name = buttons.ContainsKey(parts[0].ToLowerInvariant()) ? buttons[parts[0].ToLowerInvariant()] : parts[0];
		float seconds = parts.Length > 1 ? float.Parse(parts[1], System.Globalization.CultureInfo.InvariantCulture) : 0;
		if (name == "mouse") Input.SetMouseButton(0, true);
		else Input.SetButton(name, true);
		PlayerLoop.Run(Mathf.Max(seconds, 1 / 60f));
		if (name == "mouse") Input.SetMouseButton(0, false);
		else Input.SetButton(name, false);
	}

	// The on-screen keyboard takes one character a frame, as typed keys come; \n is enter, \b backspace.
	public static void Type(string text)
	{
		text = text.Replace("\\n", "\n").Replace("\\b", "\b");
		foreach (char c in text) {
			Input.Type(c.ToString());
			PlayerLoop.Step();
		}
	}

	static void Run(float seconds)
	{
		PlayerLoop.Run(seconds);
		string screen = Screenshot();
		if (screen != lastScreen) {
			Console.WriteLine(screen);
			lastScreen = screen;
		}
	}

	// Every visible text, the highlighted menu line marked with '>', then the active menu and its selection.
	public static string Screenshot()
	{
		StringBuilder sb = new StringBuilder("---- screen ----\n");
		Dictionary<RagePixelText, string> highlighted = new Dictionary<RagePixelText, string>();
		foreach (TextMenu menu in UnityEngine.Object.FindObjectsOfType<TextMenu>()) {
			string line = LanguageManager.Check(menu.HighlightedText()).Trim();
			if (line != string.Empty && menu.textObject != null) highlighted[menu.textObject] = line;
		}
		foreach (RagePixelText text in UnityEngine.Object.FindObjectsOfType<RagePixelText>()) {
			if (!text.gameObject.activeInHierarchy || text.PlainText.Trim().Length == 0 || !InView(text)) continue;
			string line;
			highlighted.TryGetValue(text, out line);
			foreach (string row in text.PlainText.Split('\n')) {
				if (row.Trim().Length == 0) continue;
				sb.Append(line != null && row.Trim().StartsWith(line) ? "> " : "  ").Append(row.TrimEnd()).Append('\n');
			}
		}
		Menu active = MenuManager.ActiveMenu();
		if (active != null) {
			sb.Append("[menu ").Append(active.gameObject.name);
			SetMenu setMenu = active as SetMenu;
			if (setMenu != null && setMenu.selected != null && setMenu.selected.item != null)
				sb.Append(": ").Append(setMenu.selected.item.name);
			else if (active is TextMenu && ((TextMenu)active).HighlightedText() != string.Empty)
				sb.Append(": ").Append(LanguageManager.Check(((TextMenu)active).HighlightedText()).Trim());
			sb.Append("]\n");
		}
		return sb.ToString();
	}

	// Whether the text lies at least partly inside the camera's view.
	static bool InView(RagePixelText text)
	{
		Camera camera = Camera.main;
		Bounds bounds = text.GetComponent<Renderer>().bounds;
		float halfHeight = camera.orthographicSize, halfWidth = halfHeight * Screen.width / Screen.height;
		Vector3 centre = camera.transform.position;
		return bounds.max.x > centre.x - halfWidth && bounds.min.x < centre.x + halfWidth
			&& bounds.max.y > centre.y - halfHeight && bounds.min.y < centre.y + halfHeight;
	}
}
