using System.Collections.Generic;

/// <summary>
/// A state of an FSMSystem with an owner. Its transitions map a transition to the ID of the state
/// that follows it.
/// </summary>
public abstract class FSMState<TOwner, TTransition, TStateID>
{
	public TOwner owner;
	public TStateID stateID;

	private Dictionary<TTransition, TStateID> _transitions = new Dictionary<TTransition, TStateID>();

	public void AddTransition(TTransition transition, TStateID id)
	{
		_transitions[transition] = id;
	}

	public bool TryGetOutputState(TTransition transition, out TStateID id)
	{
		return _transitions.TryGetValue(transition, out id);
	}

	public abstract void OnEnter();

	public abstract void OnExit();

	public abstract void OnUpdate();
}
