/*
 * Checks that FixedCoroutineManager's delayed and next-tick callbacks each run once, with time
 * driven through a reset PlayerLoop and a new manager object created first.
 */
using UnityEngine;
using Xunit;

public class FixedCoroutineManagerTests
{
	[Fact]
	public void RunAfterDelayFiresOnceOnTheFixedTickAfterTheDelay()
	{
		PlayerLoop.Reset();
		new GameObject("FixedCoroutineManager", typeof(FixedCoroutineManager));
		int runs = 0;
		FixedCoroutineManager.Instance.RunAfterDelay(() => runs++, 0.5f);
		PlayerLoop.Wait(0.5f);
		// Half a second in, nothing has run yet; the call lands on a tick within the next 0.1 s.
		Assert.Equal(0, runs);
		PlayerLoop.Wait(0.1f);
		Assert.Equal(1, runs);
		PlayerLoop.Wait(1f);
		Assert.Equal(1, runs);
	}

	[Fact]
	public void RunOnNextTickWaitsForTheNextFixedTickAndRunsOnce()
	{
		PlayerLoop.Reset();
		new GameObject("FixedCoroutineManager", typeof(FixedCoroutineManager));
		int runs = 0;
		FixedCoroutineManager.Instance.RunOnNextTick(() => runs++);
		Assert.Equal(0, runs);
		PlayerLoop.Wait(0.1f);
		Assert.Equal(1, runs);
	}
}
