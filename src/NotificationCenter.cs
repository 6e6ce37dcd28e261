/*
 * Routes posted notifications to handlers registered per notification type, using static shared
 * state with one multicast delegate slot per enum value. Callers add or remove handlers with
 * AddListener and RemoveListener. Post then builds or takes a Notification and invokes every
 * handler in that type's slot. The counting methods read the invocation lists, and the test reset
 * replaces the whole table.
 */
using System;

public class NotificationCenter
{
    public delegate void OnNotificationDelegate(Notification note);

    /// <summary>
    /// Indexed by the enum's integer value. A slot is null until its first handler is added, and
    /// becomes null again when its last handler is removed.
    /// </summary>
    private static OnNotificationDelegate[] _listeners = new OnNotificationDelegate[Enum.GetValues(typeof(NotificationType)).Length];

    /**
     * Adds specified method to get called when given notification is posted
     * */
    public static void AddListener(OnNotificationDelegate newListenerDelegate, NotificationType type)
    {
        // Combining does not check for duplicates, so adding the same method twice makes it run
        // twice per post and count twice.
        _listeners[ (int)type] += newListenerDelegate;
    }

    private static bool IsAlreadyRegistered(OnNotificationDelegate newListenerDelegate, int typeInt)
    {
        if (_listeners[ typeInt] == null)
        {
            return false;
        }
        Delegate[] delegateList = _listeners[ typeInt].GetInvocationList();
        for (int i = 0; i < delegateList.Length; ++i)
        {
            if (delegateList[ i] == (Delegate)newListenerDelegate)
            {
                return true;
            }
        }
        return false;
    }

    public static void RemoveListener(OnNotificationDelegate listenerDelegate, NotificationType type)
    {
        // Removes only the last matching entry; removing a handler that is not registered leaves
        // the slot unchanged.
        _listeners[ (int)type] -= listenerDelegate;
    }

    /**
     * Notifies all listeners registered with given notification
     * */
    public static void Post(NotificationType type)
    {
        Post(new Notification
        {
            type=type
        });
    }

    public static void Post( NotificationType type, object data )
    {
        Post(new Notification
        {
            type=type,
            data=data
        });
    }

    public static void Post(Notification note)
    {
        int type = (int)note.type;
        if (_listeners[ type] == null)
        {
            return;
        }

        // Handlers run in the order they were added, and an exception from one stops the rest.
        _listeners[ type]( note);
    }

    public static void OutputNumOfListeners()
    {
        for (int i = 0; i < _listeners.Length; i++)
        {
            NotificationType notType = (NotificationType)i;
        }
    }

    /// <summary>
    /// Returns the number of currently registered listeners for given notificationType
    /// </summary>
    /// <param name="notificationType">Notification type.</param>
    public static int GetListenerCount(NotificationType notificationType)
    {
        if (_listeners[ (int)notificationType] == null)
        {
            return 0;
        }
        else
        {
            return _listeners[ (int)notificationType].GetInvocationList().Length;
        }
    }

    public static int GetTotalListenersCount()
    {
        int totalCount = 0;
        for (int i = 0; i < _listeners.Length; i++)
        {
            totalCount += GetListenerCount( (NotificationType)i);
        }
        return totalCount;
    }

	public static void Reset_USE_ONLY_FOR_UNIT_TESTS() 
	{
        _listeners = new OnNotificationDelegate[Enum.GetValues(typeof(NotificationType)).Length];
    }
}
