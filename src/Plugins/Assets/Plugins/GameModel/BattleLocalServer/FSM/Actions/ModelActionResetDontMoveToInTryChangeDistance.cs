/*
 * On entry, clears _dontMoveToInTryChangeDistance for bot units whose PrepareStartTime is
 * negative. Other roles, or a time of zero or more, leave the flag as it is.
 */
using Evolution.GameModel;
using HutongGames.PlayMaker;

namespace Evolution.Battle.LocalServer
{
	[ActionCategory("EvoBattleModel")]
	public class ModelActionResetDontMoveToInTryChangeDistance : FsmStateAction
	{
		public FsmInt _id;

		public FsmBool _dontMoveToInTryChangeDistance;

		public override void OnEnter()
		{
			base.OnEnter();

			BattleData batData = ModelGame.I.BattleData;
			UnitBattleData unitData = batData.GetUnitData(_id.Value);
			
			if (unitData.Model.Role == ModelUnit.RoleE.Bot &&
				unitData.PrepareStartTime < 0)
			{
				_dontMoveToInTryChangeDistance.Value = false;
			}
		}
	}
}
