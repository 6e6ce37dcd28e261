using System;
using System.Collections;
using System.Collections.Generic;
using Facebook.MiniJSON;
using UnityEngine;

/// <summary>
/// Talks to the game's database scripts: players, scores, map status and duel invites. Every
/// request is a form POST through WWW; a failed request reports false (or null data).
/// </summary>
public class GameDatabaseManager : MonoBehaviour
{
	const string SERVER_URL = "https://elb.wordgame-dev.example/SocialPlatform/DbScripts_2_15/";

	private static GameDatabaseManager _instance;

	public static GameDatabaseManager Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = FindObjectOfType(typeof(GameDatabaseManager)) as GameDatabaseManager;
			}
			return _instance;
		}
	}

	/// <summary>
	/// Registers the player (anonymously when facebookId is empty) and answers the server's reply,
	/// holding "userId" and "giftAmount", or null.
	/// </summary>
	public void ConnectUser(string userId, string facebookId, string language, Action<Dictionary<string, object>> onConnected)
	{
		WWWForm form = Form(userId);
		form.AddField("facebookId", facebookId ?? string.Empty);
		form.AddField("deviceId", NativeUtils.GetAndroidID() ?? string.Empty);
		form.AddField("language", language);
		Load("ConnectUser.php", form, reply => onConnected(reply == null ? null : Json.Deserialize(reply) as Dictionary<string, object>));
	}

	public IEnumerator DeleteUserOnDBCoroutine(string userId)
	{
		return PostCoroutine("DeleteUser.php", Form(userId), null);
	}

	public void UpdateLanguage(string userId, string language, Action<bool> onComplete)
	{
		WWWForm form = Form(userId);
		form.AddField("language", language);
		Send("UpdateLanguage.php", form, onComplete);
	}

	public void UpdateEmail(string userId, string email, Action<bool> onComplete)
	{
		WWWForm form = Form(userId);
		form.AddField("email", email);
		Send("UpdateEmail.php", form, onComplete);
	}

	/// <summary>
	/// scores and leaderboardIds are parallel comma lists.
	/// </summary>
	public void ReportOfflineScores(string userId, string scores, string leaderboardIds, Action<bool> onComplete)
	{
		WWWForm form = Form(userId);
		form.AddField("scores", scores);
		form.AddField("leaderboardIds", leaderboardIds);
		Send("ReportOfflineScores.php", form, onComplete);
	}

	public void ReportScore(string userId, int score, int leaderboardId, string replayData, Action<bool> onComplete)
	{
		WWWForm form = Form(userId);
		form.AddField("score", score);
		form.AddField("leaderboardId", leaderboardId);
		form.AddField("replayData", replayData);
		Send("ReportScore.php", form, onComplete);
	}

	/// <summary>
	/// Answers the map status JSON (own scores, friends' positions), or null when the server
	/// cannot be reached.
	/// </summary>
	public void LoadMapStatus(Action<string> onLoaded)
	{
		WWWForm form = Form(SocialManager.Instance.ServerUserId);
		form.AddField("friendIds", SocialManager.Instance.FriendIdsCSV);
		Load("LoadMapStatus.php", form, onLoaded);
	}

	public void CreateMultiplayerInviteOnDB(string opponentUserId, string roomName, Action<bool> onComplete)
	{
		WWWForm form = Form(SocialManager.Instance.ServerUserId);
		form.AddField("opponentId", opponentUserId);
		form.AddField("data", roomName);
		Send("CreateMultiplayerInvite.php", form, onComplete);
	}

	public void DeleteMultiplayerInviteOnDB(string inviteId)
	{
		WWWForm form = Form(SocialManager.Instance.ServerUserId);
		form.AddField("inviteId", inviteId);
		Send("DeleteMultiplayerInvite.php", form, null);
	}

	private static WWWForm Form(string userId)
	{
		WWWForm form = new WWWForm();
		form.AddField("userId", userId ?? string.Empty);
		return form;
	}

	private void Send(string script, WWWForm form, Action<bool> onComplete)
	{
		Load(script, form, reply => {
			if (onComplete != null)
			{
				onComplete(reply != null);
			}
		});
	}

	private void Load(string script, WWWForm form, Action<string> onReply)
	{
		StartCoroutine(PostCoroutine(script, form, onReply));
	}

	private IEnumerator PostCoroutine(string script, WWWForm form, Action<string> onReply)
	{
		WWW www = new WWW(SERVER_URL + script, form);
		yield return www;
		if (www.error != null)
		{
			Debug.LogWarning(script + " failed: " + www.error);
		}
		if (onReply != null)
		{
			onReply(www.error == null ? www.text : null);
		}
		www.Dispose();
	}
}
