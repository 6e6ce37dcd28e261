/// <summary>
/// One Facebook app request waiting in the player's inbox.
/// </summary>
public class RequestInfo
{
	public string requestId;
	public string senderID;
	public string senderName;
	/// <summary>
	/// lifedemand, lifegift, ticketdemand or ticketgift, from the request's "type=" data.
	/// </summary>
	public string type;
}
