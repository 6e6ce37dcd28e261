using System;

/// <summary>
/// A friend asked for a life: accepting sends them one.
/// </summary>
public class LifeRequestItem : RequestItem
{
	protected override void Accept(Action<bool> onComplete)
	{
		FacebookHelper.Instance.ReplyToRequestAndDelete(_request, "facebook.lifeGiftRequest", "lifegift", onComplete);
	}
}
