/*
 * Each frame, checks whether the non-player unit named by _id is under fire. If that unit manages
 * to sit, an active threat is turned off once and the FSM receives UnderFire.
 */
using Evolution.GameModel;
using Evolution.Protocols.Battle;
using HutongGames.PlayMaker;

namespace Evolution.Battle.LocalServer
{
	[ActionCategory("EvoBattleModel")]
	public class ModelActionObserverUnderFire : FsmStateAction
	{
		public FsmInt _id;

		public FsmBool _doThreat;

		public override void OnUpdate()
		{
			base.OnUpdate();

			BattleData batData = ModelGame.I.BattleData;
			UnitBattleData unitData = batData.GetUnitData(_id.Value);

			// Units with the Player role are never checked here.
			if (unitData != null && unitData.Model.Role == ModelUnit.RoleE.Player)
			{
				unitData = null;
			}

			if (unitData != null)
			{
				unitData.UpdateDamagesList();

				if (unitData.IsUnderFire)
				{
					if (unitData.TrySit(true))
					{
						if (_doThreat.Value)
						{
							_doThreat.Value = false;
							CommandsStreams.Main.OnNext(Threat.CreateThreatOff(unitData.Id));
						}
						Fsm.Event("UnderFire");
					}
				}
			}
		}
	}
}
