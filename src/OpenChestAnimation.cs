/*
 * Spins a chest about its Y axis while enabled. When ChestPrizeSelected arrives, it tweens the lid
 * open and lets the spin finish at the chest's original angle. God rays appear when the lid tween
 * completes. OnEnable resets the lid, the flags and the rays, so each showing starts closed and
 * spinning.
 */
using UnityEngine;

public class OpenChestAnimation : MonoBehaviour {

	// Assumption: chest should be positioned so that angleY = 0 means front is facing lid.
	public Transform chest;

	public Transform lid;

	public GameObject godRays;
	
	public float openAngle = 209;

	public float angularVelocity = 360;

	private float originalAngleY;

	private float angleY;
	private bool isRotating;

	private bool stopRotating;

	void Awake () {
		originalAngleY = chest.localEulerAngles.y;
	}

	void OnEnable () {
		NotificationCenter.AddListener (OnChestPrizeSelected, NotificationType.ChestPrizeSelected);

		lid.localRotation = Quaternion.identity;
		isRotating = true;
		stopRotating = false;
		godRays.SetActive (false);
	}

	void OnDisable () {
		// NotificationCenter may already be removed when quitting.
		if (App.isQuitting) {
			return;
		}

		NotificationCenter.RemoveListener (OnChestPrizeSelected, NotificationType.ChestPrizeSelected);
	}

	void OnChestPrizeSelected (Notification note) {
		MyTween.ValueTo (this, 0, openAngle, 1, (r) => {
			lid.localRotation = Quaternion.Euler (r, 0, 0);
		}, 0, MyTween.Ease.easeOutBack, () => {
			godRays.SetActive (true);
		});

		stopRotating = true;
	}

	void Update () {
		if (isRotating) {
			var prev = angleY;

			angleY -= angularVelocity * Time.deltaTime;
			
			// Stops on the frame the decreasing angle crosses the original angle, then sets it
			// exactly to that angle. The loop below keeps the angle in the 0 to 360 range.
			if (stopRotating && ((prev > originalAngleY && angleY <= originalAngleY) || angleY <= originalAngleY - 360)) {
				isRotating = false;
				angleY = originalAngleY;
			}
			while (angleY < 0) {
				angleY += 360;
			}
			
			chest.localEulerAngles = new Vector3 (0, angleY, 0);
		}
	}
}
