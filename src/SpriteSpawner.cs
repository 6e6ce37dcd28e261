/*
 * Keeps one persistent spawner that releases a stream of pooled sprites flying between two points.
 * Instance finds the object lazily. Awake destroys duplicates and keeps the first across scene
 * loads. Spawn starts a coroutine that takes one sprite from the pool per step until the amount or
 * the time limit is reached.
 */
using UnityEngine;
using System.Collections;

public class SpriteSpawner : MonoBehaviour
{
	private static SpriteSpawner _instance;
	public static SpriteSpawner Instance
	{
		get 
		{
			if(_instance == null)
			{
				_instance = FindObjectOfType(typeof(SpriteSpawner)) as SpriteSpawner;
				
				if(_instance == null)
				{
					Debug.LogError("No gameObject with SpriteSpawner component exists. Make sure to create a gameObject with SpriteSpawner component");
				}
			}
			
			return _instance;
		}
	}

    public PoolObject spritePrefab;
    private Pool _pool;
    private Transform _cachedTransform;

	void Awake()
	{
		//Singelton Auto Instance handling...
		if(_instance!=null && _instance != this)
		{
			Debug.LogWarning("SpriteSpawner instance already exists on another gameObject. Destroying this gameObject " + gameObject.name);        
			Destroy(gameObject);
			return;
		}
		else
		{
			_instance = this;
		}
		DontDestroyOnLoad(gameObject);

        Init();
	}

    void Init()
    {
        _pool = Pool.Get(spritePrefab, 20);
        _cachedTransform = transform;
    }

    public void Spawn(Vector3 fromPos, Vector3 toPos, string spriteName, int amount, float maxAnimTime)
    {
        Vector3 myPos = _cachedTransform.position;
        // Both points take the spawner's depth, so every sprite shares its z.
        fromPos.z = toPos.z = myPos.z;

        StartCoroutine(SpawnCoroutine(fromPos, toPos, spriteName, amount, maxAnimTime));
    }

    private IEnumerator SpawnCoroutine(Vector3 fromPos, Vector3 toPos, string spriteName, int amount, float maxAnimTime)
    {
        float stopTime = Time.realtimeSinceStartup + maxAnimTime;

        for (int i = 0; i < amount; i++)
        {
            _pool.Spawn(p => {
                var spawnedSprite = p.GetComponent<SpawnedSprite>();
                // Parenting comes before Set, so Set's ParentHasChanged call sees the new parent.
                spawnedSprite.cachedTransform.parent = _cachedTransform;
                spawnedSprite.Set(fromPos, toPos, spriteName);
            });

            // Waits at least 0.01 s of real time and at least one frame, so 10 sprites take at
            // least ten frames.
            float continueTime = Time.realtimeSinceStartup + 0.01f;
            do
            {
                yield return null;
            } while (Time.realtimeSinceStartup < continueTime);

            // The time limit is checked only after a spawn, so at least one sprite appears
            // whenever amount is positive.
            if (Time.realtimeSinceStartup > stopTime)
                break;
        }

    }
}
