/*
 * Debug action that logs one configurable message when its state is entered and another when the
 * state is left.
 */
using HutongGames.PlayMaker;

namespace Evolution.Battle.LocalServer
{
	[ActionCategory("EvoBattleModel")]
	public class ModelActionLog : FsmStateActionWithDisposable
	{
		public string ExitMessage;
		public string EnterMessage;

		public override void OnEnter()
		{
			base.OnEnter();

			Utils.Log("****************OnEnter", EnterMessage);
		}

		public override void OnExit()
		{
			base.OnExit();

			Utils.Log("****************OnExit", ExitMessage);
		}
	}
}
