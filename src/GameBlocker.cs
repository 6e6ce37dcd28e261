using System.Diagnostics;

using UnityEngine;

/// <summary>
/// GameBlocker shows a fullscreen quad that blocks all game interactions such that the user will not be able to interact with gameObjects behind it. Attached to a Singleton gameObject for easy access.
/// </summary>
public class GameBlocker : MonoBehaviour
{
	/// <summary>
	/// Alpha 0.8 rather than 1, so the dimmed game stays faintly visible behind the blocker.
	/// </summary>
	private const float FULLY_OPAQUE = 0.8f;
	private const float FULLY_TRANSPARENT = 0f;
	private const float FADE_TIME = 0.5f;
	private const float FADE_DELAY = 0f;

	private static GameBlocker _instance;

	/// <summary>
	/// Instance accessor. Use this to access GameBlocker singleton from other scripts.
	/// </summary>
	public static GameBlocker Instance
	{
		get
		{
			if (_instance == null)
			{
				// Falls back to a scene search when called before this object's Awake has run.
				// Returns null, after logging an error, if none exists.
				_instance = FindObjectOfType(typeof(GameBlocker)) as GameBlocker;

				if (_instance == null)
				{
					UnityEngine.Debug.LogError(string.Format("No gameObject with {0} component exists. Make sure to create a gameObject with {0} component", new StackFrame().GetMethod().DeclaringType)); //sanity check
				}
			}
			return _instance;
		}
	}

	private UISprite sceneFader;

	#region MonoBehaviour methods

	private void Awake()
	{
		// A second copy, for example from reloading the scene that holds the first, removes itself
		// so only one blocker persists.
		if (_instance != null && _instance != this)
		{
			UnityEngine.Debug.LogWarning(string.Format("{0} Instance already exists on another gameObject. Destroying this gameObject {1}", GetType().Name, gameObject.name)); //sanity check
			Destroy(this.gameObject);
			return;
		}

		// initialize singleton instance
		_instance = this;

		// do not destroy gameObject when loading level
		DontDestroyOnLoad(this.gameObject);
	}

	private void Start()
	{
		sceneFader = GetComponentInChildren<UISprite>(); //get reference to the child gameObject

		// Listeners are added in Start rather than OnEnable, so they stay registered while the
		// object is inactive and can reactivate it.
		gameObject.SetActive(false); //hide the Game Blocker

		// register event handlers
		NotificationCenter.AddListener(OnShowGameBlocker, NotificationType.UI_ShowGameBlocker);
		NotificationCenter.AddListener(OnHideGameBlocker, NotificationType.UI_HideGameBlocker);
	}

	private void OnDestroy()
	{
		if (App.isQuitting) 
			return;

		// unregister event handlers
		NotificationCenter.RemoveListener(OnShowGameBlocker, NotificationType.UI_ShowGameBlocker);
		NotificationCenter.RemoveListener(OnHideGameBlocker, NotificationType.UI_HideGameBlocker);
	}

	#endregion

	#region Event Handlers

	/// <summary>
	/// Show or reactivate the 'Block' gameobject with the fade effect via a NotificationCenter. The thing which is being blocked should be on top of this.
	/// </summary>
	/// <param name="note"> Notification object passed by NotificationCenter system </param>
	private void OnShowGameBlocker(Notification note)
	{
		// Activated before the fade starts, so taps are blocked during the fade-in.
		gameObject.SetActive(true); //show the Game Blocker
		sceneFader.FadeTo(FULLY_OPAQUE, FADE_TIME, FADE_DELAY, null, MyTween.Loop.none, 0, false);
	}

	/// <summary>
	/// Hides the 'Block' gameobject with the fade effect, deactivating it once the fade has finished, via a NotificationCenter.
	/// </summary>
	/// <param name="note"> Notification object passed by NotificationCenter system </param>
	private void OnHideGameBlocker(Notification note)
	{
		// Deactivation waits for the fade-out to finish, so taps stay blocked until the layer is
		// fully transparent.
		sceneFader.FadeTo(FULLY_TRANSPARENT, FADE_TIME, FADE_DELAY, ()=> { gameObject.SetActive(false); }, MyTween.Loop.none, 0, false);
	}
	#endregion
}
