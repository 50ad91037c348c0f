// Stand-in for RagePixelSpriteSheet (RagePixel's sprite sheet / bitmap font asset): there is no art here, so the
// asset is empty; RagePixelText only keeps the reference it is given.
using UnityEngine;

public class RagePixelSpriteSheet : ScriptableObject {
}
