// Stand-in for RagePixelSprite (RagePixel, the 2D pixel-art sprite renderer asset): it draws nothing. It keeps
// the current sprite name and the named animations of its row (`animations`, listed by the prefab); a named
// animation is a blank placeholder that plays for PLACEHOLDER_ANIMATION_TIME seconds of Time.time (PlayOnce,
// PlayOnceReverse) or until stopped (Loop, PingPong, LoopReverse); a name the row does not have is not played.
// Its size (pixelSizeX x pixelSizeY, pivot at the bottom-left) is its Renderer's bounds. Tint, flips, rows,
// cells and the other settings are kept as set.
using System.Collections.Generic;
using UnityEngine;

public class RagePixelSprite : MonoBehaviour {
	// No member may be -1: AnimationManager takes -1 as "no mode".
	public enum AnimationMode { PlayOnce, Loop, PingPong, LoopReverse, PlayOnceReverse }

	private const float PLACEHOLDER_ANIMATION_TIME = 0.5f;

	public string spriteName = string.Empty;
	public RagePixelAnimation[] animations = new RagePixelAnimation[0];
	public int pixelSizeX = 16;
	public int pixelSizeY = 16;

	public AnimationMode animationMode;
	public float animationSpeed = 1f;
	// True while an animation plays (set in a prefab: it plays lastAnimation from Awake).
	public bool playAnimation;
	public string lastAnimation = string.Empty;

	public Color tintColor = Color.white;
	public bool flipHorizontal;
	public bool flipVertical;
	public bool useCustomMaterial;
	public int ZLayer;

	private int currentRow;
	private int currentCell;
	private float animationStart;
	private Queue<string> animationQueue = new Queue<string>();

	void Awake() {
		if (GetComponent<Renderer>() == null) gameObject.AddComponent<Renderer>();
		if (GetComponent<MeshFilter>() == null) gameObject.AddComponent<MeshFilter>();
		animationStart = Time.time;
		refreshMesh();
	}

	void Update() {
		Advance();
	}

	public void SetSprite(string name) {
		spriteName = name;
		currentCell = 0;
	}

	public RagePixelRow GetCurrentRow() {
		return new RagePixelRow(animations);
	}

	public bool HasAnimation(string name) {
		return GetCurrentRow().GetAnimationByName(name) != null;
	}

	public void PlayNamedAnimation(string name) {
		animationQueue.Clear();
		StartAnimation(name);
	}

	// Plays the animations one after the other; isPlaying() stays true until the last one is done.
	public void PlayNamedAnimations(params string[] names) {
		animationQueue.Clear();
		foreach (string name in names) animationQueue.Enqueue(name);
		while (animationQueue.Count > 0 && !StartAnimation(animationQueue.Dequeue())) {
		}
	}

	// Resumes the current animation.
	public void PlayAnimation() {
		animationStart = Time.time;
		playAnimation = true;
	}

	public void StopAnimation() {
		animationQueue.Clear();
		playAnimation = false;
	}

	public bool isPlaying() {
		Advance();
		return playAnimation;
	}

	public void GoToFrame(int frame) {
		currentCell = frame;
	}

	public int GetCurrentRowIndex() {
		return currentRow;
	}

	public int GetCurrentCellIndex() {
		return currentCell;
	}

	public void selectRow(int row) {
		currentRow = row;
	}

	public void selectCell(int cell) {
		currentCell = cell;
	}

	public void SetTintColor(Color color) {
		tintColor = color;
	}

	public void SetHorizontalFlip(bool flip) {
		flipHorizontal = flip;
	}

	public void SetVerticalFlip(bool flip) {
		flipVertical = flip;
	}

	// The callers pass the height first (MaintenanceChase, TextMenuHighlighter).
	public void SetSize(int height, int width) {
		pixelSizeY = height;
		pixelSizeX = width;
		refreshMesh();
	}

	public void refreshMesh() {
		GetComponent<Renderer>().SetLocalBounds(new Vector3(pixelSizeX * 0.5f, pixelSizeY * 0.5f, 0), new Vector3(pixelSizeX, pixelSizeY, 0));
	}

	private bool StartAnimation(string name) {
		RagePixelAnimation animation = GetCurrentRow().GetAnimationByName(name);
		if (animation == null) return false;
		animationMode = animation.mode;
		lastAnimation = name;
		currentCell = 0;
		animationStart = Time.time;
		playAnimation = true;
		return true;
	}

	// Ends a PlayOnce animation whose time is up, going on with the next queued one.
	private void Advance() {
		while (playAnimation && (animationMode == AnimationMode.PlayOnce || animationMode == AnimationMode.PlayOnceReverse)
				&& Time.time >= animationStart + PLACEHOLDER_ANIMATION_TIME) {
			float end = animationStart + PLACEHOLDER_ANIMATION_TIME;
			playAnimation = false;
			while (animationQueue.Count > 0 && !StartAnimation(animationQueue.Dequeue())) {
			}
			if (playAnimation) animationStart = end;
		}
	}
}
