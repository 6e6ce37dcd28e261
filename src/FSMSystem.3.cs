using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A state machine that runs on its owner: the first state added is the initial one, the current
/// state's OnUpdate runs every frame as a coroutine of the owner, and a transition the current
/// state does not define is ignored.
/// </summary>
public class FSMSystem<TOwner, TTransition, TStateID> where TOwner : MonoBehaviour
{
	private TOwner _owner;
	private List<FSMState<TOwner, TTransition, TStateID>> _states = new List<FSMState<TOwner, TTransition, TStateID>>();
	private FSMState<TOwner, TTransition, TStateID> _currentState;
	private bool _isRunning;
	private int _runCount;

	public FSMSystem(TOwner owner)
	{
		_owner = owner;
	}

	/// <summary>
	/// The default ID (the enum's first value) while stopped.
	/// </summary>
	public TStateID CurrentStateID
	{
		get
		{
			return _currentState != null ? _currentState.stateID : default(TStateID);
		}
	}

	public void AddState(FSMState<TOwner, TTransition, TStateID> state)
	{
		state.owner = _owner;
		_states.Add(state);
	}

	public void StartFSM(bool enterInitialState)
	{
		_currentState = _states[0];
		_isRunning = true;
		_owner.StartCoroutine(UpdateCoroutine());
		if (enterInitialState)
		{
			_currentState.OnEnter();
		}
	}

	public void StopFSM(bool exitCurrentState)
	{
		if (exitCurrentState && _currentState != null)
		{
			_currentState.OnExit();
		}
		_isRunning = false;
		_currentState = null;
	}

	/// <summary>
	/// A state's OnEnter may itself perform a transition; the outer call does nothing after it.
	/// </summary>
	public void PerformTransition(TTransition transition)
	{
		TStateID id;
		if (_currentState == null || !_currentState.TryGetOutputState(transition, out id))
		{
			return;
		}
		FSMState<TOwner, TTransition, TStateID> nextState = _states.Find(s => EqualityComparer<TStateID>.Default.Equals(s.stateID, id));
		if (nextState == null)
		{
			return;
		}
		_currentState.OnExit();
		_currentState = nextState;
		nextState.OnEnter();
	}

	private IEnumerator UpdateCoroutine()
	{
		// A restart begins a new run, which ends the loop of the previous one.
		int run = ++_runCount;
		while (_isRunning && run == _runCount)
		{
			yield return null;
			if (_isRunning && run == _runCount && _currentState != null)
			{
				_currentState.OnUpdate();
			}
		}
	}
}
