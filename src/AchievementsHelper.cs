/*
 * Keeps one scene object, kept across scene loads, that reports achievements to Google Play Game
 * Services through the Prime31 plugin. Awake claims the singleton slot, and Init then stores
 * target counts for five incremental achievements, tries silent sign-in when allowed, and
 * subscribes to word-match notifications and the debug view. A matched word LANGUINIS unlocks an
 * achievement, and other code calls Unlock, Increment or IncrementBy. The debug view can show
 * cheat buttons that push incremental achievements one step short of their targets.
 */
using UnityEngine;
using System.Collections.Generic;
using Prime31;

public class AchievementsHelper : MonoBehaviour 
{
	public const string LIBERATOR = "YOUR_ACHIEVEMENT_ID_LIBERATOR";
	public const string WORD_WIZARD = "YOUR_ACHIEVEMENT_ID_WORD_WIZARD";
	public const string CREATIVE_GENIUS = "YOUR_ACHIEVEMENT_ID_CREATIVE_GENIUS";
	public const string PEW_PEW = "YOUR_ACHIEVEMENT_ID_PEW_PEW";
	public const string SEVEN_LETTER = "YOUR_ACHIEVEMENT_ID_SEVEN_LETTER";
	public const string NINE_LETTER = "YOUR_ACHIEVEMENT_ID_NINE_LETTER";
	public const string TWELVE_LETTER = "YOUR_ACHIEVEMENT_ID_TWELVE_LETTER";
	public const string SUNNY_DAY = "YOUR_ACHIEVEMENT_ID_SUNNY_DAY";
	public const string SUPER_POWERS = "YOUR_ACHIEVEMENT_ID_SUPER_POWERS";
	public const string BOMBOLA = "YOUR_ACHIEVEMENT_ID_BOMBOLA";
	public const string EARLY_RETIREMENT = "YOUR_ACHIEVEMENT_ID_EARLY_RETIREMENT";
	public const string BLING = "YOUR_ACHIEVEMENT_ID_BLING";
	public const string SPELLED_LANGUINIS = "YOUR_ACHIEVEMENT_ID_SPELLED_LANGUINIS";

	private const int WORD_WIZARD_COUNT = 250;
	private const int CREATIVE_GENIUS_COUNT = 50;
    private const int SUPER_POWERS_COUNT = 50;
    private const int BOMBOLA_COUNT = 25;
	private const int BLING_COUNT = 25;

	private static AchievementsHelper _instance;
	/// <summary>
	/// Holds the count that completes each incremental achievement; only the five IDs set in Init
	/// have entries, so ShowCheatForIncremental throws KeyNotFoundException for any other ID.
	/// </summary>
	private Dictionary<string, int>	achievementToCount = new Dictionary<string, int>();
	private bool _areCheatsEnabled;

	public static AchievementsHelper Instance
	{
		get
		{
			// If Awake has not run yet, searches the loaded scene; when nothing is found, it logs
			// an error and returns null.
			if(_instance == null)
			{
				_instance = FindObjectOfType(typeof(AchievementsHelper)) as AchievementsHelper;
				if(_instance == null)
				{
					Debug.LogError("No gameObject with AchievementsHelper component exists. Make sure to create a gameObject with AchievementsHelper component");
				}
			}
			return _instance;
		}
	}

	void Awake()
	{
		// A later copy destroys its whole GameObject and returns before Init, so the listeners are
		// not registered twice.
		if( (_instance != null) && (_instance != this) )
		{
			Debug.LogWarning("AchievementsHelper instance already exists on another gameObject. Destroying this gameObject " + gameObject.name);
			Destroy (gameObject);
			return;
		}

		_instance = this;
		DontDestroyOnLoad(gameObject);

		Init ();
	}

	void Init()
	{
		achievementToCount[WORD_WIZARD] = WORD_WIZARD_COUNT;
		achievementToCount[CREATIVE_GENIUS] = CREATIVE_GENIUS_COUNT;
        achievementToCount[SUPER_POWERS] = SUPER_POWERS_COUNT;
        achievementToCount[BOMBOLA] = BOMBOLA_COUNT;
		achievementToCount[BLING] = BLING_COUNT;

		if( GooglePlayGameServicesHelper.ShouldConnectToGPG )
		{
			Prime31.PlayGameServices.attemptSilentAuthentication();
		}

		NotificationCenter.AddListener(OnPreWordMatched, NotificationType.PreWordMatched);
		DebugViewManager.OnDebugView += OnDebugView;
	}

	void OnDestroy()
	{
		if (App.isQuitting)
		{
			return;
		}

		NotificationCenter.RemoveListener(OnPreWordMatched, NotificationType.PreWordMatched);
		DebugViewManager.OnDebugView -= OnDebugView;
	}
	void OnPreWordMatched(Notification note)
	{
		string word = (string)note.data;
		// Upper-casing makes the match case-insensitive; note.data must be a non-null string, or
		// the cast or ToUpper throws.
		if(word.ToUpper() == "LANGUINIS")
		{
			Unlock(SPELLED_LANGUINIS);
		}
	}

	void OnDebugView()
	{
		if(GUILayout.Button("Toggle Achievements Cheats"))
		{
			_areCheatsEnabled = !_areCheatsEnabled;
		}

		if(_areCheatsEnabled)
		{
			ShowCheatForIncremental(WORD_WIZARD, "Word Wizard");
			ShowCheatForIncremental(CREATIVE_GENIUS, "Creative Genius");
			ShowCheatForIncremental(SUPER_POWERS, "Super Powers");
			ShowCheatForIncremental(BOMBOLA, "Bombola");
			ShowCheatForIncremental(BLING, "Bling");

			if(GUILayout.Button("View Achievements"))
			{
				Prime31.PlayGameServices.showAchievements();
			}

			GUILayout.Label("To Reset on android, remove\nand re-add tester from\nGP Develop Console and wait");
		}
	}

	void ShowCheatForIncremental(string achievementId, string achievementName)
	{
		// For Word Wizard, a target of 250 with a stored count of 0 gives 249, leaving the
		// achievement one step from unlocking.
		int difference = achievementToCount[achievementId] - AVPrefs.GetInt("AchievementCurrentCount" + achievementId, 0) - 1;

		if(GUILayout.Button("Sim " + achievementName + " by " + difference))
		{
			IncrementBy(achievementId, difference);
		}
	}

	#region Public Methods

	public void Unlock(string achievementId)
	{
		Prime31.PlayGameServices.unlockAchievement(achievementId, true);
	}

	public void Increment(string achievementId)
	{
		IncrementBy (achievementId, 1);
	}

	/// <summary>
	/// The count goes straight to the plugin without any local tracking or range check.
	/// </summary>
	public void IncrementBy(string achievementId, int count)
	{
		Prime31.PlayGameServices.incrementAchievement(achievementId, count);
	}

	#endregion
}
