/*
 * Adds a short delay before a full reload when the player unit switched weapons less than 0.25 s
 * of battle time ago. Every other case finishes at once.
 */
using Evolution.GameModel;
using HutongGames.PlayMaker;
using UnityEngine;

namespace Evolution.Battle.LocalServer
{
	[ActionCategory("EvoBattleModel")]
	public class ModelActionPrewaitFullReload : FsmStateAction
	{
		public FsmInt _id;

		private float _waitTime;

		public override void OnEnter()
		{
			base.OnEnter();

			var batData = ModelGame.I.BattleData;
			UnitBattleData unitData = batData.GetUnitData(_id.Value);

			if (unitData.Model.Role == ModelUnit.RoleE.Player &&
				(batData.BattleTime - unitData._lastSwitchWeaponTime < 0.25f))
			{
				// The wait is a fixed 0.25 s counted down in frame time, not the rest of the gap.
				_waitTime = 0.25f;
			}
			else
			{
				Finish();
			}
		}

		public override void OnUpdate()
		{
			base.OnUpdate();
			_waitTime -= Time.deltaTime;
			if (_waitTime <= 0)
			{
				Finish();
			}
		}
	}
}
