/*
 * Keeps the player's pending Facebook app requests in four lists, one per request type. Refresh
 * fetches the apprequests edge through the Graph API, refills the lists and posts
 * FB_ReceivedFacebookRequests. DeleteRequest deletes one request on Facebook and, if that
 * succeeds, removes it from its list. This is a plain class, not a Unity component, and its single
 * instance is created on first use.
 */
using System;
using System.Collections.Generic;
using Facebook.Unity;

/// <summary>
/// The player's inbox of Facebook requests, sorted by kind.
/// </summary>
public class MessageCenter
{
	private static MessageCenter _instance;

	public BetterList<RequestInfo> lifeDemandRequests = new BetterList<RequestInfo>();
	public BetterList<RequestInfo> lifeGiftRequests = new BetterList<RequestInfo>();
	public BetterList<RequestInfo> ticketDemandRequests = new BetterList<RequestInfo>();
	public BetterList<RequestInfo> ticketGiftRequests = new BetterList<RequestInfo>();

	public static MessageCenter Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new MessageCenter();
			}
			return _instance;
		}
	}

	public int PendingRequests
	{
		get
		{
			return lifeDemandRequests.size + lifeGiftRequests.size + ticketDemandRequests.size + ticketGiftRequests.size;
		}
	}

	/// <summary>
	/// Reads the inbox again and posts FB_ReceivedFacebookRequests.
	/// </summary>
	public void Refresh()
	{
		FB.API("me/apprequests?fields=id,from,data", HttpMethod.GET, result => {
			List<object> requests = SocialManager.GetData(result);
			// The lists are cleared only once data has arrived, so a failed fetch leaves the
			// previous inbox in place.
			if (requests == null)
			{
				return;
			}
			lifeDemandRequests.Clear();
			lifeGiftRequests.Clear();
			ticketDemandRequests.Clear();
			ticketGiftRequests.Clear();
			foreach (object o in requests)
			{
				Dictionary<string, object> request = o as Dictionary<string, object>;
				Dictionary<string, object> from = request == null || !request.ContainsKey("from") ? null : request["from"] as Dictionary<string, object>;
				// Entries that lack a sender, an id or data are skipped.
				if (from == null || !request.ContainsKey("id") || !request.ContainsKey("data"))
				{
					continue;
				}
				RequestInfo info = new RequestInfo();
				info.requestId = (string)request["id"];
				info.senderID = (string)from["id"];
				info.senderName = from.ContainsKey("name") ? (string)from["name"] : string.Empty;
				// Data such as "type=lifegift" becomes "lifegift". A type that GetList does not
				// know is dropped.
				info.type = ((string)request["data"]).Replace("type=", string.Empty);
				BetterList<RequestInfo> list = GetList(info.type);
				if (list != null)
				{
					list.Add(info);
				}
			}
			NotificationCenter.Post(NotificationType.FB_ReceivedFacebookRequests);
		});
	}

	/// <summary>
	/// Deletes the request on Facebook and drops it from the inbox.
	/// </summary>
	public void DeleteRequest(RequestInfo request, Action<bool> onComplete)
	{
		FB.API(request.requestId, HttpMethod.DELETE, result => {
			// The delete counts as successful only when the result has no error text. On failure
			// the request stays in its list.
			bool isSuccessful = string.IsNullOrEmpty(result.Error);
			if (isSuccessful && GetList(request.type) != null)
			{
				GetList(request.type).Remove(request);
			}
			if (onComplete != null)
			{
				onComplete(isSuccessful);
			}
		});
	}

	private BetterList<RequestInfo> GetList(string type)
	{
		switch (type)
		{
		case "lifedemand":
			return lifeDemandRequests;
		case "lifegift":
			return lifeGiftRequests;
		case "ticketdemand":
			return ticketDemandRequests;
		case "ticketgift":
			return ticketGiftRequests;
		}
		// Any other type string has no list.
		return null;
	}
}
