/// <summary>
/// Shows the screen daily only after unplayed days with requests pending.
/// </summary>
public class MessageCenterDialog : DailyDialogBase
{
	public override void ShowDailyDialog(int daysUnplayed)
	{
		if (daysUnplayed > 0 && MessageCenter.Instance.PendingRequests > 0)
		{
			base.GetComponent<ScreenBase>().Show();
		}
	}
}
