using UnityEngine;

//The scroll arrows of a GUI, each shown while the set can scroll that way
public class NavigationWidget : MonoBehaviour {
	public SetTag up;
	public SetTag down;
	public SetTag left;
	public SetTag right;

	private float scrollLeft = 0;
	private float scrollRight = 0;
	private float scrollUp = 0;
	private float scrollDown = 0;

	void Awake() {
		up.overrideTrigger = ScrollUp;
		down.overrideTrigger = ScrollDown;
		left.overrideTrigger = ScrollLeft;
		right.overrideTrigger = ScrollRight;

		SetScrollValues(0, 0, 0, 0);
	}

	/// <summary>
	/// How far the set can scroll each way, 0 for not at all
	/// </summary>
	public void SetScrollValues(float _left, float _right, float _up, float _down) {
		scrollLeft = _left;
		scrollRight = _right;
		scrollUp = _up;
		scrollDown = _down;

		left.gameObject.SetActive(scrollLeft != 0);
		right.gameObject.SetActive(scrollRight != 0);
		up.gameObject.SetActive(scrollUp != 0);
		down.gameObject.SetActive(scrollDown != 0);
	}

	/// <summary>
	/// The triggers scroll the set left and right
	/// </summary>
	public void CheckInput(InputEvent inputEvent) {
		if(inputEvent.HasFlag(InputFlag.LEFT_TRIGGER_HOLD) && scrollLeft != 0){
			ScrollLeft();
		}
		else if(inputEvent.HasFlag(InputFlag.RIGHT_TRIGGER_HOLD) && scrollRight != 0){
			ScrollRight();
		}
	}

	//Seeing more of one side moves the set the other way
	void ScrollLeft() {
		SceneManager.Instance.ScrollScene(new Vector2(scrollLeft, 0));
	}

	void ScrollRight() {
		SceneManager.Instance.ScrollScene(new Vector2(-scrollRight, 0));
	}

	void ScrollUp() {
		SceneManager.Instance.ScrollScene(new Vector2(0, -scrollUp));
	}

	void ScrollDown() {
		SceneManager.Instance.ScrollScene(new Vector2(0, scrollDown));
	}
}
