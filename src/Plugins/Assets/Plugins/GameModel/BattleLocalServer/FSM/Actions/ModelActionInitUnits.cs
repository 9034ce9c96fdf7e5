/*
 * Starts the local battle: it announces StartBattle, builds every player-side and opponent unit
 * from the shared BattleData, starts battle time and gives the player unit its first target.
 */
using System;
using Evolution.GameModel;
using Evolution.Protocols.Battle;
using HutongGames.PlayMaker;

namespace Evolution.Battle.LocalServer
{
	[ActionCategory("EvoBattleModel")]
	public class ModelActionInitUnits : FsmStateAction
	{
		public override void OnEnter()
		{
			base.OnEnter();

			CommandsStreams.Main.OnNext(new StartBattle());
			BattleData battleData = ModelGame.I.BattleData;

			Utils.Log("ACTIVATE BATTLE MODEL",
					  battleData.PlayerUnits.Count,
					  battleData.OpponentUnits.Count,
					  battleData.OpponentQueue.Count);

			foreach (UnitBattleData unitData in battleData.PlayerUnits)
			{
				// Units whose model role is Player get the _player_ tag, and every other
				// player-side unit is tagged _ally_.
				battleData.CreateUnit(unitData.Model.Role == ModelUnit.RoleE.Player ? "_player_" : "_ally_", unitData, false);
			}

			foreach (UnitBattleData unitData in battleData.OpponentUnits)
			{
				battleData.CreateUnit("_opponent_", unitData, false);
			}

			battleData.BattleTimeStarted();

			battleData.PlayerUnit.RefreshTarget(false);

			// If a start dialog applies to the starting unit group, the FSM receives ShowDialog
			// and InitFinished is not called here.
			if (battleData.StartBattleUnitGroupData != null &&
				ModelGame.I.Dialogs.OnFightStart(battleData.StartBattleUnitGroupData.UnitsGroup.GroupId))
			{
				Fsm.Event("ShowDialog");
			}
			else
			{
				battleData.InitFinished();
				Finish();
			}
		}
	}
}
