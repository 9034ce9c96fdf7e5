/*
 * Sends the load command stored in the shared BattleData on the main command stream, then finishes
 * in the same frame.
 */
using Evolution.Protocols.Battle;
using HutongGames.PlayMaker;

namespace Evolution.Battle.LocalServer
{
	[ActionCategory("EvoBattleModel")]
	public class ModelActionLoadBattle : FsmStateActionWithDisposable
	{
		public override void OnEnter()
		{
			base.OnEnter();

			LoadContent loadContent = ModelGame.I.BattleData.LoadDataCommand;
			CommandsStreams.Main.OnNext(loadContent);
			Finish();
		}
	}
}
