/*
 * Plays a pooled label's pop-in, hold and fly-off each time the object is enabled, then despawns
 * it. OnEnable resets the label to the start pose and tweens it in after the delay. On completion
 * it chains a move, a scale and a fade out after idleTime, and the fade's end despawns the label.
 * A ViewingMap notification despawns an active label early.
 */
using UnityEngine;

public class EncouragementAnimation : MonoBehaviour {

	public float introTime = 0.25f;
	public float delay = 2;
	public float idleTime = 2;
	public float fadeOutTime = 0.5f;
	public Vector3 endPos = new Vector3 (0, 500);
	public float fadeOutScale = 2;
	public float startScale = 0;
	public float startAlpha = 0;

	public Vector3 startPos = Vector3.zero;

	private Vector3 _originalPos;
	private Vector3 _originalScale;

	private PoolObject _poolObject;
	private UILabel _label;

	void Awake () {
		_poolObject = GetComponent<PoolObject> ();
		_label = GetComponent<UILabel> ();

		// Captured once, before any tween moves the label, so every reuse returns to the same
		// resting pose.
		_originalPos = _label.cachedTransform.localPosition;
		_originalScale = _label.cachedTransform.localScale;

		NotificationCenter.AddListener (OnViewingMap, NotificationType.ViewingMap);
	}

	void OnDestroy () {
		// NotificationCenter may already be removed when quitting.
		if (App.isQuitting) {
			return;
		}
		
		NotificationCenter.RemoveListener (OnViewingMap, NotificationType.ViewingMap);
	}

	void OnEnable () {
		_label.cachedTransform.localScale = _originalScale;
		_label.cachedTransform.localPosition = startPos;
		_label.alpha = startAlpha;

		_label.FadeTo (1, introTime, delay);
		MyTween.MoveTo (_label, _originalPos, introTime, delay, MyTween.CoordinateSystem.Local, MyTween.Ease.easeOutSine);
		MyTween.ScaleFrom (_label, Vector3.one * startScale, introTime, delay, MyTween.Ease.easeOutSine, () => {
			MyTween.MoveTo (_label, endPos, fadeOutTime, idleTime, MyTween.CoordinateSystem.Local, MyTween.Ease.easeInSine);
			MyTween.ScaleTo (_label, Vector3.one * fadeOutScale, fadeOutTime, idleTime, MyTween.Ease.easeInSine);
			_label.FadeTo (0, fadeOutTime, idleTime, () => {
				_poolObject.Despawn ();
			});
    	});
	}
	
	void OnViewingMap (Notification note) {
		if (gameObject.activeInHierarchy) {
			_poolObject.Despawn ();
		}
	}
}
