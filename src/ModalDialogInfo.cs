using System;

/// <summary>
/// Payload of UI_ShowModalDialog and UI_DequeueModalDialog. Title and text are localization keys,
/// or text already formatted; ModalDialog shows a string that is not a key as it is. A null
/// cancelKey means the dialog has only the OK button.
/// </summary>
public class ModalDialogInfo
{
	public string title;
	public string text;
	public string okKey;
	public string cancelKey;
	public Action onOk;
	public Action onCancel;

	public ModalDialogInfo(string title, string text, string okKey = "button.ok", string cancelKey = null, Action onOk = null, Action onCancel = null)
	{
		this.title = title;
		this.text = text;
		this.okKey = okKey;
		this.cancelKey = cancelKey;
		this.onOk = onOk;
		this.onCancel = onCancel;
	}
}
