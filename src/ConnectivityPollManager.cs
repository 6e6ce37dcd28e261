using System.Collections;
using UnityEngine;

/// <summary>
/// Whether the device can reach the internet. While one is in the scene it checks every few
/// seconds and posts ConnectivityChange when that changes.
/// </summary>
public class ConnectivityPollManager : MonoBehaviour
{
	const float POLL_SECONDS = 3f;

	private static bool _lastHasInternet;

	public static bool HasInternet
	{
		get
		{
			return Application.internetReachability != NetworkReachability.NotReachable;
		}
	}

	/// <summary>
	/// Tells the player when there is no internet.
	/// </summary>
	public static bool HasInternetWithErrorDisplay()
	{
		if (!HasInternet)
		{
			NotificationCenter.Post(NotificationType.UI_ShowModalDialog, new ModalDialogInfo("noInternet.title", "noInternet.text"));
			return false;
		}
		return true;
	}

	IEnumerator Start()
	{
		_lastHasInternet = HasInternet;
		while (true)
		{
			yield return new WaitForSeconds(POLL_SECONDS);
			if (HasInternet != _lastHasInternet)
			{
				_lastHasInternet = HasInternet;
				NotificationCenter.Post(NotificationType.ConnectivityChange, _lastHasInternet);
			}
		}
	}
}
