/*
 * Moves one of two scene roots by a per-frame offset to shake the screen, playing queued shakes
 * one at a time. Setup must run first to supply both roots; until then Update does nothing.
 * AddScreenShake queues a shake. Update starts the next queued shake only when none is running,
 * records both roots' base positions, then each frame sets the chosen root to its base plus a
 * sine/cosine offset cut to whole units. When a shake finishes, that root is put back at its
 * recorded base.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ScreenShaker : MonoBehaviour {
	
	[System.Serializable]
	public class ScreenShake {
		public float speed;
		public float distance;
		public float duration;
		public bool shakeX;
		public bool shakeY;
		public bool fullscreen;

		public enum ShakeEasing {
			NONE,
			EASE_IN,
			EASE_OUT,
			EASE_INOUT
		}
		public ShakeEasing easing;

		public ScreenShake(float _speed, float _dist, float _duration, bool _shakeX, bool _shakeY, bool _fullscreen, ShakeEasing _easing) {
			speed = _speed;
			distance = _dist;
			duration = _duration;
			shakeX = _shakeX;
			shakeY = _shakeY;
			fullscreen = _fullscreen;
			easing = _easing;
		}

	}
	/// <summary>
	/// Shakes wait here in arrival order and never overlap; only currShake drives the roots.
	/// </summary>
	private Queue<ScreenShake> screenshakes = new Queue<ScreenShake>();
	private ScreenShake currShake = null;
	private float currTime = 0;

	/// <summary>
	/// The offsets are kept between frames so that the decay after the duration can lerp from the
	/// last value.
	/// </summary>
	private float shaker;
	private float shakeX;
	private float shakeY;

	private GameObject sceneRoot;
	private Vector3 sceneRootPos;
	private GameObject setRoot;
	private Vector3 setRootPos;

	private bool setup = false; 

	public void Setup(GameObject _sceneRoot, GameObject _setRoot) {
		sceneRoot = _sceneRoot;
		setRoot = _setRoot;
		sceneRootPos = sceneRoot.transform.position;
		setRootPos = setRoot.transform.position;
		setup = true;
	}
	
	public void AddScreenShake(float speed, float dist, float duration, bool shakeX, bool shakeY, bool fullscreen, ScreenShake.ShakeEasing easing) {
		screenshakes.Enqueue(new ScreenShake(speed, dist, duration, shakeX, shakeY, fullscreen, easing));
	}

	// Update is called once per frame
	void Update () {
		if( !setup )
			return ;

		// A shake ends only after its duration has passed and the decaying horizontal offset is
		// below 0.1; the vertical offset is not checked.
		if( currShake != null && currTime > currShake.duration && Mathf.Abs(shaker) < 0.1f ) {
			if( currShake.fullscreen )
				sceneRoot.transform.position = sceneRootPos;
			else
				setRoot.transform.position = setRootPos;
			currShake = null;
		}

		if( currShake == null && screenshakes.Count != 0) {
			// Base positions are taken again before each new shake, so the offset is added to
			// wherever the roots sit now.
			sceneRootPos = sceneRoot.transform.position;
			setRootPos = setRoot.transform.position;
			currShake = screenshakes.Dequeue();
			currTime = 0;
		}
		if( currShake != null) {
			currTime += Time.deltaTime;
			float distance = currShake.distance;

			// Easing scales the amplitude by elapsed time. With duration 2: EASE_IN at 0.5 s gives
			// 0.5/1 = 0.5; EASE_OUT at 1.5 s gives 1 - (1.5-1)/1 = 0.5; EASE_INOUT gives 1 at 1 s
			// and 0.5 at 0.5 s. NONE keeps the full distance.
			switch( currShake.easing ) {
				case ScreenShake.ShakeEasing.EASE_IN:
					distance *= Mathf.Clamp01(currTime/(currShake.duration*0.5f));
					break;
				case ScreenShake.ShakeEasing.EASE_OUT:
					distance *= 1-Mathf.Clamp01((currTime - currShake.duration*0.5f)/(currShake.duration*0.5f));
					break;
				case ScreenShake.ShakeEasing.EASE_INOUT:
					distance *= 1-Mathf.Clamp01(Mathf.Abs(((currTime/currShake.duration) - 0.5f)*2.0f));
					break;
			}

			// Past the duration the offsets lerp toward zero at a rate set by speed, rather than
			// snapping back.
			if( currTime > currShake.duration ) {
				shaker = Mathf.Lerp( shaker, 0, Time.deltaTime * currShake.speed);
				shakeX = shaker;
				shakeY = Mathf.Lerp( shakeY, 0, Time.deltaTime * currShake.speed);
			} else {
				shaker = Mathf.Sin(currTime * currShake.speed) * distance;
				shakeX = shaker;
				// The vertical axis uses cosine at 1.5 times the frequency, so the two axes trace
				// different curves.
				shakeY = Mathf.Cos(currTime * currShake.speed * 1.5f) * distance;
			}
			// Offsets are cast to int, which cuts toward zero (2.7 becomes 2, -2.7 becomes -2), so
			// roots move in whole units. A disabled axis gets 0.
			if( currShake.fullscreen )
				sceneRoot.transform.position = sceneRootPos + new Vector3((float)((int)(currShake.shakeX ? shakeX : 0)),(float)((int)(currShake.shakeY ? shakeY : 0)),0);
			else
				setRoot.transform.position = setRootPos + new Vector3((float)((int)(currShake.shakeX ? shakeX : 0)),(float)((int)(currShake.shakeY ? shakeY : 0)),0);
		}
	}
}
