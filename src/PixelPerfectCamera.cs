/*
 * Sets the attached camera's orthographic size once on Awake, fixing its visible height.
 */
using UnityEngine;

public class PixelPerfectCamera : MonoBehaviour
{
	public void Awake()
	{
		float targetFixedHeight = 37.866665f;

        Camera cam = GetComponent<Camera>();
        cam.orthographicSize = targetFixedHeight;
    }
}
