/// <summary>
/// How the board's game ended; set by the win and lose states.
/// </summary>
public enum GameResult
{
	None,
	Won,
	Lost
}
