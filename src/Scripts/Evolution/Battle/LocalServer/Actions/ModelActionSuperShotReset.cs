/*
 * PlayMaker action that finishes as soon as its state is entered and, when that state exits, marks
 * the super shot done for the unit with _id.
 */
using HutongGames.PlayMaker;

namespace Evolution.Battle.LocalServer
{
	[ActionCategory("EvoBattleModel")]
	public class ModelActionSuperShotReset : FsmStateAction
	{
		public FsmInt _id;

		public override void OnEnter()
		{
			Finish();
		}

		public override void OnExit()
		{
			ModelGame.I.BattleData.GetUnitData(_id.Value).SuperShotDone();
			base.OnExit();
		}
	}
}
