/*
 * Drives a three-state passive machine through Loader: the explicit Go event moves it to Loading,
 * and a timed wait ends with the Finished event firing, once enough update time has passed.
 */
using Appccelerate.StateMachine;
using Assets.Plugins.Common;
using Xunit;

namespace Evolution.Tests
{
	/// <summary>The game's state-machine base (GameController's and BattleData's) on its transitions and waits.</summary>
	public class StateMachineTests
	{
		enum S { Start, Loading, Done }
		enum E { Go, Finished }

		class Loader : StateMachineDataBase<S, E>
		{
			/// <summary>
			/// E.Finished is the event the base fires when a wait runs out.
			/// </summary>
			public Loader(PassiveStateMachine<S, E> machine) : base(machine, E.Finished, "loader") { }
			public void Wait(float time) { WaitTime(time); }
		}

		[Fact]
		public void FollowsTransitionsAndFiresFinishedWhenItsWaitIsOver()
		{
			var machine = new PassiveStateMachine<S, E>("loader");
			machine.In(S.Start).On(E.Go).Goto(S.Loading);
			machine.In(S.Loading).On(E.Finished).Goto(S.Done);
			var loader = new Loader(machine);
			machine.Initialize(S.Start);
			machine.Start();

			loader.Fire(E.Go);
			Assert.Equal(S.Loading, loader.CurrentState);

			loader.Wait(0.5f);
			// 0.3 of the 0.5 wait has passed, so the machine stays in Loading; the next 0.3 brings
			// the total to 0.6, Finished fires, and the machine moves to Done.
			loader.Update(0.3f);
			Assert.Equal(S.Loading, loader.CurrentState);
			loader.Update(0.3f);
			Assert.Equal(S.Done, loader.CurrentState);
			Assert.Equal(S.Loading, loader.PreviousState);
		}
	}
}
