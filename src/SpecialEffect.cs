/*
 * Replays every child UITweener from the start each time the object is enabled, and schedules its
 * own despawn delayForDespawn seconds later.
 */
using UnityEngine;

[RequireComponent(typeof(PoolObject))]
public class SpecialEffect : MonoBehaviour 
{
    private UITweener[] _tweeners;
    private PoolObject _poolObject;
    public float delayForDespawn = 5.0f;

	// Use this for initialization
    void Awake()
    {
        _tweeners = GetComponentsInChildren<UITweener>();
        _poolObject = GetComponent<PoolObject>();
    }

    void OnEnable()
    {
        for (int i = 0; i < _tweeners.Length; i++)
        {
            var tweener = _tweeners[i];
            // Resetting first makes a reused effect start over instead of continuing from its last
            // state.
            tweener.ResetToBeginning();
            tweener.PlayForward();
        }

        _poolObject.Despawn(delayForDespawn);
    }
}
