/*
 * Shows a counter that rolls toward a value read from Memory times 100, and jitters its text and
 * position while glitching.
 */
using UnityEngine;

public class ScoreBoard : MonoBehaviour {
	private RagePixelText textfield;
    public string variable;
    public string label = "SCORE: ";
    public int internalScore;

    public bool glitchable;
    public ScoreBoard glitchIfGlitching;
    bool glitching;
    Vector3 initPos;
	// Use this for initialization
	void Start () {
        initPos = transform.localPosition;
		textfield = GetComponent<RagePixelText>();
        SetScore();
	}
    int GetScore() {
        int val = 0;
        string str = Memory.GetString(variable);
        // A missing or non-numeric value counts as 0.
        int.TryParse(str, out val);
        return val;
    }
    void SetScore() {
        textfield.SetText(label + internalScore);
    }
    void Update() {
        int score = GetScore()*100;
        // Glitches when the stored value exceeds 1000 and glitchable is set, or while the linked
        // board glitches.
        if ((score > 100000 && glitchable) || (glitchIfGlitching != null && glitchIfGlitching.glitching)) {
            glitching = true;
            textfield.textKerning = (int)(UnityEngine.Random.value * 30)-10;
            transform.localPosition = initPos + Vector3.right * ((int)(UnityEngine.Random.value * 30)-15);
        } else {
            glitching = false;
            textfield.textKerning = 1;
            transform.localPosition = initPos;
        }
        if (internalScore < score) {
            // Climbs by score per second, at least 1 a frame, so about one second from 0; drops
            // snap at once.
            internalScore += Mathf.Max(1, (int)(score * Time.deltaTime));
            if (internalScore > score) {
                internalScore = score;
            }
        } else if (internalScore > score) {
            internalScore = score;
        }
        SetScore();
    }
}
