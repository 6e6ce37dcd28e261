using UnityEngine;

/// <summary>
/// The board waits for the player: PuzzleIdleState is posted, a hint is offered (or, with no move
/// left, NoMoreMatches follows), and a swipe from a pressed tile swaps it with its neighbour in the
/// swipe's main direction.
/// </summary>
public class IdleState : FSMState<TilePuzzleController, TilePuzzleTransition, TilePuzzleStateID>
{
	/// <summary>
	/// In screen pixels.
	/// </summary>
	private const float MIN_SWIPE_DISTANCE = 10f;

	private TilePlaceHolder _selectedHolder;
	private Vector3 _pressPosition;

	public IdleState()
	{
		stateID = TilePuzzleStateID.Idle;
	}

	public override void OnEnter()
	{
		NotificationCenter.AddListener(OnStartedSelection, NotificationType.StartedSelection);
		NotificationCenter.AddListener(OnMovedTile, NotificationType.MovedTile);
		// A combo leaves swiping off until the board settles here.
		if (!TutorialSpeechBubble.isActive)
		{
			GameInput.IsSwipingEnabled = true;
		}
		NotificationCenter.Post(NotificationType.PuzzleIdleState);
		owner.ShowHint();
	}

	public override void OnExit()
	{
		NotificationCenter.RemoveListener(OnStartedSelection, NotificationType.StartedSelection);
		NotificationCenter.RemoveListener(OnMovedTile, NotificationType.MovedTile);
		_selectedHolder = null;
		owner.StopHint();
	}

	public override void OnUpdate()
	{
	}

	private void OnStartedSelection(Notification note)
	{
		_selectedHolder = (TilePlaceHolder)note.data;
		_pressPosition = Input.mousePosition;
	}

	/// <summary>
	/// While a power-up waits for a swipe, the swipe's direction is posted as SwipeForPowerUp
	/// instead of swapping.
	/// </summary>
	private void OnMovedTile(Notification note)
	{
		if (_selectedHolder == null)
		{
			return;
		}
		float dx = Input.mousePosition.x - _pressPosition.x;
		float dy = Input.mousePosition.y - _pressPosition.y;
		if (dx * dx + dy * dy < MIN_SWIPE_DISTANCE * MIN_SWIPE_DISTANCE)
		{
			return;
		}
		GridVector direction = Mathf.Abs(dx) > Mathf.Abs(dy) ? new GridVector(dx > 0f ? 1 : -1, 0) : new GridVector(0, dy > 0f ? 1 : -1);
		TilePlaceHolder from = _selectedHolder;
		_selectedHolder = null;
		owner.previousSwipeDirection = new Vector3(direction.x, direction.y, 0f);
		if (GameInput.isWaitingForSwipeForPowerUp)
		{
			NotificationCenter.Post(NotificationType.SwipeForPowerUp, new Vector2(direction.x, direction.y));
			return;
		}
		GridVector to = from.gridCoord + direction;
		TilePlaceHolder toHolder = owner.puzzleGrid.GetTilePlaceHolder(to);
		if (toHolder == null || to.y >= owner.puzzleGrid.rows || toHolder.isBuffer || toHolder.IsImmovable())
		{
			return;
		}
		owner.PerformTileSwapping(from, toHolder);
	}
}
