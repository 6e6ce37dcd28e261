using System.Collections;
using UnityEngine;

/// <summary>
/// Downloads newer versions of game data. Each data set has a version per app version, kept in
/// prefs; the package of the next version is fetched from the data server and handed to its
/// ILiveUpdateable.
/// </summary>
public static class LiveUpdate
{
	private const string SERVER_URL = "https://api.wordgame.example/SocialPlatform/LiveUpdate/";

	public static int GetLocalDataVersion(string dataName, string appVersion, int defaultVersion)
	{
		return PlayerPrefs.GetInt(GetVersionKey(dataName, appVersion), defaultVersion);
	}

	/// <summary>
	/// Fetches packages one version after another until the server has no newer one (or cannot be
	/// reached); each is applied to target and its version stored.
	/// </summary>
	public static IEnumerator CheckForDataUpdateCoroutine(MonoBehaviour owner, string dataName, ILiveUpdateable target, string appVersion)
	{
		while (true)
		{
			int nextVersion = GetLocalDataVersion(dataName, appVersion, 1) + 1;
			WWW www = new WWW(string.Format("{0}{1}/{2}/{3}.bytes", SERVER_URL, dataName, appVersion, nextVersion));
			yield return www;
			if (!string.IsNullOrEmpty(www.error) || www.bytes == null || www.bytes.Length == 0)
			{
				Debug.Log(string.Format("{0} {1}: no update ({2})", dataName, appVersion, www.error));
				yield break;
			}
			target.UpdateFrom(www.bytes);
			PlayerPrefs.SetInt(GetVersionKey(dataName, appVersion), nextVersion);
			PlayerPrefs.Save();
		}
	}

	private static string GetVersionKey(string dataName, string appVersion)
	{
		return string.Format("LiveUpdateVersion_{0}_{1}", dataName, appVersion);
	}
}
