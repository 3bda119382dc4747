/*
 * Controls the in-game camera. Awake registers the static instance, records the container's start
 * position and activates the classic camera. SwitchCamera enables only the camera objects of the
 * requested type and updates currentCamera. Ending a special attack sets an animator trigger;
 * animation events then show the HUD again, and the zoom-out tweens the container back to its
 * recorded position. Shake passes straight to CameraShake.
 */
using System;
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class IngameCamera : MonoBehaviour
{
	[Serializable]
	public class CameraObject
	{
		public CameraType type;
		public GameObject cameraObject;
	}
	public enum CameraType
	{
		classic,
		infrared,
		nuke,
		gameover,
		planning
	}

	/// <summary>
	/// Set in Awake, so the most recently awakened camera is the one reached through instance.
	/// </summary>
	public static IngameCamera instance { get; private set; }

	public GameObject cameraContainer;
	public CameraShake cameraShake;
	public Camera currentCamera { get; private set; }
	public float AttackZoomInMoveTime = 0.4f;
	public iTween.EaseType AttackZoomInEaseType;
	public float AttackZoomOutMoveTime = 0.4f;
	public iTween.EaseType AttackZoomOutEaseType;
	public CameraObject[] cameraObjects;

	Vector3 originalCamPos;
	Vector3 newCamPos;
	Animator animator;

	void Awake()
	{
		animator = GetComponent<Animator>();
		// Recorded once, before any tween moves the container; the zoom-out always returns here.
		originalCamPos = cameraContainer.transform.position;
		instance = this;
		SwitchCamera(CameraType.classic);
	}

	public void SpecialAttackStarts(Vector3 position)
	{
	}

	public void SpecialAttackEnds()
	{
		animator.SetTrigger("SpecialAttackEnds");
	}

	// called from animation event
	public void AnimEventSpecialAttackCompleted()
	{
		NanoMainLoop.instance.hud.gameObject.SetActive(true);
	}

	void StartZoomInMove()
	{
		var hash = new Hashtable();
		hash.Add("position", newCamPos);
		hash.Add("time", AttackZoomInMoveTime);
		hash.Add("easetype", AttackZoomInEaseType);
		iTween.MoveTo(cameraContainer, hash);
	}

	/// <summary>
	/// Tweens the container back to the position recorded in Awake, using the configured zoom-out
	/// time and ease.
	/// </summary>
	void AnimEventStartZoomOutMove()
	{
		var hash = new Hashtable();
		hash.Add("position", originalCamPos);
		hash.Add("time", AttackZoomOutMoveTime);
		hash.Add("easetype", AttackZoomOutEaseType);
		iTween.MoveTo(cameraContainer, hash);
	}

	public void Shake(float intensity = 2.5f, float decay = 0.2f)
	{
		cameraShake.Shake(intensity, decay);
	}

	/// <summary>
	/// Every object is enabled or disabled to match the requested type. currentCamera becomes the
	/// Camera of the last matching object that has one, and stays unchanged when no match has a
	/// Camera.
	/// </summary>
	public void SwitchCamera(CameraType newCameraType)
	{
		for (int i = 0; i < cameraObjects.Length; i++)
		{
			var cameraObject = cameraObjects[i];
			cameraObject.cameraObject.gameObject.SetActive(cameraObject.type == newCameraType);

			if (cameraObject.type == newCameraType)
			{
				var camera = cameraObject.cameraObject.GetComponentInChildren<Camera>();

				if (camera == null)
				{
					Debug.LogWarning("No camera " + newCameraType + " in " + cameraObject.cameraObject.name);
				}
				else
				{
					currentCamera = camera;
				}
			}
		}
	}
}
