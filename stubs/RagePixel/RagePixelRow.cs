// Stand-in for RagePixelRow (a row of a RagePixel sprite sheet: one sprite and its named animations).
public class RagePixelRow {
	public RagePixelAnimation[] animations;

	public RagePixelRow(RagePixelAnimation[] animations) {
		this.animations = animations;
	}

	// The animation of this row with that name, or null when the row has none.
	public RagePixelAnimation GetAnimationByName(string animationName) {
		foreach (RagePixelAnimation animation in animations) {
			if (animation.name == animationName) return animation;
		}
		return null;
	}
}
