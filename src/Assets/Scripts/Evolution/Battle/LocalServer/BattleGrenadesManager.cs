using System;
using System.Collections.Generic;
using Assets.Plugins.GameModel;
using Evolution.Protocols;
using Evolution.Protocols.Battle;
using ServerData;

namespace Evolution.Battle.LocalServer
{
	/// <summary>
	/// Гранаты ботов: летят к отряду игрока и бьют по слоту цели, когда долетят. Игрок может отбросить
	/// летящую гранату (GrenadeRejected) - тогда она не взрывается; отброшенные считаются для итогов боя.
	/// </summary>
	internal class BattleGrenadesManager
	{
		private class FlyingGrenade : IDisposable
		{
			internal int Id;
			internal Damages Damages;
			internal TimerWithAction Timer;
			internal int Slot = -1;

			public void Dispose()
			{
				Utils.DisposeAndSetNull(ref Timer);
			}
		}

		private static int _nextGrenadeId = 1;

		private readonly BattleData _battleData;
		private readonly List<FlyingGrenade> _grenades = new List<FlyingGrenade>();

		internal int RejectedGrenadesCount { get; private set; }

		internal BattleGrenadesManager(BattleData battleData)
		{
			_battleData = battleData;
		}

		/// <summary>
		/// Бот бросает гранату в свою цель; immediately - взрыв сразу, без полёта
		/// </summary>
		internal void ThrowGrenade(UnitBattleData unit, Item item, bool immediately)
		{
			UnitBattleData target = _battleData.GetUnitData(unit.CurrentTargetId);
			int flyTime = immediately ? 0 : _battleData.Storage.Timeouts.GrenadeMakeDamageTime;
			FlyingGrenade grenade = new FlyingGrenade
			{
				Id = _nextGrenadeId++,
				Damages = Damages.CreateBotGrenade(item),
				Timer = new TimerWithAction(),
				Slot = target == null ? -1 : target.Slot
			};
			ThrowGrenadeCommand command = new ThrowGrenadeCommand(ArenaSideE.Right, item, 0f, 1, flyTime, grenade.Id);
			command.UnitId = unit.Id;
			CommandsStreams.Main.OnNext(command);
			unit.ThrowGrenade();
			if (immediately)
			{
				Explode(grenade);
				return;
			}
			grenade.Timer.Time = Utils.FromMillisecondsToSeconds(flyTime);
			_grenades.Add(grenade);
		}

		internal void Update(float deltaTime)
		{
			foreach (FlyingGrenade grenade in _grenades.ToArray())
			{
				if (grenade.Timer != null && grenade.Timer.Update(deltaTime))
				{
					_grenades.Remove(grenade);
					Explode(grenade);
				}
			}
		}

		private void Explode(FlyingGrenade grenade)
		{
			_battleData.ApplyGrenadeDamage(grenade.Damages, ArenaSideE.Right, _battleData.PlayerUnits, grenade.Slot);
			grenade.Dispose();
		}

		/// <summary>
		/// Игрок отбросил летящую гранату: взрыва не будет
		/// </summary>
		internal void RejectGrenade(int grenadeId)
		{
			FlyingGrenade grenade = _grenades.Find(x => x.Id == grenadeId);
			if (grenade == null)
			{
				return;
			}
			_grenades.Remove(grenade);
			grenade.Dispose();
			RejectedGrenadesCount++;
		}

		/// <summary>
		/// Игрок погиб: летящие гранаты уже не нужны
		/// </summary>
		internal void OnPlayerDie()
		{
			Clear();
		}

		internal void Clear()
		{
			foreach (FlyingGrenade grenade in _grenades)
			{
				grenade.Dispose();
			}
			_grenades.Clear();
		}
	}
}
