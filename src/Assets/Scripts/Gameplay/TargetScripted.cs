/*
 * Runs a list of actions in order as one behavior. Each action may play an animation, sounds or
 * music, set invulnerability, and for MOVE step the target one cell in a set direction.
 * UpdateBehavior advances to the next action once the action's time has passed, its animation has
 * ended when sync is on, and any move has finished. Finishing an ATTACK action registers a hit on
 * the player, and finishing an EXIT action, or running off the end without looping, removes the
 * target. Done never returns true, so the script only ends through removal.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TargetScripted : TargetBehavior {

    [Serializable]
    public class TargetScriptAction {
		public enum ActionType {
			ENTER,
			EXIT,
			IDLE,
			ATTACK,
			MOVE
		}
		public ActionType type;
        public TargetBehavior.TargetAnimation animation;
		public bool animationSync;
		public float time = 1;

		public enum MoveDirection {
			UP,
			DOWN,
			LEFT,
			RIGHT
		}
        public MoveDirection direction;
		public bool startOffscreen;
		public bool invulnerable;
		public bool exitOnResume;
		public float moveSpeed = 1;
		public AudioClip startSound;
		public AudioClip endSound;
		public float startVolume = 1;
		public float endVolume = 1;
		public AudioClip newMusic;
		public bool newMusicCrossfade;
		public float newMusicVolume = 1;
		public float delayMove;
		/// <summary>
		/// Only MOVE actions set this to false and wait for the mover's callback; every other
		/// action leaves it true and never waits on it.
		/// </summary>
		public bool done = true;
    }

    public List<TargetScriptAction> actions;
    public bool loopActions;
    /// <summary>
    /// Loop restart index; -1, like any negative value, restarts at 0.
    /// </summary>
    public int loopStart = -1;
    int currActionIndex;
    TargetScriptAction currAction;

    Vector3 lastMove;
    float actionTime = 0;

    public override void Setup()
    {
        // With no actions, currAction stays null and UpdateBehavior does nothing.
        if (actions != null && actions.Count != 0) {
            SetAction();
        }
    }
    
    void SetAction() {
        currAction = actions[currActionIndex];
        if (currAction.animation != null && currAction.animation.anims.Count != 0)
            Play(currAction.animation);
        actionTime = 0;
		if( currAction.startSound != null ) {
			AudioManager.Instance.PlaySound(currAction.startSound.name, currAction.startVolume, false, 0, 0, false, 0, 0);
		}
		if( currAction.newMusic != null ) {
		    AudioManager.Instance.playMusic(currAction.newMusic.name,currAction.newMusicVolume, 1, currAction.newMusicCrossfade);
		}
		// Invulnerability follows each action. A delayed move forces it on during the delay; Move
		// later sets it back to the action's own value.
		invulnerable = currAction.invulnerable;
		switch (currAction.type) {
            case TargetScriptAction.ActionType.ENTER:
                
                break;
            case TargetScriptAction.ActionType.EXIT:
                break;
            case TargetScriptAction.ActionType.IDLE:
                break;
            case TargetScriptAction.ActionType.ATTACK:
                break;
			case TargetScriptAction.ActionType.MOVE:
			{
				currAction.done = false;
				// Invoke calls Move by name after delayMove seconds.
				if( currAction.delayMove != 0) {	
					invulnerable = true;
					Invoke ("Move", currAction.delayMove);
				} else {
					Move();
				}
			}break;
        }
    }

    public override void UpdateBehavior() {
        if (currAction == null) {
            return;
        }

        actionTime += Time.deltaTime;

        // The action ends only after its time has passed, then also after its synced animation
        // stops, and then after any pending move completes.
        if (actionTime > currAction.time) {
            if (currAction.animationSync) {
                if (parent.sprite.isPlaying() && parent.sprite.lastAnimation == lastAnimation)
                {
                    return;
                }
            }
			if( !currAction.done )
				return;
            // Transition to next action.
            currActionIndex++;
            if (currActionIndex >= actions.Count) {
                if (loopActions) {
                    // For example, with 3 actions and loopStart 1, the index goes 0, 1, 2, then
                    // back to 1.
                    currActionIndex = Mathf.Max(loopStart, 0);
                } else {
                    Remove();
                    return;
                }
            }

            // currAction is still the action that just finished, so its type decides whether an
            // attack fires or the target leaves before the next action is set.
            switch(currAction.type) {
                case TargetScriptAction.ActionType.ATTACK:
                    Attack();
                    break;
                case TargetScriptAction.ActionType.EXIT:
                    Remove();
                    return;
            }
            
            SetAction();
        }
    }

    void Attack() {
        TargetManager.Instance.RegisterHit(parent);
    }

    void Move() {
		invulnerable = currAction.invulnerable;
        PixelMover mover = parent.sprite.gameObject.GetComponent<PixelMover>();
        if (mover == null) {
            mover = parent.sprite.gameObject.AddComponent<PixelMover>();
        } else {
            mover.endMoveCallback = null;
            mover.Clear();
        }

        TargetManager.MovementCell currPos = TargetManager.Instance.CurrentCell(parent);
        TargetManager.MovementCell newPos = null;

        // Starting offscreen, or being outside the grid, registers the target in its nearest cell.
        // RegisterTarget ignores targets already listed.
        if (currAction.startOffscreen || currPos == null) {
            TargetManager.Instance.RegisterTarget(parent);
            currPos = TargetManager.Instance.CurrentCell(parent);

            // With no cell at all, a fixed offset is used along the chosen direction.
            if( currPos == null ) {
                switch (currAction.direction) {
                    case TargetScriptAction.MoveDirection.UP:
                        lastMove = Vector3.up * 27;
                        break;
                    case TargetScriptAction.MoveDirection.DOWN:
                        lastMove = Vector3.down * 27;
                        break;
                    case TargetScriptAction.MoveDirection.LEFT:
                        lastMove = Vector3.left * 67;
                        break;
                    case TargetScriptAction.MoveDirection.RIGHT:
                        lastMove = Vector3.right * 67;
                        break;
                    default:
                        break;
                }
            }

        } else {
            switch (currAction.direction) {
                case TargetScriptAction.MoveDirection.UP:
                    newPos = currPos.up;
                    break;
                case TargetScriptAction.MoveDirection.DOWN:
                    newPos = currPos.down;
                    break;
                case TargetScriptAction.MoveDirection.LEFT:
                    newPos = currPos.left;
                    break;
                case TargetScriptAction.MoveDirection.RIGHT:
                    newPos = currPos.right;
                    break;
                default:
                    newPos = currPos;
                    break;
            }
        }

        PixelMover.MovePoint point = new PixelMover.MovePoint();
        // When no cell was chosen, such as just after registering or with no neighbour that way,
        // lastMove keeps its earlier value and the target's cell does not change.
        if (newPos != null) {
            TargetManager.Instance.SwitchCells(parent, newPos);
            lastMove = newPos.position - currPos.position;
        }

        point.relative = true;
        point.point = lastMove;
        point.time = 1/currAction.moveSpeed;
        mover.Move(point);
        // This marks the MOVE action finished, which lets UpdateBehavior move on.
        mover.endMoveCallback = () => {
            currAction.done = true;
        };
    }

    void Remove() {
        currAction = null;
        TargetManager.Instance.UnregisterTarget(parent, false, false, 0, 0);
        parent.gameObject.SetActive(false);
    }
    

    /// <summary>
    /// Never done, so Target never switches away; the script ends through Remove.
    /// </summary>
    public override bool Done() {
        return false;
    }
}
