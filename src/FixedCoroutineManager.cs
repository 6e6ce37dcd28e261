/*
 * A singleton that drives FixedCoroutine objects from FixedUpdate. Each tick it first drops
 * coroutines queued by Stop. Then, for each remaining one, it runs Update if the delay is zero or
 * decrements the delay otherwise. A coroutine with zero delay runs every tick until it is stopped
 * or delayed again.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class FixedCoroutineManager : MonoBehaviour {
	
	private List<FixedCoroutine> _fixedCoroutines = new List<FixedCoroutine>();
	private List<FixedCoroutine>_toRemove = new List<FixedCoroutine>();
	
	private static FixedCoroutineManager _instance;
	
	public static int ticks = 0;

	public static FixedCoroutineManager Instance
	{
		get {
			if (_instance == null)
			{
				_instance = FindObjectOfType(typeof(FixedCoroutineManager)) as FixedCoroutineManager;
				if (_instance == null)
				{
					Debug.LogError("No gameObject with FixedCoroutineManager component exists. Make sure to create a gameObject with FixedCoroutineManager component");
				}
			}
			return _instance;
		}
	}
	
	void Awake()
	{
		if (_instance != null && _instance != this)
		{
			Debug.LogWarning("FixedCoroutineManager instance already exists on another gameObject. Destroying this gameObject " + gameObject.name);
			GameObject.Destroy(this.gameObject);
			return;
		}
		
		_instance = this;
		DontDestroyOnLoad(gameObject);
	}
	
	public void Add(FixedCoroutine fixedCoroutine) {
		_fixedCoroutines.Add(fixedCoroutine);
	}
	
	public void RunAfterDelay(Action action, float delay) {
		_fixedCoroutines.Add(new FixedCoroutine((f) => {
			action();
			f.Stop();
		}, delay));
	}
	
	public void RunOnNextTick(Action action) {
		RunAfterDelay(action, 0f);
	}
	
	public void Stop(FixedCoroutine fixedCoroutine) {
		// Removal waits until the start of the next FixedUpdate, so a coroutine can stop itself
		// while the list is being iterated.
		_toRemove.Add(fixedCoroutine);
	}
	
	
	void FixedUpdate() {
		ticks++;
		foreach (FixedCoroutine c in _toRemove) {
			_fixedCoroutines.Remove(c);
		}
		_toRemove.Clear();
		for (int n = _fixedCoroutines.Count - 1; n >= 0; n--)
		{
			FixedCoroutine c = _fixedCoroutines[n];
			// With delayTicks 2, the next two ticks decrement it and the third runs Update.
			if (c.delayTicks == 0) {
				c.Update();
			} else {
				c.delayTicks--;
			}
		}
	}
	
}
