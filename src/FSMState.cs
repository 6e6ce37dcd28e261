using System;
using System.Collections.Generic;

/// <summary>
/// One state of FSMSystem&lt;TTransition, TState&gt;: its id, the transitions leading out of it, and
/// the actions run when the system enters it, leaves it, or updates while in it.
/// </summary>
public class FSMState<TTransition, TState>
{
	public Action DoBeforeEntering;
	public Action DoBeforeLeaving;
	public Action Update;

	private TState _id;
	private Dictionary<TTransition, TState> _transitions = new Dictionary<TTransition, TState>();

	public FSMState(TState id)
	{
		_id = id;
	}

	public TState ID
	{
		get { return _id; }
	}

	/// <summary>
	/// A transition added twice keeps the last target.
	/// </summary>
	public void AddTransition(TTransition transition, TState target)
	{
		_transitions[transition] = target;
	}

	public bool TryGetTarget(TTransition transition, out TState target)
	{
		return _transitions.TryGetValue(transition, out target);
	}
}
