using UnityEngine;
using System;
using System.Collections.Generic;

// Turns the cursor into enter / over / exit / click callbacks for a list of 2D boxes.
// Mouse overs are only registered when the cursor moves (or on Refresh), clicks only when input is not blocked.
public class CursorCollider : MonoBehaviour {
	public List<BoxCollider2D> Colliders = new List<BoxCollider2D>();

	// When set, the cursor only counts while it is inside this region too.
	public BoxCollider2D activeRegion;

	// Click on release instead of on press.
	public bool triggerOnRelease;
	// Click while the button is held: also when the cursor comes onto the boxes with the button already down.
	public bool triggerOnHold;

	public Action<GameObject> OnMouseEnter;
	public Action<GameObject> OnMouseOver;
	public Action<GameObject> OnMouseExit;
	public Action<GameObject> OnMouseClick;

	private bool mouseOver;
	private bool clickedThisHold;
	private bool buttonWasDown;
	private Vector2 lastMouse;

	public Vector3 center {
		get {
			if (Colliders.Count == 0) return transform.position;
			Bounds first = Colliders[0].bounds;
			float minX = first.min.x, minY = first.min.y, maxX = first.max.x, maxY = first.max.y;
			foreach (BoxCollider2D box in Colliders) {
				minX = Mathf.Min(minX, box.bounds.min.x);
				minY = Mathf.Min(minY, box.bounds.min.y);
				maxX = Mathf.Max(maxX, box.bounds.max.x);
				maxY = Mathf.Max(maxY, box.bounds.max.y);
			}
			return new Vector3((minX + maxX) * 0.5f, (minY + maxY) * 0.5f, first.center.z);
		}
	}

	void Start() {
		lastMouse = InputManager.Instance.mousePosition;
	}

	void OnDisable() {
		mouseOver = false;
		clickedThisHold = false;
	}

	void Update() {
		Vector2 mouse = InputManager.Instance.mousePosition;
		if (mouse != lastMouse) {
			lastMouse = mouse;
			Evaluate();
		}

		// The virtual cursor (moved by the stick) clicks with the select button, which then stands for a tap.
		bool buttonDown = Input.GetMouseButton(0) || (InputManager.Instance.replaceSelectWithTap
			&& (Input.GetButton("SELECT") || SuperInputMapper.GetButton(SuperInputMapper.KeyEnum.BUTTON_B)));
		bool pressed = buttonDown && !buttonWasDown;
		bool released = !buttonDown && buttonWasDown;
		buttonWasDown = buttonDown;

		if (!buttonDown || !mouseOver) clickedThisHold = false;

		if (InputManager.Instance.blocked || !HasMouseOver()) return;

		if (triggerOnRelease) {
			if (released) Click();
		} else if (triggerOnHold) {
			if (buttonDown && !clickedThisHold) {
				clickedThisHold = true;
				Click();
			}
		} else if (pressed) {
			Click();
		}
	}

	// Checks the cursor against the boxes now, calling enter / over / exit as it finds it.
	public void Refresh() {
		lastMouse = InputManager.Instance.mousePosition;
		Evaluate();
	}

	public void SetActive(bool active) {
		enabled = active;
	}

	public bool HasMouseOver() {
		return enabled && gameObject.activeInHierarchy && Contains(InputManager.Instance.mousePosition)
			&& (activeRegion == null || Inside(activeRegion.bounds, InputManager.Instance.mousePosition));
	}

	public bool Contains(Vector3 point) {
		foreach (BoxCollider2D box in Colliders) {
			if (box.OverlapPoint(point)) return true;
		}
		return false;
	}

	public bool Contains(BoxCollider2D other) {
		Bounds b = other.bounds;
		foreach (BoxCollider2D box in Colliders) {
			if (box.enabled && box.gameObject.activeInHierarchy) {
				Bounds a = box.bounds;
				if (a.min.x <= b.max.x && b.min.x <= a.max.x && a.min.y <= b.max.y && b.min.y <= a.max.y) return true;
			}
		}
		return false;
	}

	public bool Contains(CursorCollider other) {
		foreach (BoxCollider2D box in other.Colliders) {
			if (box.enabled && box.gameObject.activeInHierarchy && Contains(box)) return true;
		}
		return false;
	}

	private void Evaluate() {
		bool over = HasMouseOver();
		if (over && !mouseOver) {
			mouseOver = true;
			if (OnMouseEnter != null) OnMouseEnter(gameObject);
		} else if (!over && mouseOver) {
			mouseOver = false;
			if (OnMouseExit != null) OnMouseExit(gameObject);
		}
		if (over && mouseOver && OnMouseOver != null) OnMouseOver(gameObject);
	}

	private void Click() {
		if (OnMouseClick != null) OnMouseClick(gameObject);
	}

	private static bool Inside(Bounds b, Vector3 point) {
		return point.x >= b.min.x && point.x <= b.max.x && point.y >= b.min.y && point.y <= b.max.y;
	}
}
