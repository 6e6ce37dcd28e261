// Stands in for Prime31's Etcetera plugin for Android (EtceteraAndroid), with the one member the
// game calls. The game names it without `using Prime31`, so it sits in the global namespace.
// There is no Play Store here: opening the review page is logged and counted.
using UnityEngine;

public static class EtceteraAndroid
{
	/// <summary>Stand-in only: how often the review page was opened.</summary>
	public static int ReviewPagesOpened { get; private set; }

	public static void openReviewPageInPlayStore(bool isThirdPartyApp)
	{
		ReviewPagesOpened++;
		Debug.Log("Play Store review page opened");
	}
}
