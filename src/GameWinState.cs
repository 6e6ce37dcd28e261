/// <summary>
/// The level is won: its stats are counted, GameWon is posted and the board's door closes, which brings the summary.
/// </summary>
public class GameWinState : FSMState<TilePuzzleController, TilePuzzleTransition, TilePuzzleStateID>
{
	public GameWinState()
	{
		stateID = TilePuzzleStateID.GameWinState;
	}

	public override void OnEnter()
	{
		owner.StopHint();
		owner.Result = GameResult.Won;
		StatsManager.IncrementWonLevel(LevelLauncher.Instance.CurrentLevelIndex);
		StatsManager.TotalWins++;
		StatsManager.TotalPlays++;
		NotificationCenter.Post(NotificationType.GameWon);
		BoardDoor.CloseForEndOfGame();
	}

	public override void OnExit()
	{
	}

	public override void OnUpdate()
	{
	}
}
