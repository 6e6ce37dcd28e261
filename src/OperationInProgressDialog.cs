/*
 * Shows a "please wait" dialog when a show notification carries an OperationInProgressDialogInfo,
 * and removes it from the dialog stack on the hide notification. An optional timeout appears as a
 * whole-second countdown, and the close button runs the caller's cancel action.
 */
using UnityEngine;

public class OperationInProgressDialogInfo
{
	public string titleKey;
	public string textKey;
	public System.Action onCancel;
	/// <summary>
	/// Seconds shown as a countdown; 0 shows no countdown.
	/// </summary>
	public float timeOut;
	
	public OperationInProgressDialogInfo(string titleKey, string textKey="pleaseWait", System.Action onCancel = null, float timeOut = 0)
	{
		this.titleKey = titleKey;
		this.textKey = textKey;
		this.onCancel = onCancel;
		this.timeOut = timeOut;
	}
}

public class OperationInProgressDialog : Dialog
{
	public UILabel title;
	public UILabel text;

	public UILabel timeOutLabel;

	float timeLeft;
	
	OperationInProgressDialogInfo _info;

	#region MonoBehaviour

	protected override void Awake()
	{
		base.Awake();

		NotificationCenter.AddListener(OnShowOperationInProgressDialog, NotificationType.UI_ShowOperationInProgressDialog);
		NotificationCenter.AddListener(OnHideOperationInProgressDialog, NotificationType.UI_HideOperationInProgressDialog);
		gameObject.SetActive(false);
	}

	protected override void OnDestroy()
	{
		if (App.isQuitting)
		{
			return;
		}

		base.OnDestroy();

		NotificationCenter.RemoveListener(OnShowOperationInProgressDialog, NotificationType.UI_ShowOperationInProgressDialog);
		NotificationCenter.RemoveListener(OnHideOperationInProgressDialog, NotificationType.UI_HideOperationInProgressDialog);
	}

	void Update()
	{
		// The countdown uses unscaled time, so a zero time scale does not freeze it; ToString("0")
		// rounds, so 2.6 s shows 3, and at or below zero the label is blank.
		if (timeLeft > 0)
		{
			timeOutLabel.text = timeLeft.ToString("0");
		}
		else
		{
			timeOutLabel.text = string.Empty;
		}

		timeLeft -= Time.unscaledDeltaTime;
	}

	#endregion

	private void OnShowOperationInProgressDialog(Notification note)
	{
		// The cast requires the notification data to be an OperationInProgressDialogInfo.
		OperationInProgressDialogInfo message = (OperationInProgressDialogInfo)note.data;
		Set(message);
	}

	private void OnHideOperationInProgressDialog(Notification note)
	{
		RemoveFromStack();
	}

	private void Set(OperationInProgressDialogInfo info)
	{
		_info = info;

		title.text = Localization.Get(info.titleKey).ToUpper();
		text.text  = Localization.Get(info.textKey);

		_screenBase.Show();
		timeLeft = info.timeOut;
	}

	public void OnCloseClickedButtonMsg()
	{
		ClosedByPlayerMsg();

		if(_info.onCancel != null)
			_info.onCancel();

		// Clearing _info drops the cancel action after it has run once.
		_info = null;
	}
}
