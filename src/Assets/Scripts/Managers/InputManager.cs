/*
 * Polls controller, keyboard, mouse and touch input once per frame and folds it into a bitmask of
 * InputFlag values, which LateUpdate passes as one InputEvent to each registered handler whose own
 * mask overlaps it. GetInput collects flags from the stick, d-pad, named buttons, bumpers and
 * triggers. GetCursorInput then adds press and move flags, and while a press lasts it may return a
 * CursorEvent. A virtual cursor offset, moved by the stick when the stored "virtualCursor" value
 * is 1, is added to the real pointer before conversion to world space. While blocked, handlers
 * only see movement, and other events go to SceneManager.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class InputManager : Manager {
	private static float STICK_DEADZONE = 0.25F;
	private static float STICK_DELAY = 0.2F;
	private static float MOUSE_SPEED = 100;

	public bool replaceSelectWithTap;
	public bool turboMouse;
	public bool blocked = true;
	public static bool Blocked { get { return instance.blocked; } private set { } }

	public Vector3 mousePosition;
	/// <summary>
	/// Axes are stored swapped: x holds the screen-y offset and y the screen-x offset, which is why
	/// every use adds it back as (y, x, 0).
	/// </summary>
	public Vector2 virtualMousePosition = Vector2.zero;

	private static InputManager instance;
	private List<InputHandler> Handlers;

	/// <summary>
	/// Real pointer position recorded when the world cursor last moved. A later difference means
	/// the real mouse or touch moved, which discards the virtual offset.
	/// </summary>
	private Vector3 lastActualMouse = Vector3.zero;
	/// <summary>
	/// World-space cursor position, copied into every emitted event.
	/// </summary>
	private Vector3 lastMousePosition;
	private Vector2 lastJoystick = Vector2.zero;

	/// <summary>
	/// Time.time of the last stick step. A held direction repeats once more than STICK_DELAY (0.2
	/// s) has passed.
	/// </summary>
	private float stickUpdate;
	/// <summary>
	/// Speed multiplier for the virtual cursor. It eases toward 10 while the stick moves the cursor
	/// and back toward 1 when idle.
	/// </summary>
	private float mouseAccelerator = 1;

	public Vector3 MouseInputPosition { get {
			Vector3 raw = Input.mousePosition;
			// The first touch, when present, wins over the mouse position.
			if (Input.touchCount > 0) raw = Input.touches [0].position;
			return raw;
		} private set { } }

	public bool usingKeyboard;
	public bool dpad;

	public static InputManager Instance { get { return GetInstance (ref instance); } private set { } }

	/// <summary>
	/// There is no duplicate check. A handler added twice sits in the list twice and is called once
	/// per entry.
	/// </summary>
	public static void RegisterHandler(InputHandler handler) {
		if (shuttingDown) return;
		Instance.Handlers.Add (handler);
		handler.registered = true;
	}
	public static void UnregisterHandler(InputHandler handler) {
		if (shuttingDown) return;
		if (Instance.Handlers.Contains (handler)) {
			Instance.Handlers.Remove (handler);
			handler.registered = false;
		}
	}

	/// <summary>
	/// Each handler gets the same InputEvent object when the AND of its mask and the event flags is
	/// nonzero. For example, a mask of UP|DOWN and flags of DOWN|CURSOR_MOVE gives DOWN, so
	/// HandleInput runs.
	/// </summary>
	public void LateUpdate() {
		InputEvent heard = GetInput ();
		if (heard != null) {
			if (blocked) {
				if (heard.HasFlag (InputFlag.MOVE)) {
					// All flags but MOVE are dropped, so blocked handlers see movement and nothing
					// else.
					heard.flags = (int)InputFlag.MOVE;
				} else {
					SceneManager.Instance.SendInput (heard);
					return;
				}
			}

			for (int h = 0; h < Handlers.Count; h++) {
				int feedback = Handlers [h].GetInputFlags () & heard.flags;
				if (feedback != 0) {
					Handlers [h].HandleInput (heard);
				}
			}
		}
	}
	public static void SetInputBlocked(bool block) {
		Instance.blocked = block;
	}

	protected override void OnDestroy() {
		base.OnDestroy ();
		// Handlers stay in the list; only their registered marker is cleared.
		foreach (InputHandler h in Handlers) {
			h.registered = false;
		}
	}

	protected override void Init() {
		Handlers = new List<InputHandler> ();
	}

	private InputEvent GetInput() {
		int flag = 0;
		InputEvent create = null;

		Vector2 stick = Vector2.zero;

		SuperInputMapper.UpdateAxisButtons ();

		stick = new Vector2 (SuperInputMapper.GetAxis(SuperInputMapper.KeyEnum.AXIS_X),SuperInputMapper.GetAxis(SuperInputMapper.KeyEnum.AXIS_Y));

		Vector2 cardinalStick = Vector2.zero;
		// The dominant axis wins, and ties go to y. For stick (0.6, -0.8), |y| is the larger, and
		// 0.8 exceeds the 0.25 deadzone, so the result is (0, -1), which sets UP below.
		if(Mathf.Abs(stick.x) > Mathf.Abs(stick.y)) {
			if (Mathf.Abs (stick.x) > STICK_DEADZONE)
				cardinalStick = new Vector2 (Mathf.Sign (stick.x), 0);
		} else {
			if (Mathf.Abs (stick.y) > STICK_DEADZONE)
				cardinalStick = new Vector2 (0, Mathf.Sign (stick.y));
		}

		// Unless "virtualCursor" is 1, the stick steps like a d-pad; otherwise it drives the
		// virtual cursor.
		if(Memory.GetFloat ("virtualCursor") != 1) {
			replaceSelectWithTap = false;
			// A step fires at once when the cardinal direction changes and otherwise repeats every
			// 0.2 s. A centred stick still refreshes the timer but sets no flag.
			if(lastJoystick != cardinalStick || Time.time - stickUpdate > STICK_DELAY) {
				stickUpdate = Time.time;
				if(cardinalStick.y < 0) {
					flag |= (int)InputFlag.UP;
					usingKeyboard = false;
					dpad = true;
				}
				if(cardinalStick.y > 0) {
					flag |= (int)InputFlag.DOWN;
					usingKeyboard = false;
					dpad = true;
				}
				if(cardinalStick.x > 0) {
					flag |= (int)InputFlag.RIGHT;
					usingKeyboard = false;
					dpad = true;
				}
				if(cardinalStick.x < 0) {
					flag |= (int)InputFlag.LEFT;
					usingKeyboard = false;
					dpad = true;
				}
			}
			lastJoystick = cardinalStick;
		} else {
			// Keeping the timer fresh here means that after switching back to d-pad mode the stick
			// fires no step in its first 0.2 s unless its direction changes.
			stickUpdate = Time.time;
			// At full right stick (1, 0) with deltaTime 0.016 and an accelerator of 1, the
			// displacement is 1.6 pixels, applied to the screen-x part of the offset.
			Vector2 displace = stick * MOUSE_SPEED * Time.deltaTime * mouseAccelerator;

			virtualMousePosition += new Vector2(-displace.y, displace.x);
			// These clamps keep the real pointer plus the offset inside the screen: the screen-y
			// offset stays between -pointer.y and height - pointer.y.
			virtualMousePosition.x = Mathf.Clamp (virtualMousePosition.x, -MouseInputPosition.y, Screen.height - MouseInputPosition.y);
			virtualMousePosition.y = Mathf.Clamp (virtualMousePosition.y, -MouseInputPosition.x, Screen.width - MouseInputPosition.x);

			// The deadzone is tested against the displacement in pixels, not the stick magnitude,
			// so it depends on frame time and the accelerator.
			if (displace.magnitude > STICK_DEADZONE) {
				usingKeyboard = false;
				replaceSelectWithTap = true;
				mouseAccelerator = Mathf.Lerp (mouseAccelerator, 10, Time.deltaTime * 10);
			} else {
				mouseAccelerator = Mathf.Lerp (mouseAccelerator, 1, Time.deltaTime * 100);
			}
		}

		if(SuperInputMapper.GetButtonDown(SuperInputMapper.KeyEnum.B_DPAD_UP)) {
			flag |= (int)InputFlag.UP;
			replaceSelectWithTap = false;
			usingKeyboard = false;
			dpad = true;
		}
		if(SuperInputMapper.GetButtonDown(SuperInputMapper.KeyEnum.B_DPAD_DOWN)) {
			flag |= (int)InputFlag.DOWN;
			replaceSelectWithTap = false;
			usingKeyboard = false;
			dpad = true;
		}
		if(SuperInputMapper.GetButtonDown(SuperInputMapper.KeyEnum.B_DPAD_LEFT)) {
			flag |= (int)InputFlag.LEFT;
			replaceSelectWithTap = false;
			usingKeyboard = false;
			dpad = true;
		}
		if(SuperInputMapper.GetButtonDown(SuperInputMapper.KeyEnum.B_DPAD_RIGHT)) {
			flag |= (int)InputFlag.RIGHT;
			replaceSelectWithTap = false;
			usingKeyboard = false;
			dpad = true;
		}


		// Keyboard up and down are read only when the stick or d-pad gave no vertical flag this
		// frame, so one frame never gets two vertical steps.
		if((flag & (int)InputFlag.UP) == 0 && (flag & (int)InputFlag.DOWN) == 0) {
			if(Input.GetButtonDown("UP")) {
				flag |= (int)InputFlag.UP;
				replaceSelectWithTap = false;
				usingKeyboard = true;
				dpad = true;
			}
			if(Input.GetButtonDown("DOWN")) {
				flag |= (int)InputFlag.DOWN;
				replaceSelectWithTap = false;
				usingKeyboard = true;
				dpad = true;
			}
		}
		if((flag & (int)InputFlag.LEFT) == 0 && (flag & (int)InputFlag.RIGHT) == 0) {
			if(Input.GetButtonDown("LEFT")) {
				flag |= (int)InputFlag.LEFT;
				replaceSelectWithTap = false;
				usingKeyboard = true;
				dpad = true;
			}
			if(Input.GetButtonDown("RIGHT")) {
				flag |= (int)InputFlag.RIGHT;
				replaceSelectWithTap = false;
				usingKeyboard = true;
				dpad = true;
			}
		}

		if(Input.GetKeyDown(KeyCode.Menu)) {
			flag |= (int)InputFlag.PAUSE;
			usingKeyboard = false;
		}

		if(Input.GetButtonDown("SELECT")) {
			// After the stick has moved the virtual cursor, select becomes TAP so that it acts at
			// the cursor.
			flag |= (int)(replaceSelectWithTap ? InputFlag.TAP : InputFlag.SELECT);
			usingKeyboard = true;
			dpad = replaceSelectWithTap ? false : true;
		}
		if (SuperInputMapper.GetButtonDown (SuperInputMapper.KeyEnum.BUTTON_B)) {
			flag |= (int)(replaceSelectWithTap ? InputFlag.TAP : InputFlag.SELECT);
			usingKeyboard = false;
			dpad = true;
		}

		if(Input.GetButtonDown("BACK")) {
			flag |= (int)InputFlag.BACK;
			usingKeyboard = true;
		}
		if(Input.GetButtonDown("BACK_NO_KB")) {
			flag |= (int)InputFlag.BACK_NO_KB;
			usingKeyboard = true;
		}
		if(Input.GetButtonDown("PAUSE")) {
			flag |= (int)InputFlag.PAUSE;
			usingKeyboard = true;
		}
		if (SuperInputMapper.GetButtonDown (SuperInputMapper.KeyEnum.BUTTON_SELECT)) {
			flag |= (int)InputFlag.BACK;
			usingKeyboard = false;
		}
		if (SuperInputMapper.GetButtonDown (SuperInputMapper.KeyEnum.PUYER_DISPLAY)) {
			flag |= (int)InputFlag.PAUSE;
			usingKeyboard = false;
		}
		if (SuperInputMapper.GetButtonDown (SuperInputMapper.KeyEnum.MIXER_DISPLAY)) {
			flag |= (int)InputFlag.PAUSE;
			usingKeyboard = false;
		}
		if (SuperInputMapper.GetButtonDown (SuperInputMapper.KeyEnum.BUTTON_START)) {
			flag |= (int)InputFlag.PAUSE;
			usingKeyboard = false;
		}

		// Three or more simultaneous touches also pause.
		if(Input.touchCount > 2) flag |= (int)InputFlag.PAUSE;

		if (SuperInputMapper.GetButtonDown (SuperInputMapper.KeyEnum.L_BUMPER)) {
			flag |= (int)InputFlag.L;
			replaceSelectWithTap = false;
			usingKeyboard = true;
			dpad = true;
		}
		if (SuperInputMapper.GetButtonDown (SuperInputMapper.KeyEnum.R_BUMPER)) {
			flag |= (int)InputFlag.R;
			replaceSelectWithTap = false;
			usingKeyboard = true;
			dpad = true;
		}

		// The first frame past the deadzone gives ZL. Later frames held past it give HOLD_ZL, and
		// never both at once.
		if(SuperInputMapper.GetButtonDown(SuperInputMapper.KeyEnum.L_TRIGGER_BUTTON, STICK_DEADZONE)) {
			flag |= (int)InputFlag.ZL;
			usingKeyboard = false;
			dpad = true;
		} else if(SuperInputMapper.GetButton(SuperInputMapper.KeyEnum.L_TRIGGER_BUTTON, STICK_DEADZONE)) {
			flag |= (int)InputFlag.HOLD_ZL;
			usingKeyboard = false;
			dpad = true;
		}

		if(SuperInputMapper.GetButtonDown(SuperInputMapper.KeyEnum.R_TRIGGER_BUTTON, STICK_DEADZONE)) {
			flag |= (int)InputFlag.ZR;
			usingKeyboard = false;
			dpad = true;
		} else if(SuperInputMapper.GetButton(SuperInputMapper.KeyEnum.R_TRIGGER_BUTTON, STICK_DEADZONE)) {
			flag |= (int)InputFlag.HOLD_ZR;
			usingKeyboard = false;
			dpad = true;
		}

		// A returned cursor event takes the place of a plain InputEvent built from flag.
		create = GetCursorInput(ref flag);

		if(create == null && flag != 0)
			create = new InputEvent(flag);

		if(create != null) {
			// The event and the public mousePosition both get the world cursor with z set to 0.
			create.mousePosition = (mousePosition = new Vector2 (lastMousePosition.x, lastMousePosition.y));
		}


		return create;
	}

	private CursorEvent cursorEvent;

	private InputEvent GetCursorInput(ref int flag) {
		InputEvent returnValue = null;

		// A press counts as held while the left mouse button is down, any touch exists, or the
		// right button is down with turboMouse on.
		if (Input.GetMouseButton (0) || ((Input.GetMouseButton (1) && turboMouse || Input.touchCount > 0))) {
			dpad = false;
			usingKeyboard = true;
			if(Input.GetMouseButtonDown(0) || ((turboMouse && Input.GetMouseButton(1)) || (Input.touchCount > 0 && Input.touches[0].phase == TouchPhase.Began))) {
				flag |= (int)InputFlag.ON_CURSOR_BEGIN;
			}
			if(cursorEvent == null) {
				cursorEvent = new CursorEvent(flag);
			} else {
				cursorEvent.Update(flag);
				// With turboMouse and the right button held, the event ends on its second frame,
				// and the next frame starts a new one. This gives alternating begin and end pairs
				// while the button is held.
				if(turboMouse && Input.GetMouseButton(1)) {
					CursorEvent old = cursorEvent;
					cursorEvent = null;
					returnValue = old.End(flag);
				}
			}
			if(cursorEvent != null)
				returnValue = cursorEvent;
		} else if(cursorEvent != null) {
			// On release, the ended event is returned once and the stored one is cleared.
			CursorEvent old = cursorEvent;
			cursorEvent = null;
			returnValue = old.End(flag);
		}

		if(lastActualMouse != MouseInputPosition) {
			usingKeyboard = true;
			virtualMousePosition = Vector2.zero;
		}

		// Camera.main must exist here.
		Vector3 raw = Camera.main.ScreenToWorldPoint (MouseInputPosition + new Vector3(virtualMousePosition.y, virtualMousePosition.x, 0));

		// CURSOR_MOVE is raised whenever the world point changes, which includes camera movement
		// with a still pointer.
		if (raw != lastMousePosition) {
			lastMousePosition = raw;
			lastActualMouse = MouseInputPosition;
			flag |= (int)InputFlag.CURSOR_MOVE;
			dpad = false;
		}

		return returnValue;
	}

	/// <summary>
	/// Converts a world target into a swapped-axis offset from the real pointer. For a target at
	/// screen (500, 300) and a pointer at (400, 250), b is (100, 50), so the stored offset is (50,
	/// 100). Setting lastMousePosition here means the next GetInput call reports no CURSOR_MOVE
	/// unless something else changes.
	/// </summary>
	public void SetVirtualMousePosition(Vector3 position) {
		Vector3 a = Camera.main.WorldToScreenPoint (position);
		Vector3 b = a-MouseInputPosition;
		virtualMousePosition = new Vector2 (b.y, b.x);

		lastMousePosition = Camera.main.ScreenToWorldPoint (MouseInputPosition + new Vector3(virtualMousePosition.y, virtualMousePosition.x, 0));
	}
}
