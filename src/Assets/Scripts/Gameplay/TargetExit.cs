/*
 * Waits a random delay, then plays the exit animation and reports Done once the sprite has stopped
 * or shows a different animation.
 */
using UnityEngine;

public class TargetExit : TargetBehavior {

    public TargetAnimation exit;
    bool done = false;

    public override void Reset()
    {
        done = false;
        base.Reset();
    }
    
    // Use this for initialization
    void Start () {
    
    }
    
    // Called once per frame while this is the target's behavior
    public override void UpdateBehavior () {
        base.UpdateBehavior();
        // Once the delay has passed, Play is called on every update until done.
        if (timeInBehavior >= timeForBehavior) {
            Play(exit);
        } else {
            return;
        }
        if (!done) {
            // The animation counts as finished when the sprite stops or its current animation name
            // differs from the one played.
            if (parent.sprite.isPlaying() && parent.sprite.lastAnimation == lastAnimation){
                return;
            } else {
                done = true;
            }
        }
        }
    
    public override bool Done()
    {
        return done;
    }
}
