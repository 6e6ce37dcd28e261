// Stands in for NGUI's EventDelegate: a callback a scene wires to a widget's event.
using System.Collections.Generic;

public class EventDelegate
{
	public delegate void Callback();

	private readonly Callback _callback;

	public EventDelegate(Callback callback)
	{
		_callback = callback;
	}

	public static void Execute(List<EventDelegate> list)
	{
		if (list == null) return;
		foreach (EventDelegate del in list.ToArray()) del._callback();
	}
}
