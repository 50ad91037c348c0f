/*
 * A tab that can slide into the panel menu. Setup places the localized label and starts Deploy if
 * every conditional evaluates true, which is also the case when there are none. Deploy sets
 * willDeploy, slides the tab by deployOffset over animTime, then sets deployed. Highlight, Select
 * and Deselect tint the label and drive the jewel; while triggered is set, Highlight and Deselect
 * leave the jewel animation as it is.
 */
using UnityEngine;
using System.Collections;

public class PanelTab : MonoBehaviour {
	public string label;
	public GameObject tab;
	public RagePixelText text;
	public Panel panel;
	public RagePixelSprite jewel;

	public Color unselectedColor;
	public Color selectedColor;

	public bool triggered = false;

	public string highlightAnim;
	public string selectedAnim;
	public string stopAnim;

	public bool deployed = false;
	public bool willDeploy = false;
	public float deployOffset = -65;
	public float animTime = .5f;

	public SetOnConditional.ConditionalItem[] conditionals;

	public void Setup() {
		SetText();

		if(CheckLogic()) {
			StartCoroutine(Deploy());
		}
	}

	protected virtual bool CheckLogic() {
		foreach(var conditional in conditionals) {
			if(!conditional.EvaluatesTo()) return false;
		}

		return true;
	}

	IEnumerator Deploy() {
		willDeploy = true;
		var time = 0f;
		var targetPos = tab.transform.localPosition + new Vector3(deployOffset, 0f);
		while(time < animTime) {
			time += Time.deltaTime;

			// Each frame lerps from the current position by a growing fraction, so the slide eases
			// out. For example, with animTime 0.5 and a 0.1 s frame, the first step covers a fifth
			// of the gap.
			tab.transform.localPosition = Vector3.Lerp(tab.transform.localPosition, targetPos, time / animTime);
			yield return new WaitForEndOfFrame();
		}
		// Snaps to the exact target, which also covers an animTime of zero or less, where the loop
		// never runs.
		tab.transform.localPosition = targetPos;

		jewel.PlayNamedAnimation(highlightAnim);

		deployed = true;
	}

	void SetText() {
		Vector3 pos = text.transform.localPosition;
		// The old width is added before the text changes and the new width is subtracted after, so
		// the right edge stays put; for example, a width going from 40 to 60 moves the label 20
		// units left.
		pos += text.GetComponent<Renderer>().bounds.extents.x * 2 * Vector3.right;
		text.SetText(LanguageManager.Check(label));
		pos += text.GetComponent<Renderer>().bounds.extents.x * Vector3.left * 2;
		text.transform.localPosition = pos;
		text.SetTintColor(unselectedColor);
	}

	public void Highlight() {
		text.SetTintColor(selectedColor);
		if(!triggered) jewel.PlayNamedAnimation(highlightAnim);
	}

	public void Select() {
		text.SetTintColor(selectedColor);
		jewel.PlayNamedAnimation(selectedAnim);
	}

	public void Deselect() {
		text.SetTintColor(unselectedColor);
		if(!triggered) jewel.PlayNamedAnimation(stopAnim);
	}
}
