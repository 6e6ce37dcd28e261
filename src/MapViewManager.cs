/*
 * Keeps one persistent map controller that tracks the player's next and last unlocked map nodes,
 * converts between level, island, map node and leaderboard indices, and loads or unloads the
 * additive scene for the current map number. Game events arrive through NotificationCenter
 * listeners registered in Init. A win updates the cached map-state JSON and may advance the map,
 * and MapLoaded hands over the scene's CurrentMapViewManager, which is parented under the PinchPan
 * pivot. Zoom, query and reveal calls are forwarded to that view when one is loaded. Scores are
 * reconciled between the JSON cached in AVPrefs and server data, with local improvements pushed
 * through FacebookHelper.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;
using JsonFx.Json;

// Orchestrates lower level map dependencies - basically manages PinchPan, LoadingScreen etc components. CurrentMapViewManager takes much of
// its responsibility
public class MapViewManager : MonoBehaviour
{
    #region Inspector members.
    
    /// <summary>
    /// Level count on map 1, so the last level index there is 209 (see IsLastLevelOfCurrentMap).
    /// NextLevelNodeIndexToPlayOnCurrentMap clamps map 1 node indices to this value.
    /// </summary>
    public const int LAST_LEVEL_MAP1 = 210;
    /// <summary>
    /// Cumulative level count through map 2, so map 2's last level index is 374. Map 2 node indices
    /// become local by subtracting LAST_LEVEL_MAP1 + 1, which is 211.
    /// </summary>
    public const int LAST_LEVEL_MAP2 = 375;

    /// <summary>
    /// Subtracted together with 26 when turning a global island index into a map 3 island index.
    /// </summary>
    public const int NUM_OF_CHARACTERS_ON_MAP2 = 11;

    /// <summary>
    /// The first 18 islands hold 5 levels each, which is why the level-to-island maths switches
    /// formula at level index 90 (18 × 5).
    /// </summary>
    public const int ISLANDS_WITH_5_LEVELS = 18;

    /// <summary>
    /// This map node is a gate rather than a level, so node indices above it are offset by one
    /// relative to level indices.
    /// </summary>
    public const int GATE_NODE_INDEX = 40;

    private static MapViewManager _instance;

    public GameObject syncProgressIndicator;
    public GameObject syncErrorIndicator;

    public PinchPan pinchPan;
    public ScreenBase closeButton;

    /// <summary>
    /// Both node indices are held in SecureIntValue wrappers that are created in Init, so the
    /// properties below can only be used after Awake has run.
    /// </summary>
    private SecureIntValue _lastUnlockedNodeIndex;
    private SecureIntValue _nextLevelNodeIndexToPlay;

    /// <summary>
    /// Set when a single-player level is won, and cleared by CancelMoveToNextLevel or
    /// ResetForNewPlayer.
    /// </summary>
    [System.NonSerialized]
    [HideInInspector]
    public bool shouldMoveToNextLevel;

    /// <summary>
    /// Set in LoadCurrentMap when the multiplayer state is JoiningRoom, and cleared on every
    /// GameStart notification.
    /// </summary>
    [System.NonSerialized]
    [HideInInspector]
    public bool autoShowLevelInfoScreenForMultiplayer;

    private FadeWidgetsController _currentLevelGlow;
	        
    #endregion Inspector members.
	
	#region Non-Inspector members.
	
    /// <summary>
    /// int.MinValue marks that no level has been won yet; ResetForNewPlayer restores it.
    /// </summary>
    [System.NonSerialized]
    [HideInInspector]
	public int lastWonLevel = int.MinValue;

	/// <summary>
	/// Star rating of the last single-player win, taken from the score in OnGameWon. It is 3 until
	/// the first win.
	/// </summary>
	private int _starsWon = 3;
	
    [System.NonSerialized]
	[HideInInspector]
	public bool shouldAutoShowLevelInfoScreen;

	/// <summary>
	/// Set together with shouldAutoShowLevelInfoScreen, but only when the next node is the final
	/// node (see OnNextLevelButtonClicked).
	/// </summary>
	[System.NonSerialized]
	[HideInInspector]
	public bool showAutoShowWorkInProgress;

    // multiplayer members
    //-----------------------------
	[System.NonSerialized]
    [HideInInspector]
	public Dictionary<string, int> friendToLevelNumber = new Dictionary<string, int>();
    //-----------------------------
	
    private int _syncInProgress;

    // Reference to current map view manager
    private CurrentMapViewManager _currentMapView;

    /// <summary>
    /// Global index of the last island revealed by RevealAnyNewIslands.
    /// </summary>
    private int _lastRevealedIslandIndex;

    #endregion Non-Inspector members.
	
	#region Public Methods
	
	/// <summary>
	/// Returns the registered instance, or searches the loaded scenes when none is set. If that
	/// search fails it logs an error and returns null, so callers get null rather than an
	/// exception.
	/// </summary>
	public static MapViewManager Instance
	{
	    get
	    {
	        if (_instance == null)
	        {
	            _instance = FindObjectOfType(typeof(MapViewManager)) as MapViewManager;
	            if (_instance == null)
	            {
	                Debug.LogError ("No gameObject with MapViewManager component exists. Make sure to create a gameObject with MapViewManager component");
	            }
	        }
	        return _instance;
	    }
	}
	
	/// <summary>
	/// A second MapViewManager destroys its whole GameObject and returns before Init, so listeners
	/// are registered only by the surviving instance, which is kept across scene loads.
	/// </summary>
	void Awake()
	{
	    // If there is an instance, and it's not me, delete myself.
	    if (_instance != null && _instance != this) 
	    {
	        Debug.LogWarning ("MapViewManager instance already exists on another gameObject. Destroying this gameObject " + gameObject.name);
	        Destroy(this.gameObject);
	        return;
	    }
	    
	    _instance = this;
	    DontDestroyOnLoad (this.gameObject);

	    Init ();
	}
		
    public int LastUnlockedNodeIndex
    {
        get
        {
            return _lastUnlockedNodeIndex.Value;
        }
        set 
        {
            _lastUnlockedNodeIndex.Value = value;
        }
    }

	public int NextLevelNodeIndexToPlay
    {
	    get
	    {
	        return _nextLevelNodeIndexToPlay.Value;
	    }
	    set 
	    {
	        _nextLevelNodeIndexToPlay.Value = value;
	    }
    }

    /// <summary>
    /// Uses NextLevelNodeIndexToPlay and CurrentMapNumber to calculate node index.
    /// Mostly this is required because NextLevelNodeIndexToPlay is actually based on mask index for map 3.
    /// </summary>
    public int NextLevelNodeIndexToPlayOnCurrentMap
    {
        // Converts the global next node into an index local to the current map. Map 1 clamps to
        // 210. Map 2 clamps to 375 and then subtracts 211, so 300 becomes 89 and anything below
        // 211 becomes 0. Map 3 subtracts 376 with no upper clamp. Any other map number logs an
        // error and pauses the editor via Debug.Break, then returns the unconverted value.
        get
        {
            int nextLevelNodeIndexToPlayOnCurrentMap = NextLevelNodeIndexToPlay;
            if (CurrentMapNumber == 1) 
            {
                nextLevelNodeIndexToPlayOnCurrentMap = Mathf.Min(LAST_LEVEL_MAP1, nextLevelNodeIndexToPlayOnCurrentMap);
            }
            else if (CurrentMapNumber == 2) 
            {
                nextLevelNodeIndexToPlayOnCurrentMap = Mathf.Min(LAST_LEVEL_MAP2, nextLevelNodeIndexToPlayOnCurrentMap);
                nextLevelNodeIndexToPlayOnCurrentMap -= (LAST_LEVEL_MAP1 + 1);
                if (nextLevelNodeIndexToPlayOnCurrentMap < 0)
                {
                    nextLevelNodeIndexToPlayOnCurrentMap = 0;
                }
            }
            else if (CurrentMapNumber == 3)
            {
                nextLevelNodeIndexToPlayOnCurrentMap -= (LAST_LEVEL_MAP2 + 1);
                if (nextLevelNodeIndexToPlayOnCurrentMap < 0)
                {
                    nextLevelNodeIndexToPlayOnCurrentMap = 0;
                }
            }
            else
            {
                Debug.LogError("Not handling CurrentMapNumber " + CurrentMapNumber);
                Debug.Break();
            }
            return nextLevelNodeIndexToPlayOnCurrentMap;
        }
    }
	
	public int StarsWon {
		get { return _starsWon; }
	}

    public int SyncInProgress {
        get { return _syncInProgress; }
    }

    /// <summary>
    /// Returns number of levels in an island. Other than island 0-17 which have 5 levels, each
    /// island has 15 levels
    /// </summary>
    /// <param name="islandIndex"></param>
    /// <returns></returns>
    public static int GetNumberOfLevelsOnIsland(int islandIndex)
    {
        if (islandIndex < ISLANDS_WITH_5_LEVELS)
        {
            return 5;
        }
        return 15;
    }

    /// <summary>
    /// If levelIndex is less than 90, we are in a segment in which islands have 5 levels each. Otherwise each island has 15 levels.
    /// </summary>
    /// <returns></returns>
    public static int GetMaskIndexForLevel(int levelIndex)
    {
        // Levels 0–89 fill islands 0–17 in blocks of 5, and later levels follow in blocks of 15.
        // Example: level 47 → 9; level 120 → 18 + 30 / 15 = 20.
        if (levelIndex < 90)
        {
            return levelIndex / 5;
        }
        return ISLANDS_WITH_5_LEVELS + (levelIndex - 90) / 15;
    }

    public static int GetMaskIndexForLevelInCurrentTribe(int levelIndex)
    {
        // Wraps the global mask index into 26 slots, e.g. level 400 → mask 38 → 12.
        return GetMaskIndexForLevel(levelIndex) % 26;
    }

    /// <summary>
    /// If levelIndex is less than 90, we are in a segment in which islands have 5 levels each. Otherwise each island has 15 levels.
    /// </summary>
    /// <returns></returns>
    public static int GetIslandIndexForLevel(int levelIndex)
    {
        return GetMaskIndexForLevel(levelIndex);
    }

    /// <summary>
    /// Returns the island index relative to the current map, so the value of island index starts at 0 for each map
    /// </summary>
    /// <returns></returns>
    public static int GetIslandIndexForLevelInCurrentMap(int levelIndex)
    {
        // Map 2 islands start at global index 26, and map 3 islands start a further 11 on. Any
        // other map number logs an error, breaks and returns 0.
        int mapIslandIndex = GetIslandIndexForLevel(levelIndex);
        switch (CurrentMapNumber)
        {
            case 1:
                return mapIslandIndex;
            case 2:
                return mapIslandIndex - 26;
            case 3:
                return mapIslandIndex - 26 - NUM_OF_CHARACTERS_ON_MAP2;
        }
        Debug.LogError("Not handling CurrentMapNumber " + CurrentMapNumber);
        Debug.Break();
        return 0;
    }

    /// <summary>
    /// Returns level number of first level on the given island
    /// </summary>
    /// <param name="islandIndex"></param>
    /// <returns></returns>
    public static int GetStartLevelIndexOfIsland(int islandIndex)
    {
        // Inverse of GetMaskIndexForLevel for an island's first level: island 3 → 15, island 20 →
        // 90 + 2 × 15 = 120.
        if (islandIndex < ISLANDS_WITH_5_LEVELS)
        {
            return islandIndex * 5;
        }
        return 90 + (islandIndex - ISLANDS_WITH_5_LEVELS) * 15;
    }

    public static bool IsLevelAtTheEndOfIsland(int levelIndex)
    {
        // Example: levels 4 and 89 end 5-level islands, and level 104 (14 past 90) ends the first
        // 15-level island.
        if (levelIndex < 90)
        {
            return (levelIndex + 1) % 5 == 0;
        }
        levelIndex -= 90;
        return (levelIndex + 1) % 15 == 0;
    }

    #endregion Public Methods
    
    #region Private and protected methods.

    void Init ()
    {
        // The wrappers are created before the listeners are added, because handlers and properties
        // read them.
        _nextLevelNodeIndexToPlay = new SecureIntValue("GIJN$33169", 17, 7, 0);
        _lastUnlockedNodeIndex = new SecureIntValue("GreghdgfwE231#", 3, 7, 0);

        // These listeners stay registered for the life of this object and are removed in
        // OnDestroy.
        NotificationCenter.AddListener(OnGameStart, NotificationType.GameStart);
        NotificationCenter.AddListener(OnGameWon, NotificationType.GameWon);
        NotificationCenter.AddListener(OnSelectedMapNode, NotificationType.UI_SelectedMapNode);
        NotificationCenter.AddListener(OnMapLoaded, NotificationType.MapLoaded);
    }
	
	void OnDestroy ()
	{
		// If we are just exiting the app, there's no point in removing listeners.
		if (App.isQuitting == true)
		{
			return;
		}
		
		NotificationCenter.RemoveListener (OnGameStart, NotificationType.GameStart);
		NotificationCenter.RemoveListener (OnGameWon, NotificationType.GameWon);        
        NotificationCenter.RemoveListener(OnSelectedMapNode, NotificationType.UI_SelectedMapNode);
        NotificationCenter.RemoveListener(OnMapLoaded, NotificationType.MapLoaded);
    }

    private void OnSelectedMapNode(Notification note)
    {
        // note.data must be a boxed int. The selected node is clamped only from above, to the last
        // valid node index.
        int levelIndex = (int)note.data;
        _nextLevelNodeIndexToPlay.Value = Mathf.Min(GameConstants.NUM_OF_NODES - 1, levelIndex);
    }

    void OnGameStart (Notification note)
	{
		autoShowLevelInfoScreenForMultiplayer = false;
	}

    /// <summary>
    /// Clears progress for a new account: both node indices, the win flags, the cached map JSON and
    /// every per-node offline score key. It saves before resetting the loaded map view, if there is
    /// one.
    /// </summary>
    public void ResetForNewPlayer()
    {
        LastUnlockedNodeIndex = 0;
        _nextLevelNodeIndexToPlay.Value = 0;

        shouldMoveToNextLevel = false;
        lastWonLevel = int.MinValue;

        AVPrefs.DeleteKey("CachedMapState");
        for (int i = 0; i < GameConstants.NUM_OF_NODES; i++)
        {
            AVPrefs.DeleteKey("OfflineScore_" + i);
        }
        AVPrefs.Save();

        if (_currentMapView != null)
        {
            _currentMapView.ResetForNewPlayer();
        }
    }

	void OnGameWon (Notification note)
	{
        if (MultiplayerManager.Instance.IsPlayingAMultiplayerGame)
        {            
            // Do not proceed ahead till the other opponent has also completed the level successfully. 
            return;
        }

		int currentLevelIndex = LevelLauncher.Instance.CurrentLevelIndex;
		lastWonLevel = currentLevelIndex;
        // The star rating comes from the current level's GetStarTypeFromScore for the score just
        // recorded, cast to int.
        _starsWon = (int)TilePuzzleController.Instance.CurrentLevel.GetStarTypeFromScore(StatsManager.GetScore());		
		shouldMoveToNextLevel = true;

        // The cache is updated before any map switch, so the win is stored under the current
        // leaderboard id.
        UpdateCachedMapStateWithJustWonLevel();
		// Winning the last level of map 1 or 2 unloads the map and advances CurrentMapNumber; the
		// next map is not loaded here. Otherwise, winning level index 39, the level just before
		// the gate node, unlocks the gate at once.
		if (IsLastLevelOfCurrentMap(currentLevelIndex))
        {   
            UnloadCurrentMap(true);
            CurrentMapNumber++;
        }
        else if (currentLevelIndex == 39)
        {
            ForceGateUnlock();
        }
	}

    public void ForceGateUnlock()
    {
        // Treats the gate as a played node. Its leaderboard id is set, a gate-unlocking score is
        // recorded and submitted, and the cache is updated under that id before both node indices
        // move to the gate.
        LevelLauncher.Instance.currentLeaderboardId = GATE_NODE_INDEX;                                                
        StatsManager.SetScoreForUnlockingOfGate();
        FacebookHelper.Instance.SubmitScore(LevelLauncher.Instance.currentLeaderboardId, 3, null);

        UpdateCachedMapStateWithJustWonLevel();

        MapViewManager.Instance.LastUnlockedNodeIndex = GATE_NODE_INDEX;
        NextLevelNodeIndexToPlay = GATE_NODE_INDEX;
    }
	
	public void StartSyncIndicator()
	{
        // Calls nest: each Start increments the counter, shows the progress indicator and hides
        // any error.
        _syncInProgress++;
        syncProgressIndicator.SetActive(true);
        syncErrorIndicator.SetActive(false);    
    }
	
	public void StopSyncIndicator()
	{
        // The indicator hides only when every Start has been matched. Extra Stops clamp the
        // counter at 0 instead of letting it go negative.
        _syncInProgress--;
        if (_syncInProgress <= 0)
        {
            _syncInProgress = 0;
            syncProgressIndicator.SetActive(false);
        }
    }

    public void ShowSyncErrorIndicator(bool isEnabled = true)
    {
        syncErrorIndicator.SetActive(isEnabled);
    }

    void UpdateCachedMapStateWithJustWonLevel()
    {
        // A missing or invalid cache falls back to the default state, which still yields an empty
        // myScores list.
        string jsonMapState = GetCachedJsonMapState();
        MapStatusData cachedMapData = JsonReader.Deserialize<MapStatusData>(jsonMapState);
        int score = StatsManager.GetScore();
        int leaderboardId = LevelLauncher.Instance.currentLeaderboardId;
        // The cache is written only when SetBestScoreForLeaderBoard returns true. The score
        // replaces the entry at leaderboardId, or is appended when the id is past the end (e.g.
        // with 5 entries, id 5 lands at index 5).
        if (StatsManager.SetBestScoreForLeaderBoard(leaderboardId, score))
        {
            StatsManager.ResetCachedStarsForLevel(LevelLauncher.Instance.CurrentLevelIndex);
            if (leaderboardId < cachedMapData.myScores.Count)
            {
                cachedMapData.myScores[leaderboardId] = score;
            }
            else
            {
                cachedMapData.myScores.Add(score);
            }
            string newCachedJsonMapState = JsonWriter.Serialize(cachedMapData);
            AVPrefs.SetString("CachedMapState", newCachedJsonMapState);
            AVPrefs.Save();
        }
        else
        {
            // Old cached score is higher than new score. No need to update our local cache
        }
    }

    static string GetDefaultMapState()
    {
        return "{ \"myScores\":[ ], \"friends\":[ ] }";
    }

    public static string GetCachedJsonMapState()
    {
        string cachedJsonMapState = AVPrefs.GetString("CachedMapState", string.Empty);
        string jsonMapState;
        // Anything that does not start with '{' once trimmed is treated as absent and replaced by
        // the default state.
        if (string.IsNullOrEmpty(cachedJsonMapState) || !cachedJsonMapState.Trim().StartsWith("{"))
        {
            jsonMapState = GetDefaultMapState();
        }
        else
        {
            jsonMapState = cachedJsonMapState;
        }
        return jsonMapState;
    }

    public void CancelMoveToNextLevel ()
	{
	    shouldMoveToNextLevel = false;
	}

    public void OnNextLevelButtonClicked()
    {
        // Reaching the final node also sets the work-in-progress flag, in addition to the level
        // info screen flag.
        if (_nextLevelNodeIndexToPlay.Value == GameConstants.NUM_OF_NODES - 1)
        {
            showAutoShowWorkInProgress = true;
        }
        shouldAutoShowLevelInfoScreen = true;
    }

    string CurrentMapSceneName
    {
        get
        {
            // Map 2 gives "Map2Scene". Because the name follows CurrentMapNumber, a map must be
            // unloaded before that number changes.
            return string.Format("Map{0}Scene", CurrentMapNumber);
        }
    }

    public void OnGoNextMapButtonMsg()
    {
        // Unload comes first because it finds the scene by the current map number.
        UnloadCurrentMap(true);
        CurrentMapNumber++;
        LoadCurrentMap();
    }

    public void OnGoPreviousMapButtonMsg()
    {
        UnloadCurrentMap(true);
        CurrentMapNumber--;
        LoadCurrentMap();
    }

    public void LoadCurrentMap()
    {
		// Records whether a joining multiplayer room should auto-open the level info screen. The
		// scene is loaded additively only when no map view exists; otherwise the kept view is
		// simply shown again.
		autoShowLevelInfoScreenForMultiplayer = MultiplayerManager.Instance.CurrentState == MultiplayerManager.MultiplayerGameState.JoiningRoom;		
        if (_currentMapView == null)
        {
            SceneManager.LoadScene(CurrentMapSceneName, LoadSceneMode.Additive);
        }
        else
        {
            pinchPan.gameObject.SetActive(true);
        }
    }

    void OnMapLoaded(Notification note)
    {
        // The scene's CurrentMapViewManager arrives as note.data. It is reparented under the
        // pinch-pan pivot, which also becomes its scaling pivot, and reset to unit scale at the
        // origin. It is then wired to the shared close button and to the PinchPan in both
        // directions.
        pinchPan.gameObject.SetActive(true);
        _currentMapView = (CurrentMapViewManager) note.data;

        _currentMapView.transform.parent = _currentMapView.scalingPivot = pinchPan.pivot;
        _currentMapView.transform.localScale = Vector3.one;
        _currentMapView.transform.localPosition = Vector3.zero;

        _currentMapView.closeButton = closeButton;

        pinchPan.world = _currentMapView.transform;
        _currentMapView.pinchPan = pinchPan;
    }

	public void UnloadCurrentMap(bool fromMemory)
	{		
        if (fromMemory)
        {
            // A full unload clears the view reference so LoadCurrentMap reloads the scene. It then
            // unloads the scene, destroys the map object held in pinchPan.world, and forces
            // garbage collection and asset unloading. A partial unload only hides the pinch-pan.
            _currentMapView = null;
            SceneManager.UnloadScene(CurrentMapSceneName);
            pinchPan.gameObject.SetActive(false);
            Destroy(pinchPan.world.gameObject);
            pinchPan.world = null;
            System.GC.Collect();
            Resources.UnloadUnusedAssets();
        }
        else
        {
            pinchPan.gameObject.SetActive(false);
        }
    }
    
    /// <summary>
    /// Returns the 1-based level stored by InitialiseMapFacebookIdToServerId, or -1 when the friend
    /// is unknown.
    /// </summary>
    public int GetLevelNumberForFriendId (string fbId)
    {
        if (friendToLevelNumber.ContainsKey (fbId))
        {
            return friendToLevelNumber[fbId];
        }
        return -1;
    }

	public static bool IsMapNodeALevel(int mapNodeIndex)
	{
		return mapNodeIndex != GATE_NODE_INDEX;
	}

	/// <summary>
	/// Nodes below the gate map to level number node + 1 (node 39 → level 40), and the gate gives
	/// -1. Nodes past the gate keep their index (node 41 → level 41), because the gate takes up one
	/// node.
	/// </summary>
	public static int GetLevelNumberForMapNodeIndex(int mapNodeIndex)
	{
		if (mapNodeIndex == GATE_NODE_INDEX)
		{
			return -1;
		}
		else if (mapNodeIndex < GATE_NODE_INDEX)
		{
			return mapNodeIndex + 1;
		}
		else
		{
			return mapNodeIndex;
		}
	}

	/// <summary>
	/// Skips the gate's id: level index 39 → id 39, level index 40 → id 41.
	/// </summary>
	public static int GetLeaderBoardIdForLevelIndex(int levelIndex)
	{
		if (levelIndex < GATE_NODE_INDEX)
		{
			return levelIndex;
		}
		else
		{
			return levelIndex + 1;
		}
	}

    public void QueryServer()
    {
        // A loaded map view runs its own query. Otherwise, with connectivity, the server status is
        // fetched and applied in the callback; offline, the cached JSON fills in the friends and
        // the unlocked node.
        if (_currentMapView != null)
        {
            _currentMapView.QueryServer();
        }
        else if (ConnectivityPollManager.HasInternet)
        {
            GameDatabaseManager.Instance.LoadMapStatus(
                delegate(string jsonData) 
                {
                    InitialiseMapFacebookIdToServerId(jsonData);
                    CheckIfServerIsStaleOrIfScoresChanged(jsonData);
                }
            );
        }
        else
        {
            InitialiseMapFacebookIdToServerId(GetCachedJsonMapState());
        }
    }

    public bool CheckIfServerIsStaleOrIfScoresChanged(string jsonData)
    {
        MapStatusData serverMapData = JsonReader.Deserialize<MapStatusData>(jsonData);
        int numServerScores = serverMapData.myScores.Count;
        MapStatusData cachedMapData = JsonReader.Deserialize<MapStatusData>(GetCachedJsonMapState());
        int numLocalScores = cachedMapData.myScores.Count;
        // When the server holds fewer scores than the cache, the map view is refreshed from the
        // cache. Every local best score up to the cached count is then queued as an offline score
        // and pushed, and false is returned.
        if (numServerScores < numLocalScores)
        {
            if (_currentMapView != null)
            {
                _currentMapView.OnMapResponse(GetCachedJsonMapState(), true);
            }
            for (int leaderboardId = 0; leaderboardId < numLocalScores; leaderboardId++)
            {
                int score = StatsManager.GetBestScoreForLeaderBoard(leaderboardId);
                FacebookHelper.Instance.SaveOfflineScore(leaderboardId, score, string.Empty);
            }
            FacebookHelper.Instance.PushOfflineScoresToServer(delegate() { });
            return false;
        }
        else
        {
            int numImproved = 0;
            // The server has at least as many entries here, so indexing its list by local ids
            // stays in range. Each local score that beats the server is copied into the server
            // data and queued. Each server score that beats the local one recalculates that
            // level's cached stars from the server score.
            for (int leaderboardId = 0; leaderboardId < numLocalScores; leaderboardId++) 
            {
                int cachedBestScore = StatsManager.GetBestScoreForLeaderBoard(leaderboardId);
                if (cachedBestScore > serverMapData.myScores[leaderboardId])
                {
                    // Local score is better than server score
                    serverMapData.myScores[leaderboardId] = cachedBestScore;
                    numImproved++;
                    FacebookHelper.Instance.SaveOfflineScore(leaderboardId, cachedBestScore, string.Empty);
                }
                else if (cachedBestScore < serverMapData.myScores[leaderboardId])
                {
                    // Server score is better than local score. Update the stars shown on the node for cached best score
                    int levelIndex = GetLevelNumberForMapNodeIndex(leaderboardId) - 1;
                    // The gate node yields level number -1 and so index -2, which is skipped.
                    if (levelIndex >= 0)
                    {
                        StatsManager.ResetCachedStarsForLevel(levelIndex);
                        StatsManager.CalculateCachedStarsForLevelWithScore(levelIndex, serverMapData.myScores[leaderboardId]);
                    }
                }
            }
            // If any score improved, the queued scores are pushed and the cache is left as it is.
            // If none improved, the server JSON replaces the cache.
            if (numImproved > 0)
            {
                FacebookHelper.Instance.PushOfflineScoresToServer(delegate() { });
            }
            else
            {
                AVPrefs.SetString("CachedMapState", jsonData);
                AVPrefs.Save();
            }
        }
        // true means the server was not behind the cache in entry count.
        return true;
    }

    void InitialiseMapFacebookIdToServerId(string json)
    {
        MapStatusData mapData = JsonReader.Deserialize<MapStatusData>(json);
        // Friends without a facebookId are skipped. Each other friend records a 1-based level and
        // registers its server id with FacebookHelper.
        for (int i = 0; i < mapData.friends.Count; i++)
        {
            FriendMapPosition friendMapPosition = mapData.friends[i];
            if (friendMapPosition.facebookId == null)
            {
                continue;
            }
            friendToLevelNumber[friendMapPosition.facebookId] = friendMapPosition.level + 1;
            FacebookHelper.Instance.MapFacebookIdToServerId(friendMapPosition.facebookId, friendMapPosition.id);
        }
        // The unlocked node is the count of scored nodes, e.g. 12 scores → node 12, the first
        // unscored one.
        LastUnlockedNodeIndex = mapData.myScores.Count;
    }

    public void RevealAnyNewIslands()
    {
        // The update flag is consumed even when no map view is loaded. New islands are counted in
        // blocks of 15 levels (the size of island 26), so 45 extra levels → 3 islands, revealed up
        // to NUM_OF_ISLANDS + 2.
        if (LevelsManager.Instance.isUpdatedWithNewLevels)
        {
            LevelsManager.Instance.isUpdatedWithNewLevels = false;
            int numOfLevelsOnIsland = GetNumberOfLevelsOnIsland(26);
            int numOfNewIslands = (LevelsManager.Instance.UpdatedNumOfLevels - GameConstants.NUM_OF_LEVELS) / numOfLevelsOnIsland;
            if (_currentMapView != null)
            {
                _lastRevealedIslandIndex = GameConstants.NUM_OF_ISLANDS + numOfNewIslands - 1;
                _currentMapView.RevealTillIsland(_lastRevealedIslandIndex);
            }
        }
    }

    public int CurrentVisibleIslandIndex
    {
        get
        {
            if (_currentMapView != null)
            {
                return _currentMapView.CurrentVisibleIslandIndex;
            }
            return 0;
        }
    }

    public void OnZoomOutButtonClicked()
    {
        if (_currentMapView != null)
        {
            _currentMapView.OnZoomOutButtonClicked();
        }
    }

    public void OnZoomInButtonClicked()
    {
        if (_currentMapView != null)
        {
            _currentMapView.OnZoomInButtonClicked();
        }
    }

    /// <summary>
    /// Persisted in AVPrefs with a default of 1. Each write saves immediately, so the map number
    /// survives restarts.
    /// </summary>
    public static int CurrentMapNumber
    {
        get
        {
            return AVPrefs.GetInt("CurrentMapNumber", 1);
        }
        set
        {
            AVPrefs.SetInt("CurrentMapNumber", value);
            AVPrefs.Save();
        }
    }

    public static int CurrentTribeAccordingToCurrentMap
    {
        get
        {
            // Map 1 is tribe 1; any other map number is tribe 2.
            if (CurrentMapNumber == 1)
            {
                return 1;
            }
            return 2;
        }
    }
    
    static bool IsLastLevelOfCurrentMap (int levelIndex)
	{
		// Map 1 ends at level index 209 and map 2 at 374; map 3 has no last level here.
		if(CurrentMapNumber == 1 && levelIndex == LAST_LEVEL_MAP1 - 1)
        {
            return true;
        }
        if(CurrentMapNumber == 2 && levelIndex == LAST_LEVEL_MAP2 - 1)
        {
            return true;
        }
        return false;
	}

    public IEnumerator Avatars
    {
        get
        {
            // Reads _currentMapView directly, so it is only usable while a map view is loaded.
            return _currentMapView.Avatars;
        }
    }

    #endregion Private and protected methods.
}
