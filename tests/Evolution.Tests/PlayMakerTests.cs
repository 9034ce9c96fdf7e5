/*
 * Builds a PlayMakerFSM whose "Wait" state runs FsmStateWaitAndChangeVar on a float and steps the
 * engine. It checks that the FSM stays in "Wait" while the float is above zero, then takes the
 * Finished transition to "Done" once the float reaches zero.
 */
using Assets.Plugins.Common;
using HutongGames.PlayMaker;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Evolution.Tests
{
	/// <summary>First-commit PlayMaker actions run by the FSM of a PlayMakerFSM.</summary>
	public class PlayMakerTests
	{
		/// <summary>
		/// xUnit builds a new instance for each test, so each test starts on a freshly reset
		/// engine.
		/// </summary>
		public PlayMakerTests() { Engine.Reset(); }

		[Fact]
		public void WaitAndChangeVarCountsDownThenFinishedMovesOn()
		{
			var timer = new FsmFloat { Name = "Timer", Value = 0.1f };
			var fsm = new GameObject("unit").AddComponent<PlayMakerFSM>().Fsm;
			var wait = new FsmState(fsm)
			{
				Name = "Wait",
				Actions = new FsmStateAction[] { new FsmStateWaitAndChangeVar { Variable = timer } },
				Transitions = new[] { new FsmTransition { FsmEvent = FsmEvent.Finished, ToState = "Done" } },
			};
			// The transition names its target only by the string "Done", so that state has to be
			// in the FSM's state list.
			fsm.States = new[] { wait, new FsmState(fsm) { Name = "Done" } };
			fsm.StartState = "Wait";
			fsm.Variables.FloatVariables = new[] { timer };

			Engine.Steps(2);
			Assert.Equal("Wait", fsm.ActiveStateName);
			Assert.True(fsm.GetFsmFloat("Timer").Value > 0f);
			Engine.Steps(3);
			Assert.Equal("Done", fsm.ActiveStateName);
			Assert.Equal(0f, timer.Value);
		}
	}
}
