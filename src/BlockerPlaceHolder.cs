/*
 * Makes a grid cell into a blocker that needs several neighbour matches to clear. TiersLeft counts
 * down at most once per turn, and a PuzzleIdleState notification allows the next countdown. While
 * a match is processed, the coroutine holds the puzzle's transition wait count up so the puzzle
 * waits for the blocker. At zero tiers SetAsRemoved turns the cell into an ordinary interactable
 * tile. From then on, highlighting, fading, pressing, shaking and scoring defer to the base class.
 */
using System.Collections;
using UnityEngine;

public class BlockerPlaceHolder : RemovablePlaceHolder
{
	public UISprite blockerSprite;
	private UISprite _sprite;
	private int _tiersLeft = 1;
	private UILabel _tiersLeftLabel;
	private Vector3 _originalPos;

	private bool _alreadyMatchedThisTurn;

	public int TiersLeft
	{
		get { return _tiersLeft; }
		set
		{
			_tiersLeft = value;
			UpdateTiersLeftLabel();
		}
	}

	#region PlaceHolder Overrides
	public override float GetMovementScore(PlaceHolder placeHolder, float movementPenalty)
	{
		// Standing blockers report a fixed 10 instead of the base occupancy score.
		return LevelWeight + (!IsRemoved ? 10 : _occupancyScore) + movementPenalty;
	}
	#endregion

	#region Monobehaviours
	protected override void Awake()
	{
		base.Awake();
		_sprite = blockerSprite;
		_tiersLeftLabel = GetComponentInChildren<UILabel>();
		removableType = RemovablePlaceHolderType.Blocker;
		// Remembered so OnEnable can put the sprite back in its resting place after it has been
		// shaken or moved.
		_originalPos = _sprite.cachedTransform.localPosition;
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		// A standing blocker ignores taps except while a tile is being chosen for a powerup, when
		// the listeners below turn the collider on.
		GetComponent<Collider>().enabled = false;
		_sprite.cachedTransform.localPosition = _originalPos;

		NotificationCenter.AddListener(OnStartedSelectionOfTileForPowerup,
		                               NotificationType.StartedSelectionOfTileForPowerup);
		NotificationCenter.AddListener(OnStoppedSelectionOfTileForPowerup,
		                               NotificationType.StoppedSelectionOfTileForPowerup);
		NotificationCenter.AddListener(OnPuzzleIdleState, NotificationType.PuzzleIdleState);
	}

	protected override void OnDisable()
	{
		if (App.isQuitting)
		{
			return;
		}

		// Disabling stops a coroutine that is waiting out its delay, so the count it raised is
		// lowered here instead.
		if (_isIncrementingWaitCount)
		{
			_isIncrementingWaitCount = false;
			TilePuzzleController.Instance.DecrementTransitionWaitCount();
		}
		base.OnDisable();
		NotificationCenter.RemoveListener(OnStartedSelectionOfTileForPowerup,
		                                  NotificationType.StartedSelectionOfTileForPowerup);
		NotificationCenter.RemoveListener(OnStoppedSelectionOfTileForPowerup,
		                                  NotificationType.StoppedSelectionOfTileForPowerup);
		NotificationCenter.RemoveListener(OnPuzzleIdleState, NotificationType.PuzzleIdleState);
	}

	private void OnPuzzleIdleState(Notification note)
	{
		_alreadyMatchedThisTurn = false;
	}
	#endregion

	public override void OnMatchNeighbour(float delay = 0)
	{
		// Matches made while tiles are shuffled do not wear a blocker down.
		if (TilePuzzleController.Instance.CurrentStateID == TilePuzzleStateID.ShuffleTiles) return;
		ReduceTiersLeft();
	}

	public void ReduceTiersLeft(float delay = 0)
	{
		StartCoroutine(MatchedNeighbourCoroutine(delay));
	}

	private bool _isIncrementingWaitCount;

	private IEnumerator MatchedNeighbourCoroutine(float delay)
	{
		// Later calls in the same turn end here without touching the wait count.
		if (_alreadyMatchedThisTurn) yield break;
		_alreadyMatchedThisTurn = true;

		TilePuzzleController.Instance.IncrementTransitionWaitCount();
		// With no delay nothing yields, so the whole countdown runs inside the StartCoroutine
		// call.
		if (delay != 0f)
		{
			_isIncrementingWaitCount = true;
			yield return new WaitForSeconds(delay);
		}
		if (!IsRemoved)
		{
			// Example: a blocker with 2 tiers shows "2" and drops to 1 with an empty label. On a
			// later turn's match it reaches 0 and runs the removal steps below.
			TiersLeft--;

			if (IsRemoved)
			{
				// was just removed
				SetAsRemoved();
				StatsManager.AddToScore(StatType.Blocker, 1, transform.position);
				NotificationCenter.Post(NotificationType.ClearedPlaceHolder, GetType());
				FXUtils.Instance.CreateBlockerDustEffect(transform);
				SoundManager.Play(SoundEvent.RemoveBlocker);
			}
		}
		_isIncrementingWaitCount = false;
		TilePuzzleController.Instance.DecrementTransitionWaitCount();
	}

	private bool IsRemoved
	{
		get { return _tiersLeft <= 0; }
	}

	public void SetAsRemoved()
	{
		TiersLeft = 0;
		HolderType = PlaceHolderType.InteractableTile;
		removableType = RemovablePlaceHolderType.None;
		GetComponent<Collider>().enabled = true;
		_sprite.enabled = false;
	}

	protected override Transform GetTransformToShakeOff()
	{
		return IsRemoved ? base.GetTransformToShakeOff() : _sprite.cachedTransform;
	}

	#region Input
	public override void Highlight(bool isHighlighted)
	{
		if (IsRemoved)
		{
			base.Highlight(isHighlighted);
			return;
		}

		// blockers should be usable, so always not faded out
		_sprite.alpha = 1f;

		if (isHighlighted)
		{
			// Pulses the sprite between opaque and transparent in a ping-pong tween of 0.25 s with
			// a loop count of 3.
			_sprite.FadeTo(0f, 0.25f, 0f, null, MyTween.Loop.pingPong, 3);
		}
	}

	public override void ShowAsFadedOut(bool isShadowed, Color fadedOutColor, float time = 1)
	{
		if (IsRemoved)
		{
			base.ShowAsFadedOut(isShadowed, fadedOutColor, time);
			return;
		}
		_sprite.ColorTo(isShadowed ? fadedOutColor : Color.white, time);
	}

	private void OnStartedSelectionOfTileForPowerup(Notification note)
	{
		// Powerups can only be applied to the removed blockers.
		if (!IsRemoved) GetComponent<Collider>().enabled = true;
	}

	private void OnStoppedSelectionOfTileForPowerup(Notification note)
	{
		// Powerups can only be applied to the removed blockers.
		if (!IsRemoved) GetComponent<Collider>().enabled = false;
	}

	protected override void OnPress(bool isDown)
	{
		if (IsRemoved)
		{
			base.OnPress(isDown);
			return;
		}
		if (GameInput.isSelectingTileForPowerUp)
			NotificationCenter.Post(NotificationType.SelectedTileForPowerUp, this);
	}
	#endregion

	#region Helpers
	private void UpdateTiersLeftLabel()
	{
		if (_tiersLeft > 1)
		{
			_tiersLeftLabel.text = _tiersLeft.ToString();
		}
		else
		{
			_tiersLeftLabel.text = string.Empty;
		}
	}
	#endregion
}
