using System.Collections.Generic;

/// <summary>
/// Finds colour runs on the board from the controller's per-colour bitmasks: rowBits[colour, y+1]
/// holds column x as bit x, colBits[colour, x+1] holds row y as bit y. Only the six colours match;
/// Unset, Letter and None never do.
/// </summary>
public class TileMatcher
{
	public enum HintDirection
	{
		Left,
		Right,
		Down,
		Up
	}

	/// <summary>
	/// Moving the holder's tile one cell in direction makes a match.
	/// </summary>
	public class TileHintInfo
	{
		public TilePlaceHolder holder;
		public HintDirection direction;
	}

	private const int MIN_MATCH = 3;
	private const int NO_COLOR = -1;

	private TilePuzzleController _controller;
	private List<TilePlaceHolder[]> _matches = new List<TilePlaceHolder[]>();

	public TileMatcher(TilePuzzleController controller)
	{
		_controller = controller;
	}

	/// <summary>
	/// Every horizontal and vertical run of 3 or more cells of one colour, each ordered along its
	/// line (left to right, bottom to top). A cell where two runs cross is in both.
	/// </summary>
	public TilePlaceHolder[][] GetMatches()
	{
		PuzzleGrid grid = _controller.puzzleGrid;
		_matches.Clear();
		for (int color = 0; color < (int)TileColor.Unset; color++)
		{
			for (int y = 0; y < grid.rows; y++)
			{
				AddRuns(_controller.rowBits[color, y + 1], grid.columns, y, true);
			}
			for (int x = 0; x < grid.columns; x++)
			{
				AddRuns(_controller.colBits[color, x + 1], grid.rows, x, false);
			}
		}
		return _matches.ToArray();
	}

	private void AddRuns(int bits, int length, int line, bool isRow)
	{
		int runStart = 0;
		for (int i = 0; i <= length; i++)
		{
			if (i < length && (bits & (1 << i)) != 0)
			{
				continue;
			}
			int runLength = i - runStart;
			if (runLength >= MIN_MATCH)
			{
				TilePlaceHolder[] run = new TilePlaceHolder[runLength];
				for (int k = 0; k < runLength; k++)
				{
					run[k] = isRow ? _controller.puzzleGrid.GetTilePlaceHolder(runStart + k, line) : _controller.puzzleGrid.GetTilePlaceHolder(line, runStart + k);
				}
				_matches.Add(run);
			}
			runStart = i + 1;
		}
	}

	public static TilePlaceHolder[][] FilterMatches(TilePlaceHolder[][] matches, int[] lengths)
	{
		List<TilePlaceHolder[]> filtered = new List<TilePlaceHolder[]>();
		for (int i = 0; i < matches.Length; i++)
		{
			if (System.Array.IndexOf(lengths, matches[i].Length) != -1)
			{
				filtered.Add(matches[i]);
			}
		}
		return filtered.ToArray();
	}

	/// <summary>
	/// The first swap of two neighbouring movable tiles, scanning from the bottom left, that makes
	/// a run of three, or that joins a super bomb or two striped/bomb tiles into a combo; null when
	/// there is none.
	/// </summary>
	public TileHintInfo GetHint()
	{
		PuzzleGrid grid = _controller.puzzleGrid;
		int[,] colors = GetColorGrid(grid);
		for (int y = 0; y < grid.rows; y++)
		{
			for (int x = 0; x < grid.columns; x++)
			{
				TilePlaceHolder a = GetMovableHolder(grid, x, y);
				if (a == null)
				{
					continue;
				}
				TileHintInfo hint = GetHintForSwap(grid, colors, a, GetMovableHolder(grid, x + 1, y), HintDirection.Right, HintDirection.Left);
				if (hint == null)
				{
					hint = GetHintForSwap(grid, colors, a, GetMovableHolder(grid, x, y + 1), HintDirection.Up, HintDirection.Down);
				}
				if (hint != null)
				{
					return hint;
				}
			}
		}
		return null;
	}

	public bool HasHints()
	{
		return GetHint() != null;
	}

	private TileHintInfo GetHintForSwap(PuzzleGrid grid, int[,] colors, TilePlaceHolder a, TilePlaceHolder b, HintDirection aToB, HintDirection bToA)
	{
		if (b == null)
		{
			return null;
		}
		if (IsCombo(a.tile.tileMode, b.tile.tileMode))
		{
			return new TileHintInfo { holder = a, direction = aToB };
		}
		GridVector pa = a.gridCoord;
		GridVector pb = b.gridCoord;
		int colorA = colors[pa.x, pa.y];
		int colorB = colors[pb.x, pb.y];
		if (colorA == colorB)
		{
			return null;
		}
		colors[pa.x, pa.y] = colorB;
		colors[pb.x, pb.y] = colorA;
		TileHintInfo hint = null;
		if (IsInRun(grid, colors, pb))
		{
			hint = new TileHintInfo { holder = a, direction = aToB };
		}
		else if (IsInRun(grid, colors, pa))
		{
			hint = new TileHintInfo { holder = b, direction = bToA };
		}
		colors[pa.x, pa.y] = colorA;
		colors[pb.x, pb.y] = colorB;
		return hint;
	}

	private static bool IsCombo(TileMode a, TileMode b)
	{
		const int stripedOrBomb = (int)TileMode.Striped | (int)TileMode.Bomb;
		if (a == TileMode.BringToBottom || b == TileMode.BringToBottom)
		{
			return false;
		}
		return a == TileMode.SuperBomb || b == TileMode.SuperBomb || (((int)a & stripedOrBomb) != 0 && ((int)b & stripedOrBomb) != 0);
	}

	private static bool IsInRun(PuzzleGrid grid, int[,] colors, GridVector p)
	{
		int color = colors[p.x, p.y];
		if (color == NO_COLOR)
		{
			return false;
		}
		return CountSame(grid, colors, p, 1, 0) + CountSame(grid, colors, p, -1, 0) + 1 >= MIN_MATCH
			|| CountSame(grid, colors, p, 0, 1) + CountSame(grid, colors, p, 0, -1) + 1 >= MIN_MATCH;
	}

	private static int CountSame(PuzzleGrid grid, int[,] colors, GridVector p, int dx, int dy)
	{
		int count = 0;
		int x = p.x + dx;
		int y = p.y + dy;
		while (x >= 0 && x < grid.columns && y >= 0 && y < grid.rows && colors[x, y] == colors[p.x, p.y])
		{
			count++;
			x += dx;
			y += dy;
		}
		return count;
	}

	/// <summary>
	/// The colour of each cell as the bitmasks hold it, NO_COLOR where none of the six is set.
	/// </summary>
	private int[,] GetColorGrid(PuzzleGrid grid)
	{
		int[,] colors = new int[grid.columns, grid.rows];
		for (int y = 0; y < grid.rows; y++)
		{
			for (int x = 0; x < grid.columns; x++)
			{
				colors[x, y] = NO_COLOR;
				for (int color = 0; color < (int)TileColor.Unset; color++)
				{
					if ((_controller.rowBits[color, y + 1] & (1 << x)) != 0)
					{
						colors[x, y] = color;
						break;
					}
				}
			}
		}
		return colors;
	}

	/// <summary>
	/// A holder on the board (not the offset row) whose tile the player can swipe.
	/// </summary>
	private static TilePlaceHolder GetMovableHolder(PuzzleGrid grid, int x, int y)
	{
		if (x >= grid.columns || y >= grid.rows)
		{
			return null;
		}
		TilePlaceHolder holder = grid.GetTilePlaceHolder(x, y);
		if (holder == null || holder.isBuffer || holder.tile == null || holder.IsImmovable())
		{
			return null;
		}
		return holder;
	}
}
