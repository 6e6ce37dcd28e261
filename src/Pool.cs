/*
 * Keeps one pool per prefab in a static registry and recycles instances of that prefab instead of
 * creating new ones each time. Each pool creates disabled copies under an anchor object named
 * after the prefab, placed beneath a shared "Pools" root. Spawn moves an instance from the
 * inactive list to the active list, enabling it and growing the pool by one when none is free.
 * Despawn moves it back and re-parents it to the anchor. Get looks up or creates and populates a
 * pool. ClearAllPools empties every pool and the registry.
 */
using UnityEngine;
using System;
using System.Collections.Generic;


/// <summary>
/// Organizes collections of poolable objects by the prefab they belong to.
/// </summary>
public class Pool
{
    /// <summary>
    /// Holds disabled instances ready for Spawn. Despawn appends to the end, and Spawn takes from
    /// the front.
    /// </summary>
    public List<PoolObject> inactiveObjects;
    public List<PoolObject> activeObjects;
    
    private Transform _anchor;
    private string _poolName;
    private PoolObject _prefab;    
    /// <summary>
    /// Registry shared by all pools and keyed by the prefab asset. Get and Instantiate add to it,
    /// and ClearAllPools empties it.
    /// </summary>
    private static Dictionary<PoolObject, Pool> _pools = new Dictionary<PoolObject, Pool>();
    
    /// <summary>
    /// The quantity only sizes the two lists; instances are created later by Populate or
    /// CreateInstanceFromPrefab. The root and anchor are found by name, so a prefab named "Coin"
    /// reuses any existing "Coin" + "Pool" anchor under "Pools".
    /// </summary>
    private Pool( PoolObject prefab, int quantity )
    {
        _prefab = prefab;

        inactiveObjects = new List<PoolObject>(quantity);
        activeObjects = new List<PoolObject>(quantity);
        
        GameObject poolsGO = GameObject.Find("Pools");
        if ( poolsGO == null )
        {
            poolsGO = new GameObject("Pools");
        }
        Transform poolsParent = poolsGO.transform;
        
        _poolName = prefab.name + "Pool";
        _anchor = poolsParent.Find(_poolName);
        if ( _anchor == null )
        {
            _anchor = new GameObject(_poolName).transform;
            _anchor.parent = poolsParent;
            _anchor.localScale = Vector3.one;
        }
    }

    #region Public API Methods

	/// <summary>
    /// Gets a pool of gameObjects for a given prefab. A new pool will be created if one does not already exist.
    /// </summary>    
    public static Pool Get (PoolObject prefab, int initQuantity = 1)
    {        
        // An existing pool is returned as is, and initQuantity is ignored.
        if ( _pools.ContainsKey(prefab) )
        {
            return _pools[prefab];
        }

        Pool p = new Pool( prefab, initQuantity );
        _pools.Add( prefab, p );
        // The pool is registered before it is populated.
        p.Populate( prefab, initQuantity );
        return p;
    }

    public static void Instantiate(PoolObject prefab, int index, int initialQuantityIfPoolDoesNotExist)
    {
        Pool pool = Get(prefab);
        if (pool == null)
        {
            pool = new Pool(prefab, initialQuantityIfPoolDoesNotExist);
            _pools.Add(prefab, pool);
        }
        // Adds exactly one more inactive instance, whatever the pool already holds.
        pool.CreateInstanceFromPrefab(prefab, index);
    }

    public static void ClearAllPools() 
    {
        foreach( Pool p in _pools.Values )
        {
            p.Clear();
        }
        _pools.Clear();
    }

    #endregion


    #region Private Methods

    private void Populate(PoolObject prefab, int quantity)
    {
        // Tops the pool up to quantity, counting both active and inactive instances. For example,
        // with 2 inactive, 1 active and quantity 5, it creates indices 3 and 4. A quantity at or
        // below the current count creates nothing.
        int currentQuantity = inactiveObjects.Count + activeObjects.Count;

        for ( int i = currentQuantity; i < quantity; i++ )
        {
            CreateInstanceFromPrefab( prefab, i );
        }
    }
    
    private void CreateInstanceFromPrefab(PoolObject prefab, int index)
    {
        PoolObject instance = GameObject.Instantiate(prefab) as PoolObject;
        // This back-reference is what PoolObject.Despawn and GetClone use to reach this pool.
        instance.pool = this;
        
        // Unity names clones "<prefab>(Clone)", so index 3 gives a name like "Coin(Clone)_3".
        instance.name = instance.name + "_" + index;
        instance.transform.parent = _anchor;
        // The instance is disabled before it is listed as inactive, so it stays hidden until
        // Spawn.
        instance.gameObject.SetActive (false);
        
        inactiveObjects.Add(instance);
    }
    
	#endregion

	#region Spawning and Despawning

    /// <summary>
    /// Spawns a poolable object.
    /// </summary>
    public PoolObject Spawn(Action<PoolObject> initialiser)
    {
        return Spawn(false, initialiser);
    }
    
    /// <summary>
    /// Spawns a poolable object
    /// </summary>
    public PoolObject Spawn(bool isForCloning = false, Action<PoolObject> initialiser = null)
    {
        if ( inactiveObjects.Count == 0 )
        {
            // The new instance's index is the current active count, for example _4 when 4 are
            // active.
            CreateInstanceFromPrefab( _prefab, activeObjects.Count );
        }
        
        // Taking from the front while Despawn appends to the back reuses the longest-idle instance
        // first.
        PoolObject instance = inactiveObjects[0];
        inactiveObjects.RemoveAt(0);
        
        // Set this boolean before setting active, so that we can use it inside OnEnable() of the object
        instance.isClone = isForCloning;
        // SetActive(true) runs OnEnable on the object's components, which is why isClone is set
        // first.
        instance.gameObject.SetActive(true);
        
        activeObjects.Add(instance);
        
        if ( initialiser != null )
        {
            // The initialiser runs after activation but before OnSpawnMsg, so spawn handlers see
            // the initialised state.
            initialiser(instance);
        }
        
        // PoolObject.OnSpawnMsg sets _isSpawned here; without it, PoolObject.Despawn would ignore
        // the object.
        instance.BroadcastMessage("OnSpawnMsg", SendMessageOptions.DontRequireReceiver);
        return instance;
    }
    
    /// <summary>
    /// Decativates the poolable object
    /// </summary>
    public void Despawn(PoolObject obj)
    {
        // This does not reset PoolObject._isSpawned; only PoolObject.Despawn does that.
        activeObjects.Remove(obj);
        obj.gameObject.SetActive(false);
        inactiveObjects.Add(obj);

        Transform t = obj.transform;
        // Assigning parent keeps the world transform and so alters localScale; saving and
        // restoring it keeps the local scale the object had before.
        Vector3 localScale = t.localScale;
        t.parent = _anchor;
        t.localScale = localScale;
    }
    
    private void Clear()
    {
        // Iterates backwards because each Despawn removes the object from activeObjects.
        for ( int i = activeObjects.Count - 1; i >= 0; i--)
        {
            activeObjects[i].Despawn();
        }
        // Only the lists are emptied here; the instances' GameObjects are not destroyed.
        inactiveObjects.Clear();
        activeObjects.Clear();
    }
	
	#endregion
}
