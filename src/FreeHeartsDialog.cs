/*
 * Daily dialog that shows the free-hearts screen once per offer, recording that in preferences
 * keyed by the offer id.
 */
using UnityEngine;

public class FreeHeartsDialog : DailyDialogBase
{		
	public override void ShowDailyDialog (int daysUnplayed)
	{
		if (LeanplumWrapper.Instance.FreeHearts.IsRunning() && !HasAlreadyShownDialog)
		{
			// Set before showing, so the screen appears once even if never closed.
			HasAlreadyShownDialog = true;
			GetComponent<ScreenBase>().Show();
		}
	}
	
	public static bool HasAlreadyShownDialog
	{
		get
		{
			return AVPrefs.GetInt("HasAlreadySeenFreeHeartsDialog" + LeanplumWrapper.Instance.FreeHearts.Id, 0) == 1;
		}
		set
		{
			AVPrefs.SetInt("HasAlreadySeenFreeHeartsDialog" + LeanplumWrapper.Instance.FreeHearts.Id, value ? 1 : 0);
			AVPrefs.Save();
		}
	}
}
