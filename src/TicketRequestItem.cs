using System;

/// <summary>
/// A friend asked for a ticket: accepting sends them one.
/// </summary>
public class TicketRequestItem : RequestItem
{
	protected override void Accept(Action<bool> onComplete)
	{
		FacebookHelper.Instance.ReplyToRequestAndDelete(_request, "facebook.ticketGiftRequest", "ticketgift", onComplete);
	}
}
