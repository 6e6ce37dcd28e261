/*
 * Shakes this transform when a CameraShake notification arrives. Each notification adds to an
 * intensity that Update turns into a random XY offset around the starting local position, then
 * drains linearly. The UIAnchor objects found at shake time are disabled so they don't reposition,
 * and are re-enabled once intensity reaches zero.
 */
using UnityEngine;

public class CameraShake : MonoBehaviour {

	public float decay = 1;
	public float shakeFactor = 1;
	public float maxIntensity = 100;
	
	private float _intensity;
	
	private Vector3 _originPosition;
	
	private UIAnchor[] _anchors;

	void Start () {
		NotificationCenter.AddListener (OnCameraShake, NotificationType.CameraShake);
		_originPosition = transform.localPosition;
	}
	
	void OnDestroy () {
		// NotificationCenter may already be removed when quitting.
		if (App.isQuitting) {
			return;
		}
		
		NotificationCenter.RemoveListener (OnCameraShake, NotificationType.CameraShake);
	}

	void OnCameraShake (Notification note) {

		// Lock anchors on shake.
		_anchors = (UIAnchor[])FindObjectsOfType (typeof(UIAnchor));
		for (int i = 0; i < _anchors.Length; i++) {
			UIAnchor anchor = _anchors [i];
			anchor.enabled = false;
		}

		var amount = (float)note.data;
		_intensity += amount * shakeFactor;
		// Intensity accumulates across notifications but is capped. For example, two shakes of 60
		// with factor 1 give 100, not 120.
		_intensity = Mathf.Min (_intensity, maxIntensity);
	}

	void Update () {
		if (_intensity > 0) {
			var pos = Random.insideUnitSphere * _intensity;
			pos.z = 0;
			transform.localPosition = _originPosition + pos;

			_intensity -= decay * Time.deltaTime;
			
			// Release anchors on shake ending.
			if (_intensity <= 0 && _anchors != null) {
				for (int i = 0; i < _anchors.Length; i++) {
					UIAnchor anchor = _anchors [i];
					if (anchor != null) {
						anchor.enabled = true;
					}
				}
				_anchors = null;
			}
		}
	}
}
