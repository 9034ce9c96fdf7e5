/*
 * Has the unit named by _id use its second-ability grenade, passing the _waitAfterShotTime FSM
 * variable along, then finishes.
 */
using HutongGames.PlayMaker;

namespace Evolution.Battle.LocalServer
{
	[ActionCategory("EvoBattleModel")]
	public class ModelActionSecondAbilityGrenade : FsmStateAction
	{
		public FsmInt _id;
		
		public FsmFloat _waitAfterShotTime;

		public override void OnEnter()
		{
			base.OnEnter();

			BattleData batData = ModelGame.I.BattleData;
			UnitBattleData unitData = batData.GetUnitData(_id.Value);
			
			unitData.DoSecondAbilityGrenade(_waitAfterShotTime);
			
			Finish();
		}
	}
}
