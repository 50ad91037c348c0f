/*
 * Runs one target as a state machine over TargetBehavior components and holds its hit points.
 * TargetManager calls UpdateTarget each frame. That call advances the current behavior and, when
 * the behavior reports Done, picks the next one at random by weight or returns to the previous
 * one. Hit lowers hit points and can jump straight to the behavior's hit or death behavior. Every
 * switch goes through SetBehavior, which copies the hit points into the behavior and remembers the
 * behavior being left.
 */
using System.Collections.Generic;
using UnityEngine;

public class Target : MonoBehaviour {
    public RagePixelSprite sprite;
    public TargetBehavior startingBehavior;
    TargetBehavior currBehavior;
    TargetBehavior lastBehavior;
    
    public int hitpoints = 1;
    public List<BoxCollider2D> cover = new List<BoxCollider2D>();
    public bool useRectangle;
	public bool freeHit = false;
    /// <summary>
    /// Set by the first damaging hit; nothing in this class clears it, so the behavior switches
    /// filter on "hit at any time so far".
    /// </summary>
    bool wasHit;

    
    List<TargetBehavior.BehaviorSwitch> nextBehaviors;

    // Use this for initialization
    void Start () {
        // With no starting behavior the target never registers or runs from Start.
        if (startingBehavior == null) {
            return;
        }

        startingBehavior.Reset();
        SetBehavior(startingBehavior);


        if (useRectangle) {
            CursorCollider cursorCollider = gameObject.GetComponent<CursorCollider>();
            if (cursorCollider == null) {
                cursorCollider = gameObject.AddComponent<CursorCollider>();
                BoxCollider2D boxCollider = gameObject.AddComponent<BoxCollider2D>();
                cursorCollider.Colliders.Add(boxCollider);
            }
        }
        
        // RegisterTarget ignores duplicates, so registering here and again in OnEnable adds the
        // target only once.
        if (SceneManager.Instance.guiObjects != null) {
            TargetManager.Instance.RegisterTarget(this);
        }
    }

    void OnEnable() {
        TargetManager.Instance.RegisterTarget(this);
    }

    void OnDisable() {
        if (!Manager.ShuttingDown) {
            TargetManager.Instance.UnregisterTarget(this);
        }
    }

    void SetBehavior(TargetBehavior behavior) {
        if (behavior != null) {
            // Copying hitpoints lets Play pick animations matching the remaining health.
            behavior.hp = hitpoints;
            behavior.parent = this;
            behavior.Setup();
        }
        // The behavior being replaced is kept so that a behavior with returnToLast can hand
        // control back to it.
        lastBehavior = currBehavior;
        currBehavior = behavior;
    }

    public void UpdateTarget() {
        if (currBehavior != null && !SceneManager.Instance.Paused) {
            currBehavior.UpdateBehavior();
            if (currBehavior.Done()) {
                ChangeBehavior();
            }
        }
    }

    public void ChangeBehavior() {
        // Returning reapplies current hitpoints. The earlier behavior either restarts through
        // Setup or continues through OnResume when resumeOnHit is set, which lets TargetMove
        // unpause a move.
        if (currBehavior.returnToLast) {
            lastBehavior.hp = hitpoints;
            if (!lastBehavior.resumeOnHit) {
                lastBehavior.Setup();
            } else {
                lastBehavior.OnResume();
            }
            currBehavior = lastBehavior;
        } else {
            // Each allowed switch is added priority+1 times, so the pick is weighted. Priorities 1
            // and 0 give 2 and 1 entries, which is roughly 2/3 and 1/3 odds. Switches whose hit
            // conditions fail are left out.
            nextBehaviors = new List<TargetBehavior.BehaviorSwitch>();
            foreach (TargetBehavior.BehaviorSwitch behaviorSwitch in currBehavior.behaviors) {
                if ((!behaviorSwitch.onlyAfterHit || wasHit) && (!behaviorSwitch.onlyWithoutHit || !wasHit)) {
                    for (int i = 0; i < behaviorSwitch.priority+1; i++) {
                        nextBehaviors.Add(behaviorSwitch);
                    }
                }
            }
            // If no switch qualifies, the current behavior is reset and run again.
            TargetBehavior newBehavior = nextBehaviors.Count == 0 ? currBehavior : nextBehaviors[(int)(UnityEngine.Random.value * 1000) % nextBehaviors.Count].behavior;
            newBehavior.Reset();
            SetBehavior(newBehavior);
        }
    }

    public TargetBehavior.HitType CurrentHitType() {
        return currBehavior.hitType;
    }

    /// <summary>
    /// Returns true as soon as any cover collider passes the cursor collider's Contains check; an
    /// empty cover list gives false.
    /// </summary>
    public bool InCover() {
        CursorCollider cursorCollider = gameObject.GetComponent<CursorCollider>();
        foreach (BoxCollider2D boxCollider in cover) {
            if (cursorCollider.Contains(boxCollider)) {
                return true;
            }
        }
        return false;
    }

    public void Hit() {
        // Invulnerable behaviors take no damage and send no hit notice, but the hit or death
        // switch below still runs.
        if (!currBehavior.invulnerable) {
            hitpoints--;
            wasHit = true;
            TargetManager.Instance.TargetHit(this);
        }

        // Death is chosen only when hitpoints have reached 0 and a death behavior exists.
        // Otherwise the hit behavior is used if set; OnHit on the old behavior runs first.
        if (hitpoints <= 0 && currBehavior.deathBehavior != null) {
            currBehavior.OnHit();
            SetBehavior(currBehavior.deathBehavior);
        } else if (currBehavior.hitBehavior != null) {
            currBehavior.OnHit();
            SetBehavior(currBehavior.hitBehavior);
        }
    }
}
