using UnityEngine;

/// <summary>
/// The gem: when removed it strikes every tile of one colour (the swapped partner's, else a random
/// one), or every letter, first turning the struck tiles into convertTilesToMode when that is not
/// Normal. It stays on the board while its strikes run and is removed after them.
/// </summary>
public class SuperBombTile : Tile
{
	[HideInInspector]
	public TileColor tileTypeToRemove;
	[HideInInspector]
	public TileMode convertTilesToMode;
	[HideInInspector]
	public bool removeAllLettersFromBoard;

	private bool _alreadyActivated;
	private bool _isActivating;

	protected override void OnSpawnMsg()
	{
		base.OnSpawnMsg();

		_alreadyActivated = false;
		_isActivating = false;
		tileTypeToRemove = TileColor.None;
		convertTilesToMode = TileMode.Normal;
		removeAllLettersFromBoard = false;

		StatsManager.superBombsFormed++;
		onRemoveQueuedDelegate = delegate
		{
			// Queued again by ProcessSuperBomb once its strikes are done: now it goes.
			if (_alreadyActivated)
			{
				_isActivating = false;
				return;
			}
			_alreadyActivated = true;
			_isActivating = true;

			NotificationCenter.Post(NotificationType.ActivatedGemTile, this);
			TilePuzzleController.Instance.ProcessSuperBomb(this, GetTilesToStrike());
		};
	}

	private Tile[] GetTilesToStrike()
	{
		TilePuzzleController controller = TilePuzzleController.Instance;
		if (removeAllLettersFromBoard)
		{
			return controller.FindAllLetterTiles();
		}
		TileColor color = tileTypeToRemove;
		if (color >= TileColor.Unset)
		{
			color = controller.GetRandomTileColor();
		}
		Tile[] tiles = controller.FindTilesByType(color);
		if (convertTilesToMode != TileMode.Normal)
		{
			for (int i = 0; i < tiles.Length; i++)
			{
				tiles[i] = tiles[i].currentHolder.ChangeTileTo(color, convertTilesToMode);
			}
		}
		return tiles;
	}

	public override void Remove()
	{
		if (!_isActivating)
		{
			base.Remove();
		}
	}
}
