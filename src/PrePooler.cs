/*
 * Acts as a scene-persistent single instance that fills pools for the prefabs configured in the
 * inspector. It spreads the work by creating one instance per frame in a coroutine. When every
 * entry is done, it posts PrePoolingReady.
 */
using UnityEngine;
using System.Collections;

public class PrePooler : MonoBehaviour
{
    private static PrePooler _instance;

    public static PrePooler Instance
    {
        get
        {
            // Found lazily by scene search if Awake has not yet assigned it. It stays null, with
            // an error logged, when no such component exists.
            if( _instance == null )
            {
                _instance = FindObjectOfType( typeof( PrePooler ) ) as PrePooler;
                if( _instance == null )
                {
                    Debug.LogError( "No gameObject with PrePooler component exists. Make sure to create a gameObject with PrePooler component" );
                }
            }
            return _instance;
        }
    }

    [System.Serializable]
    public class PrePoolInfo
    {
        public PoolObject prefab;
        public int        quantity;
    }

    public PrePoolInfo[] prePools;

    private void Awake()
    {
        // A second PrePooler destroys its own GameObject, so only the first one does any
        // pre-pooling.
        if( _instance != null && _instance != this )
        {
            Debug.LogWarning( "PrePooler instance already exists on another gameObject. Destroying this gameObject " + gameObject.name );
            Destroy( gameObject );
            return;
        }
        _instance = this;
        DontDestroyOnLoad( gameObject );
        
        Init();
    }

    private void Init()
    {
        StartCoroutine( PrePoolCoroutine() );
    }

    private IEnumerator PrePoolCoroutine()
    {
        for( int i = 0; i < prePools.Length; i++ )
        {
            PrePoolInfo prePool = prePools[i];
            for (int n = 0; n < prePool.quantity; n ++)
            {
                // Each iteration adds one instance to the prefab's pool, creating the pool on
                // first use.
                Pool.Instantiate(prePool.prefab, n, prePool.quantity );
                // Yields one frame per instance to avoid a single long stall.
                yield return null;
            }
        }
        // With an empty prePools array, this posts at once, inside Awake's StartCoroutine call.
        NotificationCenter.Post( NotificationType.PrePoolingReady );
    }
}
