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
}
