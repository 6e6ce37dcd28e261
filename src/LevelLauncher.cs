using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Knows the level picked on the map (UI_SelectedMapNode) and builds its board on LaunchLevel: a
/// fresh puzzle controller from puzzlePrefab (it replaces the previous one), the grid of the
/// level's squares, the tile distribution, then GameStart. KillLevel despawns the board's tiles;
/// the old controller stays readable for the game-over summary until the next launch.
/// </summary>
public class LevelLauncher : MonoBehaviour
{
	private static LevelLauncher _instance;

	public TilePuzzleController puzzlePrefab;
	public Transform boardAnchor;
	// Named after the PlaceHolderType each stands for.
	public PlaceHolder[] placeHolderPrefabs;
	public Transform tilesEndOfGameExplosionLayer;
	public float tileWidth = 80f;
	public float spacing = 0f;
	// The level-start panel that flies the objectives to the HUD, then posts PlayerStartedPlaying.
	public ObjectivesReminder objectivesReminder;
	public ObjectiveHudItem[] objectiveHudItems;

	[HideInInspector]
	public int currentLeaderboardId;

	private LevelTemplate _currentLevel;
	private int _currentLevelIndex;
	private int _maskIndex;

	public static LevelLauncher Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = FindObjectOfType(typeof(LevelLauncher)) as LevelLauncher;
			}
			return _instance;
		}
	}

	public LevelTemplate CurrentLevel
	{
		get { return _currentLevel; }
	}

	public int CurrentLevelIndex
	{
		get { return _currentLevelIndex; }
	}

	// The island's character, as MapViewManager numbers masks.
	public int MaskIndex
	{
		get { return _maskIndex; }
	}

	void Awake()
	{
		_instance = this;
		NotificationCenter.AddListener(OnSelectedMapNode, NotificationType.UI_SelectedMapNode);
		NotificationCenter.AddListener(OnLaunchLevel, NotificationType.LaunchLevel);
		NotificationCenter.AddListener(OnKillLevel, NotificationType.KillLevel);
	}

	void OnDestroy()
	{
		if (App.isQuitting)
		{
			return;
		}
		NotificationCenter.RemoveListener(OnSelectedMapNode, NotificationType.UI_SelectedMapNode);
		NotificationCenter.RemoveListener(OnLaunchLevel, NotificationType.LaunchLevel);
		NotificationCenter.RemoveListener(OnKillLevel, NotificationType.KillLevel);
	}

	public bool IsCharacterLockedForCurrentIsland()
	{
		return StatsManager.NumOfUnlockedCharacters <= MapViewManager.GetIslandIndexForLevel(_currentLevelIndex);
	}

	public void LaunchLevelForEndless(int leaderboardId)
	{
		SelectLevel(leaderboardId);
		Launch();
	}

	private void OnSelectedMapNode(Notification note)
	{
		int mapNodeIndex = (int)note.data;
		if (MapViewManager.IsMapNodeALevel(mapNodeIndex))
		{
			SelectLevel(mapNodeIndex);
		}
	}

	/// <summary>
	/// The level is loaded as soon as it is picked, so level info can show its objectives.
	/// </summary>
	private void SelectLevel(int mapNodeIndex)
	{
		currentLeaderboardId = mapNodeIndex;
		_currentLevelIndex = MapViewManager.GetLevelNumberForMapNodeIndex(mapNodeIndex) - 1;
		_maskIndex = MapViewManager.GetMaskIndexForLevel(_currentLevelIndex);
		_currentLevel = LevelsManager.GetLevel(_currentLevelIndex);
	}

	private void OnLaunchLevel(Notification note)
	{
		Launch();
	}

	private void Launch()
	{
		Dictionary<string, PlaceHolder> prefabs = new Dictionary<string, PlaceHolder>();
		for (int i = 0; i < placeHolderPrefabs.Length; i++)
		{
			prefabs[placeHolderPrefabs[i].name] = placeHolderPrefabs[i];
		}

		TilePuzzleController controller = Instantiate(puzzlePrefab);
		Transform controllerTransform = controller.transform;
		controllerTransform.parent = boardAnchor;
		controllerTransform.localPosition = Vector3.zero;
		controllerTransform.localScale = Vector3.one;

		controller.puzzleGrid = PuzzleGrid.CreatePuzzleGrid(tileWidth, spacing, _currentLevel, prefabs, controllerTransform);
		controller.CurrentLevel = _currentLevel;
		controller.SetTileDistribution(_currentLevel.tileDistribution);
		controller.Initialize(tilesEndOfGameExplosionLayer);
		NotificationCenter.Post(NotificationType.GameStart);
		objectivesReminder.Show(_currentLevel.objectives, objectiveHudItems);
	}

	private void OnKillLevel(Notification note)
	{
		NotificationCenter.Post(NotificationType.DespawnTiles);
	}
}
