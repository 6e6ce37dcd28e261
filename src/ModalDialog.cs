using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The dialog that shows each posted UI_ShowModalDialog. One shows at a time: a dialog posted while
/// another is open waits in a queue and is handed back through UI_DequeueModalDialog once the open
/// one closes. A button closes the dialog first, then runs its action.
/// </summary>
public class ModalDialog : Dialog
{
	public UILabel titleLabel;
	public UILabel textLabel;
	public UILabel okLabel;
	public GameObject cancelButton;
	public UILabel cancelLabel;

	private ModalDialogInfo _info;
	private Queue<ModalDialogInfo> _queue = new Queue<ModalDialogInfo>();

	protected override void Awake()
	{
		base.Awake();

		// Registered before deactivating itself so the hidden dialog can still be opened.
		NotificationCenter.AddListener(OnShowModalDialog, NotificationType.UI_ShowModalDialog);
		gameObject.SetActive(false);
	}

	protected override void OnDestroy()
	{
		if (App.isQuitting)
		{
			return;
		}

		base.OnDestroy();

		NotificationCenter.RemoveListener(OnShowModalDialog, NotificationType.UI_ShowModalDialog);
	}

	private void OnShowModalDialog(Notification note)
	{
		ModalDialogInfo info = (ModalDialogInfo)note.data;
		if (_info != null)
		{
			_queue.Enqueue(info);
			return;
		}

		_info = info;
		titleLabel.text = Localization.Get(info.title);
		textLabel.text = Localization.Get(info.text);
		okLabel.text = Localization.Get(info.okKey);
		cancelButton.SetActive(info.cancelKey != null);
		if (info.cancelKey != null)
		{
			cancelLabel.text = Localization.Get(info.cancelKey);
		}

		_screenBase.Show();
	}

	public void OnOkClickedMsg()
	{
		Answer(_info != null ? _info.onOk : null);
	}

	public void OnCancelClickedMsg()
	{
		Answer(_info != null ? _info.onCancel : null);
	}

	private void Answer(Action action)
	{
		ClosedByPlayerMsg();

		if (action != null)
		{
			action();
		}
	}

	/// <summary>
	/// However the dialog closes, the next queued one is handed on.
	/// </summary>
	protected override void HideMsg()
	{
		base.HideMsg();

		_info = null;
		if (_queue.Count > 0)
		{
			NotificationCenter.Post(NotificationType.UI_DequeueModalDialog, _queue.Dequeue());
		}
	}
}
