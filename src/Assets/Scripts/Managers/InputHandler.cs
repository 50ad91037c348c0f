using UnityEngine;

//Anything that takes input: registered with the InputManager, handed the events that carry its flags
public abstract class InputHandler : MonoBehaviour {
	/// <summary>
	/// Is this handler in the InputManager's list (kept by the InputManager)
	/// </summary>
	public bool registered;

	/// <summary>
	/// Set once the handler is being destroyed
	/// </summary>
	protected bool shouldDestroy;

	/// <summary>
	/// Is this handler the one in use (a disabled handler still hears input and decides what to do with it)
	/// </summary>
	public virtual bool Enabled { get; set; }

	public virtual void Awake() {
		InputManager.RegisterHandler(this);
	}

	protected virtual void OnDestroy() {
		shouldDestroy = true;
		if (registered)
			InputManager.UnregisterHandler(this);
	}

	/// <summary>
	/// The input flags this handler accepts
	/// </summary>
	protected abstract int InputFlags();

	/// <summary>
	/// The input flags this handler hears now: none while its object is inactive
	/// </summary>
	public virtual int GetInputFlags() {
		return gameObject.activeInHierarchy ? InputFlags() : 0;
	}

	public virtual void HandleInput(InputEvent inputEvent) {
	}
}
