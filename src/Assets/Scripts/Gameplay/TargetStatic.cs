/*
 * An idle state that plays its animation and lasts a random time, or lasts indefinitely when
 * maxTimeForBehavior is 0.
 */
using UnityEngine;

public class TargetStatic : TargetBehavior {

    public TargetAnimation idle;

    public override void Setup() {
        Play(idle);
    }
    
    public override void UpdateBehavior() {
        base.UpdateBehavior();
    }

    public override bool Done() {
        // A zero max time means stay idle until a hit or death switch replaces this state.
        if (maxTimeForBehavior != 0) {
            return base.Done();
        } else {
            return false;
        }
    }
}
