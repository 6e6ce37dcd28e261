using System.Collections.Generic;

/// <summary>
/// The map state as the server sends it and the prefs cache keeps it:
/// {"myScores":[int, one per leaderboard], "friends":[FriendMapPosition]}.
/// </summary>
public class MapStatusData
{
	public List<int> myScores = new List<int>();
	public List<FriendMapPosition> friends = new List<FriendMapPosition>();
}
