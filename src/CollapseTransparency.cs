using UnityEngine;

/// <summary>
/// Renders its camera into a screen-sized texture for a couple of frames, then freezes it by
/// disabling the camera.
/// </summary>
public class CollapseTransparency : MonoBehaviour {

	public Camera cam;
	public MeshRenderer quadMesh;

	private int framesRendered;
	private RenderTexture tmptex;

	public CollapseTransparency() {
	}

	void Awake() {
		DrawTexture();
	}

	private void DrawTexture() {
		cam.enabled = true;
		enabled = true;
		quadMesh.enabled = true;
		// get aspect ratio: w/h
		float aspect = Screen.width / (float)Screen.height;
		// get y scale to set x scale accordingly
		float yscale = transform.localScale.y;
		// Stretches the quad width to the screen aspect so the captured texture is not distorted.
		transform.localScale = new Vector3(yscale * aspect, yscale, 1);
		// The texture of an earlier draw is freed before a new one takes its place.
		if (tmptex != null)
			Destroy(tmptex);
		tmptex = new RenderTexture(Screen.width, Screen.height, 16);
		quadMesh.material.mainTexture = tmptex;
		cam.targetTexture = tmptex;
		framesRendered = 0;
	}

	/// <summary>
	/// Redrawn on resume because render texture contents can be lost while paused.
	/// </summary>
	void OnApplicationPause(bool isPaused) {
		if (!isPaused) {
			DrawTexture();
		}
	}
	
	void Update () {
		// Allows a few frames to render before the camera stops.
		if (framesRendered >= 2) {
			cam.enabled = false;
			enabled = false;
		}
		framesRendered ++;
	}
}
