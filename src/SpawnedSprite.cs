/*
 * Animates a pooled UI sprite that bursts outward from a start point and then homes in on a
 * destination, despawning on arrival. Set places it and picks a random velocity. Update moves it
 * with real-time clocks, so it keeps moving when the time scale is zero. It spreads for
 * SPREAD_TIME, holds still until START_SUCKING_TOWARD_DEST, then steers toward the destination.
 */
using UnityEngine;

public class SpawnedSprite : MonoBehaviour 
{
    private const float INIT_SPEED = 1.0f;
    private const float FINAL_SPEED = 4.0f;
    private const float SPREAD_TIME = 0.35f;
    private const float PAUSE_TIME = 0.5f;
    private const float START_SUCKING_TOWARD_DEST = 0.85f;
    
    private const float FACTOR = 0.95f;
    private const float DESPAWN_DIST_TRESHOLD = 0.01f;

    [System.NonSerialized]
    [HideInInspector]
    public Transform cachedTransform;

    private Vector3 _toPos;
    private UISprite _sprite;

    private Vector3 _velocity;
    private float _timeToStartGoingTowardDest;
    private float _timeToStopSpreading;
    private PoolObject _poolObject;

	void Awake()
	{
	    cachedTransform = transform;
	    _sprite = GetComponent<UISprite>();
	    _poolObject = GetComponent<PoolObject>();
	}
    public void Set(Vector3 fromPos, Vector3 toPos, string spriteName)
    {
	    cachedTransform.position = fromPos;
	    _toPos = toPos;
	    _sprite.spriteName = spriteName;
		_sprite.MakePixelPerfect();
		_sprite.ParentHasChanged();
	    // insideUnitCircle has length up to 1, so the starting speed ranges from 0 to INIT_SPEED
	    // and z stays 0.
	    _velocity = Random.insideUnitCircle;
	    _velocity *= INIT_SPEED;
        _timeToStopSpreading = Time.realtimeSinceStartup + SPREAD_TIME;
	    _timeToStartGoingTowardDest = Time.realtimeSinceStartup + START_SUCKING_TOWARD_DEST;
	}

	void Update()
	{
	    if (Time.realtimeSinceStartup < _timeToStopSpreading)
	    {
            //spreading
            cachedTransform.position += _velocity * Time.unscaledDeltaTime;
	    }

        if (Time.realtimeSinceStartup > _timeToStartGoingTowardDest)
	    {
            cachedTransform.position += _velocity * Time.unscaledDeltaTime;

            //change velocity towards destination
	        Vector3 towardDest = _toPos - cachedTransform.position;
	        // Depth is ignored so arrival depends only on x and y.
	        towardDest.z = 0;
	        // The squared threshold 0.01 means despawning within 0.1 units.
	        if (towardDest.sqrMagnitude < DESPAWN_DIST_TRESHOLD)
	        {
	            _poolObject.Despawn();
	            return;
	        }
	        towardDest.Normalize();
            towardDest *= FINAL_SPEED;
	        // Each frame keeps 95% of the velocity and adds 5% of a FINAL_SPEED vector toward the
	        // destination. The turn rate is therefore per frame, not per second.
	        _velocity = _velocity * FACTOR + towardDest * (1.0f - FACTOR);
	    }
	}
}
