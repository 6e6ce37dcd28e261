using System.Text;
using UnityEngine;

// Stands in for the board's art on the screen: names each cell of the current board like a chess
// square (columns a-h, rows 1 up) so commands can press or drag it, and prints the board with
// `show`: a tile's colour initial (b r g c y p; = striped, * bomb), @ a gem, & a character to bring
// down, a letter tile's letter in capitals (selected ones in brackets), # a blocker, . no tile.
public class BoardView : MonoBehaviour, IDescribed
{
	void LateUpdate()
	{
		PuzzleGrid grid = Grid;
		if (grid != null)
			for (int y = 0; y < grid.rows; y++)
				for (int x = 0; x < grid.columns; x++)
				{
					PlaceHolder cell = grid.GetPlaceHolder(x, y);
					if (cell != null)
						cell.name = (char)('a' + x) + (y + 1).ToString();
				}
	}

	static PuzzleGrid Grid => TilePuzzleController.Instance != null ? TilePuzzleController.Instance.puzzleGrid : null;

	public string Describe()
	{
		PuzzleGrid grid = Grid;
		if (grid == null || !grid.gameObject.activeInHierarchy)
			return "";
		var text = new StringBuilder();
		for (int y = grid.rows - 1; y >= 0; y--)
		{
			text.Append('\n').Append(y + 1).Append(' ');
			for (int x = 0; x < grid.columns; x++)
			{
				PlaceHolder cell = grid.GetPlaceHolder(x, y);
				Tile tile = cell is TilePlaceHolder holder ? holder.tile : null;
				string c = cell == null || cell.HolderType == PlaceHolderType.InvisibleBlocker ? "   " : cell.HolderType == PlaceHolderType.Blocker ? " # "
					: tile == null ? " . " : tile.IsLetter ? (tile.IsLetterSelected ? "[" + char.ToUpper(tile.Letter) + "]" : " " + char.ToUpper(tile.Letter) + " ")
					: tile.tileMode == TileMode.SuperBomb ? " @ " : tile.tileMode == TileMode.BringToBottom ? " & " : " " + tile.tileColor.ToString().ToLower()[0] + (tile.tileMode == TileMode.Striped ? "=" : tile.tileMode == TileMode.Bomb ? "*" : " ");
				text.Append(c);
			}
		}
		text.Append("\n   a  b  c  d  e  f  g  h");
		return text.ToString();
	}
}
