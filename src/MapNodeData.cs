/// <summary>
/// What the map state says about one node: whether it is open, its leaderboard, its level number
/// and the stars earned on it.
/// </summary>
public class MapNodeData
{
	public bool isUnlocked;
	public int leaderboardId;
	public int unlockedStars;
	public int levelNumber;
}
