// Stand-in for the Unity engine: UnityEngine.Input, fed by the player and the tests instead of devices.
// Feed calls are queued and take effect at the next frame (PlayerLoop calls NextFrame at the start of
// every frame). No keys, no touches, no axes, no joysticks.
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
	public static class Input
	{
		// queued by the feed API for the next frame
		static readonly HashSet<string> queuedButtons = new HashSet<string>();
		static readonly StringBuilder queuedText = new StringBuilder();
		static Vector3? queuedMouse;
		static readonly List<KeyValuePair<int, bool>> queuedMouseButtons = new List<KeyValuePair<int, bool>>();

		// this frame's state
		static readonly HashSet<string> buttonsDown = new HashSet<string>();
		static readonly HashSet<int> mouseHeld = new HashSet<int>(), mouseDown = new HashSet<int>();

		public static string inputString { get; private set; } = "";
		public static Vector3 mousePosition { get; private set; }
		public static int touchCount => 0;
		public static Touch[] touches => new Touch[0];

		// A pressed button is down (GetButtonDown and GetButton) for one frame only.
		public static bool GetButtonDown(string buttonName) => buttonsDown.Contains(buttonName);
		public static bool GetButton(string buttonName) => buttonsDown.Contains(buttonName);
		public static bool GetKeyDown(KeyCode key) => false;
		public static float GetAxis(string axisName) => 0f;
		public static string[] GetJoystickNames() => new string[0];
		public static bool GetMouseButton(int button) => mouseHeld.Contains(button);
		public static bool GetMouseButtonDown(int button) => mouseDown.Contains(button);

		// ---- feed API (player and tests) ----

		// The button (UP, DOWN, LEFT, RIGHT, SELECT, BACK, BACK_NO_KB, PAUSE) is down during the next frame only.
		public static void PressButton(string name) { queuedButtons.Add(name); }

		// inputString holds the text during the next frame ("\b" = backspace, "\n" = enter, as in Unity).
		public static void Type(string text) { queuedText.Append(text); }

		// mousePosition (screen pixels, origin bottom left) from the next frame on.
		public static void MoveMouse(Vector3 screenPosition) { queuedMouse = screenPosition; }

		// The mouse button's state from the next frame on. Changes are applied one per button per frame, so a
		// press and a release queued together give a down frame and then an up frame.
		public static void SetMouseButton(int button, bool down) { queuedMouseButtons.Add(new KeyValuePair<int, bool>(button, down)); }

		// Called by PlayerLoop at the start of every frame: the queued feed becomes this frame's state and the
		// previous frame's presses are cleared.
		internal static void NextFrame()
		{
			buttonsDown.Clear();
			buttonsDown.UnionWith(queuedButtons);
			queuedButtons.Clear();

			inputString = queuedText.ToString();
			queuedText.Clear();

			if (queuedMouse.HasValue) { mousePosition = queuedMouse.Value; queuedMouse = null; }

			mouseDown.Clear();
			var changed = new HashSet<int>();
			for (int i = 0; i < queuedMouseButtons.Count; i++)
			{
				int button = queuedMouseButtons[i].Key;
				bool down = queuedMouseButtons[i].Value;
				if (changed.Contains(button)) continue;  // keep for a later frame
				queuedMouseButtons.RemoveAt(i--);
				if (down == mouseHeld.Contains(button)) continue;  // no change
				changed.Add(button);
				if (down) { mouseHeld.Add(button); mouseDown.Add(button); }
				else mouseHeld.Remove(button);
			}
		}
	}
}
