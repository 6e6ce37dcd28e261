/*
 * Makes an object drift around a rest position with Perlin noise and pulse its scale on a sine
 * wave. On enable, a two-second tween blends the current pose into the wobble. A coroutine then
 * applies the wobble every frame in an endless loop. The rest position is captured in Awake and
 * again on a spawn message, so a reused object wobbles around its new spot.
 */
using UnityEngine;
using System.Collections;

public class WobbleFX : MonoBehaviour
{
	public float NOISE_SPEED = 10f;
	public float MAX_DISPLACEMENT = 10f;
	public float Y_OFFSET = 134.53f;
	
    private float _noiseX;
    private float _noiseY;
    private Vector3 _originalPosition;

    private Vector3 _initialScale;
    private float _scalePhase;
    public float scaleFrequency = 0.5f;
    public float scaleFactor = 30.0f;

	// Use this for initialization
    void Awake()
    {
        _originalPosition = transform.localPosition;
        _initialScale = transform.localScale;
        // Random noise seeds and sine phase keep copies out of step.
        _noiseX = Random.Range(0f, 1f);
		_noiseY = Random.Range(0f, 1f);
        _scalePhase = Random.Range(0.0f, 360.0f)*Mathf.Deg2Rad;
    }

	void OnSpawnMsg () 
    {
        _originalPosition = transform.localPosition;
    }

    void OnEnable()
    {
        System.Action onComplete = () =>
        {
            StartCoroutine(UpdateCoroutine());
        };
        MyTween.ValueTo(this, 0, 1, 2, onUpdate: t =>
        {
            // At t = 1 the pose equals the wobble exactly, so the hand-off to the coroutine has no
            // jump.
            transform.localPosition = transform.localPosition * (1-t) + GetNextWobblyPosition() * t;
            transform.localScale = transform.localScale * (1 - t) + GetNextWobblyScale() * t;
        }, onComplete: onComplete);
    }

    private IEnumerator UpdateCoroutine()
    {
        while (true)
        {
            transform.localPosition = GetNextWobblyPosition();
            transform.localScale = GetNextWobblyScale();
            yield return null;
        }
    }

	private Vector3 GetNextWobblyPosition()
	{
		// Only x advances through noise space. The y seeds noiseY and noiseY + Y_OFFSET read two
		// separate noise rows for the two axes.
		_noiseX += (NOISE_SPEED * Time.deltaTime);
		
		// Noise near 0 to 1, minus 0.5, gives offsets of about ±MAX_DISPLACEMENT/2, which is ±5
		// with the default 10.
		float xN = Mathf.PerlinNoise(_noiseX, _noiseY) - .5f;
		float yN = Mathf.PerlinNoise(_noiseX, _noiseY + Y_OFFSET) - .5f;

		var newPos = _originalPosition + new Vector3(xN * MAX_DISPLACEMENT, yN * MAX_DISPLACEMENT);
        return newPos;
	}

    private Vector3 GetNextWobblyScale()
    {
        // Scale swings by ±1/scaleFactor on all three axes (±0.033 at 30), once every
        // 1/scaleFrequency seconds (2 s at 0.5).
        var newScale = _initialScale + Vector3.one * (Mathf.Sin(Time.time * scaleFrequency * Mathf.PI * 2 + _scalePhase) / scaleFactor);
        return newScale;
    }
}
