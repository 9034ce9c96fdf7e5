/*
 * Applies the distance a finished move reached to the unit named by _id and resets _moveToDistance
 * to -1. A bot that arrives Near may switch to a melee weapon, which resets its aim and timers. A
 * healer that stops short of Near sits down unless it switched to melee.
 */
using Evolution.GameModel;
using Evolution.Protocols.Battle;
using HutongGames.PlayMaker;

namespace Evolution.Battle.LocalServer
{
	[ActionCategory("EvoBattleModel")]
	public class ModelActionMovingFinish : FsmStateAction
	{
		public FsmInt _id;

		public FsmFloat _waitAimRestoreTime;

		public FsmInt _moveToDistance;

		public bool IsBreak;

		public override void OnEnter()
		{
			base.OnEnter();

			int id = _id.Value;
			BattleData batData = ModelGame.I.BattleData;
			UnitBattleData unitData = batData.GetUnitData(id);
			// A missing or dead unit returns without calling Finish and leaves _moveToDistance
			// untouched.
			if (unitData == null || unitData.IsDead)
			{
				return;
			}

			var newDistance = (MoveToDistance.DistanceE)_moveToDistance.Value;

			// A break still clears the pending distance, but the unit keeps its old distance.
			if (IsBreak)
			{
				_moveToDistance.Value = -1;
				Finish();
				return;
			}

			unitData.Distance = newDistance;


			_moveToDistance.Value = -1;

			ModelUnit unitModel = unitData.Model;

			bool hasSetMelee = false;
			if (unitModel.Role == ModelUnit.RoleE.Bot && unitData.Distance == MoveToDistance.DistanceE.Near)
			{
				if (unitModel.SwitchToMeleeWeaponInBattle())
				{
					hasSetMelee = true;
					_waitAimRestoreTime.Value = -1f;
					unitData.AimAmountNonPlayer = 1;
					unitData.ResetTimeVars();
				}
			}

			if (unitData.IsHealer)
			{
				if (unitData.Distance != MoveToDistance.DistanceE.Near)
				{
					if (!hasSetMelee)
					{
						unitData.Model.Pose = ChangePose.PoseE.Sit;
					}
				}
			}

			Finish();
		}
	}
}
