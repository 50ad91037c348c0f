/*
 * A behavior that fires at the player once. If the target is in cover at setup or before the shot,
 * it is marked fired with no hit. Otherwise it plays the fire animation, waits for the random
 * delay and for that animation to end, then plays a random sound and registers a hit. Done follows
 * the fired flag.
 */
using UnityEngine;

public class TargetShoot : TargetBehavior {

    public TargetAnimation fire;
	public AudioClip[] fireSound;
	public bool fired = false;

    public override void Reset()
    {
        fired = false;
        base.Reset();
    }

    public override void Setup()
    {
        base.Setup();
        // base.Setup calls Reset, which clears fired, so the cover check here decides the starting
        // value.
        if (parent.InCover())
        {
            fired = true;
        } else {
            Play(fire);
        }
    }

    public override void UpdateBehavior() {
        // Going into cover before the shot cancels it: the state finishes with no hit registered.
        if (!fired && parent.InCover()) {
            fired = true;
        } else {
            if (!fired && timeInBehavior >= timeForBehavior) {
                // Wait until the fire animation is done playing
                if (parent.sprite.isPlaying() && parent.sprite.lastAnimation == lastAnimation){
                    return;
                } else {
                    if (fireSound != null && fireSound.Length != 0) {
                        // A rough uniform pick of the sound: (int)(value*1000) % length.
                        int index = (int)(UnityEngine.Random.value * 1000) % fireSound.Length;
                        AudioManager.Instance.PlaySound(fireSound[index].name, 1.0f,
                                                        false, 0, 0, false, 0, 0);
                    }
                    fired = true;
                    TargetManager.Instance.RegisterHit(parent);
                }
            }
        }
        // The timer is advanced after the checks, so the delay comparison uses the previous
        // frame's total.
        base.UpdateBehavior();
    }
    
    public override bool Done()
    {
        return fired;
    }
}
