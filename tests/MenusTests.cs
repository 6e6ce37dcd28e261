using System.Collections.Generic;
using Xunit;

public class MenusTests
{
	enum T { Go, Back, Nowhere }
	enum S { A, B }

	[Fact]
	public void MenuStateMachineEntersFirstStateAndRunsLeaveThenEnterOnTransition()
	{
		var log = new List<string>();
		var fsm = new FSMSystem<T, S>("test", s => log.Add("changed " + s));
		var a = new FSMState<T, S>(S.A);
		a.AddTransition(T.Go, S.B);
		a.DoBeforeEntering += () => log.Add("enter A");
		a.DoBeforeLeaving += () => log.Add("leave A");
		var b = new FSMState<T, S>(S.B);
		b.AddTransition(T.Back, S.A);
		b.DoBeforeEntering += () => log.Add("enter B from " + fsm.PreviousStateID);
		b.Update += () => log.Add("update B");
		fsm.AddState(a);
		fsm.AddState(b);
		Assert.Equal(S.A, fsm.CurrentStateID);

		fsm.PerformTransition(T.Back);   // A has no Back: ignored
		fsm.PerformTransition(T.Go);
		fsm.Update();

		Assert.Equal(S.B, fsm.CurrentStateID);
		Assert.Equal(new[] { "enter A", "leave A", "enter B from A", "changed B", "update B" }, log);
	}
}
