/*
 * Pulses this object's scale when a WonMedal notification carries a star type equal to the
 * configured starType. It subscribes in Awake and unsubscribes in OnDestroy.
 */
using UnityEngine;

public class AwardedStarAnimator : MonoBehaviour {

	public StarType starType;

	public float scaleFactor = 1.4f;
	public float duration = 1f;

	void Awake () {
		NotificationCenter.AddListener(HandleWonMedal, NotificationType.WonMedal);
	}

	void OnDestroy () {
		// NotificationCenter may already be removed when quitting.
		if (App.isQuitting) {
			return;
		}
		NotificationCenter.RemoveListener(HandleWonMedal, NotificationType.WonMedal);
	}

	private void HandleWonMedal(Notification note) {
		var awardedStarType = (StarType)note.data;
		if (awardedStarType == starType) {
			// Reset to unit scale first, so every pulse starts from 1 and grows to scaleFactor,
			// for example 1.4.
			transform.localScale = Vector3.one;
			MyTween.ScaleTo (this, Vector3.one * scaleFactor, duration, 0, MyTween.Ease.easeInQuad, null, MyTween.Loop.loop, 4);
		}
	}
}
