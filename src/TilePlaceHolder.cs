/*
 * Grid cell that owns at most one Tile and mirrors that tile's color into the puzzle controller's
 * row and column bit masks. SetTile, UnSetTile, SetColor and UnSetColor keep the masks in step
 * with the tile. Tiles are spawned from pools through CreateTile, Refill and ChangeTileTo, each of
 * which ends in SetupTile and SetTile. Input arrives through OnPress and OnDrag and is relayed as
 * notifications; LateUpdate also emulates a press when a single touch is held over the cell.
 * Shake-off notifications reparent the tile and let Update fling it under gravity.
 */
using UnityEngine;
using System.Collections;

public class TilePlaceHolder : PlaceHolder
{
	/// <summary>
	/// Shake-off launch ranges: x speed within ±500, y speed 300–500 doubled to 600–1000, and spin
	/// within ±50 degrees per second, while GRAVITY pulls y down each second.
	/// </summary>
	private const float MIN_RANDOM_VELOCITY = 300;
	private const float MAX_RANDOM_VELOCITY = 500;
	private const float MAX_RANDOM_ANGULAR_VELOCITY = 50;
	private const float GRAVITY = 1000;
	
	[System.NonSerialized]
	[HideInInspector]
	public Tile tile = null;
	[System.NonSerialized]
	[HideInInspector]
	public Tile previouslyShuffledTile = null;	// This variable stores a tile that was swapped by the shuffle action.
												// It will come back to its original placeholder only if the match-3 doesn't happen with the tile
												// that was originally here.
	public bool		hasScoreToCreate	= false;
	public bool		isBuffer 			= false;	// This var helps the puzzle controller to identify whether this place holder is a buffer placeholder
	[System.NonSerialized]
	[HideInInspector]
	public int		recentChange	= 0;	// Whenever a change happens with this placeholder regardind a tile being set or unset
	/// <summary>
	/// _occupancyScore follows IsOccupied, 10 when occupied and 0 when empty, and feeds
	/// GetMovementScore.
	/// </summary>
	protected bool		_isOccupied	= false;
	protected int		_occupancyScore;
	public TileType		bitTileType;									// The tile type is currently being used to track color match-3s only
	[System.NonSerialized]
	[HideInInspector]
	public int shuffleAnimationSortIndex;
	
	[System.NonSerialized]
	[HideInInspector]
	public string startAsLetter;
	
	private bool		_isFalling;
	private Vector3		_randomVelocity;
	private float		_randomAngularVelocity;
	
	[HideInInspector]
	public bool hasBeenSwapped;
	
	public bool IsChained
	{
		get
		{
			return _isChained;
		}
		
		// The sprite and the explosion need a tile with a chainedSprite, and the explosion plays
		// only on a true-to-false change; the flag itself is always stored.
		set
		{
			if (tile != null && tile.chainedSprite != null)
			{
				if (_isChained && !value)
				{
					FXUtils.Instance.CreateChainExplosion(transform.position);
				}
				
				tile.chainedSprite.SetActive(value);
			}
			
			_isChained = value;
		}
	}
	
	protected override void Awake()
	{
		base.Awake();
		
		bitTileType = new TileType
		{
			tileColor = TileColor.Unset,
			tileMode = TileMode.Normal
		};
	}
	
	protected virtual void OnEnable()
	{
		_isFalling = false;
		
		NotificationCenter.AddListener(OnShakeOffTiles, NotificationType.ShakeOffTiles);
		
		NotificationCenter.AddListener(OnShakeOffMatch3Tiles, NotificationType.ShakeOffMatch3Tiles);
	}

	protected virtual void OnDisable()
	{
		if (App.isQuitting)
		{
			return;
		}
		
		NotificationCenter.RemoveListener(OnShakeOffTiles, NotificationType.ShakeOffTiles);
		
		NotificationCenter.RemoveListener(OnShakeOffMatch3Tiles, NotificationType.ShakeOffMatch3Tiles);
	}
	
	protected void Update()
	{
		// While falling, gravity reduces the y velocity each frame and the transform from
		// GetTransformToShakeOff is moved and spun; with no tile, nothing moves.
		if (_isFalling)
		{
			_randomVelocity.y -= GRAVITY * Time.deltaTime;
			
			Transform transf = GetTransformToShakeOff();
			
			if (transf != null)
			{
				transf.localPosition += _randomVelocity * Time.deltaTime;
            	transf.Rotate(0, 0, _randomAngularVelocity * Time.deltaTime);
			}
		}
	}
	
	protected virtual Transform GetTransformToShakeOff()
	{
		if (tile != null)
		{
			return tile.transform;
		}
		
		return null;
	}
	
	#region Event Listeners
	
	private void OnShakeOffTiles(Notification note)
	{
		// note.data must be a Transform; the tile is reparented to it and told through
		// ParentHasChanged, then falls from the next Update.
		Transform newParent = (Transform)note.data;
		
		_randomVelocity 		= new Vector3(Random.Range(-MAX_RANDOM_VELOCITY, MAX_RANDOM_VELOCITY), Random.Range(MIN_RANDOM_VELOCITY, MAX_RANDOM_VELOCITY) * 2);
		_randomAngularVelocity 	= Random.Range(-MAX_RANDOM_ANGULAR_VELOCITY, MAX_RANDOM_ANGULAR_VELOCITY);
		
		if (tile != null)
		{
			tile.transform.parent = newParent;
			
			tile.BroadcastMessage("ParentHasChanged", SendMessageOptions.DontRequireReceiver);
		}
		
		_isFalling = true;
		
		if (tile != null && tile.timeLeftSprite != null)
		{
			tile.timeLeftSprite.fillAmount = 0;
		}
	}
	
	private void OnShakeOffMatch3Tiles(Notification note)
	{
		if (tile != null && !tile.IsLetter)
		{
			OnShakeOffTiles(note);
		}
	}
	
	#endregion

	#region Memory - Tile Logic
	
	public virtual bool IsOccupied
	{
		get
		{
			return _isOccupied;
		}
		
		set
		{
			_isOccupied = value;
			
			if (_isOccupied)
			{
				_occupancyScore = 10;
			}
			else
			{
				_occupancyScore = 0;
			}
		}
	}
	
	/// <summary>
	/// Links tile and holder both ways; buffer cells skip the bit masks, and recentChange takes the
	/// next tileSetCounter value for GetRecentTilePlaceHolder.
	/// </summary>
	public virtual void SetTile(Tile t)
	{
		tile = t;
		t.currentHolder = this;

		IsOccupied = true;

		if(!isBuffer)
		{
			SetColor(t.tileColor);
			bitTileType.tileMode = t.tileMode;
		}
		
		recentChange = TilePuzzleController.Instance.tileSetCounter++;
	}
	
	/// <summary>
	/// Returns the removed tile, or null when the cell is empty; the tile's currentHolder is left
	/// unchanged.
	/// </summary>
	public virtual Tile UnSetTile()
	{
		if (tile == null)
		{
			return null;
		}

		if(!isBuffer)
		{
			UnSetColor();
		}
		
		IsOccupied = false;
		
		Tile t = tile;
		tile = null;

		return t;
			
	}
	
	/// <summary>
	/// Moves the cell from the Unset layer to the color's layer: rowBits[layer, y + 1] holds bit x
	/// and colBits[layer, x + 1] holds bit y. E.g. cell (3, 2) sets value 8 in rowBits[c, 3] and
	/// value 4 in colBits[c, 4]; the &amp; 0x1f keeps the shift within 0–31.
	/// </summary>
	public void SetColor(TileColor color)
	{
		int layerIndex = (int)TileColor.Unset;
		TilePuzzleController.Instance.rowBits[layerIndex, gridCoord.y + 1] &= ~(1 << (gridCoord.x & 0x1f));
		TilePuzzleController.Instance.colBits[layerIndex, gridCoord.x + 1] &= ~(1 << (gridCoord.y & 0x1f));
			
		// Only the Unset bit is cleared, so a cell that already held a color keeps that bit unless
		// UnSetColor ran first.
		layerIndex = (int)color;
		TilePuzzleController.Instance.rowBits[layerIndex, gridCoord.y + 1] |= (1 << (gridCoord.x & 0x1f));
		TilePuzzleController.Instance.colBits[layerIndex, gridCoord.x + 1] |= (1 << (gridCoord.y & 0x1f));
		
		bitTileType.tileColor = color;
	}
	
	public void UnSetColor()
	{
		int layerIndex = (int)bitTileType.tileColor;
		TilePuzzleController.Instance.rowBits[layerIndex, gridCoord.y + 1] &= ~(1 << (gridCoord.x & 0x1f));
		TilePuzzleController.Instance.colBits[layerIndex, gridCoord.x + 1] &= ~(1 << (gridCoord.y & 0x1f));
		
		layerIndex = (int)TileColor.Unset;
		TilePuzzleController.Instance.rowBits[layerIndex, gridCoord.y + 1] |= (1 << (gridCoord.x & 0x1f));
		TilePuzzleController.Instance.colBits[layerIndex, gridCoord.x + 1] |= (1 << (gridCoord.y & 0x1f));
		
		bitTileType.tileColor = TileColor.Unset;
	}
	
	public void ReplaceTileWith(Tile t)
	{
		if ((tile == null) || (tile is BringToBottomTile))
		{
			return;
		}
		
		tile.ReplaceWithForShuffle(t);
	}

	public Tile CreateTile(TileType tileType)
	{
		return CreateTile(tileType.tileColor, tileType.tileMode);
	}
	
	public Tile CreateTile(TileColor tileColor, TileMode tileMode = TileMode.Normal)
	{
		// The pooled tile is set up inside the spawn callback; afterwards a pending startAsLetter
		// turns it into its first character once and is then cleared.
		Tile p = TilePrefabsManager.Instance.GetTilePrefab(tileColor, tileMode);
		
		Pool pobj 	= Pool.Get(p, 1);
		
		
		Tile d = (Tile)pobj.Spawn(
			delegate(PoolObject t)
			{
				Tile dd = (Tile)t;
				
				SetupTile(dd);
				
				bitTileType.tileMode = tileMode;
		});
		
		if (!string.IsNullOrEmpty(startAsLetter))
		{
			d.ConvertToLetter(startAsLetter[0]);
			startAsLetter = null;
		}
		
		return d;
	}
	
	private void SetupTile(Tile t)
	{
		// A letter tile already in this cell is removed before the new tile takes its place.
		if ((tile != null) && tile.IsLetter)
		{
			tile.Remove();
		}
		
		NotificationCenter.Post(NotificationType.CreatedNewTile);
		
		t.transform.parent			= transform.parent;
		t.transform.localScale 		= Vector3.one;
		t.transform.position		= transform.position;
		
		// Letters need to know immediately because BuffADS come after (in TileColliders.OnSpawnMsg) and are not children of the droppable letters
		t.BroadcastMessage("ParentHasChanged");
		t.OnStart();
		
		SetTile(t);
	}
	
	public virtual void OnRemovedTile()
	{
	}
	
	public override float GetMovementScore(PlaceHolder placeHolder, float movementPenalty)
	{
		// E.g. LevelWeight 5, occupied and unchained, with penalty 2 gives 17; a chained cell
		// always adds 10 regardless of occupancy.
		return LevelWeight + (IsChained ? 10 : _occupancyScore) + movementPenalty;
	}
	
	public Tile Refill()
	{
		Tile newTile = null;
		
		// A pending bring-to-bottom request spawns one random prefab and clears the flag; Next's
		// upper bound is exclusive, so every index is reachable. Otherwise a normal tile of random
		// color is created.
		if (TilePuzzleController.Instance.canCreateBtbTile)
		{
			TilePuzzleController tpc 		= TilePuzzleController.Instance;
			
			BringToBottomTile prefab		= tpc
				.bringToBottomPrefabs[tpc.RandomGenerator.Next(0, tpc.bringToBottomPrefabs.Length)];
			
			newTile = (Tile) Pool.Get(prefab, 1).Spawn(false);
			
			SetupTile(newTile);
			TilePuzzleController.Instance.canCreateBtbTile = false;
		}
		else
		{
			newTile = CreateTile(TilePuzzleController.Instance.GetRandomTileColor());
		}
		
		return newTile;
	}
	
	#endregion
	
	#region Recency
	
	// This function returns the placeholder with the greatest recency
	public static TilePlaceHolder GetRecentTilePlaceHolder(TilePlaceHolder[] tilePlaceHolders)
	{
		// Picks the highest recentChange and keeps the first on ties; cells with recentChange 0
		// are never picked, so a null, empty or all-zero array returns null.
		TilePlaceHolder tp 	= null;
		float maxRecency	= 0;
		
		if (tilePlaceHolders != null)
		{
			for (int i = 0; i < tilePlaceHolders.Length; ++i)
			{
				TilePlaceHolder th = tilePlaceHolders[i];
				
				if (th == null)
				{
					continue;
				}
				
				if (th.recentChange > maxRecency)
				{
					maxRecency 	= th.recentChange;
					tp			= th;
				}
			}
		}
		
		return tp;
	}
	
	private void LateUpdate()
	{
		// Emulates press and drag for a single held touch: the raycast runs once per Time.time,
		// shared by all cells through the static fields, and only the hit cell reacts.
		if (Input.GetMouseButton(0) && Input.touchCount == 1)
		{
			if (Time.time != _lastRaycastTime)
			{
				_lastRaycastTime = Time.time;
				_hasLastRaycastHitSomething = UICamera.Raycast(Input.mousePosition);
			}
			
			if (_hasLastRaycastHitSomething)
			{
				if (UICamera.lastHit.collider.transform == transform)
				{
					// A forced press starts only when no tile is being pressed; the cell that
					// forced it then sends a zero drag every frame until release.
					if (!_isPressingSomeTile)
					{
						OnPress(true);
						_forcedPressTile = true;
					}
					else if (_forcedPressTile)
					{
						OnDrag(Vector2.zero);
					}
				}
			}
		}
		
		if (!Input.GetMouseButton(0) && _forcedPressTile)
		{
			_forcedPressTile = false;
			OnPress(false);
		}
	}
	
	#endregion
	
	#region Implementation of the bounce effect, when the mouse goes around the tile
	
	private static float 		_lastRaycastTime = 0;
	private static bool			_hasLastRaycastHitSomething = false;
	
	#endregion
	
	#region Input Events
	
	private static bool _isPressingSomeTile = false;
	private bool _forcedPressTile = false;
	
	private bool _isChained;
	
	protected virtual void OnPress(bool isDown)
	{
		// Empty, disabled or chained cells and a finished game ignore input; the press flag is
		// recorded before the isDown check, so a release clears it.
		if (tile == null || !tile.IsEnabled || TilePuzzleController.Instance.IsGameOver)
		{
			return;
		}
		
		if (IsChained)
		{
			return;
		}
		
		_isPressingSomeTile = isDown;
		
		if (!isDown)
		{
			return;
		}
		
		if (GameInput.isSelectingTileForPowerUp)
		{
			NotificationCenter.Post(NotificationType.SelectedTileForPowerUp, this);
			
			if (GameInput.isWaitingForSwipeForPowerUp)
			{
				NotificationCenter.Post(NotificationType.StartedSelection, this);
			}
			
			return;
		}
		
		if (tile.IsLetter && GameInput.isLetterSelectingEnabled)
		{
			if (!tile.IsLetterSelected)
			{
				// Words are capped at 15 letters; beyond that the player gets the
				// wordMaximumLength feedback instead.
				if (WordInProgressManager.Instance.CurrentWordLength < 15)
				{
					tile.SelectedLetter();
					NotificationCenter.Post(NotificationType.LetterSelected, tile);
				}
				else
				{
					NotificationCenter.Post(NotificationType.EncouragePlayer, string.Format(Localization.Get("feedback.wordMaximumLength"), 15));
				}
				
			}
			else
			{
				tile.DeselectedLetter();
				NotificationCenter.Post(NotificationType.LetterDeselected, tile.letterIndex);
			}
		}
		else
		{
			if (GameInput.IsSwipingEnabled)
			{
				NotificationCenter.Post(NotificationType.StartedSelection, this);
			}
		}
	}

	private void OnDrag(Vector2 delta)
	{
		if (IsChained)
		{
			return;
		}
		
		if (!GameInput.IsSwipingEnabled)
		{
			return;
		}
		
		// Drags are dropped while a power-up target is being picked, unless that power-up waits
		// for a swipe.
		if (GameInput.isSelectingTileForPowerUp && !GameInput.isWaitingForSwipeForPowerUp)
		{
			return;
		}
		
		NotificationCenter.Post(NotificationType.MovedTile);
	}
	
	#endregion
	
	#region Stripe things

	public Tile ChangeToStripe(bool activateStripeDirectionRandomly = false)
	{
		Tile t = ChangeTileTo(tile.tileColor, TileMode.Striped);
		(t as StripedTile).activateStripeDirectionRandomly = activateStripeDirectionRandomly;
		
		return t;
	}
	
	public Tile ChangeToBomb()
	{
		return ChangeTileTo(tile.tileColor, TileMode.Bomb);
	}
	
	public Tile ChangeToGem()
	{
		return ChangeTileTo(TileColor.Unset, TileMode.SuperBomb);
	}
	
	/// <summary>
	/// Despawns the current tile and creates a new one of the given kind in this cell; an Unset
	/// color becomes random except for SuperBomb, which ChangeToGem relies on.
	/// </summary>
	public Tile ChangeTileTo(TileColor tileColor, TileMode tileMode)
	{
		Tile oldTile = tile;
		
		if (tileMode != TileMode.SuperBomb && tileColor == TileColor.Unset)
			tileColor = TilePuzzleController.Instance.GetRandomTileColor();
		
		UnSetTile();
		
		oldTile.Despawn();
		
		oldTile = CreateTile(tileColor, tileMode);
		oldTile.isSpawnedJustNow = false;
		
		return oldTile;
	}
	#endregion
	
	#region Shuffle things

	public void AnimateTowardsCenterOfScreen()
	{
		StartCoroutine("AnimateTowardsCenterOfScreenCoroutine");
	}

	private IEnumerator AnimateTowardsCenterOfScreenCoroutine()
	{
		// The random starting phase between 0 and 1000 makes cells wander apart; the loop runs on
		// unscaled time until AnimateBackTo stops it by the same name string.
		float phase = Random.Range(0, GRAVITY);
		Vector3 nextPos = Vector3.zero;
		
		while (true)
		{
			phase += 3 * Time.unscaledDeltaTime;
			// Each axis is Perlin noise centred on zero, giving targets within about ±225, then
			// shifted down by the parent's local y.
			nextPos.x = 450 * (Mathf.PerlinNoise(phase, phase + 134.31f) - 0.5f);
			nextPos.y = 450 * (Mathf.PerlinNoise(phase + 523.21f, phase + 715.13f) - 0.5f);
			
			nextPos.y -= transform.parent.localPosition.y;
			
			// Each frame moves 10% of the way toward the target, and the tile is kept at the
			// cell's position.
			nextPos = transform.localPosition * 0.9f + nextPos * (1 - 0.9f);
			transform.localPosition 
				= tile.transform.localPosition = nextPos;
			
			yield return null;
		}
	}
	
	public void AnimateBackTo(Vector3 pos)
	{
		StopCoroutine("AnimateTowardsCenterOfScreenCoroutine");
		
		MyTween.MoveTo(this, pos, 0.5f, 0, MyTween.CoordinateSystem.Global, MyTween.Ease.easeOutCubic, null, MyTween.Loop.none, int.MaxValue, true);
		MyTween.MoveTo(tile, pos, 0.5f, 0, MyTween.CoordinateSystem.Global, MyTween.Ease.easeOutCubic, null, MyTween.Loop.none, int.MaxValue, true);
	}
	
	#endregion
	
	#region Highlight things

	public virtual void Highlight(bool isHighlighted)
	{
		if (tile != null)
		{
			tile.ActivateHint(isHighlighted);
		}
	}
	
	public virtual void ShowAsFadedOut(bool isShadowed, Color fadedOutColor, float time = 1)
	{
		if (tile != null)
		{
			tile.ShowAsFadedOut(isShadowed, fadedOutColor,  time);
		}
	}
	#endregion
	
	public override bool IsImmovable()
	{
		return base.IsImmovable() || IsChained;
	}
	
	public override void OnMatchNeighbour(float delay = 0)
	{
		// A match next to a chained letter breaks its chain, which plays the chain explosion
		// through IsChained.
		if (IsChained && tile != null && tile.IsLetter)
		{
			IsChained = false;
		}
	}
}
