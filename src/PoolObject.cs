/*
 * A component on pooled instances that links each one back to its Pool and tracks whether it is
 * currently spawned. The pool's OnSpawnMsg broadcast sets the flag, and Despawn returns the object
 * only while the flag is set. Delayed despawn and cloning both go through the same pool.
 */
using UnityEngine;
using System;
using System.Collections;

public class PoolObject : MonoBehaviour
{
    public Pool pool;
    [HideInInspector]
    public bool isClone;
    protected bool _isSpawned;

    private void OnDestroy()
    {
        if (App.isQuitting)
            return;
    }

    protected virtual void OnSpawnMsg()
    {
        _isSpawned = true;
    }

    public void Despawn()
    {
        // The flag makes repeated calls, immediate or delayed, return the object to its pool only
        // once per spawn.
        if ( _isSpawned )
        {
            pool.Despawn (this);
            _isSpawned = false;
        }
    }

    public void Despawn(float delay)
    {
        // Unity coroutines stop when the GameObject is deactivated, so a pending delayed despawn
        // does not survive deactivation.
        StartCoroutine(DespawnCoroutine(delay));
    }

    private IEnumerator DespawnCoroutine(float delay)
    {
        yield return new WaitForSeconds(delay);

        Despawn();
    }

    public virtual PoolObject GetClone(Action<PoolObject> initialiser)
    {
        const bool isForCloning = true;
        // The clone comes from the same pool and takes this object's parent and local position,
        // scale and rotation.
        var p = pool.Spawn(isForCloning, initialiser);
		
        p.transform.parent = transform.parent;
        p.transform.localPosition = transform.localPosition;
        p.transform.localScale = transform.localScale;
        p.transform.localRotation = transform.localRotation;

        return p;
    }
}
