/*
 * A final state that plays a death animation, becomes invulnerable and optionally plays a sound.
 * Once the animation has stopped, it unregisters the target as killed, passing on its bomb, health
 * and recharge effects, and may deactivate the object.
 */
using UnityEngine;

public class TargetDeath : TargetBehavior {

    public TargetAnimation death;
    public bool removeFromScene;
	public bool bomb;
	public int healthBoost;
	public int recharge;
	public AudioClip deathSound;
	public float deathVolume;

    /// <summary>
    /// The base Setup is not called, so the random timer is not drawn; the state ends on the
    /// animation instead.
    /// </summary>
    public override void Setup() {
        Play(death);
		invulnerable = true;
		if( deathSound != null )
			AudioManager.Instance.PlaySound(deathSound.name, deathVolume, false, 0, 0, false, 0, 0);
    }

    public override void UpdateBehavior() {
        // Wait until the death animation is done playing
        if (parent.sprite.isPlaying() && parent.sprite.lastAnimation == lastAnimation){
            return;
        } else {
            // Unregistering also stops TargetManager from updating this target, so this branch
            // takes effect once. A repeat call is ignored because the target is no longer listed.
            TargetManager.Instance.UnregisterTarget(parent, true, bomb, healthBoost, recharge);
            if (removeFromScene)
            {
                parent.gameObject.SetActive(false);
            }
        }
    }
    
    /// <summary>
    /// Never done, so Target cannot switch away from death.
    /// </summary>
    public override bool Done()
    {
        return false;
    }
}
