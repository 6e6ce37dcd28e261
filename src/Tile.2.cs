/*
 * A pooled board piece for a match-three board that also carries word letters. Each spawn resets
 * its visuals, fades it when a tutorial does not highlight it, and subscribes to board
 * notifications; OnDisable undoes letter state and unsubscribes, so the two must stay paired.
 * ConvertToLetter flips a coloured tile into a letter with a multiplier and an optional countdown.
 * Update runs that countdown; when it expires the letter starts blinking and is either queued for
 * deletion after the next swap or word attempt, or becomes a blocker. Drops run through
 * AnimatePath and its coroutine, and removal shrinks the tile to zero before despawning it.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class Tile : PoolObject
{
	protected Vector3 _originalScale = Vector3.one;
	public const float DROP_TILES_ANIMATION_DELAY = 0.5f;
	public const float LETTER_FLIP_ANIMATION_DELAY = 0.3f;
	public const float LETTER_FLIP_ANIMATION_DURATION = 0.4f;
	
	/// <summary>
	/// Indexed by multiplier minus one and clamped to the last entry: x1 is white, x2 green, x3
	/// yellow, and x4 or more red.
	/// </summary>
	private static Color[] _multiplierColors = new Color[]
	{
		Color.white,
		Color.green,
		Color.yellow,
		Color.red
	};
	
	private static Color SELECTED_LETTER_COLOR = Color.red;
	private static Color DESELECTED_LETTER_COLOR = Color.white;
	private static Color MARKED_FOR_CONSUMPTION_LETTER_COLOR = Color.green;
	/// <summary>
	/// Tint given to tiles outside the current tutorial highlight and passed to ShowAsFadedOut when
	/// a tutorial step disables a tile.
	/// </summary>
	private static Color FADED_OUT_COLOR = new Color(0.2f, 0.2f, 0.2f);
	
	/// <summary>
	/// Becomes TileColor.Letter while the tile is a letter; the colour before conversion is kept in
	/// prevTileColorBeforeConvertingToLetter and restored in OnDisable.
	/// </summary>
	public TileColor tileColor = TileColor.Yellow;
	public TileMode tileMode;

	/// <summary>
	/// True while AnimatePathCoroutine runs; AnimatePath ignores further requests until the bounce
	/// finishes and clears it.
	/// </summary>
	[System.NonSerialized, HideInInspector]
	public bool isMoving = false;
	[System.NonSerialized, HideInInspector]
	public TilePlaceHolder currentHolder;

	public UISprite sprite;
	public UISprite glowSprite;
	public GameObject chainedSprite;
	
	public GameObject goldLetterTileShimmer;
	private UISpriteAnimation _goldLetterTileShimmerAnimation;

	protected float _currentAnimationSpeed; 
	protected bool _isToggled = false;
	protected bool _isEnabled = true;
	protected bool _isOscillating = false;
	protected float _velocity = 0;
	private bool _isGolden = false;
	/// <summary>
	/// Setting true swaps in the gold sprite, plays the appear sound and starts the endless shimmer
	/// coroutine; setting false only swaps the sprite back. Golden letters have no countdown in
	/// ConvertToLetter and Update.
	/// </summary>
	public bool IsGolden
	{
		get { return _isGolden; }
		set
		{
			_isGolden = value;
			
			if (_isGolden)
			{
				letterTileSprite.spriteName = "letterTileGold";
				SoundManager.Play(SoundEvent.GoldenLetterAppear);
				StartCoroutine(GoldLetterTileShimmerCoroutine());
			}
			else
			{
				letterTileSprite.spriteName = "letterTile";
			}
		}
	}
	/// <summary>
	/// Reassigned on every spawn; OnRemoveQueued calls it to award one Match3 point for tiles that
	/// are not letters.
	/// </summary>
	public OnRemovedDelegate onRemoveQueuedDelegate;

	public TilePlaceHolder DestinationHolder { get; set; }
	public TileDestinationInfo DestinationInfo { get; set; }

	public UILabel txtMultiplier;
	public UILabel txtLetter;
	public UILabel txtLetterPoints;
	public UISprite letterTileSprite;
	public UISprite letterTileGlowSprite;
	public UISprite blockerSprite;
	public UISprite blockerNoPointsSprite;
	public UISprite blockerNoPointsGlowSprite;
	public UISprite crackedLetterTileSprite;
	public UISprite crackedLetterTileGlowSprite;
	public GameObject indestructableTileGraphics;
	private TileColor prevTileColorBeforeConvertingToLetter = TileColor.None;
	/// <summary>
	/// Read by DestroyedBySpecialEffect: when false the tile despawns at once instead of hiding its
	/// graphics in place.
	/// </summary>
	public bool canSwitchToLetter = true;
	private bool _isLetter = false;
	public TileColor PrevTileColorBeforeConvertingToLetter { get { return prevTileColorBeforeConvertingToLetter; } }
	public bool IsLetter { get { return _isLetter; } }
	private char _letter = char.MinValue;
	private bool _isLetterSelected = false;
	public bool IsLetterSelected { get { return _isLetterSelected; } }
	[HideInInspector]
	public int letterIndex = -1;
	private int _letterPoints = 0;
	/// <summary>
	/// Seconds left before the letter expires. Exactly zero means the letter is untimed, and Update
	/// skips it.
	/// </summary>
	private float _letterTimeLeft = 0.0f;
	/// <summary>
	/// Set when the countdown runs out while swiping is enabled; it makes the letter eligible for
	/// deletion on the next swap or word attempt, or for blocker conversion.
	/// </summary>
	private bool _isBlinking = false;
	private int _multiplier = 0;
	
	public UISprite timeLeftSprite;

	[System.NonSerialized, HideInInspector]
	public bool isConvertedToLetterJustNow = false;
	[System.NonSerialized, HideInInspector]
	public bool isLetterBeingRemovedBySpecialEffectOrPowerUp = false;
	public int Multiplier { get { return _multiplier; } }
	/// <summary>
	/// Stored in fields because AnimatePathCoroutine is started by name with no arguments.
	/// </summary>
	protected TilePlaceHolder[] _animationPathNodes;
	protected float _animationPathDelay;
	
	private bool _isInPunchingAnimation = false;
	public bool IsInPunchingAnimation { get { return _isInPunchingAnimation; } }
	
	[System.NonSerialized, HideInInspector]
	public bool isLetterPartOfLastWord = false;
	[System.NonSerialized, HideInInspector]
	public bool isSpawnedJustNow = false;
	[System.NonSerialized, HideInInspector]
	public bool? isRemovedByHorizontalStripe = null;
	/// <summary>
	/// Fade-in delay used only when a letter tile shows a hint.
	/// </summary>
	[System.NonSerialized, HideInInspector]
	public float hintDelay = 0f;
	private bool _letterTimeCancelled = false;
	public bool LetterTimeCancelled { get { return _letterTimeCancelled; } }
	
	/// <summary>
	/// Collected once in Awake; their emission is switched off while the tile is faded out.
	/// </summary>
	private ParticleSystem[] _particleSystems;
	/// <summary>
	/// Created the first time a drop finishes and reused for later bounces of this tile.
	/// </summary>
	private Transform _bouncePivotTransform;
	
	/// <summary>
	/// True only on clones made in FlyTowardsObjective; OnDisable clears it again.
	/// </summary>
	private bool _isForAnimationOnly = false;
	public bool IsForAnimationOnly	{ get { return _isForAnimationOnly; } }
	
	private Transform _cachedTransform;
	/// <summary>
	/// Armed by OnRemoveQueued to notify neighbours. OnDisable runs it, and the next spawn clears
	/// it.
	/// </summary>
	private Action onDespawnDelegate;
	public TileDestinationInfo pathInfo;
	
	private bool __isLetterIndestructable = false;
	/// <summary>
	/// The private setter also swaps the indestructible graphics in and the plain letter tile
	/// sprite out, and back again.
	/// </summary>
	public bool IsLetterIndestructable
	{
		get
		{
			return __isLetterIndestructable;
		}
		private set
		{
			__isLetterIndestructable = value;
			
			if (indestructableTileGraphics != null)
			{
				indestructableTileGraphics.SetActive(value);
			}
			
			if (letterTileSprite != null)
			{
				letterTileSprite.gameObject.SetActive(!value);
			}
			
		}
	}
	
	/// <summary>
	/// Runs once per pooled instance, so only lookups that survive reuse are cached here. Forcing
	/// IsLetterIndestructable to false puts both sets of graphics into their normal state.
	/// </summary>
	protected virtual void Awake()
	{
		_cachedTransform = transform;
		_particleSystems = GetComponentsInChildren<ParticleSystem>();

		IsLetterIndestructable = false;

		if (goldLetterTileShimmer != null)
		{
			_goldLetterTileShimmerAnimation = goldLetterTileShimmer.GetComponent<UISpriteAnimation>();
		}
	}
	
	/// <summary>
	/// Pooled tiles are reused, so this rebuilds everything a previous life may have changed:
	/// flags, colours, overlays, rotation, tutorial fading and listener subscriptions.
	/// </summary>
	protected override void OnSpawnMsg()
	{
		base.OnSpawnMsg();

		onRemoveQueuedDelegate = () =>
		{
			if (!_isLetter)
			{
				StatsManager.AddToScore(StatType.Match3, 1, _cachedTransform.position, 1);
			}
		};
			
		// The chain overlay mirrors the holder; a tile spawned without a holder never shows it.
		if (chainedSprite != null)
		{
			if (currentHolder != null)
			{
				chainedSprite.SetActive(currentHolder.IsChained);
			}
			else
			{
				chainedSprite.SetActive(false);
			}
		}

		onDespawnDelegate = null;
		isRemovedByHorizontalStripe = null;
		isSpawnedJustNow = true;
		_letterTimeCancelled = false;
		isLetterPartOfLastWord = false; 
		_isBlinking = false;
		_isLetter = false;
		isLetterBeingRemovedBySpecialEffectOrPowerUp = false;
		
		if (glowSprite != null)
		{
			glowSprite.cachedGameObject.SetActive(false);
		}

		// Only prefabs that have a multiplier label reset their letter overlays here, and those
		// other sprite fields are used without null checks.
		if (txtMultiplier != null)
		{
			letterTileSprite.cachedGameObject.SetActive(true);
			blockerSprite.cachedGameObject.SetActive(false);
			blockerNoPointsSprite.cachedGameObject.SetActive(false);
			blockerNoPointsGlowSprite.cachedGameObject.SetActive(false);
			crackedLetterTileSprite.cachedGameObject.SetActive(false);
			crackedLetterTileGlowSprite.cachedGameObject.SetActive(false);
			txtMultiplier.enabled = false;
			
			if (letterTileGlowSprite != null)
			{
				letterTileGlowSprite.cachedGameObject.SetActive(false);
			}
			// Colours are reset because selection, fading and the timer tint may have changed them
			// in a previous life.
			txtLetter.color = Color.white;
			txtLetterPoints.color = Color.white;
			txtMultiplier.color = Color.white;
			letterTileSprite.color = Color.white;
			timeLeftSprite.color = Color.green;			
		}
			
		// During a tutorial, tiles outside the highlighted set start faded, silent and disabled
		// for input.
		LevelTutorial currentTutorial = TutorialManager.Instance.GetTutorialForCurrentLevel();

		if (currentTutorial != null && !currentTutorial.IsTileInHighlightedTiles(this))
		{
			SetParticleSystemsEmissionEnabled(false);
			sprite.color = FADED_OUT_COLOR;
			_isEnabled = false;
		}
		else
		{
			SetParticleSystemsEmissionEnabled(true);
			sprite.color = Color.white;
			_isEnabled = true;
		}
		
		// Goes through the setter, so the sprite name also returns to the plain letter tile.
		if (letterTileSprite != null)
		{
			IsGolden = false;
		}
		
		// The letter flip in ConvertToLetter rotates the tile, so rotation is reset before reuse.
		_cachedTransform.localRotation = Quaternion.identity;
		if (sprite != null)
		{
			sprite.cachedGameObject.SetActive(true);
			sprite.cachedTransform.localRotation = Quaternion.identity;
		}
		// This hides letterTileSprite again after it was shown above, so a freshly spawned tile
		// shows only its coloured sprite.
		if (txtLetter != null)
		{
			txtLetter.cachedTransform.localRotation = Quaternion.identity;
			txtLetter.cachedGameObject.SetActive(false);
			txtLetterPoints.cachedGameObject.SetActive(false);
			letterTileSprite.cachedGameObject.SetActive(false);
			timeLeftSprite.cachedGameObject.SetActive(false);
		}

		// Each of these has a matching removal in OnDisable. LetterTilesShouldGoTowardsObjective
		// is added later by OnPreWordMatched, and the letter-only listeners are added by
		// ConvertToLetter.
		NotificationCenter.AddListener(OnDespawnTiles, NotificationType.DespawnTiles);
		NotificationCenter.AddListener(OnShowNextTutorialStep, NotificationType.ShowNextTutorialStep);
		NotificationCenter.AddListener(OnTutorialStopped, NotificationType.FinishedTutorial);
		NotificationCenter.AddListener(OnTutorialStopped, NotificationType.TutorialWaitingForNotification);
		NotificationCenter.AddListener(OnEnableLetterSelection, NotificationType.EnableLetterSelection);
		NotificationCenter.AddListener(OnPuzzleIdleState, NotificationType.PuzzleIdleState);
		NotificationCenter.AddListener(OnLetterDeselected, NotificationType.LetterDeselected);
		NotificationCenter.AddListener(OnPreWordMatched, NotificationType.PreWordMatched);
	}
	
	/// <summary>
	/// Skipped while the application quits or for an instance that was never spawned. The despawn
	/// delegate runs first, while currentHolder and the letter flags still hold their live values.
	/// </summary>
	protected virtual void OnDisable()
	{
		if (App.isQuitting)
		{
			return;
		}
		
		if (!_isSpawned)
		{
			return;
		}

		if (onDespawnDelegate != null)
		{
			onDespawnDelegate();
		}

		_isForAnimationOnly = false;
		IsLetterIndestructable = false;
		
		// A despawned letter reverts to its coloured look and saved colour. If it was selected,
		// the selection is told it has gone before the letter listeners are dropped.
		if (_isLetter)
		{
			txtLetter.color = DESELECTED_LETTER_COLOR;
			txtLetter.cachedGameObject.SetActive(false);
			txtLetterPoints.cachedGameObject.SetActive(false);
			letterTileSprite.cachedGameObject.SetActive(false);
			sprite.cachedGameObject.SetActive(true);
			tileColor = prevTileColorBeforeConvertingToLetter;
			_isLetter = false;
			
			if (_isLetterSelected)
			{
				NotificationCenter.Post(NotificationType.SelectedLetterRemoved, this);
				_isLetterSelected = false;
			}
			
			NotificationCenter.RemoveListener(OnSuccessfulTileSwapOrTriedAWord, NotificationType.WordDoesNotExist);
			NotificationCenter.RemoveListener(OnSuccessfulTileSwapOrTriedAWord, NotificationType.PreWordMatched);
			NotificationCenter.RemoveListener(OnSuccessfulTileSwapOrTriedAWord, NotificationType.SuccessfulTileSwap);
			NotificationCenter.RemoveListener(OnIncreaseMultiplierOfLettersOnBoard, NotificationType.IncreaseMultiplierOfLettersOnBoard);
			NotificationCenter.RemoveListener(OnCancelTimeForLettersOnBoard, NotificationType.CancelTimeForLettersOnBoard);
		}
		
		// Removal tweens scale the tile to zero, so scale is restored for the next spawn.
		_cachedTransform.localScale = Vector3.one;
		
		NotificationCenter.RemoveListener(OnDespawnTiles, NotificationType.DespawnTiles);
		NotificationCenter.RemoveListener(OnShowNextTutorialStep, NotificationType.ShowNextTutorialStep);
		NotificationCenter.RemoveListener(OnTutorialStopped, NotificationType.FinishedTutorial);
		NotificationCenter.RemoveListener(OnTutorialStopped, NotificationType.TutorialWaitingForNotification);
		NotificationCenter.RemoveListener(OnEnableLetterSelection, NotificationType.EnableLetterSelection);
		NotificationCenter.RemoveListener(OnPuzzleIdleState, NotificationType.PuzzleIdleState);
		NotificationCenter.RemoveListener(OnLetterDeselected, NotificationType.LetterDeselected);
		NotificationCenter.RemoveListener(OnLetterTilesShouldGoTowardsObjective, NotificationType.LetterTilesShouldGoTowardsObjective);
		NotificationCenter.RemoveListener(OnPreWordMatched, NotificationType.PreWordMatched);
	}
	
	/// <summary>
	/// Only selected letters fly to the objective once the word is matched. Removing before adding
	/// keeps the listener registered once even if this runs twice.
	/// </summary>
	private void OnPreWordMatched(Notification note)
	{
		if (_isLetter && _isLetterSelected)
		{
			NotificationCenter.RemoveListener(OnLetterTilesShouldGoTowardsObjective, NotificationType.LetterTilesShouldGoTowardsObjective);
			NotificationCenter.AddListener(OnLetterTilesShouldGoTowardsObjective, NotificationType.LetterTilesShouldGoTowardsObjective);
		}
	}
	
	/// <summary>
	/// A blinking letter that meets the blocker rules turns its holder into a blocker once the
	/// board settles.
	/// </summary>
	private void OnPuzzleIdleState(Notification note)
	{
		isConvertedToLetterJustNow = false;
		isSpawnedJustNow = false;

		if (_isLetter && _isBlinking && WillChangeToBlocker())
		{
			TilePuzzleController.Instance.puzzleGrid.ChangeToBlockerPlaceHolder(currentHolder);
		}
	}

	protected virtual void OnDespawnTiles(Notification note)
	{
		Despawn();
	}
	
	/// <summary>
	/// note.data holds the removed index. With letters selected at 0 to 3 and index 1 removed, the
	/// tile at 3 becomes 2 and the tile at 2 becomes 1; the tile at 1 deselects itself and the tile
	/// at 0 is unchanged.
	/// </summary>
	private void OnLetterDeselected(Notification note)
	{
		if (!_isLetterSelected)
		{
			return;
		}
		
		int letterIndexRemoved = (int)note.data;

		// Decrease our index in letter selection as previous members progressed.
		if (letterIndexRemoved < letterIndex)
		{
			letterIndex--;
		}
		// If we're deselecting ourselves...
		else if (letterIndexRemoved == letterIndex)
		{
			DeselectedLetter();
		}
	}
	
	/// <summary>
	/// The letter chooses the stat, and the multiplier scales the single point. Golden letters also
	/// add to the golden tally.
	/// </summary>
	public void GiveScoreForRemovingLetter()
	{
		StatsManager.AddToScore(StatsManager.GetStatTypeForLetter(_letter), 1, _cachedTransform.position, _multiplier);

		if (IsGolden)
		{
			StatsManager.AddGoldenLetter();
		}
	}
	
	public virtual bool IsEnabled { get { return _isEnabled; } }
	
	public GridVector GridCoord { get { return currentHolder.gridCoord; } }

	public virtual bool IsToggled { get { return _isToggled; } set { _isToggled = value; } }
	
	/// <summary>
	/// Tweens cannot run on an inactive object, so the call returns early. Letters pulse their glow
	/// once after hintDelay; coloured tiles pulse three ping-pong loops at once. In both cases the
	/// glow hides itself when the loops end.
	/// </summary>
	public void ActivateHint(bool isActive)
	{
		if (!gameObject.activeInHierarchy)
		{
			return;
		}
		
		UISprite spriteToAnimate;
		float delay;
		int loopCount;
		
		if (IsLetter)
		{
			spriteToAnimate = letterTileGlowSprite;
			delay = hintDelay;
			loopCount = 1;
		}
		else
		{
			spriteToAnimate = glowSprite;
			delay = 0.0f;
			loopCount = 3;
		}
		
		if (spriteToAnimate == null)
		{
			return;
		}

		if (isActive)
		{
			spriteToAnimate.cachedGameObject.SetActive(true);
			spriteToAnimate.alpha = 0;
			spriteToAnimate.FadeTo(1.0f, 0.5f, delay, () => { spriteToAnimate.cachedGameObject.SetActive(false); }, MyTween.Loop.pingPong, loopCount);
		}
		else
		{
			spriteToAnimate.cachedGameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Puts the content of t into this tile's cell. The tile empties its holder, starts its own
	/// removal and is moved far off screen while that shrink plays. A fresh tile of t's colour and
	/// mode is then created in the holder; letters are rebuilt through ConvertToLetter and keep
	/// their indestructible flag.
	/// </summary>
	public void ReplaceWithForShuffle(Tile t)
	{
		if (!gameObject.activeInHierarchy)
		{
			return;
		}

		TilePlaceHolder p = currentHolder;
		p.UnSetTile();
		Remove();
		_cachedTransform.position = Vector3.one * 100000.0f;

		Tile t2 = p.CreateTile(t.IsLetter ? TileColor.Letter : t.tileColor, t.tileMode);

		if (t.IsLetter)
		{
			t2.ConvertToLetter(t.Letter);

			if (t.IsLetterIndestructable)
			{
				t2.IsLetterIndestructable = true;	
			}

		}
	}

	/// <summary>
	/// Scale swings between offset and offset plus amplitude. With amplitude 0.2, offset 1 and freq
	/// 1, it runs from 1.0 to 1.2 and back once per second. The loop ends on the first frame after
	/// _isOscillating is cleared.
	/// </summary>
	protected IEnumerator ScaleOscillationCoroutine(float amplitude, float offset, float freq)
	{
		while (_isOscillating)
		{
			sprite.cachedTransform.localScale = (offset + amplitude * ((Mathf.Sin(2.0f * Mathf.PI * freq * Time.time) + 1.0f) / 2.0f)) * Vector3.one;
			yield return null;
		}
	}

	public virtual void OnStart()
	{
	}

	public virtual void OnSelected()
	{
	}
	
	public virtual void OnDeselected()
	{
	}
	
	/// <summary>
	/// One-shot: the handler unsubscribes itself after the first flight.
	/// </summary>
	private void OnLetterTilesShouldGoTowardsObjective(Notification note)
	{
		Vector3 objectivePos = (Vector3)note.data;
		
		FlyTowardsObjective(objectivePos);
		
		NotificationCenter.RemoveListener(OnLetterTilesShouldGoTowardsObjective, NotificationType.LetterTilesShouldGoTowardsObjective);
	}
	
	/// <summary>
	/// The original tile stays put; a clone marked for animation only is moved to the explosion
	/// layer. X and Y are tweened separately with independently random eases, which bends the path.
	/// The clone shrinks to zero over the second half of the one-second flight and despawns when
	/// the X tween ends.
	/// </summary>
	public void FlyTowardsObjective(Vector3 objectivePos)
	{
		PoolObject copy = GetClone(c => {((Tile)c)._isForAnimationOnly = true;});
		copy.transform.parent = TilePuzzleController.Instance.tilesEndOfGameExplosionLayer;
		copy.BroadcastMessage("ParentHasChanged");
		
		MyTween.Ease ease = GetRandomEase();
		MyTween.MoveYTo(copy, objectivePos.y, 1.0f, 0.0f, MyTween.CoordinateSystem.Global, ease);
		ease = GetRandomEase();
		Action onComplete = () => { copy.Despawn(); };
		MyTween.MoveXTo(copy, objectivePos.x, 1.0f, 0.0f, MyTween.CoordinateSystem.Global, ease, onComplete);
		
		MyTween.ScaleTo(copy, Vector3.zero, 0.5f, 0.5f);
	}

	private MyTween.Ease GetRandomEase()
	{
		// The integer maximum of Random.Range is exclusive, so the roll is 0 to 3 and each listed
		// ease is equally likely.
		int randEase = UnityEngine.Random.Range(0, 4);
		
		switch (randEase)
		{
		case 0:
			return MyTween.Ease.easeOutQuad;
		case 1:
			return MyTween.Ease.easeOutCubic;
		case 2:
			return MyTween.Ease.easeOutSine;
		case 3:
			return MyTween.Ease.linear;
		default:
			return MyTween.Ease.linear;
		}
		
	}
	
	/// <summary>
	/// Plain coloured, striped and bomb tiles report a removed coloured tile, but a normal letter
	/// does not. The blocker check runs straight away, while the letter flags still hold;
	/// despawning at the end of the shrink clears them.
	/// </summary>
	public virtual void Remove()
	{
		if (currentHolder != null)
		{
			currentHolder.OnRemovedTile();
		}
		
		if ((tileMode == TileMode.Normal && !_isLetter) || (tileMode == TileMode.Striped || tileMode == TileMode.Bomb))
		{
			NotificationCenter.Post(NotificationType.RemovedColouredTile, this);
		}
		
		CreateTileRemovalAnimation();
		if (WillChangeToBlocker())
		{
			TilePuzzleController.Instance.puzzleGrid.ChangeToBlockerPlaceHolder(currentHolder);
		}
	}
	
	/// <summary>
	/// True only for a blinking letter that no special effect removed and that was not part of the
	/// last word, in a level whose timed letters become blockers, and only while some objective is
	/// still unmet.
	/// </summary>
	public bool WillChangeToBlocker()
	{
		return _isLetter && !isLetterBeingRemovedBySpecialEffectOrPowerUp && !isLetterPartOfLastWord &&
			_isBlinking && TilePuzzleController.Instance.CurrentLevel.timedLettersBecomeBlockers && !TilePuzzleController.Instance.AreAllObjectivesMet();
	}
	
	private void CreateTileRemovalAnimation()
	{
		// 0.2 seconds with easeInQuad down to zero scale; OnDisable restores the scale after
		// Despawn.
		MyTween.ScaleTo(this, Vector3.zero, 0.2f, 0.0f, MyTween.Ease.easeInQuad, () => { Despawn(); });
	}
	
	/// <summary>
	/// Always runs the scoring delegate. Unless a remove-tile power-up queued it or it will become
	/// a blocker, the despawn delegate is armed to notify adjacent placeholders. That delegate
	/// reads currentHolder when it runs, not when it is queued.
	/// </summary>
	public void OnRemoveQueued(bool isForRemoveTilePowerUp)
	{
		if (onRemoveQueuedDelegate != null)
		{
			onRemoveQueuedDelegate();
		}

		if (!isForRemoveTilePowerUp && !WillChangeToBlocker())
		{
			onDespawnDelegate = delegate {
				PlaceHolder[] neighbours = TilePuzzleController.Instance.puzzleGrid.GetAdjacentTiles(currentHolder);
				
				for (int i = 0; i < neighbours.Length; ++i)
				{
					neighbours[i].OnMatchNeighbour(0.0f);
				}
			};
		}
	}
	
	/// <summary>
	/// pathInfo is stored even when null. A null or empty path returns without touching isMoving,
	/// and a call made while the tile is moving is ignored.
	/// </summary>
	public void AnimatePath(TileDestinationInfo destinationInfo, float delay)
	{
		pathInfo = destinationInfo;

		if (destinationInfo == null)
		{
			return;
		}

		if (destinationInfo.PathNodes == null || destinationInfo.PathNodes.Length == 0)
		{
			return;
		}

		if (destinationInfo != null && !isMoving)
		{
			isMoving = true;
			_velocity = 0.0f;

			StopCoroutine("AnimatePathCoroutine");

			_animationPathNodes = destinationInfo.PathNodes;
			_animationPathDelay = delay;

			StartCoroutine("AnimatePathCoroutine");
		}
	}

	/// <summary>
	/// After the delay, speed grows each frame by TileAcceleration times deltaTime and carries over
	/// from node to node. With an acceleration of 1000, for example, the tile moves at 500 units
	/// per second after half a second. Paused frames skip movement but still yield.
	/// </summary>
	protected virtual IEnumerator AnimatePathCoroutine()
	{
		yield return new WaitForSeconds(_animationPathDelay);
		
		int i = 0;
		bool isAnimating = true;
		
		Vector3 direction = Vector3.zero;
		while (isAnimating)
		{
			if (!GameInput.IsGamePaused)
			{
				// This vector points from the node back toward the tile; the negative velocity
				// turns it around so the tile moves toward the node.
				direction = (_cachedTransform.localPosition - _animationPathNodes[i].transform.localPosition).normalized;
				
				_velocity += -GameplaySettings.Instance.TileAcceleration * Time.deltaTime;
				
				float increment = _velocity * Time.deltaTime;
				
				Vector3 nextPosition = _cachedTransform.localPosition + increment * direction;
				// Arrival is judged on y alone. The tile snaps to the node once it would reach or
				// pass below it, which assumes every node is at or below the previous position.
				if (nextPosition.y <= _animationPathNodes[i].transform.localPosition.y)
				{
					_cachedTransform.localPosition = _animationPathNodes[i].transform.localPosition;
					if (i == _animationPathNodes.Length - 1) isAnimating = false;
					else i++;
				}
				else
				{
					_cachedTransform.localPosition = nextPosition;
				}
			}
			
			yield return null;
		}
		
		OnCompleteMove();

		_cachedTransform.position = _animationPathNodes[i].transform.position;

		// Landing bounce: a pivot is placed 40 units below the tile and 40 to a random side, in
		// the tile's local space.
		float bounceDirection = UnityEngine.Random.value < 0.5f ? 1 : -1;

		if (_bouncePivotTransform == null)
		{
			GameObject pivot = new GameObject();
			pivot.name = "Pivot_" + name;
			_bouncePivotTransform = pivot.transform;
		}
		
		_bouncePivotTransform.parent = transform;
		_bouncePivotTransform.localPosition = new Vector3(40.0f * bounceDirection, -40.0f);
		// Assigning the parent keeps the pivot's world position, so it stays at that corner while
		// it leaves the tile's hierarchy.
		_bouncePivotTransform.parent = _cachedTransform.parent;
		_bouncePivotTransform.localScale = Vector3.one;
		
		Transform prevParent = _cachedTransform.parent;
		// Parented under the pivot, the tile rocks around that corner when the pivot rotates.
		_cachedTransform.parent = _bouncePivotTransform;
		
		Action onComplete = () =>
		{
			_cachedTransform.parent = prevParent;
			_cachedTransform.position = _animationPathNodes[i].transform.position;
			_bouncePivotTransform.parent = null;
			_bouncePivotTransform.localScale = Vector3.one;
			
			isMoving = false;
			isSpawnedJustNow = false;
			NotificationCenter.Post(NotificationType.TileDropAnimationComplete);
		};
		
		// The pivot jumps to between 5 and 10 degrees toward the chosen side and settles to zero
		// over 0.2 seconds. The completion callback restores the parent and the exact position,
		// then reports the drop as complete.
		MyTween.ValueTo(this, UnityEngine.Random.Range(-10f, -5f) * bounceDirection, 0.0f, 0.2f, (float newRotation) => { _bouncePivotTransform.localRotation = Quaternion.Euler(0f, 0f, newRotation); }, 0.0f, MyTween.Ease.linear, onComplete);
	}

	/// <summary>
	/// This overload skips animation and snaps to the last node, so pathNodes must not be empty.
	/// </summary>
	protected virtual void AnimatePath(TilePlaceHolder[] pathNodes, float delay)
	{
		_cachedTransform.position = pathNodes[pathNodes.Length - 1].transform.position;
		isMoving = false;
		
		NotificationCenter.Post(NotificationType.TileDropAnimationComplete);
	}

	protected virtual void OnCompleteMove()
	{
		isMoving = false;
	}

	protected PlaceHolder GetTileHolder(GridVector v)
	{
		return TilePuzzleController.Instance.puzzleGrid.GetPlaceHolder(v.x, v.y);
	}

	/// <summary>
	/// A lightweight letter setup for flying clones. It sets no listeners, multiplier, timer or
	/// holder registration, and the timer bar stays hidden.
	/// </summary>
	public void InitialiseAsLetterForGoingTowardsObjective(char letter)
	{
		_isLetter = true;
		_isLetterSelected = false;
		prevTileColorBeforeConvertingToLetter = tileColor;
		tileColor = TileColor.Letter;
		
		txtLetter.cachedGameObject.SetActive(true);
		txtLetterPoints.cachedGameObject.SetActive(true);
		letterTileSprite.cachedGameObject.SetActive(true);
		sprite.cachedGameObject.SetActive(false);
		
		Letter = letter;
		
		timeLeftSprite.cachedGameObject.SetActive(false);
	}
	
	/// <summary>
	/// When the tile is already a letter, only the character changes. On a chained holder, a level
	/// duration above 2 breaks the chain; below that, the letter becomes indestructible instead.
	/// </summary>
	public void ConvertToLetter(char letter, bool modifyGameInputEnabledVariableDuringAnimation = true)
	{
		if (!_isLetter)
		{
			if (currentHolder.IsChained)
			{
				if (StatsManager.GetLevelDuration() > 2f)
				{
					currentHolder.IsChained = false;
				}
				else
				{
					IsLetterIndestructable = true;
				}
			}
			
			NotificationCenter.Post(NotificationType.RemovedColouredTile, this);
			
			NotificationCenter.AddListener(OnIncreaseMultiplierOfLettersOnBoard, NotificationType.IncreaseMultiplierOfLettersOnBoard);
			NotificationCenter.AddListener(OnCancelTimeForLettersOnBoard, NotificationType.CancelTimeForLettersOnBoard);
			
			if (TutorialManager.Instance.IsInTutorial())
			{
				_isEnabled = false;
			}
			
			// Tutorial and endless mode force this to 1 inside SetMultiplier.
			int multiplier = TilePuzzleController.Instance.GetNextLetterMultiplier();
			SetMultiplier(multiplier);
			
			isConvertedToLetterJustNow = true;
			// The holder drops the tile and takes it back after tileColor becomes Letter, so it
			// registers the tile as a letter. The colour must change before SetTile.
			currentHolder.OnRemovedTile();
			_isLetter = true;
			_letterTimeLeft = 0.0f;
			_isLetterSelected = false;
			prevTileColorBeforeConvertingToLetter = tileColor;
			currentHolder.UnSetTile();
			tileColor = TileColor.Letter;
			currentHolder.SetTile(this);
			
			if (modifyGameInputEnabledVariableDuringAnimation)
			{
				GameInput.IsSwipingEnabled = false;
			}

			if (LeanplumWrapper.Instance.WeeklyChallenge.IsLetterGolden(letter))
			{
				IsGolden = true;
			}
			
			// The flip turns the tile 85 degrees about Y, nearly edge-on. The graphics swap out of
			// sight, then the tile rotates back. Swiping is turned off for the flip and back on at
			// its midpoint unless a tutorial speech bubble is showing.
			MyTween.RotateTo(this, Quaternion.Euler(0, 85, 0), 0.2f, 0.0f, MyTween.CoordinateSystem.Local, MyTween.Ease.easeInCubic, () =>
			                  {
				if (modifyGameInputEnabledVariableDuringAnimation && !TutorialSpeechBubble.isActive)
				{
					GameInput.IsSwipingEnabled = true;
				}

				txtLetter.cachedGameObject.SetActive(true);
				txtLetterPoints.cachedGameObject.SetActive(true);

				if (!IsLetterIndestructable)
				{
					letterTileSprite.cachedGameObject.SetActive(true);
				}

				sprite.cachedGameObject.SetActive(false);
				
				if (glowSprite != null)
				{
					glowSprite.cachedGameObject.SetActive(false);
				}

				// A countdown starts only outside endless mode, in timed levels, and for letters
				// that are not golden. Blocker levels show the blocker sprite from the start, and
				// the listeners handle removal after expiry.
				if (!EndlessModeManager.Instance.IsPlayingEndlessMode && TilePuzzleController.Instance.CurrentLevel.areLettersTimed && !IsGolden)
				{
					timeLeftSprite.cachedGameObject.SetActive(true);
					timeLeftSprite.fillAmount = 1.0f;
					
					if (TilePuzzleController.Instance.CurrentLevel.timedLettersBecomeBlockers)
					{
						letterTileSprite.cachedGameObject.SetActive(false);
						blockerSprite.cachedGameObject.SetActive(true);
					}
					
					_letterTimeLeft = GameplaySettings.Instance.TileLetterTime;
					_isBlinking = false;
					
					NotificationCenter.AddListener(OnSuccessfulTileSwapOrTriedAWord, NotificationType.WordDoesNotExist);
					NotificationCenter.AddListener(OnSuccessfulTileSwapOrTriedAWord, NotificationType.SuccessfulTileSwap);
					NotificationCenter.AddListener(OnSuccessfulTileSwapOrTriedAWord, NotificationType.PreWordMatched);
				}

				MyTween.RotateTo(this, Quaternion.identity, 0.2f, 0.0f, MyTween.CoordinateSystem.Local, MyTween.Ease.easeOutCubic);

			});
		}
		
		// Set before the flip finishes, so the text is already correct when it becomes visible.
		Letter = letter;
	}
	
	/// <summary>
	/// A value of 2 or more shows an "x" label that fades in and drops from five times its size to
	/// normal in 0.5 seconds, then pulses between 1 and 1.5 indefinitely. Lower values hide the
	/// label.
	/// </summary>
	public void SetMultiplier(int multiplier)
	{
		if (TutorialManager.Instance.IsInTutorial() || EndlessModeManager.Instance.IsPlayingEndlessMode)
		{
			multiplier = 1;
		}
		
		_multiplier = multiplier;
		if (multiplier >= 2)
		{
			txtMultiplier.enabled = true;
			txtMultiplier.StopAllCoroutines();
			
			txtMultiplier.text = "x" + multiplier;
			txtMultiplier.alpha = 0.0f;
			txtMultiplier.FadeTo(1.0f, 0.25f);
			
			txtMultiplier.cachedTransform.localScale = Vector3.one * 5.0f;
			MyTween.ScaleTo(txtMultiplier, Vector3.one, 0.5f, 0.0f, MyTween.Ease.easeInCubic, () =>
			                {
				MyTween.ScaleTo(txtMultiplier, Vector3.one * 1.5f, 0.5f, 0.0f, MyTween.Ease.easeInOutSine, null, MyTween.Loop.pingPong);
			});
			
			txtMultiplier.color = GetMultiplierColor();
		}
		else
		{
			txtMultiplier.enabled = false;
		}
	}

	private Color GetMultiplierColor()
	{
		// Multiplier 2 gives index 1, green; 6 gives min(3, 5) = 3, red.
		int colorIndex = Mathf.Min(_multiplierColors.Length - 1, _multiplier - 1);
		return _multiplierColors[colorIndex];
	}
	
	/// <summary>
	/// Only blinking letters react. A selected one leaves the selection first. Levels without
	/// blockers queue it for deletion; blocker levels leave it to Remove and PuzzleIdleState.
	/// </summary>
	private void OnSuccessfulTileSwapOrTriedAWord(Notification note)
	{
		if (_isLetter && _isBlinking)
		{
			if (_isLetterSelected)
			{
				NotificationCenter.Post(NotificationType.SelectedLetterRemoved, this);
			}
			
			if (!TilePuzzleController.Instance.CurrentLevel.timedLettersBecomeBlockers)
			{
				TilePuzzleController.Instance.QueueTileForDeletion(this, false);
			}
		}
	}
	
	/// <summary>
	/// Because zero marks an untimed letter, an expired letter keeps a negative, non-zero value and
	/// stays in this branch. If swiping is disabled when the time runs out, blinking waits for a
	/// later frame when swiping is enabled again.
	/// </summary>
	private void Update()
	{
		if (_isLetter && _letterTimeLeft != 0.0f && !isConvertedToLetterJustNow &&
		    !_letterTimeCancelled && TilePuzzleController.Instance.CurrentLevel.areLettersTimed &&
		    !GameInput.IsGamePaused && !GameInput.IsGameTimerPaused && !IsGolden && !EndlessModeManager.Instance.IsPlayingEndlessMode)
		{
			_letterTimeLeft -= Time.deltaTime;
			
			if (_letterTimeLeft <= 0.0f)
			{
				if (!_isBlinking)
				{
					if (GameInput.IsSwipingEnabled)
					{
						_isBlinking = true;
						
						timeLeftSprite.cachedGameObject.SetActive(false);
						
						// Blocker levels pulse a no-points blocker overlay. Other levels fade in a
						// cracked tile, fade out the intact one, and pulse the cracked glow.
						if (TilePuzzleController.Instance.CurrentLevel.timedLettersBecomeBlockers)
						{
							blockerNoPointsSprite.cachedGameObject.SetActive(true);
							blockerNoPointsSprite.alpha = 0.0f;
							blockerNoPointsSprite.FadeTo(1.0f, 1.0f, 0.0f, null, MyTween.Loop.pingPong);
							
							blockerNoPointsGlowSprite.cachedGameObject.SetActive(true);
							blockerNoPointsGlowSprite.alpha = 0.0f;
							blockerNoPointsGlowSprite.FadeTo(1.0f, 1.0f, 0.0f, null, MyTween.Loop.pingPong);
						}
						else
						{
							crackedLetterTileSprite.cachedGameObject.SetActive(true);
							crackedLetterTileGlowSprite.cachedGameObject.SetActive(true);
							crackedLetterTileSprite.alpha = 0.0f;
							crackedLetterTileSprite.FadeTo(1.0f, 1.0f);
							letterTileSprite.FadeTo(0.0f, 1.0f, 0.0f, () => { letterTileSprite.cachedGameObject.SetActive(false); });
							crackedLetterTileGlowSprite.alpha = 0.0f;
							crackedLetterTileGlowSprite.FadeTo(1.0f, 1.0f, 0.0f, null, MyTween.Loop.pingPong);
						}
					}
				}
			}
			else
			{
				float t = _letterTimeLeft / GameplaySettings.Instance.TileLetterTime;
				timeLeftSprite.fillAmount = t;
				
				// The hue runs from one third at full time to zero at expiry. At half time t is
				// 0.5 and the hue is 60 of 360, so the bar moves from green through yellow to red,
				// keeping its alpha.
				float hue = t * 120.0f / 360.0f;
				HSBColor color = new HSBColor(hue, 1, 1, timeLeftSprite.alpha);
				timeLeftSprite.color = color.ToColor();
			}
		}
	}
	
	public char Letter
	{
		get { return _letter; }
		// The private setter updates the shown character and the point value from the letter
		// distributor together.
		private set
		{
			_letter = value;
			
			txtLetter.text = LanguinisLetterDistributor.Instance.GetCharacterToDisplay(_letter);
			
			_letterPoints = LanguinisLetterDistributor.Instance.GetPointsForLetter(_letter);
			txtLetterPoints.text = _letterPoints.ToString();
		}
	}
	
	/// <summary>
	/// Running colour tweens, such as the fade started by FakeSelectedLetterForTutorial, are
	/// stopped so the red colour stays.
	/// </summary>
	public void SelectedLetter()
	{
		txtLetter.StopAllCoroutines();
		txtLetter.color = SELECTED_LETTER_COLOR;
		_isLetterSelected = true;
	}
	
	/// <summary>
	/// Flashes the letter red and tweens it back to white without changing the selection state.
	/// Letters that are really selected are left alone.
	/// </summary>
	public void FakeSelectedLetterForTutorial()
	{
		if (_isLetterSelected)
		{
			return;
		}

		txtLetter.color = SELECTED_LETTER_COLOR;
		txtLetter.ColorTo(DESELECTED_LETTER_COLOR);
	}
	
	public void DeselectedLetter()
	{
		txtLetter.color = DESELECTED_LETTER_COLOR;
		_isLetterSelected = false;
	}

	/// <summary>
	/// Clearing the selected flag makes later deselection notifications pass this tile by.
	/// </summary>
	public void MarkForConsumption()
	{
		txtLetter.color = MARKED_FOR_CONSUMPTION_LETTER_COLOR;
		_isLetterSelected = false;
	}
	
	/// <summary>
	/// For letters, the red channel of the target colour scales the text and multiplier colours.
	/// Faded with FADED_OUT_COLOR, the selected red text tweens to (0.2, 0, 0); unfaded, the factor
	/// is 1. Coloured tiles only tween their base sprite. Particle emission follows the shadow
	/// state.
	/// </summary>
	public void ShowAsFadedOut(bool isShadowed, Color fadedOutColor, float time = 1)
	{
		Color color;
		
		if (isShadowed)
		{
			color = fadedOutColor;
		}
		else
		{
			color = Color.white;
		}

		if (_isLetter)
		{
			float originalModifier = color.r;
			
			Color newTextColor = IsLetterSelected ? SELECTED_LETTER_COLOR : DESELECTED_LETTER_COLOR;
			newTextColor.r *= originalModifier;
			newTextColor.g *= originalModifier;
			newTextColor.b *= originalModifier;
			txtLetter.ColorTo(newTextColor, time);
			
			txtLetterPoints.ColorTo(color, time);
			
			Color multiplierColor = GetMultiplierColor();
			multiplierColor.r *= originalModifier;
			multiplierColor.g *= originalModifier;
			multiplierColor.b *= originalModifier;
			txtMultiplier.ColorTo(multiplierColor, time);
			
			letterTileSprite.ColorTo(color, time);
			
			timeLeftSprite.ColorTo(color, time);
		}
		else
		{
			sprite.StopAllCoroutines();
			sprite.ColorTo(color, time);
		}
		
		SetParticleSystemsEmissionEnabled(!isShadowed);
	}
	
	private void DisableForTutorialStep()
	{
		ShowAsFadedOut(true, FADED_OUT_COLOR);
		_isEnabled = false;
	}
	
	/// <summary>
	/// Highlighted tiles are restored. Swipe steps leave only the from and to cells enabled, and
	/// letters stay disabled unless the step selects letters. Tiles outside the highlight fade and
	/// are disabled.
	/// </summary>
	private void OnShowNextTutorialStep(Notification note)
	{
		TutorialStep tutorialStep = (TutorialStep)note.data;

		if (tutorialStep.IsTileInHighlightedTiles(this))
		{
			RestoreFromTutorial();
			
			if (tutorialStep.actionType == TutorialStep.ActionType.Swipe)
			{
				if (GridCoord != tutorialStep.swipeFrom && GridCoord != tutorialStep.swipeTo)
				{
					_isEnabled = false;
				}
			}
			else if (_isLetter && tutorialStep.actionType != TutorialStep.ActionType.SelectLetters)
			{
				_isEnabled = false;
			}
		}
		else
		{
			DisableForTutorialStep();
		}
	}
	
	private void OnTutorialStopped(Notification note)
	{
		RestoreFromTutorial();
	}
	
	/// <summary>
	/// EmissionModule is a handle into its particle system, so setting the copied struct changes
	/// the system.
	/// </summary>
	private void SetParticleSystemsEmissionEnabled(bool isEnabled)
	{
		if (_particleSystems != null)
		{
			for (int i = 0; i < _particleSystems.Length; i++)
			{
				ParticleSystem.EmissionModule particleSystemEmission = _particleSystems[i].emission;
				particleSystemEmission.enabled = isEnabled;
			}
		}
	}
	
	/// <summary>
	/// Acts only when the tile is disabled. That also covers tiles disabled by
	/// OnEnableLetterSelection, which get un-faded here.
	/// </summary>
	private void RestoreFromTutorial()
	{
		if (!_isEnabled)
		{
			_isEnabled = true;
			
			ShowAsFadedOut(false, FADED_OUT_COLOR);
		}
	}
	
	/// <summary>
	/// The posted bool enables or disables every tile that listens, letters and coloured tiles
	/// alike.
	/// </summary>
	private void OnEnableLetterSelection(Notification note)
	{
		_isEnabled = (bool)note.data;
	}
	
	/// <summary>
	/// Gives the bracketed symbol tag for each element colour. Any other colour, Letter included,
	/// logs an error and returns an empty string.
	/// </summary>
	public static string GetNGUISymbolForTileColor(TileColor tileColor)
	{
		switch (tileColor)
		{
		case TileColor.Red:
			return "[FIRE]";
		case TileColor.Blue:
			return "[WATER]";
		case TileColor.Cyan:
			return "[AIR]";
		case TileColor.Green:
			return "[EARTH]";
		case TileColor.Yellow:
			return "[LIGHT]";
		case TileColor.Pink:
			return "[LIGHTNING]";
		}
		
		Debug.LogError("Not handling tileColor " + tileColor);
		return string.Empty;
	}

	/// <summary>
	/// The tile grows to 1.2 in 0.1 seconds, then bounces back to 1 over 0.25 seconds;
	/// IsInPunchingAnimation stays true for the whole 0.35 seconds.
	/// </summary>
	public void AnimatePunch()
	{
		Action animationShrinkComplete = () =>
		{
			MyTween.ScaleTo(this, Vector3.one, 0.25f, 0.0f, MyTween.Ease.easeOutBounce, () =>
			{
				_isInPunchingAnimation = false;
			});
		};
		
		_isInPunchingAnimation = true;
		
		MyTween.ScaleTo(this, Vector3.one * 1.2f, 0.1f, 0.0f, MyTween.Ease.easeOutCubic, animationShrinkComplete);
	}

	/// <summary>
	/// Just-converted letters and letters on chained holders ignore effects. Otherwise, if the tile
	/// can switch to a letter, a coloured tile hides its sprite and glow, and a letter hides every
	/// overlay, scores outside endless mode and leaves any selection. The tile itself stays
	/// spawned. A tile that cannot switch despawns at once.
	/// </summary>
	public virtual void DestroyedBySpecialEffect()
	{
		if (isConvertedToLetterJustNow || (_isLetter && currentHolder.IsChained))
		{
			return;
		}
		
		if (canSwitchToLetter)
		{
			if (!_isLetter)
			{
				sprite.cachedGameObject.SetActive(false);
				glowSprite.cachedGameObject.SetActive(false);
			}
			else
			{
				isLetterBeingRemovedBySpecialEffectOrPowerUp = true;
				
				if (!EndlessModeManager.Instance.IsPlayingEndlessMode)
				{
					GiveScoreForRemovingLetter();
				}
				
				txtLetter.cachedGameObject.SetActive(false);
				txtLetterPoints.cachedGameObject.SetActive(false);
				letterTileSprite.cachedGameObject.SetActive(false);
				letterTileGlowSprite.cachedGameObject.SetActive(false);
				timeLeftSprite.cachedGameObject.SetActive(false);
				txtMultiplier.enabled = false;
				blockerSprite.cachedGameObject.SetActive(false);
				blockerNoPointsSprite.cachedGameObject.SetActive(false);
				blockerNoPointsGlowSprite.cachedGameObject.SetActive(false);
				crackedLetterTileSprite.cachedGameObject.SetActive(false);
				crackedLetterTileGlowSprite.cachedGameObject.SetActive(false);
				
				if (_isLetterSelected)
				{
					NotificationCenter.Post(NotificationType.SelectedLetterRemoved, this);
					_isLetterSelected = false;
				}
			}
		}
		else
		{
			Despawn();
		}
	}
	
	/// <summary>
	/// Every letter on the board increments its own multiplier. Going through SetMultiplier keeps
	/// the tutorial and endless mode at 1.
	/// </summary>
	private void OnIncreaseMultiplierOfLettersOnBoard(Notification note)
	{
		SetMultiplier(_multiplier + 1);
	}

	/// <summary>
	/// Runs once per letter life: the lightning plays only the first time.
	/// </summary>
	private void OnCancelTimeForLettersOnBoard(Notification note)
	{
		if (_letterTimeCancelled)
		{
			return;
		}
		
		FXUtils.Instance.CreateLightningFromGod(_cachedTransform.position);
		CancelLetterTime();
	}

	/// <summary>
	/// Restores the intact letter tile and stops blinking. The cancelled flag stops the Update
	/// countdown until the next spawn resets it. Dropping the expiry listeners keeps the letter
	/// from being queued for deletion.
	/// </summary>
	public void CancelLetterTime()
	{
		letterTileSprite.cachedGameObject.SetActive(true);
		crackedLetterTileSprite.cachedGameObject.SetActive(false);
		crackedLetterTileGlowSprite.cachedGameObject.SetActive(false);
		timeLeftSprite.cachedGameObject.SetActive(false);
		_isBlinking = false;
		_letterTimeCancelled = true;
		
		NotificationCenter.RemoveListener(OnSuccessfulTileSwapOrTriedAWord, NotificationType.WordDoesNotExist);
		NotificationCenter.RemoveListener(OnSuccessfulTileSwapOrTriedAWord, NotificationType.SuccessfulTileSwap);
		NotificationCenter.RemoveListener(OnSuccessfulTileSwapOrTriedAWord, NotificationType.PreWordMatched);
	}
	
	public void IncreaseMultiplier()
	{
		SetMultiplier(_multiplier + 1);
	}

	/// <summary>
	/// Letters show selection through their text colour, so the glow applies only to coloured
	/// tiles.
	/// </summary>
	public void ShowAsSelected(bool isSelected = true)
	{
		if (IsLetter)
		{
			return;
		}
		
		if (glowSprite != null)
		{
			glowSprite.cachedGameObject.SetActive(isSelected);
			glowSprite.alpha = isSelected ? 1 : 0;
		}
	}

	/// <summary>
	/// A letter's clone is set up as a letter too, so the flying copy shows the same character.
	/// </summary>
	public override PoolObject GetClone(System.Action<PoolObject> initialiser)
	{
		Tile copy = ((Tile)base.GetClone(initialiser));
		
		if (_isLetter)
		{
			copy.InitialiseAsLetterForGoingTowardsObjective(Letter);
		}
		
		return copy;
	}
	
	/// <summary>
	/// With startCount at 3, the first four shimmer passes play back to back; after that, each pass
	/// waits a random 2 to 5 seconds. Each pass reverses the direction of the next. The loop runs
	/// until the object's coroutines stop.
	/// </summary>
	private IEnumerator GoldLetterTileShimmerCoroutine()
	{
		int startCount = 3;
		
		while (true)
		{
			goldLetterTileShimmer.SetActive(true);
			_goldLetterTileShimmerAnimation.ResetToBeginning();
		
			while (_goldLetterTileShimmerAnimation.isPlaying)
			{
				yield return null;
			}
			
			_goldLetterTileShimmerAnimation.isInReverse = !_goldLetterTileShimmerAnimation.isInReverse;
			goldLetterTileShimmer.SetActive(false);
			
			if (startCount > 0)
			{
				startCount--;
			}
			else
			{
				yield return new WaitForSeconds(UnityEngine.Random.Range(2f, 5f));
			}
		}
	}
}
