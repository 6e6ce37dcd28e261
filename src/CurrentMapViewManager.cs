/*
 * Runs the world map that is currently loaded. Awake collects and sorts the map nodes first,
 * because the player avatar is then placed at the first node, and both steps rely on the shared
 * MapViewManager indices. Map state arrives as JSON, from the cache in Start and from the server
 * through QueryServer. OnMapResponse merges best scores, unlocks nodes, moves the glow and avatars
 * and sets the sync indicator. MoveToNextLevel advances the indices after a win and animates the
 * avatar, sometimes across the ocean. LateUpdate tracks zoom from the pivot scale and hides
 * off-screen nodes, and RevealTillIsland reveals new islands and then replays the cached state.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/*
 * The CurrentMapViewManager handles the world map that is currently loaded:
 * its level nodes, the player and friend avatars, island reveals and the sync of the map state.
 */
public class CurrentMapViewManager : MonoBehaviour
{
    /// <summary>
    /// Preferences key for the comma-joined facebook ids of friends whose joining has already been
    /// rewarded; read and written only through AlreadyGivenRewardFriendIds.
    /// </summary>
    private const string ALREADY_GIVEN_REWARD_FRIEND_IDS_PPKEY = "JHR*^gghfGd";
    /// <summary>
    /// Glow under the node to play next. PlacePlayerGlowUnderMapNode reparents it, and its
    /// FadeWidgetsController is faded in or out as the zoom state changes.
    /// </summary>
    public Transform currentLevelGlowTransform;
    public AvatarRepresentation avatarPrefab;
    public Transform avatarsAnchor;
    [System.NonSerialized, HideInInspector]
    public Transform scalingPivot;
    /// <summary>
    /// Indexed by island on this map; GetIslandIndexForLevelNode uses a node's IslandNumber - 1 as
    /// the index.
    /// </summary>
    public IslandSelector[] islandSelectors;
    [System.NonSerialized, HideInInspector]
    public MapNode[] mapNodes;
    public ScreenBase closeButton;
    public Transform fog;
    public WorkInProgressClick workInProgressNode;
    
    private AvatarRepresentation _playerAvatar;
    [System.NonSerialized, HideInInspector]
    public PinchPan pinchPan;
    /// <summary>
    /// Set both by LateUpdate from the pivot scale and by the zoom notifications. OnEnable re-posts
    /// it so the ambience matches after the object is re-enabled.
    /// </summary>
    private bool _isZoomedIn;
    /// <summary>
    /// One avatar per facebook id. When the player has an id, that id points at _playerAvatar, so
    /// friend lookups can return the player's own avatar.
    /// </summary>
    private Dictionary<string, AvatarRepresentation> _fbIdToAvatarDictionary = new Dictionary<string, AvatarRepresentation>();
    public IEnumerator Avatars { get { return _fbIdToAvatarDictionary.Values.GetEnumerator(); } }
    private FadeWidgetsController _currentLevelGlow;
    /// <summary>
    /// Zero-based level index (LevelNumber - 1) to its LevelNode. Gate nodes are never added, and
    /// for a repeated level number the first node found is kept.
    /// </summary>
    private Dictionary<int, MapNode> _levelIndexToMapNodeDictionary = new Dictionary<int, MapNode>();
    /// <summary>
    /// Makes pinchPan.Reset run only on the first OnEnable, so the view keeps its pan and zoom
    /// after later re-enables.
    /// </summary>
    private bool _isAlreadyReset;
    private int _lastVisibleIslandIndex;
    /// <summary>
    /// Starts at Vector3.one, so the first read of CurrentVisibleIslandIndex computes a value
    /// unless the pivot already sits at exactly (1,1,1).
    /// </summary>
    private Vector3 _lastPivotPos = Vector3.one;

    private void Awake()
    {
        _currentLevelGlow = currentLevelGlowTransform.GetComponent<FadeWidgetsController>();
        NotificationCenter.Post(NotificationType.MapLoaded, this);

        FetchMapNodes();
        CreatePlayerAvatar();

        // The id is passed even when empty. It is registered in the dictionary only when
        // non-empty.
        _playerAvatar.SetFacebookId(SocialManager.Instance.FbUserId, true);
        if (!string.IsNullOrEmpty(SocialManager.Instance.FbUserId))
        {
            _fbIdToAvatarDictionary[SocialManager.Instance.FbUserId] = _playerAvatar;
        }
    }

    /// <summary>
    /// Unity calls OnEnable before Start, so the transition coroutine started there has already run
    /// its first checks, and the one-frame-delayed server query follows this cached update.
    /// </summary>
    private void Start()
    {
        closeButton.Show();

        NotificationCenter.AddListener(OnFBLoggedIn, NotificationType.FB_LoggedIn);
        NotificationCenter.AddListener(OnFBLoggedOut, NotificationType.FB_LoggedOut);
        
        // Update map with cached map
        OnMapResponse(MapViewManager.GetCachedJsonMapState(), true);

        // A negative next index means there is no node to play on this map, so the glow stays
        // where it is.
        if (MapViewManager.Instance.NextLevelNodeIndexToPlayOnCurrentMap >= 0)
        {
            MapNode firstUnlockedMapNode = mapNodes[MapViewManager.Instance.NextLevelNodeIndexToPlayOnCurrentMap];
            PlacePlayerGlowUnderMapNode(firstUnlockedMapNode);
        }
    }

    /// <summary>
    /// The facebook login listeners live from Start to OnDestroy rather than OnEnable to OnDisable,
    /// so login changes are handled even while the map is disabled.
    /// </summary>
    void OnDestroy()
    {
        if (App.isQuitting)
        {
            return;
        }

        NotificationCenter.RemoveListener(OnFBLoggedIn, NotificationType.FB_LoggedIn);
        NotificationCenter.RemoveListener(OnFBLoggedOut, NotificationType.FB_LoggedOut);
    }

    // Fetch all the references in the child hierarchy. Note that these are sub-classes of MapNode
    private void FetchMapNodes()
    {
        MapNode[] mapNodes = GetComponentsInChildren<MapNode>(true);
        // The order comes from MapNode's own comparison. The sorted position becomes the node
        // index used everywhere else in this class.
        System.Array.Sort(mapNodes);
        this.mapNodes = new MapNode[mapNodes.Length];
        System.Array.Copy(mapNodes, this.mapNodes, this.mapNodes.Length);

        for (int i = 0; i < this.mapNodes.Length; i++)
        {
            MapNode mapNode = this.mapNodes[i];
            // Leaderboard id is the sorted position plus the map's offset. For example, node 5 on
            // map 2 gets 5 + 211 = 216. For an unknown map the error pauses the editor and the id
            // stays unshifted.
            mapNode.leaderboardId = i;

            switch (MapViewManager.CurrentMapNumber)
            {
                case 1:
                    break;
                case 2:
                    mapNode.leaderboardId += 211;
                    break;
                case 3:
                    mapNode.leaderboardId += 376;
                    break;
                default:
                    Debug.LogError("Not handling map number " + MapViewManager.CurrentMapNumber);
                    Debug.Break();
                    break;
            }

            if (mapNode is LevelNode)
            {
                int index = ((LevelNode)mapNode).LevelNumber - 1;
                // The dictionary is never cleared, so on a repeated call existing entries are kept
                // and only new level numbers are added.
                if (!_levelIndexToMapNodeDictionary.ContainsKey(index))
                {
                    _levelIndexToMapNodeDictionary.Add(index, mapNode);
                }
            }
        }
    }

    private void OnEnable()
    {
        // Music is brought to 40% of the menu volume over 1 second, either by fading the track
        // already playing or by starting the menu music.
        GameInput.IsGamePaused = false;
        
        NotificationCenter.AddListener(OnMapZoomedIn, NotificationType.MapZoomedIn);
        NotificationCenter.AddListener(OnMapZoomedOut, NotificationType.MapZoomedOut);
        NotificationCenter.AddListener(OnConnectivityChange, NotificationType.ConnectivityChange);
        NotificationCenter.AddListener(OnDialogOpened, NotificationType.DialogOpened);
        NotificationCenter.AddListener(OnDialogClosed, NotificationType.DialogClosed);

        SoundManager.Loop(SoundEvent.MapZoomedOutAmbience, 1f);
        if (MusicManager.Instance.IsAlreadyPlayingMenuMusic)
        {
            MusicManager.Instance.FadeCurrentSourceToVolume(MusicManager.Instance.menuMusicVolume * 0.4f, 1f);
        }
        else
        {
            MusicManager.Instance.PlayMenuMusic(1, MusicManager.Instance.menuMusicVolume * 0.4f);
        }

        // Re-posting the current zoom state makes the zoom handlers start the matching ambience
        // and glow fade.
        if (_isZoomedIn)
        {
            NotificationCenter.Post(NotificationType.MapZoomedIn);
        }
        else
        {
            NotificationCenter.Post(NotificationType.MapZoomedOut);
        }

        NotificationCenter.Post(NotificationType.ViewingMap);

        pinchPan.isInputEnabled = true;

        if (!_isAlreadyReset)
        {
            _isAlreadyReset = true;
            pinchPan.Reset();
        }

        // Only one of three actions runs. A multiplayer return opens that level's info screen. A
        // won level (int.MinValue means none) advances the map and then clears the sentinel.
        // Otherwise the server is queried one frame later.
        if (MapViewManager.Instance.autoShowLevelInfoScreenForMultiplayer)
        {
            NotificationCenter.Post(NotificationType.UI_SelectedMapNode, MapViewManager.GetLeaderBoardIdForLevelIndex(MultiplayerManager.Instance.selectedLevelIndex));
            MapViewManager.Instance.autoShowLevelInfoScreenForMultiplayer = false;
        }
        else if (MapViewManager.Instance.lastWonLevel != int.MinValue)
        {
            MoveToNextLevel();
            MapViewManager.Instance.lastWonLevel = int.MinValue;
        }
        else
        {
            StartCoroutine(DelayedQueryServer());
        }

        DebugViewManager.OnDebugView += OnDebugView;

        TransitionToNextLevelNode();
        RevealAnyNewIslands();
    }

    /// <summary>
    /// Skipped while quitting, as in OnDestroy. It undoes every subscription made in OnEnable and
    /// stops both ambience loops.
    /// </summary>
    private void OnDisable()
    {
        if (App.isQuitting)
        {
            return;
        }

        DebugViewManager.OnDebugView -= OnDebugView;

        NotificationCenter.RemoveListener(OnMapZoomedIn, NotificationType.MapZoomedIn);
        NotificationCenter.RemoveListener(OnMapZoomedOut, NotificationType.MapZoomedOut);
        NotificationCenter.RemoveListener(OnConnectivityChange, NotificationType.ConnectivityChange);
        NotificationCenter.RemoveListener(OnDialogOpened, NotificationType.DialogOpened);
        NotificationCenter.RemoveListener(OnDialogClosed, NotificationType.DialogClosed);

        StopZoomedInAmbience();

        StopZoomedOutAmbience();
    }

    /// <summary>
    /// Needs mapNodes to hold at least one node, because the new avatar is placed at node 0. The
    /// avatar is not added to _fbIdToAvatarDictionary here.
    /// </summary>
    private void CreatePlayerAvatar()
    {
        _playerAvatar = (AvatarRepresentation)Instantiate(avatarPrefab);
        Transform t = _playerAvatar.transform;
        t.parent = avatarsAnchor; 
        t.localScale = Vector3.one;
        _playerAvatar.SetLocalPositionAndCheckForFlipping(mapNodes[0].ExpandedLocalPosition);
    }

    #region Zoomed In and Zoomed Out mode

    private void OnMapZoomedOut(Notification note)
    {
        _isZoomedIn = false;
        _currentLevelGlow.FadeOut();
        
        float fadeTime = 1;
        // The notification may carry a boxed float fade time. Without one the ambience fades in
        // over 1 second.
        if (note.data != null)
        {
            fadeTime = (float)note.data;
        }

        StartZoomedOutAmbience(fadeTime);

        StopZoomedInAmbience();

        SoundManager.Stop(SoundEvent.Rain, 1f);
    }

    private void OnMapZoomedIn(Notification note)
    {
        _isZoomedIn = true;
        _currentLevelGlow.FadeIn();

        StartZoomedInAmbience(1);

        StopZoomedOutAmbience();
    }

    #endregion

    private void OnFBLoggedIn(Notification note)
    {
        // Registers the player under the id that just logged in, then reloads the map so friend
        // avatars can be placed.
        _playerAvatar.SetFacebookId(FacebookHelper.UserId, true);
        _fbIdToAvatarDictionary[FacebookHelper.UserId] = _playerAvatar;

        QueryServer();
    }

    /// <summary>
    /// Destroys every avatar, then builds a fresh player avatar at the first node. Clearing the
    /// dictionary afterwards leaves the new avatar unregistered until a login or a map response
    /// adds it.
    /// </summary>
    private void OnFBLoggedOut(Notification note)
    {
        foreach (AvatarRepresentation fbAvatarRepresentation in _fbIdToAvatarDictionary.Values)
        {
            Destroy(fbAvatarRepresentation.gameObject);
        }
        Destroy(_playerAvatar.gameObject);
        
        CreatePlayerAvatar();
        _fbIdToAvatarDictionary.Clear();
    }

    /// <summary>
    /// Moves the glow to node 0, locks every node and then unlocks only the first, so a new player
    /// starts with one playable node.
    /// </summary>
    public void ResetForNewPlayer()
    {
        MapNode mapNode = mapNodes[0];
        PlacePlayerGlowUnderMapNode(mapNode);
        
        for (int i = 0; i < mapNodes.Length; i++)
        {
            mapNodes[i].IsUnlocked = false;
        }
        mapNode.IsUnlocked = true;
    }

    private void StartZoomedInAmbience(float fadeTime)
    {
        SoundManager.Loop(SoundEvent.MapZoomedInAmbience, fadeTime);
    }

    private void StopZoomedInAmbience()
    {
        SoundManager.Stop(SoundEvent.MapZoomedInAmbience, 1f);
    }

    private void StartZoomedOutAmbience(float fadeTime)
    {
        SoundManager.Loop(SoundEvent.MapZoomedOutAmbience, fadeTime);
    }

    private void StopZoomedOutAmbience()
    {
        SoundManager.Stop(SoundEvent.MapZoomedOutAmbience, 1f);
    }

    /// <summary>
    /// Waits one frame before querying, so the query runs after Start has applied the cached map.
    /// </summary>
    IEnumerator DelayedQueryServer()
    {
        yield return null;
        QueryServer();
    }

    /// <summary>
    /// The G key, like the debug view button below, forces the same advance as winning a level.
    /// </summary>
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.G))
        {
            MoveToNextLevel();
        }
    }

    void OnDebugView()
    {
        if (GUILayout.Button("Go to next level"))
        {
            MoveToNextLevel();
        }
    }

    void LateUpdate()
    {
        if (_isZoomedIn)
        {
            // A single threshold of 0.45 on the x scale. For example, a scale of 0.5 while zoomed
            // out posts MapZoomedIn and fades the glow in, and 0.4 while zoomed in reverses that.
            if (scalingPivot.localScale.x < 0.45f)
            {
                _isZoomedIn = false;
                NotificationCenter.Post(NotificationType.MapZoomedOut);
                _currentLevelGlow.FadeOut();
            }
        }
        else
        {
            if (scalingPivot.localScale.x > 0.45f)
            {
                _isZoomedIn = true;
                NotificationCenter.Post(NotificationType.MapZoomedIn);
                _currentLevelGlow.FadeIn();
            }
        }

        // Called every frame after the zoom check, so panning past the limits is handled each
        // frame.
        pinchPan.CheckForOutOfBounds();

        // Hide nodes that are offscreen so that the mouse clicks are not continuously being checked on each node.
        // Nodes further than 15% of the screen height below or above the view are hidden.
        Camera uiCamera = UICamera.mainCamera;
        for (int i = 0; i < mapNodes.Length; i++)
        {
            MapNode mapNode = mapNodes[i];
            // Only the viewport y is tested, so a node far to the left or right still counts as on
            // screen. Nodes flagged hasJustBecomeActive are left as they are.
            var viewPos = uiCamera.WorldToViewportPoint(mapNode.CachedTransform.position);
            var worldPosY = viewPos.y;
            bool isOnScreen = worldPosY >= -0.15f && worldPosY <= 1.15f;
            bool isActive = mapNode.CachedGameObject.activeSelf;
            if (isOnScreen != isActive)
            {
                if (!mapNode.hasJustBecomeActive)
                {
                    mapNode.CachedGameObject.SetActive(isOnScreen);
                }
            }
        }
    }
    
    private void TransitionToNextLevelNode()
    {
        StartCoroutine(TransitionToNextLevelNodeCoroutine());
    }

	/// <summary>
	/// Leaves early if input is already off (another transition or a dialog) or if there is no next
	/// node on this map. Otherwise it locks input for the whole animation.
	/// </summary>
	IEnumerator TransitionToNextLevelNodeCoroutine(float duration = 3)
    {
        if (!pinchPan.isInputEnabled)
        {
            yield break;
        }

        if (MapViewManager.Instance.NextLevelNodeIndexToPlayOnCurrentMap < 0)
        {
            yield break;
        }

        pinchPan.isInputEnabled = false;
        
        // Zoom first without zooming in animation, we want the TweenPosition to animate.
        NotificationCenter.Post(NotificationType.MapZoomedIn);

        MapNode mapNode = mapNodes[MapViewManager.Instance.NextLevelNodeIndexToPlayOnCurrentMap];
        // The node's position in pivot space, negated, is the pivot offset that brings the node to
        // the centre. The view jumps there, then zooms to scale 0.8 over the duration.
        Vector3 pos = -pinchPan.pivot.InverseTransformPoint(mapNode.transform.position);
        pinchPan.MoveInstantly(pos);
        pinchPan.ZoomToPoint(0.8f, pos, duration, 0, MyTween.Ease.easeInOutCubic);
        yield return new WaitForSeconds(duration);

        // Input is turned back on only if no dialog opened during the animation.
        pinchPan.isInputEnabled = Dialog.NumOfDialogs == 0;
	}
	
	/// <summary>
	/// Parents the glow to the node and resets its local position and scale, so it follows the node
	/// and takes the node's scale.
	/// </summary>
	private void PlacePlayerGlowUnderMapNode(MapNode mapNode)
	{
		currentLevelGlowTransform.parent = mapNode.transform;
		currentLevelGlowTransform.localPosition = Vector3.zero;
		currentLevelGlowTransform.localScale = Vector3.one;
	}

    private void MoveToNextLevel()
    {
        // The island is captured before the indices advance, so it can be compared with the island
        // afterwards.
        int prevIslandIndex = CurrentIslandIndex;

        bool isUnlockingNewLevel = false;

        MapNode currentMapNode = mapNodes[MapViewManager.Instance.NextLevelNodeIndexToPlayOnCurrentMap];
        if (currentMapNode is LevelNode)
        {
            LevelNode currentLevelNode = (LevelNode)currentMapNode;
            int currentLevelIndex = currentLevelNode.LevelNumber - 1;
            // Stars are refreshed only on the node whose level matches lastWonLevel, from the best
            // score stored for that level.
            if (currentLevelIndex == MapViewManager.Instance.lastWonLevel)
            {
                currentLevelNode.UpdateStars(StatsManager.CalculateCachedStarsForLevelWithScore(currentLevelIndex, StatsManager.GetBestScoreForLevel(currentLevelIndex)));
            }
        }

        // The last unlocked node advances only when the player was playing the frontier node. For
        // example, with both indices at 12, both become 13 and a new level unlocks. With next at 5
        // and last unlocked at 12, only next moves to 6.
        if (MapViewManager.Instance.LastUnlockedNodeIndex == MapViewManager.Instance.NextLevelNodeIndexToPlay)
        {
            // I'm setting the last unlocked node index/map urself, but we'll get a server response to keep it synced.
            MapViewManager.Instance.LastUnlockedNodeIndex = Mathf.Min(GameConstants.NUM_OF_NODES - 1, MapViewManager.Instance.LastUnlockedNodeIndex + 1);

            isUnlockingNewLevel = true;
        }

        MapViewManager.Instance.NextLevelNodeIndexToPlay = Mathf.Min(GameConstants.NUM_OF_NODES - 1, MapViewManager.Instance.NextLevelNodeIndexToPlay + 1);

        // Posted after the indices change, so nodes refresh with the new state before the next
        // node is unlocked and gets the glow.
        NotificationCenter.Post(NotificationType.RefreshMapNodes);

        MapNode mapNodeToUnlock = mapNodes[MapViewManager.Instance.NextLevelNodeIndexToPlayOnCurrentMap];
        mapNodeToUnlock.Unlock();

        // Update the glow
        PlacePlayerGlowUnderMapNode(mapNodeToUnlock);

        if (MapViewManager.Instance.shouldMoveToNextLevel)
        {
            StartCoroutine(TransitionToNextLevelNodeCoroutine(1.5f));
        }

        // Island handling runs when the island changed, or on maps 2 and 3 when the completed
        // level count equals the previous map's last level.
        if (prevIslandIndex != CurrentIslandIndex
            || (MapViewManager.CurrentMapNumber == 2 && StatsManager.NumOfLevelsCompleted == MapViewManager.LAST_LEVEL_MAP1) 
            || (MapViewManager.CurrentMapNumber == 3 && StatsManager.NumOfLevelsCompleted == MapViewManager.LAST_LEVEL_MAP2))
        {
            // When a new level unlocks, the avatar moves straight to a gate node, or crosses the
            // ocean path when the island index rose. In other cases it neither moves nor
            // auto-shows level info.
            if (isUnlockingNewLevel)
            {
                // If island changed, then uncover the previous island
                if (CurrentIslandIndex > prevIslandIndex)
                {
                    islandSelectors[prevIslandIndex].UncoverPathToNextIsland(false); // No sound
                }
                
                // If player has need to travel over ocean/bridges from one island to another
                if (this.LastUnlockedNode is GateNode)
                {
                    _playerAvatar.MoveTo(this.LastUnlockedNode.ExpandedLocalPosition, 0.5f, null, MyTween.Ease.easeOutCubic);
                    CheckIfShouldAutoShowLevelInfo(1.5f, mapNodeToUnlock);
                }
                else if (CurrentIslandIndex > prevIslandIndex)
                {
                    // Move it through all parts of the ocean.
                    StartCoroutine(AnimatePlayerCrossing(islandSelectors[prevIslandIndex].pathParts, mapNodeToUnlock));
                }
            }
            else
            {
                CheckIfShouldAutoShowLevelInfo(1.5f, mapNodeToUnlock);
            }
        }
        else
        {
            if (LastUnlockedNode != null)
            {
                _playerAvatar.MoveTo(this.LastUnlockedNode.ExpandedLocalPosition, 0.5f, null, MyTween.Ease.easeOutCubic);
            }
            CheckIfShouldAutoShowLevelInfo(0.5f, mapNodeToUnlock);
        }

        // One-shot flag: it is cleared even when no transition was started.
        MapViewManager.Instance.shouldMoveToNextLevel = false;
    }

    /// <summary>
    /// Moves the avatar through each path part for 0.15 seconds, then lands it on the last unlocked
    /// node. For example, 4 parts give 0.15 + 4 × 0.15 = 0.75 seconds before landing.
    /// </summary>
    private IEnumerator AnimatePlayerCrossing(PathPart[] parts, MapNode landingNode)
    {
        yield return new WaitForSeconds(0.15f);

        Transform playerParentTransform = _playerAvatar.transform.parent;
        // Fixed offset added to every path part position in the avatar's parent space, so the
        // avatar is centred on the part.
        Vector3 centeringOffset = new Vector3(-80, 40, 0);

        for (int i = 0; i < parts.Length; i++)
        {
            Vector3 pos = playerParentTransform.InverseTransformPoint(parts[i].transform.position);
            _playerAvatar.MoveTo(pos + centeringOffset, 0.15f, null, MyTween.Ease.easeOutCubic);
            yield return new WaitForSeconds(0.15f);
        }

        _playerAvatar.MoveTo(this.LastUnlockedNode.ExpandedLocalPosition, 0.5f, null, MyTween.Ease.easeOutCubic);

        // After landing, at most one follow-up runs: the email popup (leaderboard id 10 or more,
        // dialog not yet seen, no email), else the rate popup, else the level info.
        if (LastUnlockedNode.leaderboardId >= 10 && !RegisterEmailDialog.HasSeenDialog && string.IsNullOrEmpty(SocialManager.Instance.Email))
        {
            yield return new WaitForSeconds(0.5f);
            NotificationCenter.Post(NotificationType.TriggerRegisterEmailPopup);
        }
        else if (!RateGameManager.HasAlreadyRatedGame)
        {
            yield return new WaitForSeconds(0.5f);
            NotificationCenter.Post(NotificationType.TriggerRateGamePopup);
        }
        else
        {
            CheckIfShouldAutoShowLevelInfo(0.5f, landingNode);
        }
    }

    /// <summary>
    /// Without internet no request is sent and only the sync error indicator is shown. With
    /// internet the sync indicator runs until OnMapResponse stops it.
    /// </summary>
    public void QueryServer()
    {
        if (ConnectivityPollManager.HasInternet)
        {
            MapViewManager.Instance.StartSyncIndicator();
            GameDatabaseManager.Instance.LoadMapStatus(json =>
                {
                    OnMapResponseFromServer(json);
                });
        }
        else
        {
            MapViewManager.Instance.ShowSyncErrorIndicator(true);
        }
    }

    private void OnMapResponseFromServer(string jsonData)
    {
        OnMapResponse(jsonData, false);
    }

    /// <summary>
    /// Applies one map state. A server response is checked and merged, and a cached one is redrawn.
    /// Bad server data falls back to the cached state.
    /// </summary>
    public void OnMapResponse(string jsonData, bool isFromCache)
    {
        // if it's isn't from cache, then it's necessarily from the server
        if (!isFromCache)
        {
            MapViewManager.Instance.StopSyncIndicator();
        }

        bool isNotJson = false;
        // isNotJson is assigned only when the string is non-empty, so empty data rejects the
        // response without showing the server error. Text that does not start with "{" shows it.
        if (string.IsNullOrEmpty(jsonData)
            || ((isNotJson = !jsonData.Trim().StartsWith("{"))
                || !jsonData.Contains("myScores")))
        {
            if (isNotJson)
            {
                UIUtils.ShowServerError(jsonData);
            }
            // Bad server data reprocesses the cached state with isFromCache true; a bad cached
            // value ends here without being reprocessed again.
            if (!isFromCache)
            {
                OnMapResponse(MapViewManager.GetCachedJsonMapState(), true);
                MapViewManager.Instance.ShowSyncErrorIndicator(true);
            }
            return;
        }

        // The response holds "myScores" (one score per leaderboard) and "friends" (id, facebookId and level of each friend).
        MapStatusData mapStatusData = JsonFx.Json.JsonReader.Deserialize<MapStatusData>(jsonData);

        // A list of exactly 40 scores forces the gate open before anything else is applied.
        if (mapStatusData.myScores.Count == 40)
        {
            MapViewManager.Instance.ForceGateUnlock();
        }

        // A server response stops here when the check returns false. Cached data always goes on.
        if (!isFromCache && !MapViewManager.Instance.CheckIfServerIsStaleOrIfScoresChanged(jsonData))
        {
            return;
        }

        List<int> myScores = mapStatusData.myScores;
        List<FriendMapPosition> friends = mapStatusData.friends;

        // Per map, startNodeIndex is the leaderboard id of the map's first node, and
        // startScoreIndex is the count of levels on earlier maps, which becomes the next level
        // number.
        int startScoreIndex, startNodeIndex;
        switch (MapViewManager.CurrentMapNumber)
        {
            case 1:
                startScoreIndex = 0;
                startNodeIndex = 0;
                break;
            case 2:
                startNodeIndex = 211;
                startScoreIndex = MapViewManager.LAST_LEVEL_MAP1;
                break;
            case 3:
                startNodeIndex = 376;
                startScoreIndex = MapViewManager.LAST_LEVEL_MAP2;
                break;
            default:
                startScoreIndex = 0;
                startNodeIndex = 0;
                Debug.LogError("Not handling CurrentMapNumber " + MapViewManager.CurrentMapNumber);
                Debug.Break();
                break;
        }

        // Best scores only ever rise. A raised score also clears that level's cached stars, so
        // they are recalculated below.
        for (int i = 0; i < myScores.Count; i++)
        {
            int newScore = myScores[i];
            if (newScore > StatsManager.GetBestScoreForLeaderBoard(i))
            {
                StatsManager.SetBestScoreForLeaderBoard(i, newScore);

                int level = (MapViewManager.GetLevelNumberForMapNodeIndex(i) - 1);
                StatsManager.ResetCachedStarsForLevel(level);
            }
        }

        for (int i = 0; i < myScores.Count; i++)
        {
            int newScore = myScores[i];
            if (newScore > StatsManager.GetBestScoreForLeaderBoard(i))
            {
                StatsManager.SetBestScoreForLeaderBoard(i, newScore);

                int level = (MapViewManager.GetLevelNumberForMapNodeIndex(i) - 1);
                StatsManager.ResetCachedStarsForLevel(level);
            }
        }

        // scoreIndex is a leaderboard id. The loop stops at the end of the scores or the end of
        // this map. For example, on map 2 with 230 scores it covers ids 211 to 229, which are
        // nodes 0 to 18.
        for (int scoreIndex = startNodeIndex; scoreIndex < myScores.Count && scoreIndex < mapNodes.Length + startNodeIndex; scoreIndex++)
        {
            MapNode mapNode = mapNodes[scoreIndex-startNodeIndex];

            MapNodeData data = new MapNodeData();
            // Every node that has a score counts as unlocked.
            data.isUnlocked = true;

            int score = myScores[scoreIndex];
            data.leaderboardId = scoreIndex;
            // Gate nodes take no level number. For example, on map 2 the first level node gets
            // LAST_LEVEL_MAP1 + 1, and each later level node gets the next number.
            if (!(mapNode is GateNode))
            {
                startScoreIndex++;
                int locallyConstrainedLevelIndex = startScoreIndex - 1;

                int stars = StatsManager.GetCachedStarsForLevel(locallyConstrainedLevelIndex);
                if (stars == 0)
                {
                    stars = StatsManager.CalculateCachedStarsForLevelWithScore(locallyConstrainedLevelIndex, score);
                }
                data.unlockedStars = stars;

                data.levelNumber = startScoreIndex;
            }

            mapNode.SetData(data);

            // Keeps the last unlocked node one past the highest scored node, capped at this map's
            // last node. For example, on map 1 a score at id 11 makes it 12.
            if (scoreIndex >= MapViewManager.Instance.LastUnlockedNodeIndex)
            {
                MapViewManager.Instance.LastUnlockedNodeIndex = Mathf.Min(mapNodes.Length-1+startNodeIndex, scoreIndex + 1);
            }
        }
        
        // && binds tighter than ||. This holds when exactly the previous map's nodes are scored
        // (211 or 376) and no level node here was processed, and it puts the unlock on this map's
        // first node.
        if (startScoreIndex == MapViewManager.LAST_LEVEL_MAP1 && myScores.Count == 211 || startScoreIndex == MapViewManager.LAST_LEVEL_MAP2 && myScores.Count == 376)
        {
            MapViewManager.Instance.LastUnlockedNodeIndex = startNodeIndex;
        }

        NotificationCenter.Post(NotificationType.NumOfLevelsCompleted, myScores.Count);

        // Only on map 1, the paths of at most 26 islands before the unlocked node's mask index are
        // uncovered.
        if (MapViewManager.CurrentMapNumber == 1)
        {
            // Uncover all the hidden islands left by this newly unlocked stage.
            int currentMaskIndex = MapViewManager.GetMaskIndexForLevel(MapViewManager.Instance.LastUnlockedNodeIndex);
            int min = Mathf.Min(26, currentMaskIndex);
            for (int i = 0; i < min; i++)
            {
                islandSelectors[i].UncoverPathToNextIsland(true);
            }
        }

        // now, update the player's location
        int nextLevelNodeIndex = MapViewManager.Instance.NextLevelNodeIndexToPlayOnCurrentMap;
        // Index 0 and indices past this map leave the glow where Start or ResetForNewPlayer placed
        // it.
        if (nextLevelNodeIndex > 0 && nextLevelNodeIndex < mapNodes.Length)
        {
            MapNode mapNode = mapNodes[Mathf.Min(nextLevelNodeIndex, mapNodes.Length-1)];

            PlacePlayerGlowUnderMapNode(mapNode);
        }

        // And update the last unlocked node so the avatar will go there.
        MapNode lastUnlockedMapNode = this.LastUnlockedNode;
        // The avatar is hidden when the last unlocked node lies outside this map. Otherwise it is
        // shown, re-registered under the player's id and placed on that node.
        if (lastUnlockedMapNode != null)
        {
            _playerAvatar.gameObject.SetActive(true);
            lastUnlockedMapNode.IsUnlocked = true;

            if (!string.IsNullOrEmpty(SocialManager.Instance.FbUserId))
            {
                _playerAvatar.SetFacebookId(SocialManager.Instance.FbUserId, true);
                _fbIdToAvatarDictionary[SocialManager.Instance.FbUserId] = _playerAvatar;
            }

            _playerAvatar.SetLocalPositionAndCheckForFlipping(lastUnlockedMapNode.ExpandedLocalPosition);
        }
        else
        {
            _playerAvatar.gameObject.SetActive(false);
        }

        // now update the friend avatars
        string excludeIds = AVPrefs.GetString("FbInviteExcludeIds", string.Empty);
        
        List<string> newFriendIdsWhoJoinedGame = new List<string>();
        for (int i = 0; i < friends.Count; i++)
        {
            FriendMapPosition friendMapPosition = friends[i];
            // Friends without a facebook id get no avatar and no reward.
            if (friendMapPosition.facebookId == null)
            {
                continue;
            }

            // Substring checks on comma-joined strings. A friend found in the invite exclude list
            // but not yet rewarded is recorded at once and rewarded once; an empty record gains a
            // leading comma.
            if (excludeIds.Contains(friendMapPosition.facebookId)
                && !this.AlreadyGivenRewardFriendIds.Contains(friendMapPosition.facebookId))
            {
                this.AlreadyGivenRewardFriendIds = AlreadyGivenRewardFriendIds + "," + friendMapPosition.facebookId;
                newFriendIdsWhoJoinedGame.Add(friendMapPosition.facebookId);
            }

            // The friend's level plus one is used as a leaderboard-wide node index, which
            // CreateFriendAvatarAtMapNode converts to this map.
            int nodeIndex = friendMapPosition.level + 1;
            CreateFriendAvatarAtMapNode(nodeIndex, friendMapPosition.facebookId);
            MapViewManager.Instance.friendToLevelNumber[friendMapPosition.facebookId] = GetLevelNumberForNodeIndex(nodeIndex);

            FacebookHelper.Instance.MapFacebookIdToServerId(friendMapPosition.facebookId, friendMapPosition.id);
        }

        NotificationCenter.Post(NotificationType.RefreshMapNodes);

        // Rewarded ids are removed from the exclude list. For example, "a,b,c" minus b becomes
        // "a,,c" and then "a,c", and minus a becomes ",b,c" and then "b,c".
        if (newFriendIdsWhoJoinedGame.Count > 0)
        {
            for (int i = 0; i < newFriendIdsWhoJoinedGame.Count; i++)
            {
                excludeIds = excludeIds.Replace(newFriendIdsWhoJoinedGame[i], string.Empty);
            }
            excludeIds = excludeIds.Replace(",,", ",");
            if (excludeIds.StartsWith(",") && excludeIds.Length > 1)
            {
                excludeIds = excludeIds.Substring(1);
            }

            AVPrefs.SetString("FbInviteExcludeIds", excludeIds);
            AVPrefs.Save();

            NotificationCenter.Post(NotificationType.ShowNewFriendsJoinedReward, newFriendIdsWhoJoinedGame);
        }

        // Auto sync server when mismatch in map state
        if (isFromCache && MapViewManager.Instance.SyncInProgress <= 0 && SocialManager.Instance.FbUserId != null)
        {
            MapViewManager.Instance.ShowSyncErrorIndicator(true);
        }
        else
        {
            MapViewManager.Instance.ShowSyncErrorIndicator(false);
        }
    }

    /// <summary>
    /// Every set saves preferences at once, so a reward is recorded even if the app stops before
    /// the loop ends.
    /// </summary>
    private string AlreadyGivenRewardFriendIds
    {
        get { return AVPrefs.GetString(ALREADY_GIVEN_REWARD_FRIEND_IDS_PPKEY, string.Empty); }
        set
        {
            AVPrefs.SetString(ALREADY_GIVEN_REWARD_FRIEND_IDS_PPKEY, value);
            AVPrefs.Save();
        }
    }

    /// <summary>
    /// Converts a leaderboard-wide node index to this map. Map 1 accepts up to 210, map 2 accepts
    /// 211 to 375 minus 211, and map 3 subtracts 376. For example, 300 on map 2 gives node 89.
    /// </summary>
    private void CreateFriendAvatarAtMapNode(int mapNodeIndex, string fbid)
    {
        switch (MapViewManager.CurrentMapNumber)
        {
            case 1:
                if (mapNodeIndex > 210)
                    return;
                break;
            case 2:
                if (mapNodeIndex > 375)
                    return;
                mapNodeIndex -= 211;
                break;
            case 3:
                mapNodeIndex -= 376;
                break;
            default:
                Debug.LogError("Not handling map number " + MapViewManager.CurrentMapNumber);
                Debug.Break();
                break;
        }
        
        // A negative result means the friend is on an earlier map, so no avatar is made. Larger
        // indices are clamped to the last node.
        if (mapNodeIndex < 0)
            return;

        mapNodeIndex = Mathf.Max(0, mapNodeIndex);
        mapNodeIndex = Mathf.Min(mapNodes.Length -1, mapNodeIndex);

        AvatarRepresentation _friendAvatar;
        // An id already in the dictionary reuses its avatar and is moved. A new id gets a new
        // avatar from the prefab.
        if (_fbIdToAvatarDictionary.ContainsKey(fbid))
        {
            _friendAvatar = _fbIdToAvatarDictionary[fbid];
        }
        else
        {
            _friendAvatar = (AvatarRepresentation)Instantiate(avatarPrefab);
            _fbIdToAvatarDictionary[fbid] = _friendAvatar;
        }
        _friendAvatar.SetFacebookId(fbid, false);

        Transform t = _friendAvatar.transform;
        t.parent = avatarsAnchor;
        t.localScale = Vector3.one;

        MapNode mapNode = mapNodes[mapNodeIndex];
        t.localPosition = mapNode.ExpandedLocalPosition;

        _friendAvatar.SetLocalPositionAndCheckForFlipping(mapNodes[mapNodeIndex].ExpandedLocalPosition);
    }

    /// <summary>
    /// Indices past the end are clamped to the last node. A non-level node takes the level number
    /// of the node before it, which is cast to LevelNode.
    /// </summary>
    public int GetLevelNumberForNodeIndex(int nodeIndex)
    {
        if (nodeIndex >= mapNodes.Length) nodeIndex = mapNodes.Length-1;
        MapNode mapNode = mapNodes[nodeIndex];
        LevelNode levelNode;
        if (mapNode is LevelNode)
        {
            levelNode = (LevelNode)mapNode;
        }
        else // If it's not a levelnode, then just give it the prev levelnode.
        {
            levelNode = (LevelNode)mapNodes[nodeIndex - 1];
        }
	    int levelNum = levelNode.LevelNumber;
	    return levelNum;
	}

    /// <summary>
    /// An index past this map's nodes is treated as the last stage and maps to the last island.
    /// </summary>
    private int GetIslandIndexForLevelNode(int nodeIndexOnCurrentMap)
    {
        // The player may be on the last stage of the current map.  On the last stage, previously played on the other world map.
        if (nodeIndexOnCurrentMap < mapNodes.Length)
        {
            MapNode mapNode = mapNodes[nodeIndexOnCurrentMap];
            return mapNode.IslandNumber - 1;
        }
        // It is playing the last stage of the map
        return islandSelectors.Length - 1;
    }

    public int CurrentIslandIndex
    {
        get
        {
            return GetIslandIndexForLevelNode(MapViewManager.Instance.NextLevelNodeIndexToPlayOnCurrentMap);
        }
    }

    /// <summary>
    /// Recomputed only when the pivot has moved. It finds the island whose locked prop is closest
    /// to the screen centre and adds 26 per earlier map, so island 3 on map 2 reads 29.
    /// </summary>
    public int CurrentVisibleIslandIndex
    {
        get
        {
            var newPivotPos = pinchPan.pivot.localPosition;
            if (!_lastPivotPos.Equals(newPivotPos))
            {
                _lastVisibleIslandIndex = 0;
                _lastPivotPos = newPivotPos;

                float minDistance = float.MaxValue;
                Vector3 screenMouseWorld = UICamera.mainCamera.ScreenToWorldPoint(new Vector3(Screen.width / 2, Screen.height / 2));
                for (int i = 0; i < islandSelectors.Length; i++ )
                {
                    float colSquaredDistance = (screenMouseWorld - islandSelectors[i].lockedIslandProp.transform.position).sqrMagnitude;
                    if (colSquaredDistance < minDistance)
                    {
                        minDistance = colSquaredDistance;
                        _lastVisibleIslandIndex = i;
                    }
                }
                _lastVisibleIslandIndex += (MapViewManager.CurrentMapNumber - 1) * 26;
            }
            return _lastVisibleIslandIndex;
        }
    }

    public IslandSelector CurrentIsland
    {
        get
        {
            return islandSelectors[this.CurrentIslandIndex];
        }
    }

    /// <summary>
    /// Converts the pointer position to pivot space and negates it, as in the transition, then
    /// zooms there over 0.5 seconds. Scale 0.25 falls below LateUpdate's 0.45 threshold and 0.8 is
    /// above it.
    /// </summary>
    private void ZoomToMousePoint(float scale)
    {
        Vector3 pos = UICamera.mainCamera.ScreenToWorldPoint(Input.mousePosition);
        pos = pinchPan.pivot.InverseTransformPoint(pos);
        pinchPan.ZoomToPoint(scale, -pos, 0.5f, 0, MyTween.Ease.easeInOutSine);
    }

    public void OnZoomOutButtonClicked()
    {
        ZoomToMousePoint(0.25f);
    }

    public void OnZoomInButtonClicked()
    {
        ZoomToMousePoint(0.8f);
    }

    /// <summary>
    /// One-shot: the flag is cleared before the coroutine starts, so repeated calls show the screen
    /// only once.
    /// </summary>
    private void CheckIfShouldAutoShowLevelInfo(float delay, MapNode mapNode)
    {
        if (MapViewManager.Instance.shouldAutoShowLevelInfoScreen)
        {
            MapViewManager.Instance.shouldAutoShowLevelInfoScreen = false;
            StartCoroutine(AutoShowLevelInfoCoroutine(delay, mapNode));
        }
    }

    /// <summary>
    /// Waits the given delay plus one extra second. A pending work-in-progress notice takes the
    /// place of the level info, and a node with no AutoShowLevelInfoMsg handler ignores the
    /// message.
    /// </summary>
    private IEnumerator AutoShowLevelInfoCoroutine(float delay, MapNode mapNode)
    {
        float extraDelay = 1f;
        yield return new WaitForSeconds(delay + extraDelay);
        if (MapViewManager.Instance.showAutoShowWorkInProgress)
        {
            NotificationCenter.Post(NotificationType.ShowWorkInProgress);
            MapViewManager.Instance.showAutoShowWorkInProgress = false;
        }
        else
        {
            mapNode.SendMessage("AutoShowLevelInfoMsg", SendMessageOptions.DontRequireReceiver);
        }
    }

    /// <summary>
    /// Takes a zero-based level index and returns null for levels with no node on this map.
    /// </summary>
    public MapNode GetMapNodeForLevelIndex(int levelIndex)
    {
        if (_levelIndexToMapNodeDictionary.ContainsKey(levelIndex))
        {
            return _levelIndexToMapNodeDictionary.GetValueForKey(levelIndex);
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Same conversion as CreateFriendAvatarAtMapNode, but it returns null instead of clamping. For
    /// example, last unlocked 220 on map 2 gives node 9, and 100 on map 2 gives null.
    /// </summary>
    MapNode LastUnlockedNode
    {
        get
        {
            var lastUnlocked = MapViewManager.Instance.LastUnlockedNodeIndex;
            switch (MapViewManager.CurrentMapNumber)
            {
                case 1:
                    if (lastUnlocked > 210)
                        return null;
                    break;
                case 2:
                    if (lastUnlocked > 375)
                        return null;
                    lastUnlocked -= 211;
                    break;
                case 3:
                    lastUnlocked -= 376;
                    break;
                default:
                    Debug.LogError("Not handling map number " + MapViewManager.CurrentMapNumber);
                    Debug.Break();
                    break;
            }

            if (lastUnlocked < 0)
                return null;
            return mapNodes[lastUnlocked];
        }
    }

    private void OnConnectivityChange(Notification note)
    {
        if (ConnectivityPollManager.HasInternet)
        {
            QueryServer();
        }
        else
        {
            MapViewManager.Instance.ShowSyncErrorIndicator(true);
        }
    }

    /// <summary>
    /// note.data must be a Dialog. Pan and zoom stay enabled only when the dialog is the close
    /// button's screen.
    /// </summary>
    private void OnDialogOpened(Notification note)
    {
        Dialog dialog = (Dialog)note.data;
        if (dialog.GetComponent<ScreenBase>() != closeButton)
        {
            // We only want zooming to happen for the close button.
            pinchPan.isInputEnabled = false;
        }
    }

    private void OnDialogClosed(Notification note)
    {
        // Closing any dialog turns input back on, even if other dialogs are still open.
        pinchPan.isInputEnabled = true;
    }

    public void RevealAnyNewIslands()
    {
        StartCoroutine(RevealAnyNewIslandsCoroutine());
    }

    /// <summary>
    /// Waits half a second, then acts only if LevelsManager flagged new levels, and clears that
    /// flag first.
    /// </summary>
    private IEnumerator RevealAnyNewIslandsCoroutine()
    {
        yield return new WaitForSeconds(0.5f);

        // Update islands if we have new levels.
        if (LevelsManager.Instance.isUpdatedWithNewLevels)
        {
            LevelsManager.Instance.isUpdatedWithNewLevels = false;

            int levelsPerIsland = MapViewManager.GetNumberOfLevelsOnIsland(26);
            int numOfLevelsNodes = mapNodes.Length - 1;    // Don't want to count the extra level X gate
            // Integer division. For example, with 211 nodes (210 counted), 250 levels and 8 levels
            // per island, (250 - 210) / 8 = 5 new islands, revealed up to index NUM_OF_ISLANDS +
            // 4.
            int numOfNewIslands = (LevelsManager.Instance.UpdatedNumOfLevels - numOfLevelsNodes)/levelsPerIsland;
            RevealTillIsland(GameConstants.NUM_OF_ISLANDS + numOfNewIslands - 1);
        }
    }

    public void RevealTillIsland(int islandIndex)
    {
        // Only the first time, a dialog shows the count and range. For example, with the islands'
        // start indices at 210 and 250, it shows levels 211 to 250 and a count of 40.
        if (LevelsManager.Instance.IsFirstTimeSeeingNewLevels)
        {
            LevelsManager.Instance.IsFirstTimeSeeingNewLevels = false;
            int newLevelStart = MapViewManager.GetStartLevelIndexOfIsland(GameConstants.NUM_OF_ISLANDS) + 1;
            int newLevelEnd = MapViewManager.GetStartLevelIndexOfIsland(islandIndex + 1);
            int newLevelCount = newLevelEnd - newLevelStart + 1;
            ModalDialogInfo info = new ModalDialogInfo(string.Format(Localization.Get("levelsAdded.title"), newLevelCount),
                                                       string.Format(Localization.Get("levelsAdded.text"), newLevelStart, newLevelEnd),
                                                       "button.ok");
            NotificationCenter.Post(NotificationType.UI_ShowModalDialog, info);
            SoundManager.Play(SoundEvent.Bombala);
        }

        Transform workInProgress = workInProgressNode.transform;

        int startIslandIndex;
        // Map 1 starts at island 26. Map 2 starts at NUM_OF_ISLANDS - 26 and shifts the target
        // down by 26. Any other map logs an error and returns without revealing.
        switch (MapViewManager.CurrentMapNumber)
        {
            case 1:
                startIslandIndex = 26;
                break;
            case 2:
                startIslandIndex = GameConstants.NUM_OF_ISLANDS - 26;
                islandIndex -= 26;
                break;
            default:
                Debug.LogError("Not handling map properly for map " + MapViewManager.CurrentMapNumber);
                Debug.Break();
                return;
        }

        // Prevent going too far
        if (islandIndex > startIslandIndex && islandIndex >= islandSelectors.Length)
        {
            islandIndex = islandSelectors.Length - 1;
        }

        for (int i = startIslandIndex; i <= islandIndex; i++)
        {
            IslandSelector islandSelector = islandSelectors[i];
            islandSelector.Reveal();
            Vector3 fogPos = fog.localPosition;
            fogPos.y = islandSelector.fogPosYWhenRevealed;
            fog.localPosition = fogPos;
            pinchPan.SetHeight(islandSelector.mapHeightWhenRevealed);

            // The island count grows with each island revealed. The fog, pan height and
            // work-in-progress marker end up matching the last island.
            GameConstants.NUM_OF_ISLANDS = i + 1;

            // Update work in progress
            workInProgress.parent = islandSelector.nodesCluster.transform;
            workInProgress.localPosition = islandSelector.workInProgressPos;
        }

        workInProgressNode.UpdateLabel();
        GameConstants.NUM_OF_LEVELS = LevelsManager.Instance.UpdatedNumOfLevels;
        // Refetches the nodes and replays the cached state so nodes on the revealed islands get
        // leaderboard ids, data and unlocks.
        FetchMapNodes();
        OnMapResponse(MapViewManager.GetCachedJsonMapState(), true);
    }
}
