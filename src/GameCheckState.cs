/// <summary>
/// Decides what follows a settled board. Once the objectives are met: the moves left become bonus
/// striped tiles, the special tiles left are fired one by one, the letters left are scored, and
/// the game is won. Otherwise the game is lost when no move is left (outside endless mode), or play
/// goes on.
/// </summary>
public class GameCheckState : FSMState<TilePuzzleController, TilePuzzleTransition, TilePuzzleStateID>
{
	public GameCheckState()
	{
		stateID = TilePuzzleStateID.GameCheckState;
	}

	public override void OnEnter()
	{
		MovesConstraint moves = MovesConstraint.Instance;
		if (owner.AreAllObjectivesMet())
		{
			if (moves.MovesLeftWhenWon == -1)
			{
				if (moves.MovesLeft > 0)
				{
					owner.SetTransition(TilePuzzleTransition.MovesLeft);
					return;
				}
				// Won on the last move: no moves bonus.
				moves.MarkMovesLeftWhenWon();
				NotificationCenter.Post(NotificationType.ObjectivesMet);
			}
			if (owner.GetSpecialTileCount() > 0)
			{
				owner.ActivateSpecialTiles();
				owner.SetTransition(TilePuzzleTransition.DropTiles);
			}
			else if (owner.HasALetterOnBoard())
			{
				owner.SetTransition(TilePuzzleTransition.RemoveLettersAsBonus);
			}
			else
			{
				owner.ShowEndOfGameAnimations(TilePuzzleTransition.WinGame);
			}
		}
		else if (!EndlessModeManager.Instance.IsPlayingEndlessMode && moves.MovesLeft <= 0)
		{
			owner.SetTransition(TilePuzzleTransition.LoseGame);
		}
		else
		{
			owner.SetTransition(TilePuzzleTransition.StillPlaying);
		}
	}

	public override void OnExit()
	{
	}

	public override void OnUpdate()
	{
	}
}
