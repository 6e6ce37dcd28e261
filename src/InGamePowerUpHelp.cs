using System;
using UnityEngine;

/// <summary>
/// The help bar of an in-game power-up: shows each step's text from ShowHelpForPowerUp until
/// HideHelpForPowerUp. A confirm step also shows the confirm button, which runs the step's action;
/// cancel gives the power-up up.
/// </summary>
public class InGamePowerUpHelp : MonoBehaviour
{
	public UILabel helpLabel;
	public GameObject confirmButton;

	private Action _confirmAction;

	void Awake()
	{
		NotificationCenter.AddListener(OnShowHelpForPowerUp, NotificationType.ShowHelpForPowerUp);
		NotificationCenter.AddListener(OnHideHelpForPowerUp, NotificationType.HideHelpForPowerUp);
		gameObject.SetActive(false);
	}

	void OnDestroy()
	{
		if (App.isQuitting)
		{
			return;
		}

		NotificationCenter.RemoveListener(OnShowHelpForPowerUp, NotificationType.ShowHelpForPowerUp);
		NotificationCenter.RemoveListener(OnHideHelpForPowerUp, NotificationType.HideHelpForPowerUp);
	}

	private void OnShowHelpForPowerUp(Notification note)
	{
		InGamePowerUpInstructionInfo info = (InGamePowerUpInstructionInfo)note.data;
		_confirmAction = info.confirmAction;
		helpLabel.text = Localization.Get(info.helpKey);
		confirmButton.SetActive(_confirmAction != null);
		gameObject.SetActive(true);
	}

	private void OnHideHelpForPowerUp(Notification note)
	{
		_confirmAction = null;
		gameObject.SetActive(false);
	}

	public void OnConfirmClickedMsg()
	{
		// The action is taken first: it may show the next step's help.
		Action action = _confirmAction;
		_confirmAction = null;
		if (action != null)
		{
			action();
		}
	}

	public void OnCancelClickedMsg()
	{
		NotificationCenter.Post(NotificationType.CancelledPowerUp);
	}
}
