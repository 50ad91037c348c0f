// Stand-in for RagePixelAnimation (a named animation of a RagePixel sprite row): a blank placeholder with its
// name and play mode; a prefab lists a sprite's animations as {"name":..., "mode":...}.
using System;

[Serializable]
public class RagePixelAnimation {
	public string name;
	public RagePixelSprite.AnimationMode mode = RagePixelSprite.AnimationMode.PlayOnce;
}
