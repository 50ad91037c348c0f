using UnityEngine;

//Maps the gamepad's keys onto virtual buttons and axes; an axis past a threshold acts as a button
public static class SuperInputMapper {
	public enum KeyEnum {
		AXIS_X,
		AXIS_Y,
		B_DPAD_UP,
		B_DPAD_DOWN,
		B_DPAD_LEFT,
		B_DPAD_RIGHT,
		BUTTON_B,
		BUTTON_SELECT,
		BUTTON_START,
		L_BUMPER,
		R_BUMPER,
		L_TRIGGER_BUTTON,
		R_TRIGGER_BUTTON,
		PUYER_DISPLAY,
		MIXER_DISPLAY
	}

	private const float AXIS_BUTTON_THRESHOLD = 0.5F;

	// Per key (in KeyEnum order): the virtual button, the virtual axis and the axis direction that presses it
	private static readonly string[] buttonNames = {
		null,
		null,
		"JOY_DPAD_UP",
		"JOY_DPAD_DOWN",
		"JOY_DPAD_LEFT",
		"JOY_DPAD_RIGHT",
		"JOY_B",
		"JOY_SELECT",
		"JOY_START",
		"JOY_L",
		"JOY_R",
		"JOY_ZL",
		"JOY_ZR",
		"JOY_PUYER_DISPLAY",
		"JOY_MIXER_DISPLAY"
	};
	private static readonly string[] axisNames = {
		"JOY_X",
		"JOY_Y",
		"JOY_DPAD_Y",
		"JOY_DPAD_Y",
		"JOY_DPAD_X",
		"JOY_DPAD_X",
		null,
		null,
		null,
		null,
		null,
		"JOY_ZL_AXIS",
		"JOY_ZR_AXIS",
		null,
		null
	};
	// Y axes grow downwards, as the stick's AXIS_Y does for the InputManager
	private static readonly float[] axisSigns = { 1, 1, -1, 1, -1, 1, 0, 0, 0, 0, 0, 1, 1, 0, 0 };

	private static float[] axisValues = new float[axisNames.Length];
	private static float[] lastAxisValues = new float[axisNames.Length];

	/// <summary>
	/// Reads the axes that act as buttons, once a frame before the buttons are asked for
	/// </summary>
	public static void UpdateAxisButtons() {
		for (int k = 0; k < axisNames.Length; k++) {
			lastAxisValues[k] = axisValues[k];
			axisValues[k] = axisNames[k] != null ? Input.GetAxis(axisNames[k]) * axisSigns[k] : 0;
		}
	}

	/// <summary>
	/// Was the key pressed this frame (its button went down, or its axis passed the threshold)
	/// </summary>
	public static bool GetButtonDown(KeyEnum key, float threshold = AXIS_BUTTON_THRESHOLD) {
		int k = (int)key;
		if (buttonNames[k] != null && Input.GetButtonDown(buttonNames[k]))
			return true;
		return axisNames[k] != null && axisValues[k] > threshold && lastAxisValues[k] <= threshold;
	}

	/// <summary>
	/// Is the key held (its button is down, or its axis is past the threshold)
	/// </summary>
	public static bool GetButton(KeyEnum key, float threshold = AXIS_BUTTON_THRESHOLD) {
		int k = (int)key;
		if (buttonNames[k] != null && Input.GetButton(buttonNames[k]))
			return true;
		return axisNames[k] != null && axisValues[k] > threshold;
	}

	/// <summary>
	/// The value of the key's axis (-1..1)
	/// </summary>
	public static float GetAxis(KeyEnum key) {
		int k = (int)key;
		return axisNames[k] != null ? Input.GetAxis(axisNames[k]) * axisSigns[k] : 0;
	}

	/// <summary>
	/// Logs the connected joysticks
	/// </summary>
	public static void LogJoysticks() {
		string[] joysticks = Input.GetJoystickNames();
		Debug.Log("Joysticks connected: " + joysticks.Length);
		for (int j = 0; j < joysticks.Length; j++) {
			Debug.Log("Joystick " + (j + 1) + ": " + joysticks[j]);
		}
	}
}
