/*
 * Keeps one full-screen sprite that persists across scene loads and covers or reveals the scene.
 * Awake registers the first instance and destroys any later duplicate. Start sets the sprite fully
 * opaque and fades it out to show the first scene. FadeToBlack reactivates the object and fades to
 * opaque, while FadeToScene fades to transparent and then deactivates it. Each one clears its
 * in-progress flag and runs the caller's callback inside the callback it passes to FadeTo.
 */
using UnityEngine;

public class SceneFader : MonoBehaviour
{

	#region Variables

	const float FULLY_OPAQUE = 1.0f;
	const float FULLY_TRANSPARENT = 0.0f;
	const float FADE_TIME = 0.5f;
	const float FADE_DELAY = 0.0f;

    private static SceneFader _instance;
    private UISprite _sceneFader;
    private bool _isFadingToBlack;
    private bool _isFadingToScene;

	#endregion

	#region Getters

	public static SceneFader Instance
	{
		get
		{
			// Falls back to searching the scene when Awake has not registered an instance yet; if
			// none exists it logs an error and returns null.
			if( _instance == null )
			{
				_instance = FindObjectOfType( typeof( SceneFader ) ) as SceneFader;

				if( _instance == null )
				{
					Debug.LogError( string.Format( "No gameObject with {0} component exists. Make sure to create a gameObject with {0} component", new System.Diagnostics.StackFrame().GetMethod().DeclaringType ) );
				}
			}

			return _instance;
		}
	}

	#endregion

    #region MonoBehaviour Functions    

	void Awake()
	{
		if( _instance != null && _instance != this )
		{
			Debug.LogWarning( string.Format( "{0} Instance already exists on another gameObject. Destroying this gameObject {1}", GetType().Name, gameObject.name ) );
			Destroy( gameObject );
			return;
		}

		_instance = this;
		DontDestroyOnLoad( gameObject );
	}
	

    void Start()
    {
        // Needs a UISprite on this object, and both fade methods use _sceneFader, so neither can
        // run before Start.
        _sceneFader = GetComponent<UISprite>();
        _sceneFader.alpha = FULLY_OPAQUE;
        FadeToScene(null, FADE_TIME, FADE_DELAY);
    }


    void OnDisable()
    {
        if (App.isQuitting)
            return;

        _isFadingToBlack = false;
        _isFadingToScene = false;
    }

    #endregion

    #region Public Functions

    public void FadeToBlack(System.Action onComplete, float fadeTime = FADE_TIME, float fadeDelay = FADE_DELAY)
    {
		if (_isFadingToBlack) {
		}

        gameObject.SetActive(true);
        _isFadingToBlack = true;

        _sceneFader.FadeTo(FULLY_OPAQUE, fadeTime, fadeDelay, () =>
        {
            _isFadingToBlack = false;

            if (onComplete != null)
                onComplete();

        });
    }


    public void FadeToScene(System.Action onComplete = null, float fadeTime = FADE_TIME, float fadeDelay = FADE_DELAY)
    {
		if (_isFadingToScene) {
		}

        _isFadingToScene = true;

        _sceneFader.FadeTo(FULLY_TRANSPARENT, fadeTime, fadeDelay, () =>
        {
            gameObject.SetActive(false);

            _isFadingToScene = false;

            if (onComplete != null)
                onComplete();

        });
    }

    #endregion
}
