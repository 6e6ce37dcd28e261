using UnityEngine;
using Xunit;

public class BoardTests
{
	private class Owner : MonoBehaviour
	{
	}

	private class CountingState : FSMState<Owner, TilePuzzleTransition, TilePuzzleStateID>
	{
		public int entered, exited, updated;

		public CountingState(TilePuzzleStateID id)
		{
			stateID = id;
		}

		public override void OnEnter()
		{
			entered++;
		}

		public override void OnExit()
		{
			exited++;
		}

		public override void OnUpdate()
		{
			updated++;
		}
	}

	[Fact]
	public void BoardStateMachineIgnoresATransitionItsStateLacksAndUpdatesEachFrame()
	{
		PlayerLoop.Reset();
		Owner owner = new GameObject("Board").AddComponent<Owner>();
		CountingState idle = new CountingState(TilePuzzleStateID.Idle);
		CountingState process = new CountingState(TilePuzzleStateID.ProcessTilesState);
		idle.AddTransition(TilePuzzleTransition.ProcessTiles, TilePuzzleStateID.ProcessTilesState);
		FSMSystem<Owner, TilePuzzleTransition, TilePuzzleStateID> fsm = new FSMSystem<Owner, TilePuzzleTransition, TilePuzzleStateID>(owner);
		fsm.AddState(idle);
		fsm.AddState(process);
		fsm.StartFSM(true);

		fsm.PerformTransition(TilePuzzleTransition.DroppedTiles);
		PlayerLoop.RunFrame();
		PlayerLoop.RunFrame();
		Assert.Equal(TilePuzzleStateID.Idle, fsm.CurrentStateID);
		Assert.Equal(1, idle.entered);
		Assert.Equal(0, idle.exited);
		Assert.Equal(2, idle.updated);

		fsm.PerformTransition(TilePuzzleTransition.ProcessTiles);
		Assert.Equal(TilePuzzleStateID.ProcessTilesState, fsm.CurrentStateID);
		Assert.Equal(1, idle.exited);
		Assert.Equal(1, process.entered);

		fsm.StopFSM(true);
		PlayerLoop.RunFrame();
		Assert.Equal(0, process.updated);
		Assert.Equal(1, process.exited);
	}

	[Fact]
	public void TweenMovesInGameTimeCompletesOnceAndStopsWithItsTargetsCoroutines()
	{
		PlayerLoop.Reset();
		Owner tile = new GameObject("Tile").AddComponent<Owner>();
		int completed = 0;
		MyTween.MoveTo(tile, new Vector3(100f, 0f, 0f), 1f, 0.5f, MyTween.CoordinateSystem.Local, MyTween.Ease.linear, () => completed++);
		PlayerLoop.Wait(0.5f);
		Assert.Equal(0f, tile.transform.localPosition.x);
		PlayerLoop.Wait(0.5f);
		Assert.InRange(tile.transform.localPosition.x, 40f, 60f);
		PlayerLoop.Wait(1f);
		Assert.Equal(100f, tile.transform.localPosition.x);
		Assert.Equal(1, completed);

		MyTween.MoveTo(tile, Vector3.zero, 1f, 0f, MyTween.CoordinateSystem.Local, MyTween.Ease.linear, () => completed++);
		PlayerLoop.Wait(0.5f);
		tile.StopAllCoroutines();
		float stoppedAt = tile.transform.localPosition.x;
		PlayerLoop.Wait(1f);
		Assert.Equal(stoppedAt, tile.transform.localPosition.x);
		Assert.Equal(1, completed);
	}
}
