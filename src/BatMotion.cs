/*
 * Flies a pooled sprite across the screen on a loop. After a random idle time it moves sideways at
 * a random speed, drifts its base height slowly and adds Perlin-noise bobbing on top. Once it
 * passes the offscreen x limit on either side, Reset relaunches it from the opposite edge. If
 * SetPositionAndDespawnWhenOffScreen has been called, it is returned to its pool instead.
 */
using UnityEngine;

public class BatMotion : MonoBehaviour
{
	/// <summary>
	/// Horizontal limit in local units: Reset starts the bat exactly this far from centre, and
	/// Update treats anything beyond it as offscreen.
	/// </summary>
	private const float OFFSCREEN_XPOS = 400;

	public Animation batAnimation;
	public float minXSpeed = 300f;
	public float maxXSpeed = 500f;
	public float minYSpeed = -50;
	public float maxYSpeed = 50;
	public float yDisplacement = 100f;
	public float minY = -200f;
	public float maxY = 200f;
	public float phasorSpeed = 1f;
	public float minIdleTime = 1f;
	public float maxIdleTime = 3f;

	private float _xSpeed;
	private float _ySpeed;
	private float _originalY;
	private float _phase;
	private float _nextFlight;

	private bool _shouldDespawnOnGoingOffScreen;

	private Transform _cachedTransform;
	private PoolObject _poolObject;

	// Use this for initialization
	void Awake ()
	{
		_poolObject = GetComponent<PoolObject>();
		_cachedTransform = transform;
		batAnimation["BatFlapping"].speed = 2f;
		Reset();
	}

	void Update ()
	{
		if (Time.time < _nextFlight) return;

		_phase += phasorSpeed * Time.deltaTime;
		Vector3 pos = _cachedTransform.localPosition;
		pos.x += _xSpeed * Time.deltaTime;
		_originalY += _ySpeed * Time.deltaTime;
		// PerlinNoise returns roughly 0 to 1, so the bat bobs between its drifting base height and
		// about yDisplacement above it.
		pos.y = _originalY + yDisplacement*Mathf.PerlinNoise(_phase, _phase + 1658.863f);
		_cachedTransform.localPosition = pos;

		if (Mathf.Abs (pos.x) > OFFSCREEN_XPOS)
		{
			if (_shouldDespawnOnGoingOffScreen)
				_poolObject.Despawn();
			else
				Reset ();
		}
	}

	void Reset ()
	{
		_nextFlight = Time.time + Random.Range (minIdleTime, maxIdleTime);
		_xSpeed = Random.Range (minXSpeed, maxXSpeed);
		_ySpeed = Random.Range (minYSpeed, maxYSpeed);

		// randomize left and right
		int sign = Random.value < 0.5f ? 1 : -1;
		_xSpeed *= sign;

		Vector3 pos = _cachedTransform.localPosition;
		pos.x = -OFFSCREEN_XPOS * sign;
		pos.y = Random.Range (minY, maxY);
		_originalY = pos.y;
		_cachedTransform.localPosition = pos;

		// flip sprite if negative
		_cachedTransform.localScale = new Vector3(sign, 1, 1);
	}

	public void SetPositionAndDespawnWhenOffScreen(Vector3 pos)
	{
		_shouldDespawnOnGoingOffScreen = true;
		_cachedTransform.position = pos;
		_cachedTransform.localScale = Vector3.one;
		_nextFlight = 0f;
		_originalY = _cachedTransform.localPosition.y;
		_ySpeed = Mathf.Abs(_ySpeed);
		_xSpeed = Mathf.Abs(_xSpeed);
		if (pos.x > 0) _xSpeed *= -1;
	}
}
