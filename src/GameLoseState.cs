/// <summary>
/// The level is lost. Out of moves, extra moves are offered first: accepted, they are added and
/// play resumes; declined, or with no offer to make (endless mode, no move possible), GameLost is
/// posted and the board's door closes, which brings the summary. Without an offer GameLost waits for
/// the state's first update, so the transition that entered it has returned first.
/// </summary>
public class GameLoseState : FSMState<TilePuzzleController, TilePuzzleTransition, TilePuzzleStateID>
{
	private bool _isLosing;

	public GameLoseState()
	{
		stateID = TilePuzzleStateID.GameLoseState;
	}

	public override void OnEnter()
	{
		owner.StopHint();
		_isLosing = EndlessModeManager.Instance.IsPlayingEndlessMode || MovesConstraint.Instance.MovesLeft > 0;
		if (_isLosing)
		{
			return;
		}
		NotificationCenter.AddListener(OnUserProcessedOfferToContinuePlayingDialog, NotificationType.UserProcessedOfferToContinuePlayingDialog);
		NotificationCenter.Post(NotificationType.OfferToContinuePlaying);
	}

	public override void OnExit()
	{
		NotificationCenter.RemoveListener(OnUserProcessedOfferToContinuePlayingDialog, NotificationType.UserProcessedOfferToContinuePlayingDialog);
	}

	public override void OnUpdate()
	{
		if (_isLosing)
		{
			_isLosing = false;
			Lose();
		}
	}

	/// <summary>
	/// note.data is the price paid, or -1 when declined.
	/// </summary>
	private void OnUserProcessedOfferToContinuePlayingDialog(Notification note)
	{
		NotificationCenter.RemoveListener(OnUserProcessedOfferToContinuePlayingDialog, NotificationType.UserProcessedOfferToContinuePlayingDialog);
		if ((int)note.data == -1)
		{
			Lose();
			return;
		}
		NotificationCenter.Post(NotificationType.AddExtraMovesOrTime);
		owner.SetTransition(TilePuzzleTransition.ResumeLostGame);
	}

	private void Lose()
	{
		owner.Result = GameResult.Lost;
		StatsManager.IncrementLostLevel(LevelLauncher.Instance.CurrentLevelIndex);
		StatsManager.TotalPlays++;
		NotificationCenter.Post(NotificationType.GameLost);
		BoardDoor.CloseForEndOfGame();
	}
}
