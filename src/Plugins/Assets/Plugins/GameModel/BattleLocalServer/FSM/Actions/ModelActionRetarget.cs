/*
 * Makes the unit named by _id pick a new target. Allies are skipped while the battle shares
 * health.
 */
using Evolution.GameModel;
using HutongGames.PlayMaker;

namespace Evolution.Battle.LocalServer
{
	[ActionCategory("EvoBattleModel")]
	public class ModelActionRetarget : FsmStateAction
	{
		public FsmInt _id;

		public override void OnEnter()
		{
			base.OnEnter();

			BattleData batData = ModelGame.I.BattleData;
			UnitBattleData unitData = batData.GetUnitData(_id.Value);

			if (unitData.Model.Role == ModelUnit.RoleE.Ally && ModelGame.I.BattleData.ShareHealth)
			{
			}
			else
			{
				unitData.RefreshTarget(false);
			}
		}
	}
}
