using System.Collections;
using UnityEngine;

/// <summary>
/// Asks the game's server for the newest client version in the player's language. When it is
/// newer than this client, ClientUpdateAvailable is posted and the player is asked to update.
/// Without an answer nothing happens.
/// </summary>
public class VersionChecker : MonoBehaviour
{
	public const int CLIENT_VERSION = 526;
	const string URL = "https://api.wordgame.example/SocialPlatform/DbScripts_2_15/GetLatestClientVersion.php";

	public void Check(string language)
	{
		StartCoroutine(CheckCoroutine(language));
	}

	IEnumerator CheckCoroutine(string language)
	{
		WWWForm form = new WWWForm();
		form.AddField("language", language);
		WWW www = new WWW(URL, form);
		yield return www;

		int latestVersion;
		if (!string.IsNullOrEmpty(www.error) || !int.TryParse(www.text.Trim(), out latestVersion) || latestVersion <= CLIENT_VERSION)
		{
			yield break;
		}

		NotificationCenter.Post(NotificationType.ClientUpdateAvailable, latestVersion);
		NotificationCenter.Post(NotificationType.UI_ShowModalDialog, new ModalDialogInfo("clientUpdateAvailable.title", "clientUpdateAvailable.text"));
	}
}
