/*
 * Drives a profile box: a frame made of two child line sprites (child 0 and child 1) plus a
 * portrait sprite. The portrait is either loaded from Resources and owned by the box, or borrowed
 * from AnimationManager by name through target. Show, SetTarget and Hide decide which sprite is in
 * use and whether it may be destroyed, and owned copies carry a _PROFILE_BOX name suffix.
 * Animation calls go to the portrait and record currAnimation, which the idle coroutine polls to
 * see when an idle has ended. Colour calls tint the frame at once or through one tracked fade
 * coroutine, and the inner lines get a desaturated copy of the colour.
 */
using System.Collections;
using UnityEngine;

public class ProfileBox : MonoBehaviour {
    public Color startColor = Color.white;
    public RagePixelSprite sprite;

    /// <summary>
    /// Name of a sprite borrowed from AnimationManager; while it is non-empty, sprite points at
    /// that object and this box does not own it.
    /// </summary>
    public string target = string.Empty;
    string currAnimation = string.Empty;

    SpriteHighlight highlight;

    /// <summary>
    /// Looked up lazily as child 0 (lines) and child 1 (lightLines) by Show or SetPattern.
    /// </summary>
    RagePixelSprite lines;
    RagePixelSprite lightLines;
    public string startSprite;
    bool show;

    private Color lineColor {
        get {
            return lines.tintColor;
        } set {
            if (lines != null) {
                lines.SetTintColor(value);
            }
        }
    }
    /// <summary>
    /// Setting this also tints the highlight added to the portrait, so the glow follows the inner
    /// line colour.
    /// </summary>
    private Color lightColor {
        get {
            return lightLines.tintColor;
        } set {
            if (lightLines != null) {
                lightLines.SetTintColor(value);
            }
            if (highlight != null) {
                highlight.SetTintColor(value);
            }
        }
    }

    /// <summary>
    /// Nothing is shown at startup unless startSprite is set; demo playback also needs at least one
    /// entry in demoAnimations.
    /// </summary>
    void Start() {
        if (startSprite != string.Empty) {
            Show(startSprite);
            SetColor(startColor);
            if (demoAnimations != null && demoAnimations.Length > 0) {
                StartCoroutine(PlayDemoAnimations());
            }
        }
    }
    public bool playIdles;
    string[] idleAnimations;

    public string[] demoAnimations;
    public string demoStop;
    public float waitForDemo;

    public float loopDuration;
    IEnumerator PlayDemoAnimations() {
        while (true) {
            // Random pick, for example value 0.4567 gives 456, and 456 % 3 = 0 picks the first of
            // three animations.
            int animIndex = (int)(UnityEngine.Random.value * 1000) % demoAnimations.Length;
            sprite.PlayNamedAnimation(demoAnimations[animIndex]);
            float timer = 0;
            while (sprite.isPlaying()) {
                timer += Time.deltaTime;
                yield return new WaitForEndOfFrame();
                // A looping animation never stops by itself, so it is cut off after loopDuration
                // seconds; a one-shot runs to its end.
                if (timer > loopDuration && sprite.animationMode == RagePixelSprite.AnimationMode.Loop) {
                    break;
                }
            }
            sprite.PlayNamedAnimation(demoStop);
            // Pause between demos lies between 1 and waitForDemo + 1 seconds.
            yield return new WaitForSeconds((UnityEngine.Random.value * waitForDemo) + 1);
        }
    }

    public bool highlightSprite;
    public void ClearIdle() {
        idleAnimations = null;
        if (playIdles) {
            // Stops every IdleRoutine started by name; the flag only guards the call.
            StopCoroutine("IdleRoutine");
        }
        playIdles = false;
        idlePause = string.Empty;
        currAnimation = string.Empty;
        if (sprite != null) {
            sprite.StopAnimation();
        }
    }
    public void Show(string spritePath = null) {
        // With a borrowed sprite and no path, the box turns on but hides its children, so the
        // frame lines stay off and the borrowed sprite stays where it is.
        if (target != string.Empty) {
            if (spritePath != null) {
                // A new path drops the borrowed sprite without destroying it, then loads an owned
                // one below.
                target = string.Empty;
                sprite = null;
            } else {
                gameObject.SetActive(true);
                foreach (Transform subTrans in transform) {
                    subTrans.gameObject.SetActive(false);
                }
                show = true;
                return;
            }
        }
        if (lines == null) {
            lines = transform.GetChild(0).GetComponent<RagePixelSprite>();
            lightLines = transform.GetChild(1).GetComponent<RagePixelSprite>();
        }
        if (spritePath != null) {
            SetSpriteObject(spritePath, new Vector2(0, 0));
            // Each loaded portrait is a new object, so it gets its own SpriteHighlight; lightColor
            // tints it later.
            highlight = sprite.gameObject.AddComponent<SpriteHighlight>();
            if (highlightSprite) {
                highlight.Highlight(sprite, Color.white, 0);
            }

            gameObject.SetActive(true);
            foreach (Transform subTrans in transform) {
                subTrans.gameObject.SetActive(true);
            }
            show = true;
        }
        
    }

    public void SetPattern(string _pattern) {
        if(lightLines == null)
        {
            lines = transform.GetChild (0).GetComponent<RagePixelSprite> ();
            lightLines = transform.GetChild (1).GetComponent<RagePixelSprite> ();
        }
        if (lightLines != null)
            lightLines.PlayNamedAnimation (_pattern);
    }

    public void SetTarget(string _target) {
        if (_target != string.Empty) {
            target = _target;
            if (sprite != null) {
                // Only an owned copy (marked by SetSpriteObject) is destroyed; any other object is
                // just released.
                if (sprite.name.Contains("_PROFILE_BOX")) {
                    Destroy(sprite.gameObject);
                }
                sprite = null;
            }
            sprite = AnimationManager.Instance.GetSprite(target);
            // The borrowed sprite is then driven by this box rather than by its repeat in
            // AnimationManager.
            AnimationManager.Instance.StopRepeat(target);
        } else if (target != string.Empty) {
            // Clearing the target forgets the sprite only if it is still the borrowed one.
            if (sprite.name == target) {
                sprite = null;
            }
            target = string.Empty;
        }
    }

    public void SetSpriteObject(string spritePath, Vector2 spriteOffset) {
        if (sprite != null) {
            Destroy(sprite.gameObject);
            sprite = null;
        }
        GameObject spriteObject = Instantiate(Resources.Load("ProfileImages/" + spritePath)) as GameObject;
        sprite = spriteObject.GetComponent<RagePixelSprite>();
        sprite.name = sprite.name + "_PROFILE_BOX";
        sprite.transform.parent = gameObject.transform;
        // The prefab's own position is kept as an offset inside the box, moved by spriteOffset;
        // ZLayer -5 sets its draw layer.
        sprite.transform.localPosition = new Vector3(spriteOffset.x + sprite.transform.position.x, spriteOffset.y + sprite.transform.position.y, 0);
        sprite.ZLayer = -5;
    }

    public void SetSprite(string name) {
        if (sprite != null) {
            sprite.SetSprite(name);
        }
    }

    /// <summary>
    /// Does nothing unless shown; a borrowed sprite is only released, while an owned one is
    /// destroyed and the box turned off. Each call that gets past the check deletes "currProfile".
    /// </summary>
    public void Hide(bool clear = false) {
        if (!show) {
            return;
        }
        if (target != string.Empty) {
            target = string.Empty;
            sprite = null;
        } else {
            if (sprite != null) {
                Destroy(sprite.gameObject);
            }
            idleAnimations = null;
            gameObject.SetActive(false);
            lines.gameObject.SetActive(false);
        }
        show = false;
        Memory.DeleteKey("currProfile");
    }

    public void PlayAnimation(string anim, bool fromIdle = false) {
        if (!show) {
            return;
        }
        // A call with fromIdle false clears playIdles, which ends the idle loop and frees a
        // waiting IdleRoutine.
        playIdles = fromIdle;
        // An unknown animation name stops the portrait and clears currAnimation, so
        // CurrentAnimation reports nothing.
        if (sprite != null && sprite.HasAnimation(anim) == false) {
            currAnimation = string.Empty;
            sprite.StopAnimation();
            return;
        }
        if (sprite != null) {
            sprite.PlayNamedAnimation(anim);
            currAnimation = anim;
        }
    }
    public void PlayAnimations(string[] anims) {
        if (!show) {
            return;
        }
        if (sprite != null) {
            sprite.PlayNamedAnimations(anims);
            currAnimation = string.Empty;
            // Names are joined, so {"a","b"} records "ab".
            foreach (string anim in anims) {
                currAnimation += anim;
            }
        }
    }

    string idlePause;
    float idleMin;
    float idleMax;
    public void SetIdles(string[] idles, string pause, float min = 1, float max = 5) {
        ClearIdle();
        idleAnimations = idles;
        idlePause = pause;
        idleMin = min;
        idleMax = max;
    }

    public void Idle() {
        // Needs the box shown and a non-empty list from SetIdles.
        if (!show || idleAnimations == null || idleAnimations.Length == 0) {
            return;
        }
        if (playIdles) {
            StopCoroutine("IdleRoutine");
        }
        StartCoroutine("IdleRoutine");
    }

    bool killOtherIdles = false;
    /// <summary>
    /// A new routine raises killOtherIdles so an older loop exits, then waits until playIdles is
    /// false before it takes over.
    /// </summary>
    IEnumerator IdleRoutine() {
        killOtherIdles = true;
        while (playIdles) {
            yield return new WaitForEndOfFrame();
        }
        if (idleAnimations == null) {
            yield break;
        }
        killOtherIdles = false;
        playIdles = true;
        do {
            // For example three idles and value 0.9 give 5.4, cast to 5, and 5 % 3 = 2.
            string idleAnim = idleAnimations[(int)(UnityEngine.Random.value * idleAnimations.Length * 2) % idleAnimations.Length];
            PlayAnimation(idleAnim, true);
            // CurrentAnimation turns empty when the portrait stops and changes when other code
            // plays something, so either one ends the wait.
            while (CurrentAnimation() == idleAnim) {
                yield return new WaitForEndOfFrame();
            }
            if (playIdles && !killOtherIdles) {
                PlayAnimation(idlePause, true);
                // Pause time is min + value * (max - min); with the defaults 1 and 5, value 0.5
                // gives 3 seconds.
                yield return new WaitForSeconds(idleMin + (UnityEngine.Random.value * (idleMax - idleMin)));
            }
        } while (playIdles && !killOtherIdles);
    }

    public bool IsPlaying() {
        if (sprite != null) {
            return sprite.isPlaying();
        }
        return false;
    }
    /// <summary>
    /// Returns currAnimation only while the portrait is playing, otherwise an empty string.
    /// </summary>
    public string CurrentAnimation() {
        if (sprite != null && sprite.isPlaying()) {
            return currAnimation;
        }
        return string.Empty;
    }

    public void SetColor(Color newColor, float time = 0) {
        // Cancels a running frame fade so two fades never write the colours at once; time 0 or
        // less applies at once.
        StopColorRoutines();
        if (time <= 0) {
            lineColor = newColor;
            lightColor = ShiftTint(newColor);
        } else {
            colorRoutine = StartCoroutine(ChangeColorTo(newColor, time));
        }
    }
    public void SetSpriteColor(Color newSpriteColor, float time = 0) {
        if (sprite == null) {
            return;
        }
        if (time <= 0) {
            sprite.SetTintColor(newSpriteColor);
        } else {
            // This fade is not stored in colorRoutine, so StopColorRoutines does not cancel it.
            StartCoroutine(ChangeSpriteColorTo(newSpriteColor, time));
        }
    }

    public void SetColors(Color newLineColor, Color newLightColor, float time = 0) {
        StopColorRoutines();
        if (time <= 0) {
            lineColor = newLineColor;
            lightColor = newLightColor;
        } else {
            colorRoutine = StartCoroutine(ChangeColorsTo(newLineColor, newLightColor, time));
        }
    }

    Coroutine colorRoutine;
    void StopColorRoutines() {
        if (colorRoutine != null) {
            StopCoroutine(colorRoutine);
        }
    }

    IEnumerator ChangeColorTo(Color newColor, float time) {
        float bucket = 0;
        Color lineOriginal = new Color(lineColor.r, lineColor.g, lineColor.b, lineColor.a);
        Color lightOriginal = new Color(lightColor.r, lightColor.g, lightColor.b, lightColor.a);
        int steps = 0;

        while (bucket < time) {
            // Clamping makes the final fraction exactly 1; with time 2 and 0.5 s frames the
            // fractions run 0.25, 0.5, 0.75, 1.
            bucket = Mathf.Clamp(bucket + Time.deltaTime, 0, time);

            // With steps at 0 the fraction is bucket / time.
            float timeVal = steps > 0 ? ((int)((bucket / time) * steps) / (float)steps) : (bucket / time);
            lineColor = Color.Lerp(lineOriginal, newColor, timeVal);
            lightColor = Color.Lerp(lightOriginal, ShiftTint(newColor), timeVal);

            yield return new WaitForEndOfFrame();
        }
        lineColor = newColor;
        lightColor = ShiftTint(newColor);
    }

    IEnumerator ChangeSpriteColorTo(Color newColor, float time) {
        float bucket = 0;
        Color spriteOriginal = new Color(sprite.tintColor.r, sprite.tintColor.g, sprite.tintColor.b, sprite.tintColor.a);
        int steps = 0;

        while (bucket < time) {
            bucket = Mathf.Clamp(bucket + Time.deltaTime, 0, time);

            float timeVal = steps > 0 ? ((int)((bucket / time) * steps) / (float)steps) : (bucket / time);
            sprite.SetTintColor(Color.Lerp(spriteOriginal, newColor, timeVal));

            yield return new WaitForEndOfFrame();
        }
        sprite.SetTintColor(newColor);
    }

    IEnumerator ChangeColorsTo(Color newLine, Color newLight, float time) {
        float bucket = 0;
        Color lineOriginal = new Color(lineColor.r, lineColor.g, lineColor.b, lineColor.a);
        Color lightOriginal = new Color(lightColor.r, lightColor.g, lightColor.b, lightColor.a);
        int steps = 0;

        while (bucket < time) {
            bucket = Mathf.Clamp(bucket + Time.deltaTime, 0, time);

            float timeVal = steps > 0 ? ((int)((bucket / time) * steps) / (float)steps) : (bucket / time);
            lineColor = Color.Lerp(lineOriginal, newLine, timeVal);
            lightColor = Color.Lerp(lightOriginal, newLight, timeVal);

            yield return new WaitForEndOfFrame();
        }
        lineColor = newLine;
        lightColor = newLight;
    }

    public void Stop() {
        if (sprite == null) {
            return;
        }

        sprite.StopAnimation();
    }
    public void Resume() {
        if (sprite == null) {
            return;
        }

        sprite.PlayAnimation();
    }

    Color ShiftTint(Color newTint) {
        HSVColor newhsv = HSVColor.ToHSV(newTint);
        // Keeps hue and value and cuts saturation to a fifth, so saturation 1 becomes 0.2.
        newhsv.s *= 0.2f;
        return newhsv.ToRGB();
    }

}
