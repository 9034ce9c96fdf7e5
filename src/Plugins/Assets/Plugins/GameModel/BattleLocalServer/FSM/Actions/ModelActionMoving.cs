/*
 * Timed move: frame time, scaled by K, builds up until it reaches time, and then the action
 * finishes. When _moveToDistance is 2, the unit named by _id goes from Far to Middle halfway
 * through and is set to Near at the end, and each change is sent as DistanceChanged.
 */
using Evolution.Battle.LocalServer;
using Evolution.Protocols.Battle;
using HutongGames.PlayMaker;
using UnityEngine;

namespace Assets.Plugins.GameModel.BattleLocalServer
{
	[ActionCategory(ActionCategory.Time)]
	public class ModelActionMoving : FsmStateAction
	{
		[RequiredField]
		public FsmFloat time;

		[RequiredField]
		public FsmFloat K;

		[RequiredField]
		public FsmInt _moveToDistance;

		[RequiredField]
		public FsmInt _id;

		private float _timer;

		private bool _inFirstPartOfPath = true;


		public override void Reset()
		{
			time = 1f;
		}


		public override void OnEnter()
		{
			_inFirstPartOfPath = true;
			// A duration of zero or less finishes at once and leaves the distance unchanged.
			if (time.Value <= 0)
			{
				Finish();
				return;
			}

			_timer = 0;
		}


		public override void OnUpdate()
		{
			// Example: with time 2 and K 0.5, the timer grows 0.5 per real second, so the midpoint
			// comes after 2 s and the end after 4 s.
			_timer += Time.deltaTime * K.Value;

			if (
				_inFirstPartOfPath &&
				_moveToDistance.Value == 2 &&
				_timer >= time.Value / 2
			)
			{
				_inFirstPartOfPath = false;

				BattleData batData = ModelGame.I.BattleData;
				UnitBattleData unit = batData.GetUnitData(_id.Value);

				if (unit.Distance == MoveToDistance.DistanceE.Far)
				{
					unit.Distance = MoveToDistance.DistanceE.Middle;
					CommandsStreams.Main.OnNext(new DistanceChanged(unit.Id, unit.Distance));
				}
			}

			if (_timer >= time.Value)
			{
				if (_moveToDistance.Value == 2)
				{
					BattleData batData = ModelGame.I.BattleData;
					UnitBattleData unit = batData.GetUnitData(_id.Value);

					unit.Distance = MoveToDistance.DistanceE.Near;
					CommandsStreams.Main.OnNext(new DistanceChanged(unit.Id, unit.Distance));
				}
				Finish();
			}
		}
	}
}
