/*
 * Moves a game object through a queue of waypoints in whole-pixel steps and plays a sprite
 * animation for each waypoint. Move copies points into the queue, and Start loads the default path
 * into it. Each frame, Update takes the next point, turns its distance and duration into
 * seconds-per-pixel timings with BuildSpeed, and moves the tracked position one pixel at a time.
 * The rendered position follows any movement of the parent and is snapped to whole units. A point
 * finishes when both axes reach their target, unless it waits out its full duration.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PixelMover : MonoBehaviour
{
    /// <summary>
    /// One waypoint: a target, a duration with optional random extra time, and the animation, flips
    /// and depth to apply while moving there.
    /// </summary>
    [Serializable]
    public class MovePoint
    {
        public Vector2 point;
		/// <summary>
		/// The duration is extended by randomTime times a random value when the point is queued by
		/// Move.
		/// </summary>
		public float time = 1f, randomTime;
		public bool relative = true, wait;
        public string animationToPlay;
        public string[] randomAnimations;
        public float zDepth = 0; //only for animating zdepth
        public bool flipHorizontal, flipVertical;
    }
    
    public Vector2 velocity;
    /// <summary>
    /// Time gathered on each axis until at least one whole pixel step is due.
    /// </summary>
    float timeBucketX;
    float timeBucketY;
    /// <summary>
    /// Counts down the current point's duration so that a waiting point holds until it runs out.
    /// </summary>
    float totalTimeBucket;

    public RagePixelSprite sprite;
    public bool useInput;
    public Action endMoveCallback;
    public bool paused;
    public bool pauseAtLoopEnd;

    public MovePoint[] defaultPath;
    public bool loopDefault;

    public bool linkAnimationToSpeed;
    public float animSpeedMod;

    List<MovePoint> moveList;
    List<MovePoint> defaultList = new List<MovePoint>();

    MovePoint currentMovePoint;

    /// <summary>
    /// Seconds per one-pixel step on each axis, or zero when that axis is idle; dirX and dirY give
    /// the unit direction of a step.
    /// </summary>
    float velX;
    Vector3 dirX;
    float velY;
    Vector3 dirY;

    string currAnimation = string.Empty;
    /// <summary>
    /// Unsnapped position, kept apart from the transform so that fractional progress is not lost to
    /// pixel snapping.
    /// </summary>
    Vector3 position = Vector3.zero;
    Vector3 initialParentPosition;

    public bool lastFrame;

    /// <summary>
    /// Requires a parent transform, because both Start and Update read transform.parent.
    /// </summary>
    void Start()
    {
        if (sprite == null)
            sprite = gameObject.GetComponent<RagePixelSprite>();

        if (moveList == null)
            moveList = new List<MovePoint>();

        position = transform.position;
        initialParentPosition = transform.parent.position;

        //default path
        if (defaultPath != null)
        {
            foreach (MovePoint movePoint in defaultPath)
            {
                defaultList.Add(movePoint);
            }

            MoveOnDefaultPath();
        }
        

    }

    void MoveOnDefaultPath()
    {
        foreach (MovePoint movePoint in defaultList)
        {
            Move(movePoint);
        }
    }

    public void Clear()
    {
        if (moveList != null)
            moveList.Clear();
        if (defaultList != null)
            defaultList.Clear();

        loopDefault = false;
        currentMovePoint = null;
    }

    public void Resume()
    {
        paused = false;
        if (currentMovePoint != null && currAnimation != string.Empty)
        {
            AnimationManager.Instance.StopAnimation(sprite.name);
            sprite.PlayNamedAnimation(currAnimation);
        }
    }

    public void AddNewDefaultPoint(MovePoint point)
    {
        defaultList.Add(point);
    }

    public void ImmediateUpdate()
    {
        //move the handlers
        Update();
    }

    /// <summary>
    /// Reapplies the parent's offset since Start, so the object moves with its parent while
    /// following its own path.
    /// </summary>
    void Update()
    {
        if (moveList == null)
            return;

        transform.position = position + (transform.parent.position - initialParentPosition);
        transform.localPosition = Utils.SnapToInt(transform.localPosition);


        if (paused)
            return;

        if (loopDefault && moveList.Count == 0)
        {
            MoveOnDefaultPath();
        }

        //for each move point
        if (moveList.Count > 0 && currentMovePoint == null)
        {
            //get what we are doing
            currentMovePoint = moveList[0];
            moveList.RemoveAt(0);

            // Marks the point just taken as the end of the queue, so pauseAtLoopEnd can pause once
            // it finishes.
            if (moveList.Count == 0)
            {
                lastFrame = true;
            }

            //we better animate this point
            currAnimation = string.Empty;
            if (currentMovePoint.animationToPlay != string.Empty && sprite != null)
            {
                currAnimation = currentMovePoint.animationToPlay;
            }

            if (currentMovePoint.randomAnimations != null && currentMovePoint.randomAnimations.Length > 0)
            {
                // Example: Random.value 0.4567 gives 456, and 456 % 3 picks index 0 of three
                // animations.
                currAnimation = (currentMovePoint.randomAnimations[(int)(UnityEngine.Random.value * 1000) % currentMovePoint.randomAnimations.Length]);

            }

            if (currAnimation != string.Empty)
            {
                AnimationManager.Instance.StopAnimation(sprite.name);
                sprite.PlayNamedAnimation(currAnimation);
            }


            //animate to that point
            if (currentMovePoint.time > 0)
            {

                if (currentMovePoint.relative)
                {
                    // Relative targets become absolute here, which changes only the copy made by
                    // Move, so default path entries stay the same across loops.
                    currentMovePoint.point += new Vector2(position.x, position.y);
                    position += currentMovePoint.zDepth * Vector3.forward;

                }
                else
                {
                    Vector2 movePointOffset = Vector2.zero;
                    if (sprite != null && sprite.gameObject != gameObject)
                    {
                        movePointOffset = (sprite.transform.position - gameObject.transform.position);
                    }
                    currentMovePoint.point += new Vector2(movePointOffset.x, movePointOffset.y);
                    position += (currentMovePoint.zDepth - position.z) * Vector3.forward;
                }

                if (sprite != null)
                {
                    sprite.SetHorizontalFlip(currentMovePoint.flipHorizontal);
                    sprite.SetVerticalFlip(currentMovePoint.flipVertical);
                }
                //calculate the total time and velocity of this point
                totalTimeBucket = currentMovePoint.time;
                // Example: a target 40 pixels to the right with time 2 gives velocity (20, 0), so
                // BuildSpeed sets velX to 0.05 seconds per pixel.
                velocity = new Vector2(currentMovePoint.point.x - position.x, currentMovePoint.point.y - position.y) * (1 / currentMovePoint.time);
                BuildSpeed();
            }
            else if (currentMovePoint.time == 0)
            {
                // A zero duration jumps straight to the target, and with no axis speed set the
                // point completes on this same frame.
                if (currentMovePoint.relative)
                {
                    position += new Vector3(currentMovePoint.point.x, currentMovePoint.point.y, currentMovePoint.zDepth);
                    transform.position = position;
                    transform.localPosition = Utils.SnapToInt(transform.localPosition);
                }
                else
                {
                    position = currentMovePoint.point;
                    transform.position = position;
                    transform.localPosition = Utils.SnapToInt(transform.localPosition);
                }
            }
            else
            {
                Debug.LogWarning(gameObject.name+": Cannot have a negative movement time!");
            }
        }
        totalTimeBucket -= Time.deltaTime;

        //move the pixels as necessary
		if(velX == velY && velX != 0){
			timeBucketX += Time.deltaTime;
			if (timeBucketX > velX) {
				// Example: velX 0.05 and 0.12 seconds gathered give two steps, and 0.02 seconds
				// carries over.
				int numStep = (int)(timeBucketX / velX);
				position += (dirX + dirY) * numStep;
				timeBucketX -= velX * numStep;
                //finish moveX
                if (currentMovePoint != null && Mathf.Sign(currentMovePoint.point.x - position.x) != Mathf.Sign(dirX.x))
                {
                    velX = 0;
					velY = 0;
                    position += new Vector3(currentMovePoint.point.x - position.x,currentMovePoint.point.y - position.y, 0);
					
                }
			}
		}else{
	        if (velX != 0)
	        {
	            timeBucketX += Time.deltaTime;
	            if (timeBucketX > velX)
	            {
	                int numStep = (int)(timeBucketX / velX);
	                position += (dirX*numStep);
	                timeBucketX -= velX * numStep;
	                //finish moveX
	                if (currentMovePoint != null && Mathf.Sign(currentMovePoint.point.x - position.x) != Mathf.Sign(dirX.x))
	                {
	                    velX = 0;
	                    position += new Vector3(currentMovePoint.point.x - position.x, 0, 0);
	                }
	            }
	        }

	        if (velY != 0)
	        {
	            timeBucketY += Time.deltaTime;
	            if (timeBucketY > velY)
	            {
	                int numStep = (int)(timeBucketY / velY);
	                position += (dirY * numStep);
	                timeBucketY -= velY * numStep;
	            }
	            //finish moveY
	            if (currentMovePoint != null && Mathf.Sign(currentMovePoint.point.y - position.y) != Mathf.Sign(dirY.y))
	            {
	                velY = 0;
	                position += new Vector3(0, currentMovePoint.point.y - position.y, 0);
	            }
	        }
		}

        // A point is done only once both axes have stopped; a waiting point also holds until its
        // duration has run down.
        if (currentMovePoint != null && velX == 0 && velY == 0)
        {
            if (!currentMovePoint.wait || totalTimeBucket <= 0)
            {
                currentMovePoint = null;
                // The callback runs only when nothing else is queued.
                if (moveList.Count == 0 && endMoveCallback != null)
                {
                    endMoveCallback();
                }

                if (pauseAtLoopEnd && lastFrame)
                {
                    paused = true;
                }
                lastFrame = false;
            }
        }
		
    }

    /// <summary>
    /// Turns velocity into seconds per pixel on each axis, the inverse of its speed, so 20 pixels
    /// per second becomes 0.05.
    /// </summary>
    public void BuildSpeed()
    {
        //check if we're changing the direction, or the velocity, and if so, what:
        velX = velocity.x != 0 ? 1 / (Mathf.Abs(velocity.x)) : 0;
        velY = velocity.y != 0 ? 1 / (Mathf.Abs(velocity.y)) : 0;
        //round between -1/1..
        dirX = (int)Mathf.Sign(velocity.x) * Vector3.right;
        dirY = (int)Mathf.Sign(velocity.y) * Vector3.up;

        if (linkAnimationToSpeed && sprite != null)
            sprite.animationSpeed = (int)(velocity.x * animSpeedMod);
    }

	/// <summary>
	/// Queues a copy of the point so that the source, often a default path entry, is never changed
	/// by Update.
	/// </summary>
	public void Move(MovePoint sourcePoint)
	{
        MovePoint movePoint = new MovePoint();

        movePoint.point = sourcePoint.point;
        // Example: time 1 and randomTime 0.5 give a duration between 1 and 1.5 seconds.
        movePoint.time = sourcePoint.time + sourcePoint.randomTime * UnityEngine.Random.value;
            
        movePoint.animationToPlay = sourcePoint.animationToPlay;
        movePoint.flipHorizontal = sourcePoint.flipHorizontal;
        movePoint.flipVertical = sourcePoint.flipVertical;
        movePoint.wait = sourcePoint.wait;
        movePoint.zDepth = sourcePoint.zDepth;
        movePoint.relative = sourcePoint.relative;
        movePoint.randomAnimations = sourcePoint.randomAnimations;

		if (moveList == null)
			moveList = new List<MovePoint>();
		
		moveList.Add(movePoint);
	}
}
