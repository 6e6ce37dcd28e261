/*
 * Moves a spider from a random x on an endless cycle. After a random delay it eases to a random
 * height, shakes for shakeTime, then eases back to its starting height and launches again. Each
 * leg is a MyTween whose completion callback starts the next one, so the tweens alone drive the
 * loop.
 */
using System.Collections;
using UnityEngine;

public class SpiderMotion : MonoBehaviour
{
	public float maxX = 300f;
	public float minY;
	public float minTime = 1f;
	public float maxTime = 2f;
	public float minDelay = 1f;
	public float maxDelay = 2f;
	public float maxY = 200f;
	public float shakeTime = 0.5f;
	public ShakeObject shakeObject;

	private Transform _cachedTransform;
	private float _nextFlight;
	private float _originalY;
	private float _originalZ;

	void Start ()
	{
		_cachedTransform = transform;
		_originalY = _cachedTransform.localPosition.y;
		_originalZ = _cachedTransform.localPosition.z;
		Launch();
	}

	void Launch ()
	{
		// Clears the tilt left by ShakeCoroutine's final rotation before the next run.
		shakeObject.transform.localRotation = Quaternion.identity;
		// Set position first
		var x = Random.Range(-maxX,maxX);
		_cachedTransform.localPosition = new Vector3(x, _originalY, _originalZ);
		var time = Random.Range (minTime, maxTime);
		MyTween.MoveYTo(this, Random.Range (minY, maxY),
		                time, Random.Range (minDelay,maxDelay),
		                MyTween.CoordinateSystem.Local, MyTween.Ease.easeInOutCubic,
		                () =>
		{
			StartCoroutine(ShakeCoroutine());
			MyTween.MoveYTo (this, _originalY, time, shakeTime, MyTween.CoordinateSystem.Local,
			                MyTween.Ease.easeInOutCubic, () =>
			{
				Launch();
			});
		});
	}

	IEnumerator ShakeCoroutine()
	{
		shakeObject.enabled = true;
		// Uses real time, so the shake lasts shakeTime even if the game's time scale changes.
		float timeToContinue = Time.realtimeSinceStartup + shakeTime;
		while (Time.realtimeSinceStartup < timeToContinue)
			yield return null;
		shakeObject.enabled = false;
		MyTween.RotateTo(shakeObject, Quaternion.Euler(-90,180,0), 0.25f, 0f,
		                 MyTween.CoordinateSystem.Local, MyTween.Ease.easeOutCubic);
		MyTween.MoveTo(shakeObject, Vector3.zero, 0.25f, 0f,
		               MyTween.CoordinateSystem.Local, MyTween.Ease.easeOutCubic);
	}
}
