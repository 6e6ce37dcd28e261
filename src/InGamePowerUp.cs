/*
 * Runs one in-game power-up button. On each game start it takes the power-up for its slot index
 * from the current level, shows the owned count and recharge progress, and unlocks or locks itself
 * according to tutorial and multiplayer rules. A click runs a flow for that power-up type, and the
 * flow advances on notifications such as tile selection, swipes, word matching and cancellation.
 * Each flow adds temporary listeners through RegisterNotificationListener, and FinishedPowerUp
 * removes them all at once; UsedPowerUp consumes one item and then finishes. Static fields hold
 * the step counter, the letter tile, the queued click and the joker count, and every button reads
 * and writes them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class InGamePowerUp : MonoBehaviour
{
	/// <summary>
	/// Shown while the button is locked. AttractAttention treats its enabled state as the locked
	/// flag.
	/// </summary>
	public UISprite lockedSprite;
	public UISprite icon;
	public UISprite rechargingSprite;
	public UILabel countLabel;
	public UISprite countBg;
	/// <summary>
	/// Index into the current level's inGamePowerUps array. If the level lists fewer entries, this
	/// button stays locked for that game.
	/// </summary>
	public int powerUpIndex;
	public TilePlaceHolder tilePlaceHolder;
	public Tile letterTilePrefab;
	public NGUIParticleSystem replenishedSparkles;
	public GameObject attentionHighlight;
	public GameObject freeLabel;

	/// <summary>
	/// Set by HandlePowerUp to the item whose flow started most recently. Nothing in this class
	/// clears it.
	/// </summary>
	public static TypocalyptoInventoryItem currentPowerUp;
	/// <summary>
	/// Set when a joker letter is confirmed or the longest-word flow runs. Cleared at game start
	/// and when the joker count drops to zero.
	/// </summary>
	public static bool usedWordRelatedPowerUp;
	/// <summary>
	/// The joker button stores its own transform here at game start.
	/// </summary>
	public static Transform jokerPowerUpTransform;

	private static Color FADED_OUT_COLOR = new Color(0.5f, 0.5f, 0.5f);

	/// <summary>
	/// Step of the running flow, shared by every button. 0 means idle and 1 means started. The
	/// letter slot uses 2 for a captured letter that is not in the word and 3 for a letter that is
	/// in the word. Switch tiles uses 2 after the first tile is picked.
	/// </summary>
	private static int _currentStep;
	/// <summary>
	/// A pooled tile that every letter-slot button shares. It is spawned once and reused in later
	/// games.
	/// </summary>
	private static Tile _letterTile;
	/// <summary>
	/// The button that was clicked while the puzzle was busy. OnPuzzleIdleState replays its click
	/// on the next idle state.
	/// </summary>
	private static InGamePowerUp _queuedPowerUp;
	private static bool _isLongestWordInProgress;
	/// <summary>
	/// Number of jokers in the word being built that are not yet consumed. OnPreWordMatchedForJoker
	/// consumes one item per joker.
	/// </summary>
	private static int _numOfJokersBeingUsed;

	/// <summary>
	/// Set after a buy request. OnInventoryUpdated then clicks again once the count becomes
	/// positive.
	/// </summary>
	private bool _isWaitingForPlayerToBuyPack;
	private int _count;
	/// <summary>
	/// A free item that UpdateCountLabel grants when the level tutorial needs this power-up and
	/// none is owned. Consume spends it without touching the inventory.
	/// </summary>
	private bool _wasGivenFreeForTutorial;
	/// <summary>
	/// Blocks a second free grant in the same game once the first free item is spent.
	/// </summary>
	private bool _freeOneGivenForTutorialAlreadyConsumed;
	private TweenAlpha _attentionHighlightTween;
	private Tile _startTileWhenSwipingForRemove3RowsOrColumnsPowerUp;
	private Tile _firstTileToSwitch;
	private bool _isSelectingJoker;
	private LetterForJoker _selectedJokerLetter;
	private bool _isShowingAttentionHighlight;
	private List<string> _longestWords;
	/// <summary>
	/// Overwritten from the level data in OnGameStart. This value only matters before the first
	/// game starts.
	/// </summary>
	private TypocalyptoInventoryItem _inventoryItem = TypocalyptoInventoryItem.remove3RowsOrColumnsPowerUp;
	/// <summary>
	/// The listeners added by RegisterNotificationListener. UnregisterNotificationListeners removes
	/// them together.
	/// </summary>
	private List<NotificationDelegateInfo> _delegates = new List<NotificationDelegateInfo>();

	public TypocalyptoInventoryItem PowerUp
	{
		get
		{
			return _inventoryItem;
		}
	}

	public static bool IsLongestWordInProgress
	{
		get
		{
			return _isLongestWordInProgress;
		}
	}

	private void Awake()
	{
		_attentionHighlightTween = attentionHighlight.GetComponent<TweenAlpha>();
	}

	private void OnEnable()
	{
		// Clears the shared queued click and longest-word flag so that values left from an earlier
		// enable are not acted on.
		_queuedPowerUp = null;
		_isLongestWordInProgress = false;

		NotificationCenter.AddListener(OnGameStart, NotificationType.GameStart);
		NotificationCenter.AddListener(OnGameLost, NotificationType.GameLost);
		NotificationCenter.AddListener(OnInventoryUpdated, NotificationType.InventoryUpdated);
		NotificationCenter.AddListener(OnPuzzleIdleState, NotificationType.PuzzleIdleState);
		NotificationCenter.AddListener(OnCancelledBuyingPowerUp, NotificationType.CancelledBuyingPowerUp);

		attentionHighlight.SetActive(false);
		freeLabel.SetActive(false);
	}

	private void OnDisable()
	{
		// While the app is quitting, no listeners are removed.
		if (App.isQuitting)
		{
			return;
		}

		NotificationCenter.RemoveListener(OnGameStart, NotificationType.GameStart);
		NotificationCenter.RemoveListener(OnGameLost, NotificationType.GameLost);
		NotificationCenter.RemoveListener(OnInventoryUpdated, NotificationType.InventoryUpdated);
		NotificationCenter.RemoveListener(OnPuzzleIdleState, NotificationType.PuzzleIdleState);
		NotificationCenter.RemoveListener(OnCancelledBuyingPowerUp, NotificationType.CancelledBuyingPowerUp);

		// Also removes the tutorial and joker listeners, which OnGameStart adds only for some
		// levels and items.
		NotificationCenter.RemoveListener(OnShowNextTutorialStep, NotificationType.ShowNextTutorialStep);
		NotificationCenter.RemoveListener(OnFinishedTutorial, NotificationType.FinishedTutorial);
		NotificationCenter.RemoveListener(OnJokersRestored, NotificationType.JokersRestored);
		NotificationCenter.RemoveListener(OnWordBeingBuiltUpdateForJoker, NotificationType.WordBeingBuiltUpdate);
		NotificationCenter.RemoveListener(OnRemovedJoker, NotificationType.RemovedJoker);
	}

	private void OnGameStart(Notification note)
	{
		// Resets the per-game state that every button shares, whether or not this slot gets a
		// power-up.
		usedWordRelatedPowerUp = false;

		replenishedSparkles.gameObject.SetActive(false);
		_wasGivenFreeForTutorial = false;
		_freeOneGivenForTutorialAlreadyConsumed = false;
		// The letter slot ignores taps on its placeholder until a letter is captured.
		// HandleLetterSlotPowerUp step 2 turns this collider back on.
		tilePlaceHolder.GetComponent<Collider>().enabled = false;

		// Example: a level listing two power-ups gives an item to the buttons with index 0 and 1.
		// The button with index 2 takes the else branch and is locked.
		if (powerUpIndex < TilePuzzleController.Instance.CurrentLevel.inGamePowerUps.Length)
		{
			_inventoryItem = TilePuzzleController.Instance.CurrentLevel.inGamePowerUps[powerUpIndex];
			// Rechargeable items start a coroutine that updates the icon fill once per second.
			// Other items show a full icon with no overlay.
			if (GenericInventoryManager<TypocalyptoInventoryItem>.Instance.IsItemRechargeable(_inventoryItem))
			{
				StartCoroutine(CheckIfIsRechargingCoroutine());
			}
			else
			{
				rechargingSprite.enabled = false;
				icon.fillAmount = 1f;
			}

			SetEnabled(true);

			LevelTutorial tutorial = TutorialManager.Instance.GetTutorialForCurrentLevel();
			if (tutorial != null)
			{
				NotificationCenter.AddListener(OnFinishedTutorial, NotificationType.FinishedTutorial);
				NotificationCenter.AddListener(OnShowNextTutorialStep, NotificationType.ShowNextTutorialStep);
				// A positive canUsePowerUpsAfterStep keeps the button locked until
				// OnShowNextTutorialStep reaches that step.
				if (tutorial.canUsePowerUpsAfterStep > 0)
				{
					SetEnabled(false);
				}
			}
			// SetEnabled also forces a lock while this tutorial runs. OnFinishedTutorial later
			// unlocks the button.
			if (DecipherTutorial.Instance.IsInTutorial)
			{
				NotificationCenter.AddListener(OnFinishedTutorial, NotificationType.FinishedTutorial);
				SetEnabled(false);
			}

			if (_inventoryItem == TypocalyptoInventoryItem.letterSlotPowerUp)
			{
				// The shared tile is spawned only on the first game. Later games reset and
				// reparent the same tile.
				if (_letterTile == null)
				{
					_letterTile = Pool.Get(letterTilePrefab, 1).Spawn(false, null).GetComponent<Tile>();
				}
				_letterTile.tileColor = TileColor.Unset;
				NGUITools.AdjustDepth(_letterTile.gameObject, 3);
				tilePlaceHolder.SetTile(_letterTile);
				Transform letterTileTransform = _letterTile.transform;
				// Parents the tile to this button at the local origin, so a captured letter
				// appears on the button. The tile stays hidden until a letter is taken from the
				// board.
				letterTileTransform.parent = transform;
				letterTileTransform.localScale = Vector3.one;
				letterTileTransform.localPosition = Vector3.zero;
				InitialiseLetterTile();
				_letterTile.gameObject.SetActive(false);
			}
			else if (_inventoryItem == TypocalyptoInventoryItem.joker)
			{
				// Only the joker listens for restored jokers, word updates and joker removal.
				// These listeners stay for the whole enable period, and FinishedPowerUp does not
				// remove them.
				jokerPowerUpTransform = transform;
				NotificationCenter.AddListener(OnJokersRestored, NotificationType.JokersRestored);
				NotificationCenter.AddListener(OnWordBeingBuiltUpdateForJoker, NotificationType.WordBeingBuiltUpdate);
				NotificationCenter.AddListener(OnRemovedJoker, NotificationType.RemovedJoker);
			}

			// Both sprites show the power-up icon. The recharging sprite is drawn together with
			// the partly filled icon.
			rechargingSprite.spriteName = icon.spriteName = _inventoryItem.GetSpriteName();
			_currentStep = 0;
			UpdateCountLabel();
		}
		else
		{
			SetEnabled(false);
		}
		// Reset for every slot, including slots the level does not use.
		_isWaitingForPlayerToBuyPack = false;
		_numOfJokersBeingUsed = 0;
	}

	private void OnGameLost(Notification note)
	{
		NotificationCenter.Post(NotificationType.CancelledPowerUp);
	}

	private void OnShowNextTutorialStep(Notification note)
	{
		LevelTutorial tutorial = TutorialManager.Instance.GetTutorialForCurrentLevel();
		// Unlocks at the configured step, or when the step waits for a power-up click. Otherwise
		// it only disables the collider, so the icon looks active but ignores taps.
		if (tutorial.CurrentStepIndex == tutorial.canUsePowerUpsAfterStep)
		{
			SetEnabled(true);
		}
		else if (tutorial.CurrentStep.alsoWaitForNotification && tutorial.CurrentStep.waitOnNotification == NotificationType.ClickedOnInGamePowerUp)
		{
			SetEnabled(true);
		}
		else
		{
			GetComponent<Collider>().enabled = false;
		}
	}

	private void OnFinishedTutorial(Notification note)
	{
		NotificationCenter.RemoveListener(OnShowNextTutorialStep, NotificationType.ShowNextTutorialStep);
		SetEnabled(true);
	}

	private void OnPuzzleIdleState(Notification note)
	{
		// Only the button that stored itself replays the click, after which the queue is cleared.
		if (_queuedPowerUp == this)
		{
			_queuedPowerUp = null;
			HandleClick();
		}

		// The longest-word button pulses while 15 or more letters are on the board and stops
		// pulsing when there are fewer.
		if (_inventoryItem == TypocalyptoInventoryItem.findLongestWord)
		{
			AttractAttention(TilePuzzleController.Instance.GetNumOfLettersOnBoard() >= 15);
		}
	}

	private void OnInventoryUpdated(Notification note)
	{
		TypocalyptoInventoryItem powerUp = (TypocalyptoInventoryItem)note.data;
		// Notifications for other items are ignored, because every button receives them.
		if (powerUp != _inventoryItem)
		{
			return;
		}

		int previousCount = _count;
		UpdateCountLabel();
		// Sparkles play only when the count rises. Example: a count of 0 and a purchase of 3 gives
		// sparkles, and with a buy pending, the step is reset and the button clicks itself again
		// after 0.5 s.
		if (previousCount < _count)
		{
			replenishedSparkles.gameObject.SetActive(true);
			SoundManager.Play(SoundEvent.PowerUpReplenished);
			StartCoroutine(DisableReplenishedSparklesCoroutine());
		}

		if (_isWaitingForPlayerToBuyPack && _count > 0)
		{
			_isWaitingForPlayerToBuyPack = false;
			_currentStep = 0;
			StartCoroutine(DelayedClick());
		}
	}

	private IEnumerator DelayedClick()
	{
		yield return new WaitForSeconds(0.5f);
		OnClick();
	}

	/// <summary>
	/// Stops emission after 2 s, waits 1 s more, then hides the system and turns emission back on
	/// for the next replenish.
	/// </summary>
	private IEnumerator DisableReplenishedSparklesCoroutine()
	{
		yield return new WaitForSeconds(2f);
		replenishedSparkles.isEmitting = false;
		yield return new WaitForSeconds(1f);
		replenishedSparkles.gameObject.SetActive(false);
		replenishedSparkles.isEmitting = true;
	}

	private void OnCancelledBuyingPowerUp(Notification note)
	{
		TypocalyptoInventoryItem powerUp = (TypocalyptoInventoryItem)note.data;
		// Leaves the waiting state so that a later purchase does not start the flow by itself.
		if (powerUp == _inventoryItem)
		{
			_currentStep = 0;
			_isWaitingForPlayerToBuyPack = false;
		}
	}

	private void OnClick()
	{
		if (DebugViewManager.isShowingDebug)
		{
			return;
		}

		// During a level tutorial, only items the tutorial needs react to a click, except in the
		// ask-for-help-from-friends tutorial.
		LevelTutorial tutorial = TutorialManager.Instance.GetTutorialForCurrentLevel();
		if (tutorial != null)
		{
			if (!tutorial.IsItemAMustHaveForTutorial(_inventoryItem))
			{
				if (tutorial != TutorialManager.Instance.askForHelpFromFriendsTutorial)
				{
					return;
				}
			}
		}

		// In the idle state the click is handled at once, but only while swiping is enabled. In
		// any other state it is queued for OnPuzzleIdleState.
		if (TilePuzzleController.Instance.CurrentStateID == TilePuzzleStateID.Idle)
		{
			if (GameInput.IsSwipingEnabled)
			{
				HandleClick();
				SoundManager.Play(SoundEvent.SelectPowerUp_Start);
			}
		}
		else
		{
			_queuedPowerUp = this;
			SoundManager.Play(SoundEvent.SelectPowerUp_Start);
		}
	}

	private void HandleClick()
	{
		// While a flow runs, further taps are ignored. The exceptions are the letter slot at step
		// 2 or later, which toggles its letter, and the joker, which adds another joker.
		if (_currentStep > 0 || _numOfJokersBeingUsed > 0)
		{
			// A tap on the filled letter slot puts its letter into the word or takes it out.
			if (_inventoryItem == TypocalyptoInventoryItem.letterSlotPowerUp && _currentStep >= 2)
			{
				HandleLetterSlotPowerUp();
				return;
			}
			if (_inventoryItem != TypocalyptoInventoryItem.joker)
			{
				return;
			}
		}

		_currentStep = 1;
		// With none owned, a buy request is posted instead of the flow. The step stays at 1 until
		// the purchase or the cancellation resets it.
		if (_count > 0)
		{
			SoundManager.Loop(SoundEvent.SelectPowerUp_Loop);
			NotificationCenter.Post(NotificationType.ClickedOnInGamePowerUp);
			HandlePowerUp();
		}
		else
		{
			NeedsToBuyPowerUp();
		}
	}

	private void NeedsToBuyPowerUp()
	{
		// OnInventoryUpdated and OnCancelledBuyingPowerUp read this flag to finish or drop the
		// pending click.
		_isWaitingForPlayerToBuyPack = true;
		NotificationCenter.Post(NotificationType.NeedsToBuyPowerUpPack, _inventoryItem);
	}

	private void HandlePowerUp()
	{
		currentPowerUp = _inventoryItem;
		// Power-ups that act on the whole board go through ConfirmPowerUp first. The others ask
		// for a tile, a swipe or a letter. An item with no case does nothing beyond setting
		// currentPowerUp.
		switch (_inventoryItem)
		{
		case TypocalyptoInventoryItem.removeSingleTilePowerUp:
			HandleRemoveSingleTilePowerUp();
			break;
		case TypocalyptoInventoryItem.letterSlotPowerUp:
			HandleLetterSlotPowerUp();
			break;
		case TypocalyptoInventoryItem.removeAllBlockersPowerUp:
			ConfirmPowerUp(HandleRemoveAllBlockersPowerUp);
			break;
		case TypocalyptoInventoryItem.placeStripedTilePowerUp:
			HandlePlaceStripedTilePowerUp();
			break;
		case TypocalyptoInventoryItem.placeBombTilePowerUp:
			HandlePlaceBombTilePowerUp();
			break;
		case TypocalyptoInventoryItem.placeGemPowerUp:
			HandlePlaceGemTilePowerUp();
			break;
		case TypocalyptoInventoryItem.increaseMultipliersPowerUp:
			ConfirmPowerUp(HandleIncreaseMultipliersPowerUp);
			break;
		case TypocalyptoInventoryItem.freezeTimedLettersPowerUp:
			ConfirmPowerUp(HandleFreezeTimedLettersPowerUp);
			break;
		case TypocalyptoInventoryItem.remove3RowsOrColumnsPowerUp:
			HandleRemove3RowsOrColumnsPowerUp();
			break;
		case TypocalyptoInventoryItem.switchTilesPowerUp:
			HandleSwitchTilesPowerUp();
			break;
		case TypocalyptoInventoryItem.joker:
			HandleJoker();
			break;
		case TypocalyptoInventoryItem.findLongestWord:
			ConfirmPowerUp(HandleFindLongestWord);
			break;
		default:
			break;
		}
	}

	private void OnCancelledPowerUp(Notification note)
	{
		// Runs for any cancellation during a flow. It turns swiping back on and ends the flow
		// without consuming an item.
		NotificationCenter.Post(NotificationType.StoppedSelectionOfTileForPowerup);
		GameInput.IsSwipingEnabled = true;
		FinishedPowerUp();
	}

	private void SetEnabled(bool isEnabled)
	{
		// A multiplayer game without the power-up toggle, or a running decipher tutorial, forces
		// the lock whatever the caller asked.
		if ((MultiplayerManager.Instance.IsPlayingAMultiplayerGame && !MultiplayerManager.Instance.allowPowerupsToggle.value) || DecipherTutorial.Instance.IsInTutorial)
		{
			isEnabled = false;
		}
		lockedSprite.enabled = !isEnabled;
		// The chained assignment gives the same flag to the collider, icon, count label, count
		// background and recharging sprite.
		GetComponent<Collider>().enabled = (icon.enabled = (countLabel.enabled = (countBg.enabled = (rechargingSprite.enabled = isEnabled))));
	}

	private void UpdateCountLabel()
	{
		_count = GenericInventoryManager<TypocalyptoInventoryItem>.Instance.GetItemCount(_inventoryItem);
		// Example: the inventory holds 0, the tutorial needs this item and no free item was given
		// yet, so the count becomes 1 and the label shows 1. After Consume spends it, the consumed
		// flag stops a new grant and the label shows the plus sign.
		if (_count == 0 && !_wasGivenFreeForTutorial && !_freeOneGivenForTutorialAlreadyConsumed && TutorialManager.Instance.IsItemAMustHaveForCurrentLevelTutorial(_inventoryItem))
		{
			_wasGivenFreeForTutorial = true;
			_count = 1;
			icon.fillAmount = 1f;
		}

		// A count of zero shows the add background and a plus sign, which invites a purchase.
		if (_count == 0)
		{
			countBg.spriteName = "powerUp_addBg";
			countLabel.text = "+";
		}
		else
		{
			countBg.spriteName = "powerUp_amountBg";
			countLabel.text = _count.ToString();
			icon.fillAmount = 1f;
		}
	}

	private void ConfirmPowerUp(Action action)
	{
		// Swiping is blocked until the player confirms. The confirm callback turns swiping back on
		// and runs the action. A cancellation goes to OnCancelledPowerUp instead.
		GameInput.IsSwipingEnabled = false;
		ShowHighlightBoard();
		ShowHelpForStep(1, delegate
		{
			GameInput.IsSwipingEnabled = true;
			if (action != null)
			{
				action();
			}
		});
		RegisterNotificationListener(OnCancelledPowerUp, NotificationType.CancelledPowerUp);
	}

	private void ShowHelpForStep(int stepNumber, Action action = null)
	{
		// The help key combines the item's enum name and the step. For example, step 2 of
		// switchTilesPowerUp gives powerUpHelp.switchTilesPowerUp.step2.
		InGamePowerUpInstructionInfo data = new InGamePowerUpInstructionInfo
		{
			confirmAction = action,
			helpKey = "powerUpHelp." + _inventoryItem + ".step" + stepNumber
		};
		NotificationCenter.Post(NotificationType.ShowHelpForPowerUp, data);
	}

	private void HideHelp()
	{
		NotificationCenter.Post(NotificationType.HideHelpForPowerUp);
	}

	private void ShowHighlightBoard()
	{
		NotificationCenter.Post(NotificationType.HighlightBoard, true);
	}

	private void HideHighlightBoard()
	{
		NotificationCenter.Post(NotificationType.HighlightBoard, false);
	}

	private void UsedPowerUp()
	{
		// Consumes before finishing, so the count label is updated before the flow-end
		// notifications go out.
		Consume();
		FinishedPowerUp();
	}

	private void Consume()
	{
		// The achievement and inventory are touched only for owned items. A free tutorial item
		// instead sets its consumed flag, rechecks recharging and refreshes the label, which then
		// shows the real inventory count.
		if (!_wasGivenFreeForTutorial)
		{
			AchievementsHelper.Instance.Increment("ACHIEVEMENT_ID_PLACEHOLDER");
			GenericInventoryManager<TypocalyptoInventoryItem>.Instance.Consume(_inventoryItem);
		}
		else
		{
			_freeOneGivenForTutorialAlreadyConsumed = true;
			_wasGivenFreeForTutorial = false;
			GenericInventoryManager<TypocalyptoInventoryItem>.Instance.CheckIfShouldRecharge(_inventoryItem);
			UpdateCountLabel();
		}
	}

	private void FinishedPowerUp()
	{
		// Ends any flow. It resets the step, removes the temporary listeners, clears the
		// tile-select and swipe-wait input modes, hides the overlays and help, and removes the
		// board fade.
		_currentStep = 0;
		UnregisterNotificationListeners();
		GameInput.isSelectingTileForPowerUp = false;
		GameInput.isWaitingForSwipeForPowerUp = false;
		HideHighlightBoard();
		HideHelp();

		SoundManager.Stop(SoundEvent.SelectPowerUp_Loop);
		SoundManager.Play(SoundEvent.SelectPowerUp_End);

		ShowAllTilesAsFadedOutExceptTile(false, null);

		// The hint is restarted after every power-up except single-tile removal.
		if (_inventoryItem != TypocalyptoInventoryItem.removeSingleTilePowerUp)
		{
			TilePuzzleController.Instance.ShowHint();
		}

		NotificationCenter.Post(NotificationType.FinishedInGamePowerUp);
	}

	private static void RemoveTile(TilePlaceHolder tph)
	{
		// An occupied holder queues its tile for deletion. An empty blocker holder is hit as if a
		// neighbour matched. Removal and the transition run in both cases.
		if (tph.tile != null)
		{
			TilePuzzleController.Instance.QueueTileForDeletion(tph.tile, true);
		}
		else if (tph is BlockerPlaceHolder)
		{
			tph.OnMatchNeighbour(0f);
		}

		TilePuzzleController.Instance.RemoveTiles();
		TilePuzzleController.Instance.SetTransition(TilePuzzleTransition.RemovedTiles);
	}

	private static void ShowAllTilesAsFadedOutExceptTile(bool isFadedOut, TilePlaceHolder tph)
	{
		TilePlaceHolder[] tilePlaceHolders = TilePuzzleController.Instance.puzzleGrid.tilePlaceHolders;
		// Null holders in the grid array are skipped. Fading also clears every highlight, so only
		// the chosen holder stays highlighted.
		foreach (TilePlaceHolder tp in tilePlaceHolders)
		{
			if (tp != null)
			{
				tp.ShowAsFadedOut(isFadedOut, FADED_OUT_COLOR, 0.25f);
				if (isFadedOut)
				{
					tp.Highlight(false);
				}
			}
		}

		// The chosen holder gets the opposite fade of the rest and is highlighted.
		if (tph != null)
		{
			tph.ShowAsFadedOut(!isFadedOut, FADED_OUT_COLOR, 0.25f);
			tph.Highlight(true);
		}
	}

	/// <summary>
	/// Shared flow for power-ups that target one tile. A valid tap highlights that holder and asks
	/// for confirmation. Confirming runs onSelectedTile, plays the lightning effect and consumes
	/// the item. Invalid taps are ignored and selection stays open.
	/// </summary>
	private void SelectTilePowerUp(Action<TilePlaceHolder> onSelectedTile, TileCheckDelegate isTileValidForPowerup = null)
	{
		NotificationCenter.Post(NotificationType.StartedSelectionOfTileForPowerup);
		TilePuzzleController.Instance.StopHint();
		ShowHelpForStep(1);
		ShowHighlightBoard();

		RegisterNotificationListener(OnCancelledPowerUp, NotificationType.CancelledPowerUp);
		RegisterNotificationListener(OnCancelledPowerUp, NotificationType.OfferToContinuePlaying);

		GameInput.isSelectingTileForPowerUp = true;
		NotificationCenter.OnNotificationDelegate onPlaceHolderSelected = delegate(Notification note)
		{
			TilePlaceHolder tph = (TilePlaceHolder)note.data;
			// A null check accepts every tile. Tapping another valid tile before confirming calls
			// ConfirmPowerUp again, and RegisterNotificationListener keeps the cancel listener
			// from being added twice.
			if (isTileValidForPowerup == null || isTileValidForPowerup(tph))
			{
				ShowAllTilesAsFadedOutExceptTile(true, tph);
				ConfirmPowerUp(delegate
				{
					NotificationCenter.Post(NotificationType.StoppedSelectionOfTileForPowerup);
					onSelectedTile(tph);
					FXUtils.Instance.CreateLightningFromGod(tph.transform.position);
					UsedPowerUp();
				});
			}
		};
		RegisterNotificationListener(onPlaceHolderSelected, NotificationType.SelectedTileForPowerUp);
	}

	private void RegisterNotificationListener(NotificationCenter.OnNotificationDelegate delegateMethod, NotificationType notificationType)
	{
		// A pair of identical delegate and type is added only once. Two delegates made from the
		// same method on the same instance compare equal, so repeated setup within one flow does
		// not stack listeners.
		if (!AlreadyRegisteredNotification(delegateMethod, notificationType))
		{
			NotificationCenter.AddListener(delegateMethod, notificationType);
			_delegates.Add(new NotificationDelegateInfo(delegateMethod, notificationType));
		}
	}

	private bool AlreadyRegisteredNotification(NotificationCenter.OnNotificationDelegate delegateMethod, NotificationType notificationType)
	{
		for (int i = 0; i < _delegates.Count; i++)
		{
			NotificationDelegateInfo info = _delegates[i];
			if (info.delegateMethod == delegateMethod && info.notificationType == notificationType)
			{
				return true;
			}
		}

		return false;
	}

	private void UnregisterNotificationListeners()
	{
		for (int i = 0; i < _delegates.Count; i++)
		{
			NotificationDelegateInfo info = _delegates[i];
			NotificationCenter.RemoveListener(_delegates[i].delegateMethod, info.notificationType);
		}
		// Cleared after removal, so the next flow starts with an empty list.
		_delegates.Clear();
	}

	private void HandleRemoveSingleTilePowerUp()
	{
		SelectTilePowerUp(delegate(TilePlaceHolder tph)
		{
			// Letters are marked as removed by a power-up before removal. Empty holders and
			// non-letter tiles skip this step.
			if (tph.tile != null && tph.tile.IsLetter)
			{
				tph.tile.isLetterBeingRemovedBySpecialEffectOrPowerUp = true;
			}
			RemoveTile(tph);
		}, IsTileValidForRemoveSingleTilePowerUp);
	}

	private bool IsTileValidForRemoveSingleTilePowerUp(TilePlaceHolder tph)
	{
		// An empty holder is accepted, so a blocker holder with no tile can be hit.
		// Bring-to-bottom tiles and indestructible letters are rejected.
		return tph.tile == null || (!(tph.tile is BringToBottomTile) && !tph.tile.IsLetterIndestructable);
	}

	private bool IsTileANonLetterTile(TilePlaceHolder tph)
	{
		return tph.tile != null && !tph.tile.IsLetter;
	}

	private bool IsTileValidForPlaceBomb(TilePlaceHolder tph)
	{
		// Bomb and stripe targets must be non-letter tiles that are not already that mode, not
		// super bombs, not bring-to-bottom tiles and not indestructible.
		return IsTileANonLetterTile(tph) && tph.tile.tileMode != TileMode.Bomb && tph.tile.tileMode != TileMode.SuperBomb && tph.tile.tileMode != TileMode.BringToBottom && !tph.tile.IsLetterIndestructable;
	}

	private bool IsTileValidForPlaceStripe(TilePlaceHolder tph)
	{
		return IsTileANonLetterTile(tph) && tph.tile.tileMode != TileMode.Striped && tph.tile.tileMode != TileMode.SuperBomb && tph.tile.tileMode != TileMode.BringToBottom && !tph.tile.IsLetterIndestructable;
	}

	private bool IsTileValidForPlaceGem(TilePlaceHolder tph)
	{
		// Gems need any tile, letters included, other than a super bomb, a bring-to-bottom tile or
		// an indestructible letter.
		return tph.tile != null && tph.tile.tileMode != TileMode.SuperBomb && tph.tile.tileMode != TileMode.BringToBottom && !tph.tile.IsLetterIndestructable;
	}

	private void HandleLetterSlotPowerUp()
	{
		// Step 1 waits for a board letter. Step 2 puts the held letter into the word, listens for
		// the word's outcome and moves to 3. Step 3 takes the letter out through LetterDeselected
		// and goes back to 2.
		switch (_currentStep)
		{
		case 1:
			tilePlaceHolder.GetComponent<Collider>().enabled = false;
			ShowHelpForStep(_currentStep);
			ShowHighlightBoard();

			RegisterNotificationListener(OnCancelledPowerUp, NotificationType.CancelledPowerUp);
			RegisterNotificationListener(OnCancelledPowerUp, NotificationType.OfferToContinuePlaying);

			GameInput.isSelectingTileForPowerUp = true;
			RegisterNotificationListener(OnTileSelectedForLetterSlotPowerUp, NotificationType.SelectedTileForPowerUp);
			break;
		case 2:
			tilePlaceHolder.GetComponent<Collider>().enabled = true;
			_letterTile.SelectedLetter();
			NotificationCenter.Post(NotificationType.LetterSelected, _letterTile);

			RegisterNotificationListener(OnPreWordMatchedForLetterSlotPowerUp, NotificationType.PreWordMatched);
			RegisterNotificationListener(OnProcessWordImmediatelyForLetterSlotPowerUp, NotificationType.ProcessWordImmediately);
			RegisterNotificationListener(OnLetterDeselectedForLetterSlotPowerUp, NotificationType.LetterDeselected);
			_currentStep = 3;
			break;
		case 3:
			NotificationCenter.Post(NotificationType.LetterDeselected, _letterTile.letterIndex);
			_currentStep = 2;
			break;
		}
	}

	private void OnTileSelectedForLetterSlotPowerUp(Notification note)
	{
		Tile newTile = ((TilePlaceHolder)note.data).tile;
		// Taps on non-letter tiles are ignored, and selection stays open.
		if (newTile.IsLetter)
		{
			_letterTile.gameObject.SetActive(true);
			// The letter is copied into the slot tile, and the board tile is removed. The item is
			// consumed right away, but the flow stays open at step 2 without calling
			// FinishedPowerUp, so the held letter can be used later.
			_letterTile.ConvertToLetter(newTile.Letter, true);
			RemoveTile(newTile.currentHolder);
			_currentStep++;
			HideHelp();
			HideHighlightBoard();
			UnregisterNotificationListeners();
			Consume();
			GameInput.isSelectingTileForPowerUp = false;
			SoundManager.Stop(SoundEvent.SelectPowerUp_Loop);
		}
	}

	private void OnPreWordMatchedForLetterSlotPowerUp(Notification note)
	{
		// Step 1 tells the ProcessWordImmediately handler that the word matched. The tile is
		// hidden only after the match animation finishes.
		_currentStep = 1;
		RegisterNotificationListener(OnWordAnimationCompleteForLetterSlotPowerUp, NotificationType.WordMatchAnimationComplete);
	}

	private void OnProcessWordImmediatelyForLetterSlotPowerUp(Notification note)
	{
		// When PreWordMatched did not come first, the step is not 1. The letter is then unselected
		// and kept visible at step 2 for a later word.
		if (_currentStep != 1)
		{
			_currentStep = 2;
			_letterTile.DeselectedLetter();
			FinishedPowerUp();
		}
	}

	private void OnWordAnimationCompleteForLetterSlotPowerUp(Notification note)
	{
		_letterTile.gameObject.SetActive(false);
		FinishedPowerUp();
	}

	private void OnLetterDeselectedForLetterSlotPowerUp(Notification note)
	{
		int letterIndex = (int)note.data;
		// Only the removal of the slot's own letter index ends the flow. Other letters leaving the
		// word are ignored.
		if (letterIndex == _letterTile.letterIndex)
		{
			_currentStep = 2;
			_letterTile.DeselectedLetter();
			FinishedPowerUp();
		}
	}

	private void InitialiseLetterTile()
	{
		// Gives the tile a letter, stops its countdown and hides the timer sprite, so it never
		// expires while it waits in the slot.
		_letterTile.ConvertToLetter('a', false);
		_letterTile.CancelLetterTime();
		_letterTile.timeLeftSprite.enabled = false;
		_letterTile.DeselectedLetter();
	}

	private void HandleRemoveAllBlockersPowerUp()
	{
		// The item is consumed only when RemoveAllBlockers calls back.
		TilePuzzleController.Instance.RemoveAllBlockers(delegate
		{
			UsedPowerUp();
		});
	}

	private void HandlePlaceStripedTilePowerUp()
	{
		SelectTilePowerUp(delegate(TilePlaceHolder tph)
		{
			tph.ChangeToStripe(false);
		}, IsTileValidForPlaceStripe);
	}

	private void HandlePlaceBombTilePowerUp()
	{
		SelectTilePowerUp(delegate(TilePlaceHolder tph)
		{
			tph.ChangeToBomb();
		}, IsTileValidForPlaceBomb);
	}

	private void HandlePlaceGemTilePowerUp()
	{
		SelectTilePowerUp(delegate(TilePlaceHolder tph)
		{
			tph.ChangeToGem();
		}, IsTileValidForPlaceGem);
	}

	private void HandleIncreaseMultipliersPowerUp()
	{
		NotificationCenter.Post(NotificationType.IncreaseMultiplierOfLettersOnBoard);
		UsedPowerUp();
	}

	private void HandleFreezeTimedLettersPowerUp()
	{
		Tile[] letterTilesOnBoard = TilePuzzleController.Instance.FindAllLetterTiles(false);
		// With no letters on the board, or only frozen ones, the flow is cancelled and the item is
		// kept.
		if (letterTilesOnBoard == null || letterTilesOnBoard.Length == 0)
		{
			NotificationCenter.Post(NotificationType.CancelledPowerUp);
			return;
		}

		bool haveNonFrozenLettersOnBoard = false;
		for (int i = 0; i < letterTilesOnBoard.Length; i++)
		{
			if (!letterTilesOnBoard[i].LetterTimeCancelled)
			{
				haveNonFrozenLettersOnBoard = true;
				break;
			}
		}

		if (haveNonFrozenLettersOnBoard)
		{
			NotificationCenter.Post(NotificationType.CancelTimeForLettersOnBoard);
			UsedPowerUp();
		}
		else
		{
			NotificationCenter.Post(NotificationType.CancelledPowerUp);
		}
	}

	private void HandleRemove3RowsOrColumnsPowerUp()
	{
		// Two inputs are needed: a tile tap stores the start tile, then a swipe picks the
		// direction. Both listeners are added now, so the swipe only has meaning after the tap.
		ShowHelpForStep(_currentStep);
		ShowHighlightBoard();

		RegisterNotificationListener(OnCancelledPowerUp, NotificationType.CancelledPowerUp);
		RegisterNotificationListener(OnCancelledPowerUp, NotificationType.OfferToContinuePlaying);

		GameInput.isSelectingTileForPowerUp = true;
		RegisterNotificationListener(OnTileSelectedForRemove3RowsOrColumnsPowerUp, NotificationType.SelectedTileForPowerUp);

		GameInput.isWaitingForSwipeForPowerUp = true;
		RegisterNotificationListener(OnSwipeForRemove3RowsOrColumnsPowerUp, NotificationType.SwipeForPowerUp);
	}

	private void OnTileSelectedForRemove3RowsOrColumnsPowerUp(Notification note)
	{
		_startTileWhenSwipingForRemove3RowsOrColumnsPowerUp = ((TilePlaceHolder)note.data).tile;
		GameInput.isSelectingTileForPowerUp = false;
	}

	private void OnSwipeForRemove3RowsOrColumnsPowerUp(Notification note)
	{
		TilePuzzleController tilePuzzleController = TilePuzzleController.Instance;
		PuzzleGrid puzzleGrid = tilePuzzleController.puzzleGrid;
		GridVector startGridCoords = _startTileWhenSwipingForRemove3RowsOrColumnsPowerUp.GridCoord;
		GameInput.isWaitingForSwipeForPowerUp = false;

		Vector2 swipeVector = (Vector2)note.data;
		// Any horizontal part of the swipe vector counts as a row swipe, and only a pure vertical
		// swipe clears columns.
		bool isRowNotColumn = swipeVector.x != 0f;
		if (isRowNotColumn)
		{
			// Clears the start row and the rows just below and above it. Example: a start at (4,2)
			// processes rows 1, 2 and 3 and plays effects at (4,1), (4,2) and (4,3).
			TilePlaceHolder[] rowTilePlaceHolders = puzzleGrid.GetRowPlaceHolders(startGridCoords.y);
			TilePlaceHolder[] bottomRowTilePlaceHolders = puzzleGrid.GetRowPlaceHolders(startGridCoords.y - 1);
			TilePlaceHolder[] topRowTilePlaceHolders = puzzleGrid.GetRowPlaceHolders(startGridCoords.y + 1);
			tilePuzzleController.ProcessStripe(rowTilePlaceHolders, startGridCoords, true);
			tilePuzzleController.ProcessStripe(bottomRowTilePlaceHolders, startGridCoords, true);
			tilePuzzleController.ProcessStripe(topRowTilePlaceHolders, startGridCoords, true);

			for (int i = 0; i < 3; i++)
			{
				PlaceHolder placeHolder = puzzleGrid.GetPlaceHolder(startGridCoords.x, startGridCoords.y - 1 + i);
				// At the grid edge, a neighbour position may return no placeholder, and that
				// effect is skipped.
				if (placeHolder != null)
				{
					FXUtils.Instance.CreateStripeEffect(_startTileWhenSwipingForRemove3RowsOrColumnsPowerUp.tileColor, placeHolder.transform, true);
				}
			}
		}
		else
		{
			// The vertical case clears the start column and both neighbours. Example: a start at
			// (4,2) processes columns 3, 4 and 5.
			TilePlaceHolder[] columnTilePlaceHolders = puzzleGrid.GetColumnPlaceHolders(startGridCoords.x);
			TilePlaceHolder[] leftColumnTilePlaceHolders = puzzleGrid.GetColumnPlaceHolders(startGridCoords.x - 1);
			TilePlaceHolder[] rightColumnTilePlaceHolders = puzzleGrid.GetColumnPlaceHolders(startGridCoords.x + 1);
			tilePuzzleController.ProcessStripe(columnTilePlaceHolders, startGridCoords, false);
			tilePuzzleController.ProcessStripe(leftColumnTilePlaceHolders, startGridCoords, false);
			tilePuzzleController.ProcessStripe(rightColumnTilePlaceHolders, startGridCoords, false);
			for (int j = 0; j < 3; j++)
			{
				PlaceHolder placeHolder = puzzleGrid.GetPlaceHolder(startGridCoords.x - 1 + j, startGridCoords.y);
				if (placeHolder != null)
				{
					FXUtils.Instance.CreateStripeEffect(_startTileWhenSwipingForRemove3RowsOrColumnsPowerUp.tileColor, placeHolder.transform, false);
				}
			}
		}

		TilePuzzleController.Instance.RemoveTiles();
		TilePuzzleController.Instance.SetTransition(TilePuzzleTransition.RemovedTiles);

		// The start tile is cleared, and the next use must tap a new one.
		_startTileWhenSwipingForRemove3RowsOrColumnsPowerUp = null;
		UsedPowerUp();
	}

	private void HandleSwitchTilesPowerUp()
	{
		ShowHelpForStep(_currentStep);
		ShowHighlightBoard();

		RegisterNotificationListener(OnCancelledPowerUp, NotificationType.CancelledPowerUp);
		RegisterNotificationListener(OnCancelledPowerUp, NotificationType.OfferToContinuePlaying);

		GameInput.isSelectingTileForPowerUp = true;
		RegisterNotificationListener(OnTileSelectedForSwitchTilesPowerUp, NotificationType.SelectedTileForPowerUp);
	}

	private void OnTileSelectedForSwitchTilesPowerUp(Notification note)
	{
		// The first tap stores a tile and shows the step-2 help. Tapping the same tile again is
		// ignored.
		if (_currentStep == 1)
		{
			_firstTileToSwitch = ((TilePlaceHolder)note.data).tile;
			_currentStep = 2;
			ShowHelpForStep(_currentStep);
		}
		else
		{
			Tile tile = ((TilePlaceHolder)note.data).tile;
			if (_firstTileToSwitch == tile)
			{
				return;
			}

			// The first tile's color and mode are saved before its holder is changed, so the
			// second holder gets the original values. Both holders then swap color and mode.
			TileColor tileColor = _firstTileToSwitch.tileColor;
			TileMode tileMode = _firstTileToSwitch.tileMode;

			_firstTileToSwitch.currentHolder.ChangeTileTo(tile.tileColor, tile.tileMode);
			tile.currentHolder.ChangeTileTo(tileColor, tileMode);
			_firstTileToSwitch = null;

			GameInput.isSelectingTileForPowerUp = false;
			UsedPowerUp();
		}
	}

	private void HandleJoker()
	{
		// The word may hold at most 15 letters. At that length a message is shown and no joker is
		// started.
		if (WordInProgressManager.Instance.CurrentWordLength >= 15)
		{
			NotificationCenter.Post(NotificationType.EncouragePlayer, string.Format(Localization.Get("feedback.wordMaximumLength"), 15));
		}
		else
		{
			// Jokers in use may not exceed the owned count. Example: with 2 owned and 2 already
			// placed, a third tap posts a buy request.
			if (_numOfJokersBeingUsed >= _count)
			{
				NeedsToBuyPowerUp();
			}
			else
			{
				_selectedJokerLetter = null;
				_isSelectingJoker = true;
				ShowAllTilesAsFadedOutExceptTile(true, null);
				ShowHelpForStep(1);
				ShowHighlightBoard();
				// Counted as soon as selection starts. Cancelling or removing the joker lowers the
				// count through RemoveJoker.
				_numOfJokersBeingUsed++;
				GameInput.IsSwipingEnabled = false;
				GameInput.isLetterSelectingEnabled = false;

				NotificationCenter.Post(NotificationType.ShowLettersForJokerPowerup, transform);

				RegisterNotificationListener(OnSelectedJokerLetter, NotificationType.SelectedJokerLetter);
				RegisterNotificationListener(OnPreWordMatchedForJoker, NotificationType.PreWordMatched);
				RegisterNotificationListener(OnProcessWordImmediatelyForJoker, NotificationType.ProcessWordImmediately);
				// A cancellation runs both handlers. The general one ends the flow, and the joker
				// one closes the letter picker and undoes this joker.
				RegisterNotificationListener(OnCancelledPowerUp, NotificationType.CancelledPowerUp);
				RegisterNotificationListener(OnCancelledPowerUpForJoker, NotificationType.CancelledPowerUp);
			}
		}
	}

	private void OnSelectedJokerLetter(Notification note)
	{
		// The first pick adds a letter to the word and offers confirmation. Later picks only
		// replace the letter and unselect the previous choice.
		if (_selectedJokerLetter == null)
		{
			_selectedJokerLetter = (LetterForJoker)note.data;
			NotificationCenter.Post(NotificationType.AddJokerLetter, _selectedJokerLetter.Letter);
			ShowHelpForStep(1, ConfirmJokerLetterSelection);
		}
		else
		{
			_selectedJokerLetter.Deselect();
			_selectedJokerLetter = (LetterForJoker)note.data;
			NotificationCenter.Post(NotificationType.SetJokerLetter, _selectedJokerLetter.Letter);
		}
	}

	/// <summary>
	/// Closes the picker and restores letter selection. Swiping comes back after a short delay, so
	/// the confirming tap is not read as a swipe. The joker count and its listeners stay until the
	/// word resolves.
	/// </summary>
	private void ConfirmJokerLetterSelection()
	{
		usedWordRelatedPowerUp = true;
		_selectedJokerLetter.Deselect();
		_selectedJokerLetter = null;
		StartCoroutine(DelayedEnableOfSwiping());
		GameInput.isLetterSelectingEnabled = true;

		SoundManager.Stop(SoundEvent.SelectPowerUp_Loop);
		SoundManager.Play(SoundEvent.SelectPowerUp_End);

		HideHelp();
		HideHighlightBoard();
		_isSelectingJoker = false;
		ShowAllTilesAsFadedOutExceptTile(false, null);

		NotificationCenter.Post(NotificationType.HideLettersForJokerPowerup);
	}

	private IEnumerator DelayedEnableOfSwiping()
	{
		// Uses real time, so the delay holds even when the game's time scale is changed.
		float timeToContinue = Time.realtimeSinceStartup + 0.5f;
		while (Time.realtimeSinceStartup < timeToContinue)
		{
			yield return null;
		}
		GameInput.IsSwipingEnabled = true;
	}

	private void OnPreWordMatchedForJoker(Notification note)
	{
		// Consumes one item for each joker in the matched word. Example: two jokers in use consume
		// two.
		for (int i = 0; i < _numOfJokersBeingUsed; i++)
		{
			Consume();
		}
	}

	private void OnProcessWordImmediatelyForJoker(Notification note)
	{
		// Any processed word resets the joker count and ends the flow, whether or not
		// PreWordMatched came first.
		_numOfJokersBeingUsed = 0;
		FinishedPowerUp();
	}

	private void OnRemovedJoker(Notification note)
	{
		LetterTileInProgress deletedLetterTile = (LetterTileInProgress)note.data;
		// The last letter is checked before RemoveJoker runs. Example: in a 5-letter word, index 4
		// is the last letter.
		bool isRemovingLastLetter = deletedLetterTile.letterIndex == WordInProgressManager.Instance.CurrentWordLength - 1;
		RemoveJoker();
		if (isRemovingLastLetter && _isSelectingJoker)
		{
			// With no letter picked yet, the count is lowered a second time.
			if (_selectedJokerLetter == null)
			{
				RemoveJoker();
			}

			CancelJokerSelection();
			// If placed jokers remain, the flow ends but the word-match listeners are added again,
			// so those jokers are still consumed when the word resolves.
			if (_numOfJokersBeingUsed > 0)
			{
				FinishedPowerUp();
				RegisterNotificationListener(OnPreWordMatchedForJoker, NotificationType.PreWordMatched);
				RegisterNotificationListener(OnProcessWordImmediatelyForJoker, NotificationType.ProcessWordImmediately);
			}
		}
	}

	private void RemoveJoker()
	{
		// Clamps at zero. Reaching zero clears the word power-up flag and ends the flow.
		_numOfJokersBeingUsed--;
		if (_numOfJokersBeingUsed <= 0)
		{
			usedWordRelatedPowerUp = false;
			_numOfJokersBeingUsed = 0;
			FinishedPowerUp();
		}
	}

	private void CancelJokerSelection()
	{
		_isSelectingJoker = false;
		StartCoroutine(DelayedEnableOfSwiping());
		GameInput.isLetterSelectingEnabled = true;

		if (_selectedJokerLetter != null)
		{
			_selectedJokerLetter.Deselect();
			_selectedJokerLetter = null;
			NotificationCenter.Post(NotificationType.CancelledJokerLetter);
		}

		NotificationCenter.Post(NotificationType.HideLettersForJokerPowerup);
	}

	private void OnCancelledPowerUpForJoker(Notification note)
	{
		CancelJokerSelection();
		RemoveJoker();
	}

	private void OnJokersRestored(Notification note)
	{
		// Sets the joker count from the notification data. With any jokers present, it waits again
		// for the word's outcome.
		_numOfJokersBeingUsed = (int)note.data;
		if (_numOfJokersBeingUsed > 0)
		{
			RegisterNotificationListener(OnPreWordMatchedForJoker, NotificationType.PreWordMatched);
			RegisterNotificationListener(OnProcessWordImmediatelyForJoker, NotificationType.ProcessWordImmediately);
		}
	}

	private void OnWordBeingBuiltUpdateForJoker(Notification note)
	{
		string wordBeingBuild = (string)note.data;
		// The joker button pulses once the word being built has two or more letters.
		AttractAttention(wordBeingBuild.Length >= 2);
	}

	private void AttractAttention(bool isAttracting)
	{
		// A locked button never pulses or stops pulsing.
		if (lockedSprite.enabled)
		{
			return;
		}

		// Any call cancels a pending start, so the highlight appears only when attraction is still
		// wanted 2 s later.
		CancelInvoke("StartAttractAttention");

		if (isAttracting)
		{
			if (!_isShowingAttentionHighlight)
			{
				Invoke("StartAttractAttention", 2f);
			}
		}
		else
		{
			// Stopping plays the tween backward once instead of ping-ponging.
			_isShowingAttentionHighlight = false;
			_attentionHighlightTween.style = UITweener.Style.Once;
			_attentionHighlightTween.PlayReverse();
		}
	}

	private void StartAttractAttention()
	{
		_isShowingAttentionHighlight = true;
		attentionHighlight.SetActive(true);
		// PingPong keeps the highlight pulsing until AttractAttention stops it.
		_attentionHighlightTween.style = UITweener.Style.PingPong;
		_attentionHighlightTween.PlayForward();
		_attentionHighlightTween.ResetToBeginning();
	}

	private void HandleFindLongestWord()
	{
		// Pauses the game timer and marks the flow as running until the word is processed or no
		// word is found.
		_isLongestWordInProgress = true;
		GameInput.IsGameTimerPaused = true;

		// This runs as ConfirmPowerUp's action. Posting a cancellation triggers
		// OnCancelledPowerUp, which ends the confirmation state and removes its listeners before
		// the search starts.
		NotificationCenter.Post(NotificationType.CancelledPowerUp);
		usedWordRelatedPowerUp = true;

		WordMatcher.Instance.ResetWord(false);

		NotificationCenter.Post(NotificationType.UI_ShowBlockingThrobbler);
		Tile[] lettersCurrentlyOnBoard = TilePuzzleController.Instance.FindAllLetterTiles(true);
		char[] charactersCurrentlyOnboard = new char[lettersCurrentlyOnBoard.Length];
		for (int i = 0; i < lettersCurrentlyOnBoard.Length; i++)
		{
			charactersCurrentlyOnboard[i] = lettersCurrentlyOnBoard[i].Letter;
		}
		// Null marks the lookup as not done. The callback may fill it at once or later, and the
		// coroutine waits for either.
		_longestWords = null;
		WordMatcher.Instance.GetLongestWordsWithLetters(charactersCurrentlyOnboard, delegate(List<string> longestWords)
		{
			_longestWords = longestWords;
		});

		StartCoroutine(SelectLettersAndSubmitCoroutine(lettersCurrentlyOnBoard));
	}

	private IEnumerator SelectLettersAndSubmitCoroutine(Tile[] letterTiles)
	{
		NotificationCenter.Post(NotificationType.EnableLetterSelection, false);
		// Swiping is forced off on every frame until the lookup returns.
		while (_longestWords == null)
		{
			GameInput.IsSwipingEnabled = false;
			yield return null;
		}

		NotificationCenter.Post(NotificationType.UI_HideBlockingThrobbler);

		// With no word found, input and the timer are restored, the flow ends, and no item is
		// consumed.
		if (_longestWords.Count == 0)
		{
			NotificationCenter.Post(NotificationType.EncouragePlayer, "feedback.noWordFound");
			GameInput.IsSwipingEnabled = true;
			NotificationCenter.Post(NotificationType.EnableLetterSelection, true);
			FinishedPowerUp();
			GameInput.IsGameTimerPaused = false;
			_isLongestWordInProgress = false;
		}
		else
		{
			int randomIndex = TilePuzzleController.Instance.GetRandomNumber(0, _longestWords.Count);
			string longestWord = _longestWords[randomIndex];
			// Letters are selected in word order. For each character, the first matching tile that
			// is not already selected is used, so repeated letters take different tiles. A
			// character with no free tile is skipped. There is a 0.25 s pause after each
			// selection.
			for (int j = 0; j < longestWord.Length; j++)
			{
				for (int i = 0; i < letterTiles.Length; i++)
				{
					Tile tile = letterTiles[i];
					if (longestWord[j] != tile.Letter || tile.IsLetterSelected)
					{
						continue;
					}

					GameInput.IsSwipingEnabled = false;
					tile.SelectedLetter();
					NotificationCenter.Post(NotificationType.LetterSelected, tile);
					NotificationCenter.Post(NotificationType.EnableLetterSelection, false);
					yield return new WaitForSeconds(0.25f);
					break;
				}
			}

			NotificationCenter.Post(NotificationType.ForceShowingProcessWordButton);

			// The item is consumed once the word is laid out, before the player submits it. The
			// later listener is added after UsedPowerUp has cleared the list.
			UsedPowerUp();
			RegisterNotificationListener(OnProcessWordImmediatelyForLongestWord, NotificationType.ProcessWordImmediately);
		}
	}

	private void OnProcessWordImmediatelyForLongestWord(Notification note)
	{
		StartCoroutine(DelayedResetOfIsLongestWordInProgressCoroutine());
		UnregisterNotificationListeners();
		NotificationCenter.Post(NotificationType.EnableLetterSelection, true);
	}

	private IEnumerator DelayedResetOfIsLongestWordInProgressCoroutine()
	{
		// Waits one frame, so the flag stays true for the rest of the frame in which the word is
		// processed.
		yield return null;
		_isLongestWordInProgress = false;
	}

	private IEnumerator CheckIfIsRechargingCoroutine()
	{
		GenericInventoryManager<TypocalyptoInventoryItem>.RechargeableItemData itemData = GenericInventoryManager<TypocalyptoInventoryItem>.Instance.GetRechargeableItemDataForItem(_inventoryItem);
		while (true)
		{
			if (itemData.isReplenishing && !_wasGivenFreeForTutorial)
			{
				PowerUpIsRecharged(false);
				// The fill is elapsed seconds divided by the replenish time. Example: 30 s into a
				// 120 s recharge gives a fill of 0.25. The loop runs once per second for as long
				// as this object is active.
				float percentageFilled = GenericInventoryManager<TypocalyptoInventoryItem>.Instance.GetSecondsFromLastModification(itemData.timestamp.Value) / itemData.replenishTime;
				icon.fillAmount = percentageFilled;
			}
			else
			{
				PowerUpIsRecharged(true);
			}

			yield return new WaitForSeconds(1f);
		}
	}

	private void PowerUpIsRecharged(bool isEnabled)
	{
		// The overlay shows only while recharging. Finishing the recharge fills the icon.
		rechargingSprite.enabled = !isEnabled;
		if (isEnabled)
		{
			icon.fillAmount = 1f;
		}
	}

	public void ShowAsFree(bool isFree)
	{
		freeLabel.SetActive(isFree);
	}

	/// <summary>
	/// Stores a delegate together with its notification type, so the listener can be removed and
	/// checked for duplicates later.
	/// </summary>
	private class NotificationDelegateInfo
	{
		public NotificationCenter.OnNotificationDelegate delegateMethod;
		public NotificationType notificationType;

		public NotificationDelegateInfo(NotificationCenter.OnNotificationDelegate delegateMethod, NotificationType notificationType)
		{
			this.delegateMethod = delegateMethod;
			this.notificationType = notificationType;
		}
	}

	/// <summary>
	/// A per-tile check that SelectTilePowerUp uses to filter taps.
	/// </summary>
	private delegate bool TileCheckDelegate(TilePlaceHolder tph);
}
