/*
 * Counts down a unit's GenerateRanoutTime each frame and adds the unit to the battle when the time
 * runs out. Whether the timer expires now or was already spent, an earlier Start event makes the
 * action set the intro wait and fire Start2. Without that event it just finishes.
 */
using Evolution.GameModel;
using HutongGames.PlayMaker;
using UnityEngine;

namespace Evolution.Battle.LocalServer
{
	[ActionCategory("EvoBattleModel")]
	public class ModelActionRanout : FsmStateAction
	{
		public FsmInt _id;

		public FsmFloat _initWaitTime;

		private bool _started;

		/// <summary>
		/// Records that Start arrived, because this decides how the countdown ends.
		/// </summary>
		public override bool Event(FsmEvent fsmEvent)
		{
			if (fsmEvent.Name == "Start")
			{
				_started = true;
			}
			return base.Event(fsmEvent);
		}

		public override void OnUpdate()
		{
			base.OnUpdate();

			BattleData battleData = ModelGame.I.BattleData;
			ModelUnit unitModel = battleData.GetUnitData(_id.Value).Model;
			if (unitModel.GenerateRanoutTime > 0)
			{
				unitModel.GenerateRanoutTime -= Time.deltaTime;

				if (unitModel.GenerateRanoutTime <= 0)
				{
					battleData.SendAddNewUnitToBattle(_id.Value, null);
					if (_started)
					{
						_initWaitTime.Value = unitModel.IntroTime;
						Fsm.Event("Start2");
					}
					else
					{
						Finish();
					}
				}
			}
			else
			{
				if (_started)
				{
					_initWaitTime.Value = unitModel.IntroTime;
					Fsm.Event("Start2");
				}
				else
				{
					Finish();
				}
			}
		}
	}
}
