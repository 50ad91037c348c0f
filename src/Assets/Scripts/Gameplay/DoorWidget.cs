/*
 * Slides a two-piece door apart and back together: the upper piece moves up and the lower piece
 * moves down by a fixed offset from where they sit when first set up. Open and Close only record
 * the wanted state in shouldClose, unless told to snap at once. Update compares that wish with the
 * last state acted on and starts the Move coroutine, which animates both pieces and plays the
 * sounds. Setup must run before any movement, either from Start or from the first immediate call.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class DoorWidget : MonoBehaviour {

    public GameObject upper;
    public GameObject lower;

    bool setup;
    public bool shouldClose;
    private bool moving;

    Vector3 closeUpper;
    Vector3 closeLower;

    Vector3 openUpper;
    Vector3 openLower;

    private string openSound = "OpeningFX3";
    private string closeSound = "DoorsClose";
    private string closeFinish = "DoorsClick";

    public float animTime = 0.5f;

    /// <summary>
    /// State last handed to Move. Update starts a new move whenever shouldClose differs from it, so
    /// a call made mid-animation is applied once the current move ends.
    /// </summary>
    private bool close = true;

    /// <summary>
    /// Distance in local units that each piece travels from its closed position.
    /// </summary>
    private float offset = 71;

    public void Close(bool immediate=false) {
        shouldClose = true;
        if(immediate) {
            close = shouldClose;
            if (!setup) Setup();
            StopAllCoroutines();
            moving = false;
            upper.transform.localPosition = closeUpper;
            lower.transform.localPosition = closeLower;
        }
    }

    public void Appear() {
        upper.GetComponent<RagePixelSprite>().PlayNamedAnimation("appear");
        lower.GetComponent<RagePixelSprite>().PlayNamedAnimation("appear");
    }
    
    public void Open(bool immediate=false) {
        shouldClose = false;
        if (immediate) {
            close = shouldClose;
            if (!setup) Setup();
            StopAllCoroutines();
            moving = false;
            upper.transform.localPosition = openUpper;
            lower.transform.localPosition = openLower;
        }
    }

    public bool Moving {
        get { return moving; }
        private set { moving = value; }
    }
    
	void Start () {        
        if (!setup) Setup();
	}

    void Setup() {
        closeUpper = upper.transform.localPosition;
        closeLower = lower.transform.localPosition;

        openUpper = closeUpper + Vector3.up * offset;
        openLower = closeLower - Vector3.up * offset;

        // The flag is set before Open(true) or Close(true) runs, so those calls don't enter Setup
        // again.
        setup = true;

        if (!shouldClose) {
            Open(true);
        }
        else {
            Close(true);
        }
    }
	
	void Update () {
        if (!setup) return;

        if(!moving) {
            if(close != shouldClose) {
                close = shouldClose;
                moving = true;             
                StartCoroutine(Move());
            }
        }
	}

    /// <summary>
    /// The direction is read from close once, at the start. t = time / animTime can pass 1: with
    /// animTime 0.5 and 0.2 s frames it goes 0.4, 0.8, 1.2, and Lerp clamps the last value to the
    /// target.
    /// </summary>
    IEnumerator Move() {
        AudioManager.Instance.PlaySound(close ? closeSound : openSound, 0.5f, false);
        var targetUpper = close ? closeUpper : openUpper;
        var sourceUpper = close ? openUpper : closeUpper;

        var targetLower = close ? closeLower : openLower;
        var sourceLower = close ? openLower : closeLower;

        float time = 0;
        while(time < animTime) {
            time += Time.deltaTime;
            upper.transform.localPosition = Utils.SnapToInt(Vector3.Lerp(sourceUpper, targetUpper, time / animTime));
            lower.transform.localPosition = Utils.SnapToInt(Vector3.Lerp(sourceLower, targetLower, time / animTime));
            yield return new WaitForEndOfFrame();
        }
        // Puts both pieces on the exact, unsnapped targets so the door ends precisely in place.
        upper.transform.localPosition = targetUpper;
        lower.transform.localPosition = targetLower;
        if (close) {
            AudioManager.Instance.PlaySound(closeFinish, 1f, false);
        }

        moving = false;
        
    }
}
