/*
 * Checks that a posted notification reaches a listener registered for its type with its data,
 * skips other types, and stops arriving once the listener is removed.
 */
using Xunit;

public class NotificationCenterTests
{
	[Fact]
	public void PostReachesEachListenerOfItsTypeUntilRemoved()
	{
		int heard = 0;
		object data = null;
		NotificationCenter.OnNotificationDelegate listener = note => { heard++; data = note.data; };
		NotificationCenter.AddListener(listener, NotificationType.GameStart);
		NotificationCenter.Post(NotificationType.GameStart, 7);
		// Posting another type must leave heard at 1.
		NotificationCenter.Post(NotificationType.GameWon);
		NotificationCenter.RemoveListener(listener, NotificationType.GameStart);
		NotificationCenter.Post(NotificationType.GameStart);
		Assert.Equal(1, heard);
		Assert.Equal(7, data);
	}
}
