/// <summary>
/// Pairs a notification type with an optional payload object for listeners.
/// </summary>
public class Notification
{
	public NotificationType type;
    public object data;
}
