/// <summary>
/// Sizes of the shipped game. NUM_OF_LEVELS and NUM_OF_ISLANDS grow when a levels update reveals
/// new islands.
/// </summary>
public static class GameConstants
{
	// One level file per level in Resources (level_1 to level_15): three islands of five.
	public static int NUM_OF_LEVELS = 15;
	public static int NUM_OF_ISLANDS = 3;
	// One map node per level; leaderboard ids are node indices.
	public const int NUM_OF_NODES = 15;
}
