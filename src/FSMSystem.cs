using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// State machine keyed by a transition enum and a state enum. The first state added becomes the
/// current one at once and its DoBeforeEntering runs. A transition the current state does not
/// have is logged and ignored.
/// </summary>
public class FSMSystem<TTransition, TState>
{
	public bool isDebug;

	private string _name;
	private Action<TState> _onStateChanged;
	private Dictionary<TState, FSMState<TTransition, TState>> _states = new Dictionary<TState, FSMState<TTransition, TState>>();
	private FSMState<TTransition, TState> _currentState;
	private TState _previousStateID;

	public FSMSystem(string name, Action<TState> onStateChanged = null)
	{
		_name = name;
		_onStateChanged = onStateChanged;
	}

	public TState CurrentStateID
	{
		get { return _currentState != null ? _currentState.ID : default(TState); }
	}

	public TState PreviousStateID
	{
		get { return _previousStateID; }
	}

	public void AddState(FSMState<TTransition, TState> state)
	{
		if (_states.ContainsKey(state.ID))
		{
			Debug.LogError(_name + ": state " + state.ID + " was already added");
			return;
		}

		_states.Add(state.ID, state);

		if (_currentState == null)
		{
			_currentState = state;
			if (state.DoBeforeEntering != null)
			{
				state.DoBeforeEntering();
			}
		}
	}

	public void PerformTransition(TTransition transition)
	{
		TState targetID;
		FSMState<TTransition, TState> target;
		if (_currentState == null || !_currentState.TryGetTarget(transition, out targetID) || !_states.TryGetValue(targetID, out target))
		{
			Debug.LogError(_name + ": state " + CurrentStateID + " has no transition " + transition);
			return;
		}

		if (isDebug)
		{
			Debug.Log(_name + ": " + CurrentStateID + " --" + transition + "--> " + targetID);
		}

		if (_currentState.DoBeforeLeaving != null)
		{
			_currentState.DoBeforeLeaving();
		}

		// The ids are switched before entering, so DoBeforeEntering sees where it came from.
		_previousStateID = _currentState.ID;
		_currentState = target;

		if (target.DoBeforeEntering != null)
		{
			target.DoBeforeEntering();
		}

		if (_onStateChanged != null)
		{
			_onStateChanged(targetID);
		}
	}

	public void Update()
	{
		if (_currentState != null && _currentState.Update != null)
		{
			_currentState.Update();
		}
	}
}
