using UnityEngine;

/// <summary>
/// Counts the moves left in a level, on the controller's object. A game starts with the level's
/// moves; each successful swap (ReduceMoves) uses one, extra moves (AddExtraMovesOrTime) add
/// continueGameExtraMoves. Every change is posted as UpdateMovesConstraintHUD; the count is shown
/// beside the object. While characters are still to be brought down, every
/// frequencyForBringToBottom swaps the next refill brings one.
/// </summary>
public class MovesConstraint : MonoBehaviour, IDescribed
{
	private static MovesConstraint _instance;

	private int _movesLeft;
	private int _movesLeftWhenWon = -1;
	private int _movesMade;
	private LevelObjective _bringToBottom;

	public static MovesConstraint Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = FindObjectOfType(typeof(MovesConstraint)) as MovesConstraint;
			}
			return _instance;
		}
	}

	public int MovesLeft
	{
		get
		{
			return _movesLeft;
		}
		private set
		{
			_movesLeft = Mathf.Max(0, value);
			NotificationCenter.Post(NotificationType.UpdateMovesConstraintHUD, _movesLeft);
		}
	}

	/// <summary>
	/// The moves left when the objectives were met, or -1 before that.
	/// </summary>
	public int MovesLeftWhenWon
	{
		get
		{
			return _movesLeftWhenWon;
		}
	}

	private void Awake()
	{
		_instance = this;
		NotificationCenter.AddListener(OnGameStart, NotificationType.GameStart);
		NotificationCenter.AddListener(OnReduceMoves, NotificationType.ReduceMoves);
		NotificationCenter.AddListener(OnAddExtraMovesOrTime, NotificationType.AddExtraMovesOrTime);
	}

	private void OnDestroy()
	{
		if (App.isQuitting)
		{
			return;
		}
		NotificationCenter.RemoveListener(OnGameStart, NotificationType.GameStart);
		NotificationCenter.RemoveListener(OnReduceMoves, NotificationType.ReduceMoves);
		NotificationCenter.RemoveListener(OnAddExtraMovesOrTime, NotificationType.AddExtraMovesOrTime);
	}

	private void OnGameStart(Notification note)
	{
		_movesLeftWhenWon = -1;
		_movesMade = 0;
		_bringToBottom = System.Array.Find(TilePuzzleController.Instance.CurrentLevel.objectives, o => o.type == LevelObjectiveType.RemoveBringToBottomTiles);
		MovesLeft = TilePuzzleController.Instance.CurrentLevel.numOfMoves;
	}

	private void OnReduceMoves(Notification note)
	{
		ReduceMoves();
		_movesMade++;
		if (_bringToBottom != null && !_bringToBottom.IsMet && _movesMade % _bringToBottom.frequencyForBringToBottom == 0)
		{
			TilePuzzleController.Instance.canCreateBtbTile = true;
		}
	}

	private void OnAddExtraMovesOrTime(Notification note)
	{
		IncreaseMovesBy(GameplaySettings.Instance.continueGameExtraMoves);
	}

	public void ReduceMoves()
	{
		MovesLeft--;
	}

	public void IncreaseMovesBy(int moves)
	{
		MovesLeft += moves;
	}

	public void MarkMovesLeftWhenWon()
	{
		_movesLeftWhenWon = _movesLeft;
	}

	public void SetMovesLeftForRestoringLevel(int movesLeft)
	{
		MovesLeft = movesLeft;
	}

	public string Describe()
	{
		return "moves " + _movesLeft;
	}
}
