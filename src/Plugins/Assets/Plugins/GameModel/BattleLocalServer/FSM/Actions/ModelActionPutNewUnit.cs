/*
 * Replaces the battle unit whose id comes from the FSM's Id variable, then finishes.
 */
using HutongGames.PlayMaker;

namespace Evolution.Battle.LocalServer
{
	[ActionCategory("EvoBattleModel")]
	public class ModelActionPutNewUnit : FsmStateAction
	{
		public override void OnEnter()
		{
			base.OnEnter();
			int opponentId = Fsm.GetFsmInt("Id").Value;
			
			ModelGame.I.BattleData.ReplaceUnit(opponentId);
			
			Finish();
		}
	}
}
