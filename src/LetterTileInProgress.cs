/*
 * A pooled tile for one letter picked into the word being built. Setting Letter fills its letter
 * and point labels, and the golden and joker flags swap its sprite and tint. While enabled it
 * listens to NotificationCenter, so removals of earlier letters shift letterIndex, and game start,
 * despawn or endless-mode comparison can remove it. AnimateTowardsSource lifts the tile and then
 * does one of two things. It either flies the tile into the board tile given through Source,
 * scoring and despawning, or in endless mode parks it on an anchor until scores are compared.
 */
using UnityEngine;

public class LetterTileInProgress : PoolObject
{

    /// <summary>
    /// Tint used while isJoker is set; NORMAL_COLOR is the tint restored when golden or joker is
    /// turned off.
    /// </summary>
    public static Color JOKER_COLOR = new Color(0.32941177f, 1f, 0.32941177f);
	private static Color NORMAL_COLOR = new Color(1f, 0.32941177f, 0.32941177f);
    /// <summary>
    /// The per-tile delay staggers the word's letters, so the tile at index 3 starts its lift 3 *
    /// 0.05 = 0.15 after index 0.
    /// </summary>
    const float ANIMATION_UP_TIME = 0.4f;
    const float ANIMATION_SLAM_TIME = 0.25f;
    const float DELAY_TIME_PER_TILE = 0.05f;

	public UILabel txtLetter;
	public UILabel txtLetterPoints;
    public UISprite tileSprite;

	[System.NonSerialized]
	[HideInInspector]
	private Transform _source;
    private Tile _sourceTile;
	
	private char _letter;
	
    private bool _isEnabled;
	
	/// <summary>
	/// Set only when the tile is parked on the player's anchor in endless mode; the score
	/// comparison handler ignores every other tile.
	/// </summary>
	private bool _isWaitingForPhoenixTurn;
	
	[System.NonSerialized]
	[HideInInspector]
	public int letterIndex;
	
    /// <summary>
    /// Write-only; when the source has no Tile component, _sourceTile stays null and scoring and
    /// Multiplier take their fallback paths.
    /// </summary>
    public Transform Source {
		set {
			_source = value;
            _sourceTile = _source.GetComponent<Tile>();
		}
	}

    private bool _isGolden;
    public bool IsGolden {
        get {
            return _isGolden;
        }
        // Golden uses its own sprite left white, the plain sprite gets NORMAL_COLOR; a later
        // isJoker set overwrites the color either way.
        set {
            _isGolden = value;
            if(_isGolden) {
                tileSprite.spriteName = "letterTileGold";
                tileSprite.color = Color.white;
            }
            else {
                tileSprite.spriteName = "letterTile";
                tileSprite.color = NORMAL_COLOR;
            }
        }
    }

    private bool _isJoker; 
    public bool isJoker {
        get {
            return _isJoker;
        }
        set {
            _isJoker = value;
            if(_isJoker) {
                tileSprite.color = JOKER_COLOR;
            }
            else {
                tileSprite.color = NORMAL_COLOR;
            }
        }
    }
    	
	public char Letter {
		get {
			return _letter;
		}
		set {
			_letter = value;
			txtLetter.text = LanguinisLetterDistributor.Instance.GetCharacterToDisplay(_letter);
			int letterPoints = LanguinisLetterDistributor.Instance.GetPointsForLetter(_letter);
			txtLetterPoints.text = letterPoints.ToString();
		}
	}

    /// <summary>
    /// Pooled objects are re-enabled on reuse, so state is reset here and each listener added here
    /// is removed in OnDisable.
    /// </summary>
    void OnEnable()
    {
        IsGolden = false;
        NotificationCenter.AddListener(OnGameStart, NotificationType.GameStart);
		NotificationCenter.AddListener(OnLetterDeselected, NotificationType.LetterDeselected);
        NotificationCenter.AddListener(OnEnableLetterSelection, NotificationType.EnableLetterSelection);
        NotificationCenter.AddListener(OnCompareWordScoresForEndlessModeRound, NotificationType.CompareWordScoresForEndlessModeRound);
        NotificationCenter.AddListener(OnDespawnLetterTileInProgress, NotificationType.DespawnLetterTileInProgress);
		_isEnabled = true;
		_isWaitingForPhoenixTurn = false;
        isJoker = false;
    }

    void OnDisable()
    {
        // During shutdown it returns before clearing references, resetting scale or removing
        // listeners.
        if(App.isQuitting) {
            return;
        }
		_source = null;
        _sourceTile = null;
		transform.localScale = Vector3.one; // HACK: In current version of NGUI button events don't work and can be fixed by setting scale back to Vector3.one. Race condition was causing thid issue where wordcount=-1.

        NotificationCenter.RemoveListener(OnGameStart, NotificationType.GameStart);
        NotificationCenter.RemoveListener(OnLetterDeselected, NotificationType.LetterDeselected);
        NotificationCenter.RemoveListener(OnEnableLetterSelection, NotificationType.EnableLetterSelection);
        NotificationCenter.RemoveListener(OnCompareWordScoresForEndlessModeRound, NotificationType.CompareWordScoresForEndlessModeRound);
        NotificationCenter.RemoveListener(OnDespawnLetterTileInProgress, NotificationType.DespawnLetterTileInProgress);
    }

    /// <summary>
    /// _isEnabled drops after the first accepted click, so repeated clicks post nothing more;
    /// RemovedJoker is posted before LetterDeselected.
    /// </summary>
    public void OnClick()
    {
		if(_isEnabled)
		{
			if(isJoker) {
				NotificationCenter.Post(NotificationType.RemovedJoker, (object) this);
			}
			NotificationCenter.Post(NotificationType.LetterDeselected, (object) letterIndex);
			_isEnabled = false;
		}
    }
	
	private void OnGameStart(Notification note) {
		if(!TilePuzzleController.IsAResumedLevel) {
			Despawn();
		}
	}
	
	private void OnLetterDeselected(Notification note) {
		// With letters at 0, 1, 2 and index 0 removed, the others become 0 and 1; the clicked tile
		// also hears its own post but keeps its index, as it is not below itself.
		int letterIndexJustRemoved = (int) note.data;
		if(letterIndexJustRemoved < letterIndex)
		{
			letterIndex--;
		}
	}
	
	private void OnEnableLetterSelection(Notification note) {
		_isEnabled = (bool) note.data;
	}
	
	private void OnCompareWordScoresForEndlessModeRound(Notification note) {
		if(_isWaitingForPhoenixTurn)
		{
			// Player won: the tile moves to the compare anchor and drops to local y 0 after a 0.5
			// delay; lost: despawned.
			bool playerWon = (bool) note.data;
			
			if(playerWon) {
				transform.parent = EndlessModeManager.Instance.playerCompareLettersAnchor;
    			BroadcastMessage("ParentHasChanged");
		        MyTween.MoveYTo(this, 0f, ANIMATION_SLAM_TIME, 0.5f, MyTween.CoordinateSystem.Local, MyTween.Ease.easeInSine);
			}
			else {
				Despawn();
				
			}
		}
	}
	
	private void OnDespawnLetterTileInProgress(Notification note) {
		Despawn();
	}

    public void AnimateTowardsSource(int index, System.Action onComplete)
    {
        // Setting parent in Unity keeps world position, so the tile leaves its row without
        // jumping.
        transform.parent = transform.parent.parent;
        BroadcastMessage("ParentHasChanged");
        // Earlier letters draw on top: index 0 gets depth 1000 with labels at 1001, index 1 gets
        // 998 and 999.
        tileSprite.depth = 1000 - index * 2;
        txtLetterPoints.depth = txtLetter.depth = tileSprite.depth + 1;

        MyTween.ScaleTo(this, Vector3.one * 2f, ANIMATION_UP_TIME, index * DELAY_TIME_PER_TILE, MyTween.Ease.easeOutSine, () => 
        {
            MyTween.ScaleTo(this, Vector3.one, ANIMATION_SLAM_TIME, 0f, MyTween.Ease.easeInSine);
        });
        MyTween.MoveYTo(this, transform.localPosition.y + 50.0f, ANIMATION_UP_TIME, index * DELAY_TIME_PER_TILE, MyTween.CoordinateSystem.Local, MyTween.Ease.easeOutCubic, delegate {
			// Runs after the final move: board effects and scoring when a source Tile exists,
			// otherwise one point of the letter's stat here; onComplete runs before the despawn.
			System.Action endLetterMoveAction = delegate { 
                if(_sourceTile != null && _sourceTile.Multiplier > 1) {
                    NotificationCenter.Post(NotificationType.CreateMultiplierNotificationForTile, (object) _sourceTile);
                }			
                if(_sourceTile != null) {
					FXUtils.Instance.CreateLetterExplosion(_sourceTile.transform);
					FXUtils.Instance.CreateLetterTileBreakEffect(_sourceTile.transform);
                    _sourceTile.GiveScoreForRemovingLetter();
                }
                else {
                    StatsManager.AddToScore(StatsManager.GetStatTypeForLetter(_letter), 1, transform.position);
                }
				
                if (onComplete != null)
                {
                    onComplete();
                }
                if (!EndlessModeManager.Instance.IsPlayingEndlessMode)
                {
				    // disable this tile for reuse
				    Despawn();
                }
			};
			
			// Only the player's parked letters wait for the score comparison; the phoenix's are
			// just placed.
			if(EndlessModeManager.Instance.IsPlayingEndlessMode)
			{
				if(EndlessModeManager.Instance.IsPhoenixTurn) {
					transform.parent = EndlessModeManager.Instance.phoenixCompareLettersAnchor;
    				BroadcastMessage("ParentHasChanged");
				}
				else {
					transform.parent = EndlessModeManager.Instance.playersLettersAnchor;
    				BroadcastMessage("ParentHasChanged");
					_isWaitingForPhoenixTurn = true;
				}
				
				// don't want to get rid of letters when playing endless mode
				MyTween.MoveYTo(this, 0f, ANIMATION_SLAM_TIME, 0f, MyTween.CoordinateSystem.Local, MyTween.Ease.easeInSine, endLetterMoveAction);
			}
			else {
				// move towards the tile and get destroyed
				MyTween.MoveTo(this, _source.position, ANIMATION_SLAM_TIME, 0f, MyTween.CoordinateSystem.Global, MyTween.Ease.easeInSine, endLetterMoveAction);
			}
        });
    }

    public int Multiplier {
        get {
            return _sourceTile != null ? _sourceTile.Multiplier : 1;
        }
    }
}
