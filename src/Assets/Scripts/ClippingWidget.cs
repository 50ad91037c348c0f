using UnityEngine;

/// <summary>
/// Clips what is below it to the region of its BoxCollider2D: a renderer lying wholly outside the region is not drawn
/// </summary>
public class ClippingWidget : MonoBehaviour {
	/// <summary>
	/// Needs a BoxCollider2D on this object. The region is read once per call, so call again after
	/// the widget or its children move.
	/// </summary>
	public void ApplyClipping() {
		Bounds region = GetComponent<BoxCollider2D>().bounds;

		foreach(Transform child in transform)
			Clip(child, region);
	}

	/// <summary>
	/// Walks the whole subtree. Objects without a Renderer are not changed, but their children are
	/// still clipped.
	/// </summary>
	void Clip(Transform root, Bounds region) {
		Renderer renderer = root.GetComponent<Renderer>();
		if(renderer != null) {
			Bounds bounds = renderer.bounds;
			// Overlap test on x and y only; z is ignored. Boxes that only touch at an edge count
			// as outside, because the comparison is strict.
			renderer.enabled = Mathf.Abs(bounds.center.x - region.center.x) < bounds.extents.x + region.extents.x
				&& Mathf.Abs(bounds.center.y - region.center.y) < bounds.extents.y + region.extents.y;
		}

		foreach(Transform child in root)
			Clip(child, region);
	}
}
