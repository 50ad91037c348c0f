// Stand-in for the Unity engine: UnityEngine.Input, fed by the player and the tests instead of devices.
// Feed calls are queued and take effect at the next frame (PlayerLoop calls NextFrame at the start of
// every frame). Buttons pressed for a frame or held, keys, axes, the mouse and the connected joysticks; no touches.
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
		static readonly List<KeyValuePair<string, bool>> queuedHolds = new List<KeyValuePair<string, bool>>();
		static readonly HashSet<KeyCode> queuedKeys = new HashSet<KeyCode>();
		static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
		static string[] joysticks = new string[0];

		// this frame's state
		static readonly HashSet<string> buttonsDown = new HashSet<string>(), buttonsHeld = new HashSet<string>();
		static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
		static readonly HashSet<int> mouseHeld = new HashSet<int>(), mouseDown = new HashSet<int>();

		public static string inputString { get; private set; } = "";
		public static Vector3 mousePosition { get; private set; }
		public static int touchCount => 0;
		public static Touch[] touches => new Touch[0];

		// A pressed button is down (GetButtonDown and GetButton) for one frame; a held one is down its first frame
		// and held (GetButton) until released.
		public static bool GetButtonDown(string buttonName) => buttonsDown.Contains(buttonName);
		public static bool GetButton(string buttonName) => buttonsDown.Contains(buttonName) || buttonsHeld.Contains(buttonName);
		public static bool GetKeyDown(KeyCode key) => keysDown.Contains(key);
		public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out float value) ? value : 0f;
		public static string[] GetJoystickNames() => (string[])joysticks.Clone();
		public static bool GetMouseButton(int button) => mouseHeld.Contains(button);
		public static bool GetMouseButtonDown(int button) => mouseDown.Contains(button);

		// ---- feed API (player and tests) ----

		// The button (UP, DOWN, LEFT, RIGHT, SELECT, BACK, BACK_NO_KB, PAUSE) is down during the next frame only.
		public static void PressButton(string name) { queuedButtons.Add(name); }

		// The button is held from the next frame until released (a press and a release queued together: one frame).
		public static void SetButton(string name, bool down) { queuedHolds.Add(new KeyValuePair<string, bool>(name, down)); }

		// The key is down (GetKeyDown) during the next frame only.
		public static void PressKey(KeyCode key) { queuedKeys.Add(key); }

		// The axis (-1..1) keeps this value until set again; at once, as an axis has no edge.
		public static void SetAxis(string name, float value) { axes[name] = value; }

		// The joysticks (gamepads) connected from now on, by name.
		public static void ConnectJoysticks(params string[] names) { joysticks = names; }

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
			var changedHolds = new HashSet<string>();
			for (int i = 0; i < queuedHolds.Count; i++)
			{
				string name = queuedHolds[i].Key;
				if (changedHolds.Contains(name)) continue;  // keep for a later frame
				bool down = queuedHolds[i].Value;
				queuedHolds.RemoveAt(i--);
				if (down == buttonsHeld.Contains(name)) continue;  // no change
				changedHolds.Add(name);
				if (down) { buttonsHeld.Add(name); buttonsDown.Add(name); }
				else buttonsHeld.Remove(name);
			}
			keysDown.Clear();
			keysDown.UnionWith(queuedKeys);
			queuedKeys.Clear();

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
