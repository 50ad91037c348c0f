using System;

/// <summary>
/// The kinds of input an InputEvent can carry, as a bit set (24 bits)
/// <para>Some events have a second name: the one the input side sets and the one the handlers check share a value</para>
/// </summary>
[Flags]
public enum InputFlag {
	SELECT = 1,
	UP = 2,
	DOWN = 4,
	LEFT = 8,
	RIGHT = 16,
	PAUSE = 32,
	TAP = 64,
	CURSOR_MOVE = 128,
	ON_CURSOR_BEGIN = 256,
	ON_CURSOR_DRAG = 512,
	END_CURSOR_DRAG = 1024,
	ON_CURSOR_LONG_TAP = 2048,
	LONG_CURSOR_TAP = 4096,
	CURSOR_FLICK = 8192,
	L = 16384,
	BACK = 32768,
	TOUCH_LEFT = 65536,
	TOUCH_RIGHT = 131072,
	R = 262144,
	ZL = 524288,
	ZR = 1048576,
	HOLD_ZL = 2097152,
	BACK_NO_KB = 4194304,
	HOLD_ZR = 8388608,

	/// <summary>
	/// Second names of the same events
	/// </summary>
	CURSOR_TAP = TAP,
	MOVE = CURSOR_MOVE,
	BEGIN_CURSOR_DRAG = ON_CURSOR_DRAG,
	DRAG_END = END_CURSOR_DRAG,
	RELEASE = END_CURSOR_DRAG,
	RELEASED = END_CURSOR_DRAG,
	END_CURSOR_FLICK = CURSOR_FLICK,
	LEFT_SHOULDER = L,
	RIGHT_SHOULDER = R,
	LEFT_TRIGGER_HOLD = HOLD_ZL,
	RIGHT_TRIGGER_HOLD = HOLD_ZR,
	CANCEL = BACK,

	/// <summary>
	/// Any of the four directions
	/// </summary>
	DPAD = UP | DOWN | LEFT | RIGHT
}
