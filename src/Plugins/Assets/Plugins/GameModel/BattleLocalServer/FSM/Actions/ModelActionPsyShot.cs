/*
 * Fires a psy shot from the unit named by _id at its current target. It first clears the
 * full-reload flag and the post-shot wait, then stops any full reload.
 */
using Evolution.GameModel;
using HutongGames.PlayMaker;

namespace Evolution.Battle.LocalServer
{
	[ActionCategory("EvoBattleModel")]
	public class ModelActionPsyShot : FsmStateAction
	{
		public FsmInt _id;

		public FsmFloat _waitTimeAfterShot;

		public FsmBool _doFullReload;

		public override void OnEnter()
		{
			base.OnEnter();

			_doFullReload.Value = false;
			_waitTimeAfterShot.Value = 0;

			int id = _id.Value;
			UnitBattleData unitData = ModelGame.I.BattleData.GetUnitData(id);
			UnitBattleData opponentData = ModelGame.I.BattleData.GetUnitData(unitData._currentTargetId);

			CommandsStreams.Main.OnNext(new Protocols.Battle.StopFullReloadAmmo(_id.Value, false));

			// Only a living target takes the shot, and the value ExecutePsyShot returns becomes
			// the wait after the shot. With no such target the wait stays 0.
			if (opponentData != null && !opponentData.IsDead)
			{
				_waitTimeAfterShot.Value = ShotDamageCalculation.ExecutePsyShot(ModelGame.I.BattleData, unitData, opponentData);
			}

			Finish();
		}
	}
}
