using UnityEngine;

/// <summary>
/// Clears its row or its column when removed. It clears its row unless a horizontal stripe hit it
/// (then its column), or in a random direction when activateStripeDirectionRandomly is set.
/// </summary>
public class StripedTile : Tile
{
	[HideInInspector]
	public bool activateStripeDirectionRandomly;
	/// <summary>
	/// Set on the striped tiles made from the moves left after a win: each one fired uses one move.
	/// </summary>
	[HideInInspector]
	public bool decrementMovesLeftOnActivation;

	private bool _alreadyActivated;

	protected override void OnSpawnMsg()
	{
		base.OnSpawnMsg();

		_alreadyActivated = false;
		activateStripeDirectionRandomly = false;
		decrementMovesLeftOnActivation = false;

		StatsManager.stripesFormed++;
		onRemoveQueuedDelegate = delegate
		{
			if (_alreadyActivated)
			{
				return;
			}
			_alreadyActivated = true;

			bool isHorizontal = activateStripeDirectionRandomly ? Random.value < 0.5f : isRemovedByHorizontalStripe != true;
			PuzzleGrid grid = TilePuzzleController.Instance.puzzleGrid;
			TilePlaceHolder[] line = isHorizontal ? grid.GetRowPlaceHolders(GridCoord.y) : grid.GetColumnPlaceHolders(GridCoord.x);

			NotificationCenter.Post(NotificationType.ActivatedStreamTile, this);
			TilePuzzleController.Instance.ProcessStripe(line, GridCoord, isHorizontal);
			FXUtils.Instance.CreateStripeEffect(tileColor, transform, isHorizontal);
			if (decrementMovesLeftOnActivation)
			{
				MovesConstraint.Instance.ReduceMoves();
			}
		};
	}

	public override void DestroyedBySpecialEffect()
	{
		base.DestroyedBySpecialEffect();
		TilePuzzleController.Instance.QueueTileForDeletion(this);
	}
}
