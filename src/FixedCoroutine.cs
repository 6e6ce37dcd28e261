/*
 * A tick-based callback driven by FixedCoroutineManager, which counts delayTicks down each physics
 * step and calls Update once the count is zero.
 */
using UnityEngine;
using System;

public class FixedCoroutine
{
	public int delayTicks = 0;
	public int numOfDelays = 0;
	
	private Action<FixedCoroutine> _updateFunction;
	
	public FixedCoroutine() {}
	public FixedCoroutine(Action<FixedCoroutine> updateFunction)
	{
		_updateFunction = updateFunction;
		// The function runs right away inside the constructor, before any manager has registered
		// this coroutine.
		Update();
	}
	
	public FixedCoroutine(Action<FixedCoroutine> updateFunction, float delayInSeconds)
	{
		DelayInSeconds(delayInSeconds);
		_updateFunction = updateFunction;
	}
	
	public virtual void Update() {
		_updateFunction(this);
	}
	public void Stop() {
		FixedCoroutineManager.Instance.Stop(this);
	}
	
	public void DelayInSeconds(float delaySeconds) {
		// The cast truncates, so 0.05 s at a 0.02 s fixed step gives 2 ticks.
		DelayInTicks((int)(delaySeconds / Time.fixedDeltaTime));
	}
	
	public void DelayInTicks(int ticks) {
		delayTicks = ticks;
		numOfDelays++;
	}
	
}
