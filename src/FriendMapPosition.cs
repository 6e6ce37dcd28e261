/// <summary>
/// A friend in the map state: server id, Facebook id and the last level they reached.
/// </summary>
public class FriendMapPosition
{
	public string id;
	public string facebookId;
	public int level;
}
