using UnityEngine;

/// <summary>
/// The sign past the last revealed island telling that more levels are coming. Tapping it, or
/// ShowWorkInProgress after the last level is won, explains so in a dialog.
/// </summary>
public class WorkInProgressClick : MonoBehaviour
{
	public UILabel label;

	void Awake()
	{
		NotificationCenter.AddListener(OnShowWorkInProgress, NotificationType.ShowWorkInProgress);
	}

	void OnDestroy()
	{
		if (App.isQuitting)
		{
			return;
		}

		NotificationCenter.RemoveListener(OnShowWorkInProgress, NotificationType.ShowWorkInProgress);
	}

	/// <summary>
	/// Shows the number of levels there are so far.
	/// </summary>
	public void UpdateLabel()
	{
		label.text = string.Format(Localization.Get("workInProgress.label"), GameConstants.NUM_OF_LEVELS);
	}

	void OnClick()
	{
		NotificationCenter.Post(NotificationType.UI_ShowModalDialog, new ModalDialogInfo("workInProgress.title", "workInProgress.text"));
	}

	private void OnShowWorkInProgress(Notification note)
	{
		OnClick();
	}
}
