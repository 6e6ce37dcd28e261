/*
 * Persistent singleton that indexes tile prefabs by name and looks them up by color and mode. Init
 * runs once from Awake and keeps the first prefab for any repeated name. GetTilePrefab builds the
 * name as "Color_Mode" from the enum names.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Diagnostics;

public class TilePrefabsManager : MonoBehaviour
{
	private static TilePrefabsManager _instance;
	public static TilePrefabsManager Instance
	{
		get 
		{
			if(_instance == null)
			{
				_instance = FindObjectOfType(typeof(TilePrefabsManager)) as TilePrefabsManager;
				
				if(_instance == null)
				{
					// The stack frame supplies the getter's declaring type for the message.
					UnityEngine.Debug.LogError(string.Format("No gameObject with {0} component exists. Make sure to create a gameObject with {0} component", new StackFrame().GetMethod().DeclaringType));
				}
			}
			
			return _instance;
		}
	}

    public PoolObject[] prefabs;

    private Dictionary<string, PoolObject> _prefabsDictionary = new Dictionary<string, PoolObject>();

    void Awake()
    {
		//Singelton Auto Instance handling...
		if (_instance != null && _instance != this)
		{
			UnityEngine.Debug.LogWarning(string.Format("{0} Instance already exists on another gameObject. Destroying this gameObject {1}", GetType().Name, gameObject.name));       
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
        for (int i = 0; i < prefabs.Length; ++i)
        {
            var p = prefabs[i];
		    if (_prefabsDictionary.ContainsKey(p.name))
                continue;

            _prefabsDictionary.Add(p.name, p);
		}
	}

    private PoolObject GetPrefab(string prefabName)
    {
        if (_prefabsDictionary.ContainsKey(prefabName))
            return _prefabsDictionary[prefabName];

        return null;
    }

    public Tile GetTilePrefab(TileColor tileColor, TileMode tileMode)
    {
        // A letter tile gets a random color from enum values 0 to 5, since the integer Range
        // excludes 6.
        if (tileColor == TileColor.Letter)
            tileColor = (TileColor)UnityEngine.Random.Range(0, 6);

        string tileName = tileColor.ToString() + "_" + tileMode.ToString();
        // An unknown name yields null, and casting null gives null.
        var tilePrefab = (Tile)GetPrefab(tileName);
        return tilePrefab;
    }
}
