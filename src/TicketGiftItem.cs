using System;

/// <summary>
/// A friend sent a ticket: accepting posts FB_ReceivedTicket, once the request is deleted.
/// </summary>
public class TicketGiftItem : RequestItem
{
	protected override void Accept(Action<bool> onComplete)
	{
		MessageCenter.Instance.DeleteRequest(_request, isSuccessful => {
			if (isSuccessful)
			{
				NotificationCenter.Post(NotificationType.FB_ReceivedTicket, _request.senderID);
			}
			onComplete(isSuccessful);
		});
	}
}
