/*
 * Enlarges the orthographic size on screens narrower than 2:1; e.g. aspect 1.5 gives 80 × 2 / 1.5
 * ≈ 106.7.
 */
using UnityEngine;

public class CameraResize : MonoBehaviour
{
	private void Start()
	{
		float aspect = (float)Screen.width / Screen.height;
		float targetAspect = 2f;
		if (aspect < targetAspect)
		{
			Camera.main.orthographicSize = 80f * targetAspect / aspect;
		}
	}
}
