/*
 * A behavior that moves its target one grid step to a random neighbouring cell. It reports Done
 * when the move's end callback fires, or at once when no neighbour is open. The cell is claimed
 * through TargetManager before the sprite starts moving. When a hit behavior interrupts with
 * returnToLast and resumeOnHit, the move is paused and then resumed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TargetMove : TargetBehavior {

    public float speed = 3;
	public bool vertical = true;
	public bool horizontal = true;
	public bool canOverlap;
    private bool done = false;
    private PixelMover mover;

    public override void Reset()
    {
        done = false;
        base.Reset();
    }
    
    public override void Setup() {
        if (mover == null) {
            mover = parent.sprite.gameObject.AddComponent<PixelMover>();
        } else {
            // The mover is reused between runs; its old callback is cleared so a finished earlier
            // move cannot mark this run done.
            mover.endMoveCallback = null;
            mover.Clear();
        }

        // Get current position.
        TargetManager.MovementCell currPos = TargetManager.Instance.CurrentCell(parent);

        if( currPos == null ) {
            TargetManager.Instance.RegisterTarget(parent);
            currPos = TargetManager.Instance.CurrentCell(parent);
        }

        // Get neighbors.
        List<TargetManager.MovementCell> available = new List<TargetManager.MovementCell>();
		// A neighbour is open when it exists and is empty, or when canOverlap is set. The vertical
		// and horizontal flags limit which directions are considered.
		if( vertical ) {
	        if (currPos.up != null && ( canOverlap || currPos.up.targets.Count == 0))
	            available.Add(currPos.up);
	        if (currPos.down != null && ( canOverlap || currPos.down.targets.Count == 0))
	            available.Add(currPos.down);
	    }
		if( horizontal ) {
	        if (currPos.left != null && ( canOverlap || currPos.left.targets.Count == 0))
	            available.Add(currPos.left);
	        if (currPos.right != null && ( canOverlap || currPos.right.targets.Count == 0))
	            available.Add(currPos.right);
	    }

        // If no neighbors, do nothing.
        if (available.Count == 0)
        {
            done = true;
            return;
        }

        // Update movement cell.
        TargetManager.MovementCell newPos = available[(int)(UnityEngine.Random.value * 1000) % available.Count];
        TargetManager.Instance.SwitchCells(parent, newPos);

        // Set up move.
        PixelMover.MovePoint point = new PixelMover.MovePoint();
        point.relative = true;
        // A relative move by the difference between cells. The time is 1/speed, so speed 3 takes
        // about 0.33 s.
        point.point = newPos.position - currPos.position;
        point.time = 1/speed;
        mover.Move(point);

        // UpdateBehavior is empty and the timer never advances, so only this callback or a blocked
        // start can finish the state.
        mover.endMoveCallback = () => { done = true; };
    }

    public override void OnHit()
    {
        // Pausing here keeps the move mid-way, so OnResume can continue it after a hit behavior
        // returns.
        mover.paused = true;
    }

    public override void OnResume()
    {
        mover.paused = false;
    }

    public override void UpdateBehavior() {
    }

    public override bool Done() {
        return done;
    }
}
