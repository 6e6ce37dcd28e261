/*
 * Sends each reported player action as a form POST of user, type and value to the events endpoint,
 * with one request per call, each running as a coroutine on this component. Instance looks the
 * component up in the scene the first time it is needed.
 */
using System.Collections;
using System.Collections.Generic;
using Facebook.MiniJSON;
using UnityEngine;

/// <summary>
/// Reports the player's actions to the Matchable retention service through WWW. When its answer
/// holds advice ("advisor": "bonus_&lt;item&gt;_&lt;amount&gt;"), GiveFreeBonusFromMatchable is posted with it.
/// </summary>
public class MatchableWrapper : MonoBehaviour
{
	const string EVENTS_URL = "https://api.matchable.example/v1/events";

	private static MatchableWrapper _instance;

	public static MatchableWrapper Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = FindObjectOfType(typeof(MatchableWrapper)) as MatchableWrapper;
			}
			return _instance;
		}
	}

	public void ConversionAction(string action)
	{
		Send("conversion", action);
	}

	public void Navigate(string screen)
	{
		Send("navigation", screen);
	}

	public void RetentionAction()
	{
		Send("retention", "accepted_bonus");
	}

	public void UsedPowerup(TypocalyptoInventoryItem item)
	{
		Send("used_powerup", item.ToString());
	}

	public void ReportGameWon(int stars)
	{
		Send("game_won", stars.ToString());
	}

	public void ReportGameLost()
	{
		Send("game_lost", string.Empty);
	}

	private void Send(string type, string value)
	{
		WWWForm form = new WWWForm();
		form.AddField("user", SocialManager.Instance.ServerUserId);
		form.AddField("type", type);
		form.AddField("value", value);
		// The coroutine belongs to this component, so Unity stops it if the object is disabled or
		// destroyed.
		StartCoroutine(SendCoroutine(form));
	}

	private IEnumerator SendCoroutine(WWWForm form)
	{
		WWW www = new WWW(EVENTS_URL, form);
		yield return www;
		// Only replies without an error are read. A reply that is not a JSON object deserializes
		// to null and is ignored.
		if (www.error == null)
		{
			Dictionary<string, object> reply = Json.Deserialize(www.text) as Dictionary<string, object>;
			if (reply != null && reply.ContainsKey("advisor"))
			{
				NotificationCenter.Post(NotificationType.GiveFreeBonusFromMatchable, reply["advisor"]);
			}
		}
		// Disposes the request whether or not it succeeded.
		www.Dispose();
	}
}
