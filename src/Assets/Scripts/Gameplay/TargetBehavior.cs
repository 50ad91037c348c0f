/*
 * Base class for the states a Target runs through. Target calls Reset and Setup when it enters a
 * state, then UpdateBehavior each frame until Done returns true, and reads the public switch lists
 * to choose what follows. The default timing draws a random duration between the min and max times
 * and reports Done once that much time has built up. Play picks an animation by the hp value the
 * Target copies in.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class TargetBehavior : MonoBehaviour {
    
    public int hp;
    public float maxTimeForBehavior;
    public float minTimeForBehavior;
    protected float timeForBehavior;
    protected float timeInBehavior;

    [System.Serializable]
    public class TargetAnimation {
        [System.Serializable]
        public class AnimHP {
            public string animation;
            public int hp;
        }
        public List<AnimHP> anims;
    }
    
	[System.Serializable]
    public enum HitType
    {
      none,
      hit,
      destroy,
      bigDestroy
    }

    public HitType hitType;

    [System.Serializable]
    public class BehaviorSwitch {
        public TargetBehavior behavior;
        public bool onlyAfterHit;
        public bool onlyWithoutHit;
        /// <summary>
        /// Weight for Target.ChangeBehavior: the switch is counted priority+1 times, so 0 still
        /// gives one entry.
        /// </summary>
        public int priority = 1;
    }

    public bool returnToLast;
    public List<BehaviorSwitch> behaviors;
    public TargetBehavior hitBehavior;
    public TargetBehavior deathBehavior;

    public bool resumeOnHit;
    public bool invulnerable;

    public Target parent;
    protected string lastAnimation = "";

    public virtual void Reset() {
        timeInBehavior = 0;
        // Draws a duration uniformly in [min, max]. For example, min 1, max 3 and value 0.5 give 2
        // seconds.
        timeForBehavior = Random.value * (maxTimeForBehavior - minTimeForBehavior) + minTimeForBehavior;
    }

    public virtual void Setup() {
        Reset();
    }

    public virtual void OnHit() {
    }
    
    public virtual void OnResume() {
    }

    public virtual string Play(TargetAnimation anim) {
        int maxHP = int.MinValue;
        string bestAnim = "";
        foreach (TargetAnimation.AnimHP animHP in anim.anims) {
            // Keeps the entry with the highest hp threshold that does not exceed the current hp.
            // With thresholds 0 and 2 and hp 1, the 0 entry wins. On equal thresholds the later
            // entry wins because of >=. If none fits, the empty name is played.
            if (animHP.hp <= hp && animHP.hp >= maxHP) {
                maxHP = animHP.hp;
                bestAnim = animHP.animation;
            }
        }
        lastAnimation = bestAnim;
        parent.sprite.PlayNamedAnimation(bestAnim);
        return bestAnim;
    }

    public virtual void UpdateBehavior() {
        timeInBehavior += Time.deltaTime;
    }

    /// <summary>
    /// Relies on UpdateBehavior adding deltaTime; subclasses that skip the base update never reach
    /// this through time.
    /// </summary>
    public virtual bool Done() {
        return timeInBehavior >= timeForBehavior;
    }
}
