using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Sits next to a ScreenBase and keeps the stack of open dialogs. The ScreenBase's ShowMsg puts the
/// dialog on the stack and posts DialogOpened with it; its HideMsg, or the object being disabled,
/// takes it off and posts DialogClosed.
/// </summary>
public class Dialog : MonoBehaviour
{
	private static List<Dialog> _stack = new List<Dialog>();

	protected ScreenBase _screenBase;

	public static int NumOfDialogs
	{
		get { return _stack.Count; }
	}

	/// <summary>
	/// Hides every open dialog, the top one first, and empties the stack.
	/// </summary>
	public static void ResetStack()
	{
		List<Dialog> open = new List<Dialog>(_stack);
		_stack.Clear();
		for (int i = open.Count - 1; i >= 0; i--)
		{
			if (open[i] != null)
			{
				open[i]._screenBase.Hide();
			}
		}
	}

	protected virtual void Awake()
	{
		_screenBase = GetComponent<ScreenBase>();
	}

	protected virtual void OnDestroy()
	{
		Pop();
	}

	void OnDisable()
	{
		Pop();
	}

	void ShowMsg()
	{
		if (_stack.Contains(this))
		{
			return;
		}
		_stack.Add(this);
		NotificationCenter.Post(NotificationType.DialogOpened, this);
	}

	protected virtual void HideMsg()
	{
		Pop();
	}

	/// <summary>
	/// Close button callback.
	/// </summary>
	public void ClosedByPlayerMsg()
	{
		RemoveFromStack();
	}

	public void RemoveFromStack()
	{
		Pop();
		_screenBase.Hide();
	}

	private void Pop()
	{
		if (_stack.Remove(this))
		{
			NotificationCenter.Post(NotificationType.DialogClosed, this);
		}
	}
}
