/*
 * Applies the same noise drift and sine scale pulse as WobbleFX, but captures the rest pose in
 * Start. The five-second blend into the wobble waits for the length of the object's Animation
 * clip, if any, so an entry animation can finish first.
 */
using UnityEngine;
using System.Collections;

public class WobblePlants : MonoBehaviour
{
    public float NOISE_SPEED = 10f;
    public float MAX_DISPLACEMENT = 10f;
    public float Y_OFFSET = 134.53f;

    private float noiseX;
    private float noiseY;
    private Vector3 originalPosition;


    private Vector3 initialScale;
    private float scalePhase;
    public float scaleFrequency = 0.5f;
    public float scaleFactor = 30.0f;

    // Use this for initialization
    void Start()
    {
        originalPosition = transform.localPosition;
        noiseX = Random.Range(0f, 1f);
        noiseY = Random.Range(0f, 1f);

        initialScale = transform.localScale;
        scalePhase = Random.Range(0.0f, 360.0f) * Mathf.Deg2Rad;

    }

    void OnEnable()
    {
        var anim = GetComponent<Animation>();
        float delayBeforeEntryAnimsDone = 0f;
        if(anim != null)
        {
            // The delay is the default clip's length in seconds; without an Animation the blend
            // starts at once.
            delayBeforeEntryAnimsDone = anim.clip.length;
        }
        
        System.Action onComplete = () =>
        {
            StartCoroutine(UpdateCoroutine());
        };
        MyTween.ValueTo(this, 0, 1, 5, onUpdate: t =>
        {
            // Each step blends from the current pose, so the weight compounds. At t = 1 the result
            // is exactly the wobble, and the coroutine then continues without a jump.
            transform.localPosition = transform.localPosition * (1 - t) + GetNextWobblyPosition() * t;
            transform.localScale = transform.localScale * (1 - t) + GetNextWobblyScale() * t;
        }, delay: delayBeforeEntryAnimsDone, onComplete: onComplete);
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
        // Noise moves along x at NOISE_SPEED per second, so a lower value gives slower, smoother
        // drift.
        noiseX += (NOISE_SPEED * Time.deltaTime);

        float xN = Mathf.PerlinNoise(noiseX, noiseY) - .5f;
        // Y_OFFSET shifts the y sample to a separate noise row, so the two axes don't move
        // together.
        float yN = Mathf.PerlinNoise(noiseX, noiseY + Y_OFFSET) - .5f;

        var newPos = originalPosition + new Vector3(xN * MAX_DISPLACEMENT, yN * MAX_DISPLACEMENT);
        return newPos;
    }

    private Vector3 GetNextWobblyScale()
    {
        // At defaults the scale changes by about ±0.033 on every axis over a 2-second cycle, using
        // scaled time.
        var newScale = initialScale + Vector3.one * (Mathf.Sin(Time.time * scaleFrequency * Mathf.PI * 2 + scalePhase) / scaleFactor);
        return newScale;
    }
}
