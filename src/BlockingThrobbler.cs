/*
 * Shows a persistent, single-instance overlay that blocks the screen while any show request is
 * outstanding. Show and hide notifications move a counter: the first show activates the object and
 * fades the sprite to 0.8 alpha, and the hide that brings the count back to zero fades it out,
 * deactivating the object once the fade completes. Each hide cancels one show, so they must come
 * in pairs.
 */
using UnityEngine;
using System.Diagnostics;

public class BlockingThrobbler : MonoBehaviour
{
	private const float FULLY_OPAQUE = 0.8f;
	private const float FULLY_TRANSPARENT = 0f;
	private const float FADE_TIME = 0.5f;
	private const float FADE_DELAY = 0f;
	
	private static BlockingThrobbler _instance;
	
	public UISprite sceneFader;
	
	/// <summary>
	/// Outstanding show requests; two shows and one hide leave 1, so the overlay stays up.
	/// </summary>
	private int count = 0;
	
	public static BlockingThrobbler Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = FindObjectOfType(typeof(BlockingThrobbler)) as BlockingThrobbler;
				if (_instance == null)
				{
					UnityEngine.Debug.LogError(string.Format("No gameObject with {0} component exists. Make sure to create a gameObject with {0} component",
						new StackFrame().GetMethod().DeclaringType));
				}
			}
			
			return _instance;
		}
	}

	void Awake()
	{
		if (_instance != null && _instance != this)
		{
			UnityEngine.Debug.LogWarning(string.Format("{0} Instance already exists on another gameObject. Destroying this gameObject {1}", GetType().Name, gameObject.name));
			// A later copy destroys its own game object, so the static instance stays the first
			// one found or awakened.
			GameObject.Destroy(gameObject);
		}
		else
		{
			_instance = this;
			GameObject.DontDestroyOnLoad(gameObject);
		}
	}
	
	void Start()
	{
		gameObject.SetActive(false);
		
		NotificationCenter.AddListener(OnShowBlockingThrobbler, NotificationType.UI_ShowBlockingThrobbler);
		NotificationCenter.AddListener(OnHideBlockingThrobbler, NotificationType.UI_HideBlockingThrobbler);
	}
	
	void OnDestroy()
	{
		if (App.isQuitting)
		{
			return;
		}
		
		NotificationCenter.RemoveListener(OnShowBlockingThrobbler, NotificationType.UI_ShowBlockingThrobbler);
		NotificationCenter.RemoveListener(OnHideBlockingThrobbler, NotificationType.UI_HideBlockingThrobbler);
	}

	void OnShowBlockingThrobbler(Notification note)
	{
		++count;
		
		if (count == 1)
		{
			gameObject.SetActive(true);
			sceneFader.FadeTo(FULLY_OPAQUE, FADE_TIME, FADE_DELAY);
		}
	}
	
	void OnHideBlockingThrobbler(Notification note)
	{
		--count;
		
		if (count == 0)
		{
			sceneFader.FadeTo(FULLY_TRANSPARENT, FADE_TIME, FADE_DELAY, () => { gameObject.SetActive(false); } );
		}
	}
}
