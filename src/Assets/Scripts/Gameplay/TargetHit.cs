/*
 * Plays a hit reaction once and reports Done when that animation stops or is replaced; it is
 * typically reached through Target.Hit.
 */
using UnityEngine;

public class TargetHit : TargetBehavior {

    public TargetAnimation hit;
    bool done = false;

    /// <summary>
    /// The base Setup is skipped, so no timer is drawn and only the animation decides when this
    /// state ends.
    /// </summary>
    public override void Setup() {
        done = false;
        Play(hit);
    }

    public override void UpdateBehavior() {
        if (!done) {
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
