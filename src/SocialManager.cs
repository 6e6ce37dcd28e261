using System;
using System.Collections;
using System.Collections.Generic;
using Facebook.Unity;
using UnityEngine;

/// <summary>
/// The player as the game's servers and Facebook know them: server user id, Facebook details,
/// friends using the app, profile pictures, scores, and the polling of Facebook requests.
/// </summary>
public class SocialManager : MonoBehaviour
{
	const float REQUESTS_POLL_SECONDS = 60f;
	const string SERVER_USER_ID_KEY = "ServerUserId";
	const string EMAIL_KEY = "Email";

	private static SocialManager _instance;

	public Texture2D anonymousProfilePic;

	private Dictionary<string, string> _friendNames = new Dictionary<string, string>();
	private int _pendingGiftAmount;
	private Coroutine _monitoring;

	public static SocialManager Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = FindObjectOfType(typeof(SocialManager)) as SocialManager;
			}
			return _instance;
		}
	}

	public string ServerUserId
	{
		get
		{
			return AVPrefs.GetString(SERVER_USER_ID_KEY, string.Empty);
		}
		private set
		{
			AVPrefs.SetString(SERVER_USER_ID_KEY, value);
			AVPrefs.Save();
		}
	}

	public string FbUserId
	{
		get
		{
			return FacebookHelper.UserId;
		}
	}

	public string Name { get; private set; }

	public string Surname { get; private set; }

	public string Email
	{
		get
		{
			return AVPrefs.GetString(EMAIL_KEY, null);
		}
		set
		{
			AVPrefs.SetString(EMAIL_KEY, value);
			AVPrefs.Save();
		}
	}

	/// <summary>
	/// Facebook ids of the friends who play, comma separated.
	/// </summary>
	public string FriendIdsCSV
	{
		get
		{
			return string.Join(",", _friendNames.Keys);
		}
	}

	void Awake()
	{
		_instance = this;
		Name = string.Empty;
		Surname = string.Empty;
	}

	/// <summary>
	/// Registers the player on the game's database, with their Facebook details when logged in.
	/// </summary>
	public void ConnectToDatabase(Action<bool> onComplete)
	{
		if (FB.IsLoggedIn)
		{
			FB.API("me?fields=first_name,last_name", HttpMethod.GET, result => {
				IDictionary<string, object> me = result.ResultDictionary;
				if (string.IsNullOrEmpty(result.Error) && me != null)
				{
					Name = me.ContainsKey("first_name") ? (string)me["first_name"] : string.Empty;
					Surname = me.ContainsKey("last_name") ? (string)me["last_name"] : string.Empty;
					NotificationCenter.Post(NotificationType.FB_RetrievedUserDetails);
				}
				ConnectUser(FbUserId, onComplete);
			});
		}
		else
		{
			ConnectUser(string.Empty, onComplete);
		}
	}

	private void ConnectUser(string facebookId, Action<bool> onComplete)
	{
		GameDatabaseManager.Instance.ConnectUser(ServerUserId, facebookId, Localization.language, reply => {
			bool isSuccessful = reply != null && reply.ContainsKey("userId");
			if (isSuccessful)
			{
				ServerUserId = reply["userId"].ToString();
				if (reply.ContainsKey("giftAmount"))
				{
					LeanplumWrapper.GetInt(reply["giftAmount"], out _pendingGiftAmount);
				}
			}
			onComplete(isSuccessful);
		});
	}

	public int GetAndConsumePendingGiftAmount()
	{
		int amount = _pendingGiftAmount;
		_pendingGiftAmount = 0;
		return amount;
	}

	/// <summary>
	/// Polls the Facebook requests inbox while monitoring.
	/// </summary>
	public void StartMonitoring()
	{
		StopMonitoring();
		_monitoring = StartCoroutine(MonitorRequestsCoroutine());
	}

	public void StopMonitoring()
	{
		if (_monitoring != null)
		{
			StopCoroutine(_monitoring);
			_monitoring = null;
		}
	}

	private IEnumerator MonitorRequestsCoroutine()
	{
		while (true)
		{
			if (FacebookHelper.Instance.IsLoggedIn())
			{
				MessageCenter.Instance.Refresh();
			}
			yield return new WaitForSeconds(REQUESTS_POLL_SECONDS);
		}
	}

	/// <summary>
	/// Reads the friends who play and answers their ids, comma separated.
	/// </summary>
	public void GetFriendsUsingApp(Action<string> onComplete)
	{
		FB.API("me/friends?fields=id,name", HttpMethod.GET, result => {
			List<object> friends = GetData(result);
			if (friends != null)
			{
				_friendNames.Clear();
				foreach (object o in friends)
				{
					Dictionary<string, object> friend = o as Dictionary<string, object>;
					if (friend != null && friend.ContainsKey("id"))
					{
						_friendNames[(string)friend["id"]] = friend.ContainsKey("name") ? (string)friend["name"] : string.Empty;
					}
				}
			}
			onComplete(FriendIdsCSV);
		});
	}

	/// <summary>
	/// The friend's full name; "" for the bot, a random player or anyone not a friend.
	/// </summary>
	public string GetFriendNameForId(string facebookId)
	{
		string name;
		if (facebookId != null && _friendNames.TryGetValue(facebookId, out name))
		{
			return name;
		}
		return string.Empty;
	}

	public string GetFriendFirstNameForId(string facebookId)
	{
		return GetFriendNameForId(facebookId).Split(' ')[0];
	}

	/// <summary>
	/// Answers the picture, or false and the anonymous picture when there is none.
	/// </summary>
	public void GetFacebookProfilePicture(string facebookId, Action<bool, Texture2D> onComplete)
	{
		if (string.IsNullOrEmpty(facebookId) || facebookId == MultiplayerManager.BOT_ID || facebookId == MultiplayerManager.UNKOWN_FACEBOOK_ID)
		{
			onComplete(false, anonymousProfilePic);
			return;
		}
		ImageManager.GetImage("https://graph.facebook.com/" + facebookId + "/picture?width=128&height=128", (isSuccessful, texture) => {
			onComplete(isSuccessful, isSuccessful ? texture : anonymousProfilePic);
		});
	}

	/// <summary>
	/// Posts the score to Facebook, then reads the friends' scores and posts them as
	/// ReceivedLeaderboardScores (Score[], best first).
	/// </summary>
	public void ReportScore(int score, Action<bool> onComplete)
	{
		if (!FacebookHelper.Instance.IsLoggedIn())
		{
			onComplete(false);
			return;
		}
		Dictionary<string, string> form = new Dictionary<string, string>();
		form["score"] = score.ToString();
		FB.API("me/scores", HttpMethod.POST, result => {
			bool isSuccessful = string.IsNullOrEmpty(result.Error);
			onComplete(isSuccessful);
			if (isSuccessful)
			{
				FB.API("app/scores?fields=score,user", HttpMethod.GET, OnReceivedScores);
			}
		}, form);
	}

	private void OnReceivedScores(IGraphResult result)
	{
		List<object> entries = GetData(result);
		if (entries == null)
		{
			return;
		}
		List<Score> scores = new List<Score>();
		foreach (object o in entries)
		{
			Dictionary<string, object> entry = o as Dictionary<string, object>;
			Dictionary<string, object> user = entry == null || !entry.ContainsKey("user") ? null : entry["user"] as Dictionary<string, object>;
			if (user == null || !user.ContainsKey("id"))
			{
				continue;
			}
			Score s = new Score();
			LeanplumWrapper.GetInt(entry.ContainsKey("score") ? entry["score"] : 0, out s.score);
			s.rank = scores.Count + 1;
			s.user = new User();
			s.user.id = (string)user["id"];
			s.user.name = user.ContainsKey("name") ? (string)user["name"] : string.Empty;
			scores.Add(s);
		}
		NotificationCenter.Post(NotificationType.ReceivedLeaderboardScores, scores.ToArray());
	}

	/// <summary>
	/// The "data" list of a Graph answer, or null on error.
	/// </summary>
	public static List<object> GetData(IGraphResult result)
	{
		IDictionary<string, object> dict = result.ResultDictionary;
		if (!string.IsNullOrEmpty(result.Error) || dict == null || !dict.ContainsKey("data"))
		{
			return null;
		}
		return dict["data"] as List<object>;
	}
}
