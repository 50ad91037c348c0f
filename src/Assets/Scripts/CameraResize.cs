using UnityEngine;

public class CameraResize : MonoBehaviour
{
	public CameraResize()
	{
	}

	private void Start()
	{
		float single = (float)Screen.width / (float)Screen.height;
		float single1 = 2f;
		if (single < single1)
		{
			Camera.main.orthographicSize = 80f * single1 / single;
		}
	}
}
