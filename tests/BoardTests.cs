/*
 * Checks the board's parts one at a time on boards built by hand rather than loaded levels.
 * CreateBoard makes an empty grid on a TilePuzzleController, Paint fills its cells with coloured
 * tiles, and each test then calls the matcher, the drop state, the moves constraint, the generic
 * state machine or the tween directly. Every test first calls PlayerLoop.Reset, and time moves
 * only through PlayerLoop.RunFrame and PlayerLoop.Wait.
 */
using UnityEngine;
using Xunit;

public class BoardTests : System.IDisposable
{
	private GameObject _board;

	/// <summary>
	/// The controller listens to notifications until destroyed.
	/// </summary>
	public void Dispose()
	{
		if (_board != null)
		{
			// Destroying the root also takes the grid, its holders and every tile Paint made,
			// since all of them are parented under it.
			Object.DestroyImmediate(_board);
		}
	}

	/// <summary>
	/// An 8 x 8 board (plus the offset row) of empty cells on a controller, with its colour masks.
	/// </summary>
	private TilePuzzleController CreateBoard()
	{
		PlayerLoop.Reset();
		_board = new GameObject("TilePuzzleController");
		TilePuzzleController controller = _board.AddComponent<TilePuzzleController>();
		PuzzleGrid grid = new GameObject("PuzzleGrid").AddComponent<PuzzleGrid>();
		grid.transform.parent = _board.transform;
		grid.columns = 8;
		grid.rows = 8;
		grid.tileWidth = 100f;
		// 72 slots are 8 columns by 9 rows: the 8 rows of play, y 0 to 7, and the offset row y 8,
		// which the loop below also fills.
		grid.placeHolders = new PlaceHolder[72];
		grid.tilePlaceHolders = new TilePlaceHolder[72];
		controller.puzzleGrid = grid;
		// These are bit masks indexed first by tile colour; the Unset colour's masks start with
		// every bit set, and all the other colours' masks start at zero.
		controller.rowBits = new int[9, 10];
		controller.colBits = new int[9, 10];
		for (int i = 0; i < 10; i++)
		{
			controller.rowBits[(int)TileColor.Unset, i] = -1;
			controller.colBits[(int)TileColor.Unset, i] = -1;
		}
		for (int y = 0; y < 9; y++)
		{
			for (int x = 0; x < 8; x++)
			{
				TilePlaceHolder holder = new GameObject("Holder").AddComponent<TilePlaceHolder>();
				holder.gridCoord = new GridVector(x, y);
				holder.transform.parent = grid.transform;
				holder.transform.localPosition = grid.GridToWorld(holder.gridCoord);
				grid.SetPlaceHolder(x, y, holder);
				grid.SetTilePlaceHolder(x, y, holder);
			}
		}
		controller.tileMatcher = new TileMatcher(controller);
		return controller;
	}

	/// <summary>
	/// Fills the board from a picture, top row first: a letter per colour (B R G C Y P).
	/// </summary>
	// A board with no three in a row whose chained top row keeps new tiles out.
	private TilePuzzleController CreateClosedBoard()
	{
		TilePuzzleController controller = CreateBoard();
		// Each row is the one above it shifted right by a cell, so colours repeat every four cells
		// along a row and every three up a column, and no two neighbours match.
		Paint(controller,
			"GCBRGCBR",
			"RGCBRGCB",
			"BRGCBRGC",
			"GCBRGCBR",
			"RGCBRGCB",
			"BRGCBRGC",
			"GCBRGCBR",
			"RGCBRGCB");
		for (int x = 0; x < 8; x++)
		{
			// Paint puts the first picture row at y 7, so this chains the top row of play.
			controller.puzzleGrid.GetTilePlaceHolder(x, 7).IsChained = true;
		}
		return controller;
	}

	private static void Paint(TilePuzzleController controller, params string[] rows)
	{
		for (int r = 0; r < rows.Length; r++)
		{
			for (int x = 0; x < rows[r].Length; x++)
			{
				// The first string lands highest: with three strings, r 0 goes to y 2 and r 2 to y
				// 0, so the picture reads as the board looks.
				TilePlaceHolder holder = controller.puzzleGrid.GetTilePlaceHolder(x, rows.Length - 1 - r);
				Tile tile = new GameObject("Tile").AddComponent<Tile>();
				tile.tileColor = (TileColor)"BRGCYP".IndexOf(rows[r][x]);
				tile.tileMode = TileMode.Normal;
				tile.transform.parent = holder.transform.parent;
				tile.transform.position = holder.transform.position;
				// Clearing the holder first lets a test paint over cells that already hold tiles,
				// as the hint test does.
				holder.UnSetTile();
				holder.SetTile(tile);
			}
		}
	}

	/// <summary>
	/// Turns a hint's direction into the one-cell offset of the cell it swaps with. y grows upward,
	/// so Down is -1, and any other direction falls to Up.
	/// </summary>
	private static GridVector Step(TileMatcher.HintDirection direction)
	{
		switch (direction)
		{
		case TileMatcher.HintDirection.Left:
			return new GridVector(-1, 0);
		case TileMatcher.HintDirection.Right:
			return new GridVector(1, 0);
		case TileMatcher.HintDirection.Down:
			return new GridVector(0, -1);
		default:
			return new GridVector(0, 1);
		}
	}

	[Fact]
	public void MatcherFindsARunOfThreeInOrderAndNoneOfTwo()
	{
		TilePuzzleController controller = CreateBoard();
		Paint(controller,
			"BGBGBGBG",
			"GBRRRGBG",
			"BGBGYYGB");
		// Only row y 1 has three alike, the reds at x 2 to 4; the two yellows in row 0 make no
		// match.
		TilePlaceHolder[][] matches = controller.tileMatcher.GetMatches();
		Assert.Single(matches);
		Assert.Equal(new[] { 2, 3, 4 }, System.Array.ConvertAll(matches[0], h => h.gridCoord.x));
		Assert.All(matches[0], h => Assert.Equal(1, h.gridCoord.y));
	}

	[Fact]
	public void MatcherHintsTheSwapThatMakesThreeAndNothingWithoutOne()
	{
		TilePuzzleController controller = CreateBoard();
		Paint(controller,
			"BGCGBGBG",
			"GBRRGRBG",
			"BGBGYYGB");
		Assert.Empty(controller.tileMatcher.GetMatches());
		// In row y 1, the reds at x 2, 3 and 5 make three once x 4 and x 5 trade places, so some
		// hint must be found.
		TileMatcher.TileHintInfo hint = controller.tileMatcher.GetHint();
		Assert.NotNull(hint);
		GridVector to = hint.holder.gridCoord + Step(hint.direction);
		TilePlaceHolder other = controller.puzzleGrid.GetTilePlaceHolder(to);
		TileColor color = hint.holder.bitTileType.tileColor;
		TileColor otherColor = other.bitTileType.tileColor;
		// Only the two cells' colours are swapped, not their Tile objects, and that is enough for
		// GetMatches to see the run the hint promised.
		hint.holder.UnSetColor();
		other.UnSetColor();
		hint.holder.SetColor(otherColor);
		other.SetColor(color);
		Assert.NotEmpty(controller.tileMatcher.GetMatches());

		Paint(controller,
			"GCBRGCBR",
			"RGCBRGCB",
			"BRGCBRGC");
		Assert.False(controller.tileMatcher.HasHints());
	}

	[Fact]
	public void DroppedTilesFallIntoTheEmptiedCellBelowThem()
	{
		TilePuzzleController controller = CreateClosedBoard();
		PuzzleGrid grid = controller.puzzleGrid;
		Tile fallingTile = grid.GetTilePlaceHolder(2, 1).tile;
		Object.DestroyImmediate(grid.GetTilePlaceHolder(2, 0).UnSetTile().gameObject);

		DropTilesState dropTilesState = new DropTilesState();
		dropTilesState.owner = controller;
		// The drop state is driven on its own: with its owner set, OnEnter finishes the whole drop
		// within the call, without the state machine.
		dropTilesState.OnEnter();

		// The tiles at y 1 to 6 of column c each fall one cell, six in all; the chained tile at y
		// 7 stays, so y 6 is left empty and Unset.
		Assert.Equal(6, DropTilesState.tilesJustDroppedCount);
		Assert.Same(fallingTile, grid.GetTilePlaceHolder(2, 0).tile);
		Assert.Same(grid.GetTilePlaceHolder(2, 0), fallingTile.currentHolder);
		Assert.Null(grid.GetTilePlaceHolder(2, 6).tile);
		Assert.Equal(TileColor.Unset, grid.GetTilePlaceHolder(2, 6).bitTileType.tileColor);
	}

	[Fact]
	public void TilesSlideIntoCellsUnderAStuckTileMovingOncePerDrop()
	{
		TilePuzzleController controller = CreateClosedBoard();
		PuzzleGrid grid = controller.puzzleGrid;
		// A chained tile at d5 stands over two emptied cells.
		grid.GetTilePlaceHolder(3, 4).IsChained = true;
		Object.DestroyImmediate(grid.GetTilePlaceHolder(3, 3).UnSetTile().gameObject);
		Object.DestroyImmediate(grid.GetTilePlaceHolder(3, 2).UnSetTile().gameObject);
		// The tiles next to and above the stuck d5: c4 should slide down-right into d3, e5
		// down-left into d4, and c6 should fall only as far as c5.
		Tile leftSlider = grid.GetTilePlaceHolder(2, 3).tile;
		Tile rightSlider = grid.GetTilePlaceHolder(4, 4).tile;
		Tile leftFaller = grid.GetTilePlaceHolder(2, 5).tile;

		DropTilesState dropTilesState = new DropTilesState();
		dropTilesState.owner = controller;
		dropTilesState.OnEnter();

		Assert.Same(leftSlider, grid.GetTilePlaceHolder(3, 2).tile);
		Assert.Same(leftFaller, grid.GetTilePlaceHolder(2, 4).tile);
		Assert.Same(rightSlider, grid.GetTilePlaceHolder(3, 3).tile);
	}

	[Fact]
	public void MovesConstraintUsesAMovePerSwapDownToZero()
	{
		PlayerLoop.Reset();
		_board = new GameObject("TilePuzzleController");
		// The component hears ReduceMoves through NotificationCenter, so it is kept on _board for
		// Dispose to destroy.
		MovesConstraint moves = _board.AddComponent<MovesConstraint>();
		// With 2 moves, the first ReduceMoves post leaves 1 and the next two leave 0, because
		// MovesLeft stops at zero.
		moves.IncreaseMovesBy(2);
		NotificationCenter.Post(NotificationType.ReduceMoves);
		Assert.Equal(1, moves.MovesLeft);
		NotificationCenter.Post(NotificationType.ReduceMoves);
		NotificationCenter.Post(NotificationType.ReduceMoves);
		Assert.Equal(0, moves.MovesLeft);
	}

	/// <summary>
	/// A bare component that owns the state machine and runs the tween's coroutines.
	/// </summary>
	private class Owner : MonoBehaviour
	{
	}

	private class CountingState : FSMState<Owner, TilePuzzleTransition, TilePuzzleStateID>
	{
		public int entered, exited, updated;

		public CountingState(TilePuzzleStateID id)
		{
			stateID = id;
		}

		public override void OnEnter()
		{
			entered++;
		}

		public override void OnExit()
		{
			exited++;
		}

		public override void OnUpdate()
		{
			updated++;
		}
	}

	[Fact]
	public void BoardStateMachineIgnoresATransitionItsStateLacksAndUpdatesEachFrame()
	{
		PlayerLoop.Reset();
		Owner owner = new GameObject("Board").AddComponent<Owner>();
		CountingState idle = new CountingState(TilePuzzleStateID.Idle);
		CountingState process = new CountingState(TilePuzzleStateID.ProcessTilesState);
		idle.AddTransition(TilePuzzleTransition.ProcessTiles, TilePuzzleStateID.ProcessTilesState);
		FSMSystem<Owner, TilePuzzleTransition, TilePuzzleStateID> fsm = new FSMSystem<Owner, TilePuzzleTransition, TilePuzzleStateID>(owner);
		fsm.AddState(idle);
		fsm.AddState(process);
		fsm.StartFSM(true);

		// Idle has no DroppedTiles transition, so this call is ignored: idle stays current, is
		// never exited, and is updated on both of the frames.
		fsm.PerformTransition(TilePuzzleTransition.DroppedTiles);
		PlayerLoop.RunFrame();
		PlayerLoop.RunFrame();
		Assert.Equal(TilePuzzleStateID.Idle, fsm.CurrentStateID);
		Assert.Equal(1, idle.entered);
		Assert.Equal(0, idle.exited);
		Assert.Equal(2, idle.updated);

		// A known transition switches within the call: idle exits and the process state enters
		// before any frame runs.
		fsm.PerformTransition(TilePuzzleTransition.ProcessTiles);
		Assert.Equal(TilePuzzleStateID.ProcessTilesState, fsm.CurrentStateID);
		Assert.Equal(1, idle.exited);
		Assert.Equal(1, process.entered);

		// Stopping exits the current state and ends its updates, so the frame after it updates
		// nothing.
		fsm.StopFSM(true);
		PlayerLoop.RunFrame();
		Assert.Equal(0, process.updated);
		Assert.Equal(1, process.exited);
	}

	[Fact]
	public void TweenMovesInGameTimeCompletesOnceAndStopsWithItsTargetsCoroutines()
	{
		PlayerLoop.Reset();
		Owner tile = new GameObject("Tile").AddComponent<Owner>();
		int completed = 0;
		// Moves to x 100 over 1 s after a 0.5 s delay. At 0.5 s nothing has moved, at 1 s it is
		// about halfway (the range allows for frame steps), and at 2 s it sits at 100 and has
		// called back once.
		MyTween.MoveTo(tile, new Vector3(100f, 0f, 0f), 1f, 0.5f, MyTween.CoordinateSystem.Local, MyTween.Ease.linear, () => completed++);
		PlayerLoop.Wait(0.5f);
		Assert.Equal(0f, tile.transform.localPosition.x);
		PlayerLoop.Wait(0.5f);
		Assert.InRange(tile.transform.localPosition.x, 40f, 60f);
		PlayerLoop.Wait(1f);
		Assert.Equal(100f, tile.transform.localPosition.x);
		Assert.Equal(1, completed);

		// A second move back to 0 with no delay, cut off halfway: StopAllCoroutines on the target
		// stops the tween, so its position stays put and its callback never runs.
		MyTween.MoveTo(tile, Vector3.zero, 1f, 0f, MyTween.CoordinateSystem.Local, MyTween.Ease.linear, () => completed++);
		PlayerLoop.Wait(0.5f);
		tile.StopAllCoroutines();
		float stoppedAt = tile.transform.localPosition.x;
		PlayerLoop.Wait(1f);
		Assert.Equal(stoppedAt, tile.transform.localPosition.x);
		Assert.Equal(1, completed);
	}
}
