/*
 * Represents input as a bit set of InputFlag values. CursorEvent follows one press: the
 * constructor records the start position, each Update replaces the flags and adds time, movement
 * and drag state, and End labels the finished press.
 */
using UnityEngine;

public class InputEvent {
	protected internal int flags;

	public Vector2 mousePosition;

	public InputEvent(int flags) {
		this.SetFlags (flags);
	}

	public bool HasFlag(InputFlag flagType) {
		// True only when every bit of flagType is set, e.g. flags 0b0110 tested against 0b0010
		// gives 0b0010, so true.
		int check = flags & (int)flagType;

		return check == (int)flagType;
	}

	protected internal virtual void SetFlags(int newFlags) {
		this.flags = newFlags;
	}
}

public class CursorEvent : InputEvent {
	private const float TAP_TIME = 0.4F;

	/// <summary>
	/// Squared distance threshold: on a 1000-pixel-wide screen it is (1000*0.2)^2 = 40000.
	/// </summary>
	private float TAP_SQDIST = Mathf.Pow (Screen.width * 0.2F,2);

	private Vector3 initPosition;
	private Vector3 lastPosition;
	private float duration;

	private bool inDrag;

	public Vector3 Delta { get; private set; }

	public CursorEvent(int flags) : base(flags) {
		initPosition = InputManager.Instance.MouseInputPosition;
		lastPosition = initPosition;
	}

	public CursorEvent Update(int newFlags) {
		this.flags = newFlags;
		duration += Time.deltaTime;

		// Read before lastPosition is overwritten, so Delta is the movement since the previous
		// Update.
		if(inDrag)
			Delta = InputManager.Instance.MouseInputPosition - lastPosition;

		if(lastPosition != InputManager.Instance.MouseInputPosition)
			this.flags |= (int)InputFlag.CURSOR_MOVE;
		lastPosition = InputManager.Instance.MouseInputPosition;

		Evaluate ();

		return this;
	}

	public CursorEvent End(int newFlags) {
		this.flags = newFlags;

		// Drag takes precedence, then elapsed time over TAP_TIME; only a short press is judged by
		// distance as flick or tap.
		if(inDrag) {
			this.flags |= (int)InputFlag.END_CURSOR_DRAG;
		} else if(duration > TAP_TIME) {
			this.flags |= (int)InputFlag.LONG_CURSOR_TAP;
		} else {
			if((lastPosition-initPosition).sqrMagnitude > TAP_SQDIST) {
				Delta = InputManager.Instance.MouseInputPosition - lastPosition;
				this.flags |= (int)InputFlag.CURSOR_FLICK;
				this.flags |= (int)InputFlag.END_CURSOR_FLICK;
			} else {
				this.flags |= (int)InputFlag.CURSOR_TAP;
			}
		}

        return this;
	}

	public void Evaluate() {
		if (this.inDrag) {
			this.flags |= (int)InputFlag.ON_CURSOR_DRAG;
		} else {
			if(duration > TAP_TIME) {
				// A drag starts only after TAP_TIME and a move beyond 2% of the squared threshold
				// (800 in the 40000 example).
				if((lastPosition-initPosition).sqrMagnitude > TAP_SQDIST*0.02F) {
					this.flags |= (int)InputFlag.BEGIN_CURSOR_DRAG;
					inDrag = true;
				} else {
					this.flags |= (int)InputFlag.ON_CURSOR_LONG_TAP;
				}
			}
		}
	}
}
