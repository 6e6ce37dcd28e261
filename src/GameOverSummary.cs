/*
 * Drives the end-of-game summary screen for single-player levels, endless runs and multiplayer
 * matches. A board-door-closed notification decides whether to show the screen. Show resets the
 * per-viewing flags and asks the ScreenBase to show, and OnEnable then runs ContinueShow.
 * ContinueShow picks the button sets, animates the score and stars, reports the result and starts
 * a coroutine that reveals the objectives one by one. When a chest is earned,
 * _shouldShowChestPrize makes the close, next and replay handlers first open the chest dialog and
 * replay their action once the chest-closed notification arrives.
 */
using System.Collections;
using System.Collections.Generic;
using Facebook.Unity;
using UnityEngine;

public class GameOverSummary : MonoBehaviour
{
	/// <summary>
	/// Seconds the score count-up takes; both objectives coroutines wait this long, so objectives
	/// appear only after the score finishes.
	/// </summary>
	const float TIME_TO_ANIMATE_SCORE = 2;
	const float DELAY_BETWEEN_EACH_OBJECTIVE = .5f;
	/// <summary>
	/// Prefs key whose stored value stays 0 until the free powerup dialog has been offered once.
	/// </summary>
	const string ALREADY_GAVE_FREE_LONGEST_WORD_POWERUP = "dfgouib23sdf34";

	public UILabel						levelTitleLabel;
	public UILabel						scoreLabel;

	public UISprite[]					stars;
	public SoundEvent[]					starSounds;

	public GameObject					buttonsForWonLevel;
	public GameObject					buttonsForWonMultiplayerLevel;
	public GameObject					buttonsForLostLevel;
	public GameObject					buttonsForLostMultiplayerLevel;
	public GameObject					buttonsForEndless;
	public GameObject 					buttonsForWonLevelWithShare;
	public GameObject					scoreObjective;
	public GameObject					singlePlayerObjectivesSection;
	public GameObject					multiplayerSection;
	public GameObject					multiplayerObjectivesSection;
	public GameObject					multiplayerScoreObjective;
	public ObjectiveGameOverItem[]		objectives;
	public Transform					objectivesTransform;
	public Transform					cage;
	public OpenChestDialog 				openChestDialog;
	public ParticleSystem[]				confetti;
	public UITexture					avatar;
	public UITexture					opponentAvatar;
	public UITexture					winnerAvatar;
	public Character					character;
	public Character					opponentCharacter;
	public MultiplayerObjectiveGameOverItem[] multiplayerObjectives;
	public MultiplayerCollectSpecialOfferDialog multiplayerCollectSpecialOfferDialog;
	public FriendsBeatenDialog 			friendsBeatenDialog;
	public GameObject					endlessModeGameObject;
	public GameObject					phoenixGodForEndlessMode;
	public UILabel						endlessModeRoundCountLabel;
	public TweenScale					endlessShareButtonBobAnimation;
	public UILabel						newHighEndlessScoreLabel;

	/// <summary>
	/// Screen component on the same object; Show and SetActionWhenChestDialogClosed go through it.
	/// </summary>
	ScreenBase 		_screenBase;
	Vector3			_originalCagePosition;
	bool			_shouldShowChestPrize;
	System.Action	_actionWhenClosedChestDialog;
	Vector3			_originalStarScale;
	/// <summary>
	/// Set when an objectives coroutine finishes; while true, OnEnable skips ContinueShow, so
	/// re-enabling the screen does not replay the animation. Show clears it.
	/// </summary>
	bool			_alreadySeenGameOverSummaryAnimation;
	/// <summary>
	/// Guards the one-time parts of ContinueShow (play counters, prize limit, win/loss reporting)
	/// if ContinueShow runs again before the animation has finished.
	/// </summary>
	bool			_alreadyInitialisedWindowForThisViewing;

	public GameObject leaderboardPanel;
	
	/// <summary>
	/// Read before this viewing records the win, so it tells whether the level had been won on an
	/// earlier attempt; it chooses between the share and plain win buttons.
	/// </summary>
	bool _hasAlreadyWonThisLevel;

	void Awake()
	{
		// Cached before any tween moves them, since UpdateCageYPos and the star pop-in scale are
		// both computed from these originals.
		_originalCagePosition = cage.localPosition;
		_originalStarScale = stars[0].cachedTransform.localScale;
		_screenBase = GetComponent<ScreenBase>();
		// Starts hidden; the door listener is registered here rather than in OnEnable so it still
		// fires while inactive, and it is removed only in OnDestroy.
		gameObject.SetActive(false);
		NotificationCenter.AddListener(OnBoardDoorClosed, NotificationType.BoardDoorClosed);
		
		DebugViewManager.OnDebugView += OnDebugView;
	}

	void OnDebugView()
	{
		if(GUILayout.Button("Test Chest for Multiplayer"))
		{
			openChestDialog.Show(ChestType.forWinningMultiplayerLevel);
			DebugViewManager.isShowingDebug = false;
		}
	}

	void OnEnable()
	{
		if(!_alreadySeenGameOverSummaryAnimation)
			ContinueShow();
		leaderboardPanel.SetActive(true);
		bool isMultiplayer = MultiplayerManager.Instance.IsPlayingAMultiplayerGame;
		multiplayerSection.SetActive(isMultiplayer);
		multiplayerObjectivesSection.SetActive(isMultiplayer);
		singlePlayerObjectivesSection.SetActive(!isMultiplayer);
		if(isMultiplayer)
		{
			// With a pending special offer, the collect dialog shows only if the offer dialog was
			// already seen; otherwise the offer is dropped.
			if(MultiplayerManager.IsSpecialOfferAvailable)
			{
				if(MultiplayerSpecialOfferDialog.HasAlreadySeenDialog)
				{
					multiplayerCollectSpecialOfferDialog.ShowOnViewingMap();
				} else {
					MultiplayerManager.IsSpecialOfferAvailable = false;
				}
			}
			// Pictures load asynchronously; the winner avatar takes whichever picture belongs to
			// the winning side when it arrives.
			SocialManager.Instance.GetFacebookProfilePicture(FacebookHelper.Instance.LastUserId, (isSuccessful, texture) => {
				avatar.mainTexture = texture;
				if(MultiplayerManager.Instance.LocalPlayerHasWon)
				{
					winnerAvatar.mainTexture = texture;
				}
			});
			// An opponent id of "bot" has no profile picture to fetch, so the phoenix avatar is
			// shown for the opponent and, on a loss, for the winner.
			if(MultiplayerManager.Instance.OpponentFacebookId == "bot") {
				opponentAvatar.mainTexture = MultiplayerManager.Instance.phoenixAvatar;
				if(!MultiplayerManager.Instance.LocalPlayerHasWon)
				{
					winnerAvatar.mainTexture = MultiplayerManager.Instance.phoenixAvatar;
				}
			} else {
				SocialManager.Instance.GetFacebookProfilePicture(MultiplayerManager.Instance.OpponentFacebookId, (isSuccessful, texture) => {
					opponentAvatar.mainTexture = texture;
					if(!MultiplayerManager.Instance.LocalPlayerHasWon)
					{
						winnerAvatar.mainTexture = texture;
					}
				});
			}
			
			
			// The winner plays "Happy" and the loser "Nonono", each with a 0.3 blend value.
			if(MultiplayerManager.Instance.LocalPlayerHasWon)
			{
				character.PlayAnimation("Happy", airbborneBlendGameToMenu: 0.3f);
				opponentCharacter.PlayAnimation("Nonono", airbborneBlendGameToMenu: 0.3f);
			} else {
				opponentCharacter.PlayAnimation("Happy", airbborneBlendGameToMenu: 0.3f);
				character.PlayAnimation("Nonono", airbborneBlendGameToMenu: 0.3f);
			}
		}
	}

	void OnDisable()
	{
		// Skipped while the app is quitting.
		if(App.isQuitting) return;
		
		for(int i = 0; i < confetti.Length; i ++)
			confetti[i].gameObject.SetActive(false);
		
		// Pairs with the AddListener in OnBoardDoorClosed after a win, so scores arriving after
		// the screen closes are ignored.
		NotificationCenter.RemoveListener(OnReceivedLeaderboardScores, NotificationType.ReceivedLeaderboardScores);
	}

	void OnDestroy()
	{
		if(App.isQuitting) return;
		
		NotificationCenter.RemoveListener(OnBoardDoorClosed, NotificationType.BoardDoorClosed);
		DebugViewManager.OnDebugView -= OnDebugView;
	}

	void OnBoardDoorClosed(Notification note)
	{
		if(MultiplayerManager.Instance.IsPlayingAMultiplayerGame)
		{
			Show();
		} else {
			int currentLevelIndex = LevelLauncher.Instance.CurrentLevelIndex;
			int numberLevel = currentLevelIndex + 1;
			bool allObjectivesMet = TilePuzzleController.Instance.AreAllObjectivesMet();
			bool isLevelAtEndOfIsland = MapViewManager.IsLevelAtTheEndOfIsland(currentLevelIndex);
			_hasAlreadyWonThisLevel = StatsManager.HasAlreadyWonLevel(currentLevelIndex);
			
			//if the dialog should not show (lost or won but not an island level or won an island level again) 
			if(!isLevelAtEndOfIsland || (isLevelAtEndOfIsland && !allObjectivesMet || _hasAlreadyWonThisLevel))
			{
				Show();
				
				if(!allObjectivesMet) // only happens from ingame
				{
					// Offers the free powerup on a second consecutive loss of the same level:
					// lastLevelLost still holds the previous loss, so losing level 12 twice gives
					// 12 == 12 the second time. It also needs the wrapper's flag, a level number
					// above its threshold, single-player non-endless play and no earlier offer.
					if(!MultiplayerManager.Instance.IsPlayingAMultiplayerGame
					   && !EndlessModeManager.Instance.HasJustPlayedEndlessMode
					   && LeanplumWrapper.Instance.GiveFreeLongestWordPowerupOnDoubleFail
					   && numberLevel > LeanplumWrapper.Instance.LevelNumberAfterWhichWeGiveFreeLongestWordPowerup
					   && AVPrefs.GetInt(ALREADY_GAVE_FREE_LONGEST_WORD_POWERUP, 0) == 0
					   && AVPrefs.GetInt("lastLevelLost", 0) == numberLevel
				   ) {
						StartCoroutine(DelayedShowFreeLongestWordPowerupDialogCoroutine());
					}
					
					// Written after the check above so the comparison sees the previous loss.
					AVPrefs.SetInt("lastLevelLost", numberLevel);
					AVPrefs.Save();
				}
			} else //is the level is the end of the island and it won the level
			{
                StatsManager.JustWonLevel(currentLevelIndex);			
			}
			
			// Applies to both branches above, including the island-end win that did not call Show
			// here.
			if(allObjectivesMet)
			{
				NotificationCenter.AddListener(OnReceivedLeaderboardScores, NotificationType.ReceivedLeaderboardScores);

				if(numberLevel > StatsManager.NumOfLevelsCompleted && !MultiplayerManager.Instance.IsPlayingAMultiplayerGame)
					NotificationCenter.Post(NotificationType.NumOfLevelsCompleted, numberLevel); // this is needed for the news sections in the playing map.
				
				for(int i = 0; i < confetti.Length; i ++)
				{
					confetti[i].gameObject.SetActive(true);
					// Stop before Play restarts confetti that may still be playing from an earlier
					// viewing.
					confetti[i].Stop();
					confetti[i].Play();
				}
			}
		}
	}

	IEnumerator DelayedShowFreeLongestWordPowerupDialogCoroutine()
	{
		// Waits one frame before posting the dialog notification.
		yield return null; // wait until all windows have closed
		// The key is set before posting so later losses fail the == 0 check; Random.Range with
		// ints excludes the upper bound, so the value is 1 to 999999 and never 0.
		AVPrefs.SetInt(ALREADY_GAVE_FREE_LONGEST_WORD_POWERUP, Random.Range(1, 1000000));
		NotificationCenter.Post(NotificationType.ShowFreeLongestWordPowerupDialog);
	}

	/// <summary>
	/// Resetting both flags makes the next OnEnable run the full summary and its one-time steps
	/// again.
	/// </summary>
	public void Show()
	{
		_alreadySeenGameOverSummaryAnimation = false;
		_alreadyInitialisedWindowForThisViewing = false;
		_screenBase.Show();
	}

	void ContinueShow()
	{
		int currentLevelIndex = LevelLauncher.Instance.CurrentLevelIndex;
		int numberLevel = currentLevelIndex + 1;
		LevelTemplate level = TilePuzzleController.Instance.CurrentLevel;

		bool isEndless = EndlessModeManager.Instance.HasJustPlayedEndlessMode;
		buttonsForEndless.SetActive(isEndless);
		if(isEndless)
		{
			// The return value says whether this run set a new best; that shows the new-record
			// label and bobs the share button, otherwise the bob is rewound and stopped.
			bool newHighRecord = StatsManager.SetBestScoreForLeaderBoard(-99999, EndlessModeManager.Instance.RoundNumber);
			newHighEndlessScoreLabel.gameObject.SetActive(newHighRecord);
			if(newHighRecord)
			{
				endlessShareButtonBobAnimation.enabled = true;
			} else {
				endlessShareButtonBobAnimation.ResetToBeginning();
				endlessShareButtonBobAnimation.enabled = false;
			}
			StatsManager.TimesPlayedEndless++;
			levelTitleLabel.text = Localization.Get("playSubMenu.endless");
			endlessModeRoundCountLabel.text = "0";
			// Counts the round label from 0 up to the round number over 1 s after a 0.5 s delay,
			// truncating each step to int.
			MyTween.ValueTo(this, 0, EndlessModeManager.Instance.RoundNumber, 1, f => {
				endlessModeRoundCountLabel.text = ((int) f).ToString();
			}, .5f);
		} else {			
			levelTitleLabel.text = string.Format(Localization.Get("levelInfo.levelNumber"), numberLevel);
		}

		phoenixGodForEndlessMode.SetActive(isEndless);
		endlessModeGameObject.SetActive(isEndless);
		objectivesTransform.gameObject.SetActive(!isEndless);
		
		// Stars start hidden; only the single-player score tween reveals them.
		for(int i = 0; i < stars.Length; i++)
		{
			stars[i].cachedGameObject.SetActive(false);
		}
		
		if(MultiplayerManager.Instance.IsPlayingAMultiplayerGame)
		{
			buttonsForWonLevel.SetActive(false);
			buttonsForWonLevelWithShare.SetActive(false);
			buttonsForLostLevel.SetActive(false);
			buttonsForWonMultiplayerLevel.SetActive(MultiplayerManager.Instance.LocalPlayerHasWon);
			buttonsForLostMultiplayerLevel.SetActive(!MultiplayerManager.Instance.LocalPlayerHasWon);
			StartCoroutine(ShowMultiplayerObjectivesCoroutine(level));
			if(!_alreadyInitialisedWindowForThisViewing)
			{
				_alreadyInitialisedWindowForThisViewing = true;
				StatsManager.TimesPlayedMultiplayer++;
				// A multiplayer win gives a chest unless today's prize limit is reached, in which
				// case a modal explains it.
				if(MultiplayerManager.Instance.LocalPlayerHasWon && LeanplumWrapper.Instance.GiveRewardForWinningMultiplayerLevel)
				{
					if(GameplaySettings.HasReachedTodaysLimitForMultiplayerPrizes())
					{
						NotificationCenter.Post(NotificationType.UI_ShowModalDialog, new ModalDialogInfo("multiplayer.noMoreChestsForWinning.title", "multiplayer.noMoreChestsForWinning.text", "button.ok"));
					} else {
						PlayerPrefsUtils.IncrementTimesDoneTodayForItem("chestsForMultiplayerWonToday");
						_shouldShowChestPrize = true;
						// Removing first keeps a single registration if this branch runs more than
						// once.
						NotificationCenter.RemoveListener(OnChestDialogClosed, NotificationType.ChestDialogClosed);
						NotificationCenter.AddListener(OnChestDialogClosed, NotificationType.ChestDialogClosed);
					}
				}
			}
		} else {
			int nextStarIndex = 0;
			
			int[] thresholds = new int[3];
			thresholds[0] = level.bronzeThreshold;
			thresholds[1] = level.silverThreshold;
			thresholds[2] = level.goldThreshold;
			
			bool allObjectivesMet = TilePuzzleController.Instance.AreAllObjectivesMet();
			int score = StatsManager.GetScore();
			
			// nextStarIndex is captured by the callback and advances as each star appears.
			MyTween.ValueTo(this, 0, score, TIME_TO_ANIMATE_SCORE, animatedScore => {
				scoreLabel.text = string.Format(Localization.Get("gameOverSummary.score"), (int) animatedScore);
				
				// A star appears when the count passes its third of the final score and the final
				// score reaches that star's threshold. Example: score 900 with thresholds
				// 500/800/1000 shows stars at 300 and 600; the third needs 900 >= 1000, so it
				// never shows.
				if(
					allObjectivesMet
					&& nextStarIndex < thresholds.Length
					&& animatedScore >= score / 3 * (nextStarIndex + 1)
					&& score >= thresholds[nextStarIndex]
				) {
					UISprite nextStar = stars[nextStarIndex];
					nextStar.cachedGameObject.SetActive(true);
					nextStar.alpha = 0;
					nextStar.FadeTo(1, .5f);
					// Each star pops in from 1.5 times its cached scale down to it over 0.5 s
					// while fading in.
					nextStar.cachedTransform.localScale = _originalStarScale * 1.5f;
					MyTween.ScaleTo(nextStar, _originalStarScale, .5f, 0, MyTween.Ease.easeInQuad, null, MyTween.Loop.none, int.MaxValue, false);
					SoundManager.Play(starSounds[nextStarIndex]);
					nextStarIndex ++;
				}
			}, 0, MyTween.Ease.easeOutQuad);
			
			// Win or loss is reported once per viewing; the star type comes from the level's score
			// mapping.
			if(!_alreadyInitialisedWindowForThisViewing)
			{
				_alreadyInitialisedWindowForThisViewing = true;
				if(allObjectivesMet)
				{
					MatchableWrapper.Instance.ReportGameWon((int)level.GetStarTypeFromScore(score));
				} else {
					MatchableWrapper.Instance.ReportGameLost();
				}
			}
			
			buttonsForWonMultiplayerLevel.SetActive(false);
			buttonsForLostMultiplayerLevel.SetActive(false);
			// A first win after at least the configured number of losses on this level swaps in
			// the button set with the share button.
			if(allObjectivesMet && !_hasAlreadyWonThisLevel && StatsManager.GetNumLostForLevel(currentLevelIndex) >= LeanplumWrapper.Instance.NumTimesLevelIsLostToShowShareButtonOnFirstWin)
			{
				buttonsForWonLevel.SetActive(false);
				buttonsForWonLevelWithShare.SetActive(true);
			} else {
				buttonsForWonLevel.SetActive(allObjectivesMet);
				buttonsForWonLevelWithShare.SetActive(false);
			}
			
			// Endless runs hide the lost-level buttons regardless of objectives.
			if(isEndless)
			{
				buttonsForLostLevel.SetActive(false);
			} else {
				buttonsForLostLevel.SetActive(!allObjectivesMet);
			}
			
			StartCoroutine(ShowObjectivesCoroutine(level));
			
			// On losing the island's last level while its character is locked, the cage drops from
			// y 1300 to its resting y over 1 s after 0.5 s with easeOutBack; otherwise it is
			// placed at rest at once.
			if(LevelLauncher.Instance.IsCharacterLockedForCurrentIsland() && !allObjectivesMet && MapViewManager.IsLevelAtTheEndOfIsland(currentLevelIndex))
			{
				UpdateCageYPos(1300f);
				MyTween.ValueTo(this, 1300f, _originalCagePosition.y, 1, UpdateCageYPos, delay : .5f, ease : MyTween.Ease.easeOutBack);
			} else {
				UpdateCageYPos(_originalCagePosition.y);
			}
			
			int islandIndex = MapViewManager.GetIslandIndexForLevel(currentLevelIndex);
			// A full island means stars equal levels times 3, so 10 levels need 30;
			// GotAllStarsForIsland sets the flag that keeps this chest from being given again.
			if(allObjectivesMet && StatsManager.NumOfStarsForIsland(islandIndex) == (MapViewManager.GetNumberOfLevelsOnIsland(islandIndex) * 3) && !StatsManager.HasAlreadyGotAllStarsForIsland(islandIndex))
			{
				_shouldShowChestPrize = true;
				NotificationCenter.AddListener(OnChestDialogClosed, NotificationType.ChestDialogClosed);
				StatsManager.GotAllStarsForIsland(islandIndex);
			}
		}
	}
	
	void UpdateCageYPos(float y)
	{
		// Only y changes; x and z stay at the cached originals.
		Vector3 cachedCagePosition = _originalCagePosition;
		cachedCagePosition.y = y;
		cage.localPosition = cachedCagePosition;
	}

	IEnumerator ShowObjectivesCoroutine(LevelTemplate level)
	{
		// Centres the list vertically: each missing objective shifts it down by half of 115 units,
		// so 2 objectives give y = -57.5 and 3 give 0.
		int missingObjectivesFromFullHouse = 3 - level.objectives.Length;
		objectivesTransform.localPosition = new Vector3(0, -missingObjectivesFromFullHouse * 115f / 2f);
		scoreObjective.SetActive(false);

		// All items are hidden first, including any beyond this level's count, so items from an
		// earlier viewing do not linger.
		for(byte j = 0; j < objectives.Length; j = (byte) (j + 1))
		{
			objectives[j].gameObject.SetActive(false);
		}
		
		// With 3 objectives the reveal ends after 2 + 3 × 0.5 + 1 = 4.5 s, when the flag is set
		// and menu music is queued 3 s later.
		yield return new WaitForSeconds(TIME_TO_ANIMATE_SCORE);
		scoreObjective.SetActive(true);
		// Requires objectives to hold at least as many items as the level has objectives.
		for(byte i = 0; i < level.objectives.Length; i = (byte) (i + 1))
		{
			yield return new WaitForSeconds(DELAY_BETWEEN_EACH_OBJECTIVE);
			objectives[i].gameObject.SetActive(true);
			objectives[i].SetObjective(level.objectives[i], i);
		}
		
		yield return new WaitForSeconds(1);
		_alreadySeenGameOverSummaryAnimation = true;
		MusicManager.Instance.PlayMenuMusic(delay: 3f);
	}

	/// <summary>
	/// Same timing and layout as ShowObjectivesCoroutine, using the multiplayer item set.
	/// </summary>
	IEnumerator ShowMultiplayerObjectivesCoroutine(LevelTemplate level)
	{
		int missingObjectivesFromFullHouse = 3 - level.objectives.Length;
		objectivesTransform.localPosition = new Vector3(0, -missingObjectivesFromFullHouse * 115f / 2f);
		multiplayerScoreObjective.SetActive(false);
		
		for(byte j = 0; j < multiplayerObjectives.Length; j = (byte) (j + 1))
		{
			multiplayerObjectives[j].gameObject.SetActive(false);
		}
		
		yield return new WaitForSeconds(TIME_TO_ANIMATE_SCORE);
		multiplayerScoreObjective.SetActive(true);
		for(byte i = 0; i < level.objectives.Length; i = (byte) (i + 1))
		{
			yield return new WaitForSeconds(DELAY_BETWEEN_EACH_OBJECTIVE);
			multiplayerObjectives[i].gameObject.SetActive(true);
			multiplayerObjectives[i].SetObjective(level.objectives[i], i);
		}
		
		yield return new WaitForSeconds(1);
		_alreadySeenGameOverSummaryAnimation = true;
		MusicManager.Instance.PlayMenuMusic(delay: 3f);
	}
	
	public void OnCloseClickedMsg()
	{
		// With a chest pending, the handler stores itself and opens the chest dialog;
		// OnChestDialogClosed clears the flag and calls it again, so the second call navigates.
		if(_shouldShowChestPrize)
		{
			SetActionWhenChestDialogClosed(OnCloseClickedMsg);
		} else {
			// Endless runs leave to the main menu; levels leave to the map.
			if(EndlessModeManager.Instance.HasJustPlayedEndlessMode)
			{
				MenuManager.Instance.OnExitToMainMenuButtonClickedMsg();
			} else {
				MenuManager.Instance.OnExitToMapClickedMsg();
			}
		}
	}
	
	public void OnNextClickedMsg()
	{
		if(_shouldShowChestPrize)
		{
			SetActionWhenChestDialogClosed(OnNextClickedMsg);
		} else {
			// Both the menu and the map are told about the next-level choice.
			MenuManager.Instance.OnNextLevelButtonClickedMsg();
			MapViewManager.Instance.OnNextLevelButtonClicked();
		}
	}
	
	public void OnReplayClickedMsg()
	{
		if(_shouldShowChestPrize)
		{
			SetActionWhenChestDialogClosed(OnReplayClickedMsg);
		} else {
			MenuManager.Instance.OnReplayButtonClickedMsg();
		}
	}

	/// <summary>
	/// Hides this screen before opening the chest; the chest type follows the game mode, and the
	/// single-player chest also unlocks the all-stars achievement.
	/// </summary>
	void SetActionWhenChestDialogClosed(System.Action action)
	{
		_actionWhenClosedChestDialog = action;
		_screenBase.Hide();
		
		if(MultiplayerManager.Instance.IsPlayingAMultiplayerGame)
		{
			openChestDialog.Show(ChestType.forWinningMultiplayerLevel);
		} else {
			AchievementsHelper.Instance.Unlock("COLLECTED_ALL_STARS_ON_ISLAND_ACHIEVEMENT_ID");
			openChestDialog.Show(ChestType.forCollectingAllStars);
		}
	}
	
	void OnChestDialogClosed(Notification note)
	{
		// One-shot: the listener is removed and the flag cleared before the stored action runs,
		// since that action re-enters a handler that checks the flag.
		NotificationCenter.RemoveListener(OnChestDialogClosed, NotificationType.ChestDialogClosed);
		_shouldShowChestPrize = false;
		if(_actionWhenClosedChestDialog != null)
		{
			_actionWhenClosedChestDialog();
		}
	}

	void OnReceivedLeaderboardScores(Notification note)
	{
		// Scores are processed only when logged in and the data is non-empty.
		if(!FacebookHelper.Instance.IsLoggedIn())
		{
			return;
		}

		Score[] data = (Score[]) note.data;

		if(data == null || data.Length == 0)
		{
			return;
		}

		int localPlayerScore = StatsManager.GetScore();
		List<Score> beatenFriends = new List<Score>();
		for(int i = 0; i < data.Length; i++)
		{
			Score friendScore = data[i];

			//dont process local player
			if(friendScore.user.id != FacebookHelper.UserId)
			{
				//beat friend (only for the first time you beat them on this level)
				if(localPlayerScore > friendScore.score && !HasAlreadyBeatenFriend(friendScore.user))
				{
					beatenFriends.Add(friendScore);
					SetHasAlreadyBeatenFriend(friendScore.user, true);
				}

				//friend beats you
				if(localPlayerScore < friendScore.score && HasAlreadyBeatenFriend(friendScore.user))
				{
					SetHasAlreadyBeatenFriend(friendScore.user, false);
				}
			}
		}

		// The dialog opens only if this batch had at least one newly beaten friend.
		if(beatenFriends.Count > 0)
		{
			friendsBeatenDialog.Show(beatenFriends);
		}
	}

	bool HasAlreadyBeatenFriend(User user)
	{
		// The key combines the friend id and the current level index, so each friend is tracked
		// separately on each level.
		return AVPrefs.GetInt("HasBeaten" + user.id + "onLevel" + LevelLauncher.Instance.CurrentLevelIndex, 0) == 1;
	}

	void SetHasAlreadyBeatenFriend(User user, bool value)
	{
		AVPrefs.SetInt("HasBeaten" + user.id + "onLevel" + LevelLauncher.Instance.CurrentLevelIndex, value ? 1 : 0);
		AVPrefs.Save();
	}

	public void OnShareEndlessResultClickedMsg()
	{
		// Range(0, 2) gives 0 or 1, so randomPicNumber is 1 or 2; it sets the link parameter and
		// the image name ending 01 or 02.
		int randomPicNumber = Random.Range(0, 2) + 1;
		
	    FB.ShareLink(
	        contentURL :
                new System.Uri("https://game.example/app?endless" + "=" + randomPicNumber),
	        contentTitle : string.Format(Localization.Get("endlessMode.share.title"), EndlessModeManager.Instance.RoundNumber),
	        contentDescription : Localization.Get("endlessMode.share.text"),
	        photoURL : new System.Uri(string.Format("{0}ForFacebook/phoenix_challenge_0{1}.jpg", "https://cdn.example/", randomPicNumber)),
	        callback : (IShareResult result) => {
				// The share event is sent only when the result has no error.
				if(string.IsNullOrEmpty(result.Error))
				{
					Mixpanel.SendEvent("Shared Endless Result", "pic_number", randomPicNumber);
				}
	    });
	}
	
	public void OnShareHardLevelWonCLickedMsg()
	{
        int currentLevelIndex = LevelLauncher.Instance.CurrentLevelIndex;
        // The title shows the 1-based level number.
        int numberLevel = currentLevelIndex + 1;
        
	    FB.ShareLink(
	        contentURL : new System.Uri("https://game.example/app/"),
	        contentTitle : string.Format(Localization.Get("facebook.shareWonLevel.text"), numberLevel),
	        contentDescription : Localization.Get("facebook.shareWonLevel.description"),
	        photoURL : new System.Uri("https://cdn.example/ForFacebook/LevelImages/levelThumbnail.jpg")
	    );
	}
}
