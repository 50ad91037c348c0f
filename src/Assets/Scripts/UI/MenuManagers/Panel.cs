/*
 * Base for tab panels: Run plays the optional image animation and sets ran, which subclasses check
 * so Trigger can run Run first.
 */
using UnityEngine;

public class Panel : Menu {
	public Menu menu;
	public RagePixelSprite image;
	public string anim;
	protected bool ran = false;
	public bool canExit = true;

	public virtual void Run() {
		if(image != null) {
			image.PlayNamedAnimation(anim);
		}

		ran = true;
	}

	public virtual void Trigger() {
		Debug.Log("Not implemented yet!");
	}
}
