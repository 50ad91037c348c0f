/*
 * Adds sprite animations to SingleButton. Highlight plays highlightAnim and, if loopHighlight is
 * set, starts a coroutine that waits for that animation to finish and then loops loopHighlight.
 * Unhighlight plays unhighlightAnim, and Trigger plays select before running the base tag script.
 */
using System.Collections;
using UnityEngine;

public class SingleImageButton : SingleButton
{
    public RagePixelSprite sprite;

    public string highlightAnim;

    public string loopHighlight;

    public string select;

    public string unhighlightAnim;

    private bool highlighted;

    protected override void Highlight()
    {
        this.highlighted = true;
        this.sprite.PlayNamedAnimation(this.highlightAnim);
        if (this.loopHighlight != string.Empty)
        {
            base.StartCoroutine(this.TriggerLoopHighlight());
        }
    }

    protected override void Unhighlight()
    {
        this.highlighted = false;
        this.sprite.PlayNamedAnimation(this.unhighlightAnim);
    }

    protected override void Trigger()
    {
        this.sprite.PlayNamedAnimation(this.select);
        base.Trigger();
    }

    private IEnumerator TriggerLoopHighlight()
    {
        while (this.sprite.isPlaying())
        {
            yield return new WaitForEndOfFrame();
        }
        // Checking the flag keeps the loop from starting if Unhighlight ran while the intro
        // animation was still playing.
        if (this.highlighted)
        {
            this.sprite.PlayNamedAnimation(this.loopHighlight);
            this.sprite.animationMode = RagePixelSprite.AnimationMode.Loop;
        }
        yield break;
    }
}
