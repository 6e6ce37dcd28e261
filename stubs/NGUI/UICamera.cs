// Stands in for NGUI's UICamera: the camera that draws the UI and finds what the pointer is over.
// The player's clicks and drags are delivered by the player loop (OnPress, OnClick, OnDrag);
// while one is, its target is what the pointer is over.
using System.Collections.Generic;
using UnityEngine;

public class UICamera : MonoBehaviour
{
	private static readonly List<UICamera> _cameras = new List<UICamera>();

	// What the last Raycast hit.
	public static RaycastHit lastHit;

	// The camera of the first active UICamera.
	public static Camera mainCamera
	{
		get
		{
			_cameras.RemoveAll(c => c == null);
			return _cameras.Count > 0 ? _cameras[0].GetComponent<Camera>() : null;
		}
	}

	private void OnEnable()
	{
		_cameras.Add(this);
	}

	private void OnDisable()
	{
		_cameras.Remove(this);
	}

	// Whether a collider is under the screen point: the pointer's target while the player loop
	// delivers a click or drag to it, else the nearest collider on the camera's ray through it.
	public static bool Raycast(Vector3 inPos)
	{
		GameObject target = PlayerLoop.PointerTarget;
		Collider collider = target != null ? target.GetComponent<Collider>() : null;
		if (collider != null && collider.enabled)
		{
			lastHit = new RaycastHit { collider = collider, point = collider.transform.position };
			return true;
		}
		Camera cam = mainCamera;
		if (cam == null) return false;
		return Physics.Raycast(cam.ScreenPointToRay(inPos), out lastHit);
	}
}
