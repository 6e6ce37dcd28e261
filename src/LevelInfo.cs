using UnityEngine;

/// <summary>
/// The level info screen, shown for the node posted with UI_SelectedMapNode: level number, the
/// stars already earned, the objectives and the game-start power-ups. Play starts the level, or
/// asks for lives when none are left, or launches the duel when the level was picked for one.
/// </summary>
public class LevelInfo : MonoBehaviour
{
	public UILabel levelNumberLabel;
	public GameObject[] stars;
	public Transform objectivesTransform;
	public ObjectiveSummaryItem[] objectives;

	private static LevelInfo _instance;

	private ScreenBase _screen;
	private bool _isForMultiplayerGame;

	public static LevelInfo Instance
	{
		get { return _instance; }
	}

	/// <summary>
	/// Set by SelectingLevelForMultiplayer, which comes just before the node is posted, and
	/// cleared when the screen closes.
	/// </summary>
	public bool IsForMultiplayerGame
	{
		get { return _isForMultiplayerGame; }
	}

	void Awake()
	{
		_instance = this;
		_screen = GetComponent<ScreenBase>();
	}

	/// <summary>
	/// Listeners are added in Start, after every Awake, so the level launcher has taken the
	/// selected node by the time this screen reads the current level. They stay registered while
	/// the screen is hidden.
	/// </summary>
	void Start()
	{
		NotificationCenter.AddListener(OnSelectingLevelForMultiplayer, NotificationType.SelectingLevelForMultiplayer);
		NotificationCenter.AddListener(OnSelectedMapNode, NotificationType.UI_SelectedMapNode);
		gameObject.SetActive(false);
	}

	void OnDestroy()
	{
		if (App.isQuitting)
		{
			return;
		}

		NotificationCenter.RemoveListener(OnSelectingLevelForMultiplayer, NotificationType.SelectingLevelForMultiplayer);
		NotificationCenter.RemoveListener(OnSelectedMapNode, NotificationType.UI_SelectedMapNode);
	}

	private void OnSelectingLevelForMultiplayer(Notification note)
	{
		_isForMultiplayerGame = true;
	}

	private void OnSelectedMapNode(Notification note)
	{
		int mapNodeIndex = (int)note.data;
		if (!MapViewManager.IsMapNodeALevel(mapNodeIndex))
		{
			return;
		}

		int levelIndex = MapViewManager.GetLevelNumberForMapNodeIndex(mapNodeIndex) - 1;
		levelNumberLabel.text = string.Format(Localization.Get("levelInfo.levelNumber"), levelIndex + 1);

		int earnedStars = StatsManager.GetCachedStarsForLevel(levelIndex);
		for (int i = 0; i < stars.Length; i++)
		{
			stars[i].SetActive(i < earnedStars);
		}

		// Each opening starts with no game-start power-up picked.
		GenericInventoryManager<TypocalyptoInventoryItem>.Instance.ResetEquipped();
		_screen.Show();

		// Same layout as the game-over summary: three rows 115 units apart, half a row lower per
		// missing one.
		LevelObjective[] levelObjectives = LevelLauncher.Instance.CurrentLevel.objectives;
		objectivesTransform.localPosition = new Vector3(0, -(3 - levelObjectives.Length) * 115f / 2f);
		for (byte i = 0; i < objectives.Length; i++)
		{
			bool hasObjective = i < levelObjectives.Length;
			objectives[i].gameObject.SetActive(hasObjective);
			if (hasObjective)
			{
				objectives[i].SetObjective(levelObjectives[i], i);
			}
		}
	}

	public void OnPlayClickedMsg()
	{
		if (_isForMultiplayerGame)
		{
			NotificationCenter.Post(NotificationType.LaunchMultiplayerLevel);
		}
		else if (LiveManager.Instance.Lives > 0)
		{
			NotificationCenter.Post(NotificationType.PlayLevelButtonClicked);
		}
		else
		{
			NotificationCenter.Post(NotificationType.ShowNoMoreLivesDialog);
		}
	}

	void HideMsg()
	{
		_isForMultiplayerGame = false;
	}
}
