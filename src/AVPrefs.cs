/*
 * Keeps one persistent AVPrefs object per game. The first instance to wake survives scene loads,
 * later ones destroy their own GameObject, and the survivor asks the hosting web page to run its
 * loadAndTransmit function. The static accessors never touch the instance and pass straight
 * through to PlayerPrefs.
 */
using UnityEngine;

public class AVPrefs : MonoBehaviour {
	
	private static AVPrefs _instance;

	public static AVPrefs Instance
	{
		get {
			// Looked up lazily on first use; if no AVPrefs exists, the error is logged and null is
			// returned, so callers must handle null.
			if (_instance == null)
			{
				_instance = FindObjectOfType(typeof(AVPrefs)) as AVPrefs;
				if (_instance == null)
				{
					Debug.LogError("No gameObject with AVPrefs component exists. Make sure to create a gameObject with AVPrefs component");
				}
			}
			return _instance;
		}
	}
	
	void Awake()
	{
		if (_instance != null && _instance != this)
		{
			Debug.LogWarning("AVPrefs instance already exists on another gameObject. Destroying this gameObject " + gameObject.name);
			GameObject.Destroy(this.gameObject);
			return;
		}
		
		_instance = this;
		DontDestroyOnLoad(gameObject);

		// Only the surviving instance reaches this call, since duplicates return above.
		Application.ExternalCall("loadAndTransmit");
	}

	public static void SetString(string name, string value) {
		PlayerPrefs.SetString(name, value);
	}

	public static string GetString(string name, string defaultValue = "") {
		return PlayerPrefs.GetString(name, defaultValue);
	}

	public static void SetInt(string name, int value) {
		PlayerPrefs.SetInt(name, value);
	}

	public static int GetInt(string name, int defaultValue = 0) {
		return PlayerPrefs.GetInt(name, defaultValue);
	}

	public static void SetFloat(string name, float value) {
		PlayerPrefs.SetFloat(name, value);
	}

	public static float GetFloat(string name, float defaultValue = 0) {
		return PlayerPrefs.GetFloat(name, defaultValue);
	}

	
	public static void Save() {
		PlayerPrefs.Save();
	}

	public static void DeleteAll() {
		PlayerPrefs.DeleteAll();
	}

	public static bool HasKey(string name) {
		return PlayerPrefs.HasKey(name);
	}

	public static void DeleteKey(string name) {
		PlayerPrefs.DeleteKey(name);
	}
	
}
