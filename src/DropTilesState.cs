using System.Collections.Generic;

/// <summary>
/// Lets the tiles fall into the empty cells below them and refills the columns from the top, then,
/// once every falling tile has landed, moves on with DroppedTiles. A tile falls straight down
/// through empty and pass-through cells; a cell under something that does not move (a blocker, a
/// chained tile) takes a tile sliding down from a neighbouring column. A tile moves once per drop;
/// the next drop moves it on.
/// </summary>
public class DropTilesState : FSMState<TilePuzzleController, TilePuzzleTransition, TilePuzzleStateID>
{
	/// <summary>
	/// Tiles still on their way; a bring-to-bottom tile's arrival counts too.
	/// </summary>
	public static int fallingTileCount;
	/// <summary>
	/// Tiles moved or created by the last drop; none means the board has settled.
	/// </summary>
	public static int tilesJustDroppedCount;

	private bool _hasLanded;
	private HashSet<Tile> _movedTiles = new HashSet<Tile>();

	public DropTilesState()
	{
		stateID = TilePuzzleStateID.DropTiles;
		// A new game must not wait for the tiles of a level killed while they fell.
		fallingTileCount = 0;
	}

	public override void OnEnter()
	{
		_hasLanded = false;
		// Tiles queued for deletion by delayed effects leave first, so that none is refilled from
		// the pool while still queued.
		owner.RemoveTiles();
		NotificationCenter.AddListener(OnTileDropAnimationComplete, NotificationType.TileDropAnimationComplete);
		tilesJustDroppedCount = DropTiles();
		fallingTileCount += tilesJustDroppedCount;
	}

	public override void OnUpdate()
	{
		if (!_hasLanded && fallingTileCount <= 0)
		{
			_hasLanded = true;
			fallingTileCount = 0;
			owner.SetTransition(TilePuzzleTransition.DroppedTiles);
		}
	}

	public override void OnExit()
	{
		NotificationCenter.RemoveListener(OnTileDropAnimationComplete, NotificationType.TileDropAnimationComplete);
	}

	private void OnTileDropAnimationComplete(Notification note)
	{
		fallingTileCount--;
	}

	/// <summary>
	/// Fills the empty cells from the bottom up and returns how many tiles were set moving.
	/// </summary>
	private int DropTiles()
	{
		PuzzleGrid grid = owner.puzzleGrid;
		int[] spawnedInColumn = new int[grid.columns];
		int dropped = 0;
		_movedTiles.Clear();
		bool hasDropped = true;
		while (hasDropped)
		{
			hasDropped = false;
			for (int x = 0; x < grid.columns; x++)
			{
				for (int y = 0; y < grid.rows; y++)
				{
					TilePlaceHolder target = GetEmptyHolder(grid, x, y);
					if (target == null)
					{
						continue;
					}
					bool isOpenToTop;
					TilePlaceHolder source = FindTileAbove(grid, x, y, out isOpenToTop);
					if (source != null)
					{
						MoveTile(source, target);
					}
					else if (isOpenToTop)
					{
						// New tiles enter above the board, one above the other.
						Tile tile = target.Refill();
						tile.transform.localPosition = grid.GridToWorld(new GridVector(x, grid.rows + spawnedInColumn[x]++));
						_movedTiles.Add(tile);
						Animate(tile, target);
					}
					else
					{
						continue;
					}
					dropped++;
					hasDropped = true;
				}
			}
			// Only when nothing falls straight any more does a tile slide down sideways, one at a
			// time, since each slide lets others fall.
			if (!hasDropped && SlideOneTile(grid))
			{
				dropped++;
				hasDropped = true;
			}
		}
		return dropped;
	}

	private bool SlideOneTile(PuzzleGrid grid)
	{
		for (int y = 0; y < grid.rows - 1; y++)
		{
			for (int x = 0; x < grid.columns; x++)
			{
				TilePlaceHolder target = GetEmptyHolder(grid, x, y);
				if (target == null)
				{
					continue;
				}
				for (int dx = -1; dx <= 1; dx += 2)
				{
					TilePlaceHolder source = grid.GetTilePlaceHolder(x + dx, y + 1);
					// A tile that can still fall in its own column stays there.
					if (source != null && source.tile != null && !source.isBuffer && !source.IsImmovable() && !_movedTiles.Contains(source.tile) && GetEmptyHolder(grid, x + dx, y) == null)
					{
						MoveTile(source, target);
						return true;
					}
				}
			}
		}
		return false;
	}

	/// <summary>
	/// The nearest movable tile above (x, y) that can fall to it. isOpenToTop tells that the column
	/// above is empty up to the top of the board, so the cell is refilled.
	/// </summary>
	private TilePlaceHolder FindTileAbove(PuzzleGrid grid, int x, int y, out bool isOpenToTop)
	{
		isOpenToTop = false;
		for (int above = y + 1; above < grid.rows; above++)
		{
			TilePlaceHolder holder = grid.GetTilePlaceHolder(x, above);
			if (holder == null)
			{
				if (grid.GetPlaceHolder(x, above) is PassThroughPlaceHolder)
				{
					continue;
				}
				return null;
			}
			if (holder.IsImmovable())
			{
				return null;
			}
			if (holder.tile != null && !holder.isBuffer)
			{
				return _movedTiles.Contains(holder.tile) ? null : holder;
			}
		}
		isOpenToTop = true;
		return null;
	}

	private static TilePlaceHolder GetEmptyHolder(PuzzleGrid grid, int x, int y)
	{
		TilePlaceHolder holder = grid.GetTilePlaceHolder(x, y);
		if (holder == null || holder.isBuffer || holder.tile != null || (holder.IsImmovable() && !holder.IsChained))
		{
			return null;
		}
		return holder;
	}

	private void MoveTile(TilePlaceHolder source, TilePlaceHolder target)
	{
		Tile tile = source.UnSetTile();
		target.SetTile(tile);
		_movedTiles.Add(tile);
		Animate(tile, target);
	}

	private static void Animate(Tile tile, TilePlaceHolder target)
	{
		TileDestinationInfo destinationInfo = new TileDestinationInfo();
		destinationInfo.lastHolder = target;
		destinationInfo.AddPathNode(target);
		tile.AnimatePath(destinationInfo, 0f);
	}
}
