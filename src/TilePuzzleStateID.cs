/// <summary>
/// Identifies the tile puzzle's states, from prefilling the board to winning or losing.
/// </summary>
public enum TilePuzzleStateID
{
	NullStateID,
	PrefillTiles,
	DropTiles,
	ProcessTilesState,
	ShuffleTiles,
	GameCheckState,
	Idle,
	MovesLeftState,
	GameWinState,
	GameLoseState,
	RemoveLettersAsBonusState
}
