/*
 * Treats each store good whose item is a bonus item as a buff, active while its timer is not done
 * and has time left. Activate takes the discounted first price from the warehouse, starts the
 * good's timer and publishes ModelBaffsEvent. The other queries look for skills on the items of
 * the active goods. Write saves active timers keyed by good id; Read forces every timer done
 * before restarting the saved ones.
 */
using System;
using System.Collections.Generic;
using Evolution.Protocols;
using ServerData;

namespace Assets.Plugins.GameModel
{
	/// <summary>
	/// Бонусы (баффы) игрока: товары магазина с временем действия (навык BonusTime). Покупка запускает
	/// таймер товара; пока он идёт, бонус действует (патроны, разведка, числа здоровья в бою, ...)
	/// </summary>
	internal class ModelBaffs
	{
		private const string SkillBonusBullets = "BonusBullets";
		private const string SkillBonusExploration = "BonusExploration";
		private const string SkillBonusShowHealthNumbersInFight = "BonusShowHealthNumbersInFight";
		private const string SkillBonusDropValourPointsForBaseAttackers = "DropValourPointsForBaseAttackers";
		private const string SkillTapDamageBonusPercentAdd = "TapDamageBonusPercentAdd";

		/// <summary>
		/// Все бонусы, что продаются
		/// </summary>
		internal List<StoreGood> GetList()
		{
			List<StoreGood> list = new List<StoreGood>();
			foreach (StoreGood good in ModelGame.I.ServerData.StoreGoods.Values)
			{
				if (good.Item != null && good.Item.IsBonusItem())
				{
					list.Add(good);
				}
			}
			return list;
		}

		/// <summary>
		/// Действующие бонусы
		/// </summary>
		internal List<StoreGood> ActiveList
		{
			get { return GetList().FindAll(IsActivated); }
		}

		internal bool IsActivated(StoreGood baff)
		{
			// A good that was never bought has no timer and so counts as inactive, as does null.
			return baff != null && baff.Timer != null && !baff.Timer.Done && baff.Timer.TimeLeft > TimeSpan.Zero;
		}

		internal Tuple<Item, int> GetPrice(StoreGood baff)
		{
			// Only the first entry of Price counts: its amount minus Utils.GetPercent of it at the
			// good's Discount; an empty Price gives null.
			foreach (Tuple<Item, int> price in baff.Price)
			{
				return Tuple.Create(price.Item1, price.Item2 - Utils.GetPercent(price.Item2, baff.Discount));
			}
			return null;
		}

		/// <summary>
		/// Покупает бонус: берёт цену со склада и запускает его время; false - не хватило ресурсов или уже действует
		/// </summary>
		internal bool Activate(StoreGood baff)
		{
			if (IsActivated(baff))
			{
				return false;
			}
			Tuple<Item, int> price = GetPrice(baff);
			// A null or zero price skips the warehouse, so the buff starts without taking
			// anything.
			if (price != null && price.Item2 > 0)
			{
				ModelWarehouse.TakeResourceTransaction transaction = ModelGame.I.Warehouse.QueryTakeResources(new[] { price }, "baff");
				// The query checks the whole price before Take removes it, so a warehouse that
				// falls short is left untouched and the buff stays off.
				if (!transaction.IsCanBeDone)
				{
					return false;
				}
				transaction.Take();
			}
			// The timer is made on the first purchase and reused by later ones and by Read.
			if (baff.Timer == null)
			{
				baff.Timer = Assets.Plugins.TimeEvents.Main.CreateNonInternetTimeEvent();
			}
			// Starts the timer again from the full duration given by the good.
			baff.Timer.Start(TimeSpan.FromSeconds(baff.GetTimeInSec()));
			CommandsStreams.Main.OnNext(new ModelBaffsEvent(ModelBaffsEvent.Type.Changed, baff.Item));
			return true;
		}

		/// <summary>
		/// Бонус разведки: действующий (onlyActive) или любой продающийся
		/// </summary>
		internal StoreGood GetExploration(bool onlyActive)
		{
			// The first sold good with the exploration skill, or null; IsActivated(null) is false,
			// so onlyActive then also gives null.
			StoreGood exploration = GetList().Find(IsExploration);
			if (onlyActive && !IsActivated(exploration))
			{
				return null;
			}
			return exploration;
		}

		internal bool IsExploration(StoreGood baff)
		{
			return baff != null && IsExploration(baff.Item);
		}

		internal bool IsExploration(Item item)
		{
			return item != null && item.IsHasSkill(SkillBonusExploration);
		}

		internal bool IsBullets(StoreGood baff)
		{
			return baff != null && baff.Item.IsHasSkill(SkillBonusBullets);
		}

		internal bool IsBonusShowHealthNumbersInFight(StoreGood baff)
		{
			return baff != null && baff.Item.IsHasSkill(SkillBonusShowHealthNumbersInFight);
		}

		internal bool IsBonusShowHealthNumbersInFightActive
		{
			get { return ActiveList.Exists(IsBonusShowHealthNumbersInFight); }
		}

		internal bool IsBonusDropValourPointsForBaseAttackers(StoreGood baff)
		{
			return baff != null && baff.Item.IsHasSkill(SkillBonusDropValourPointsForBaseAttackers);
		}

		internal bool IsBonusDropValourPointsForBaseAttackersActive
		{
			get { return ActiveList.Exists(IsBonusDropValourPointsForBaseAttackers); }
		}

		/// <summary>
		/// Прибавка к урону от тапа (в процентах) от действующих бонусов
		/// </summary>
		internal int TapDamagePercentAdd
		{
			get
			{
				int sum = 0;
				// Goods without the skill add nothing, so with no active buffs the sum is 0.
				foreach (StoreGood baff in ActiveList)
				{
					SkillInt skill = baff.Item.GetSkillNT<SkillInt>(SkillTapDamageBonusPercentAdd);
					if (skill != null)
					{
						sum += skill.ValueAsInt;
					}
				}
				return sum;
			}
		}

		/// <summary>
		/// Новая игра: бонусы не действуют
		/// </summary>
		internal void Reset()
		{
			foreach (StoreGood baff in GetList())
			{
				if (baff.Timer != null)
				{
					baff.Timer.ForceDone();
				}
			}
		}

		/// <summary>
		/// Сохраняет время действующих бонусов: id товара - таймер
		/// </summary>
		internal void Write(JsonSaver save)
		{
			foreach (StoreGood baff in ActiveList)
			{
				// Only active buffs are written, so expired or never bought ones are absent from
				// the save.
				save.Add(baff.Id.ToString(), baff.Timer.GetSerializationString());
			}
		}

		internal void Read(Dictionary<string, object> json)
		{
			// Reset first, so that buffs missing from the saved data end up inactive.
			Reset();
			if (json == null)
			{
				return;
			}
			foreach (KeyValuePair<string, object> kvp in json)
			{
				int id;
				StoreGood baff = null;
				// Keys that are not integers or not known store good ids are skipped.
				if (!int.TryParse(kvp.Key, out id) || !ModelGame.I.ServerData.StoreGoods.TryGetValue(id, out baff))
				{
					continue;
				}
				if (baff.Timer == null)
				{
					baff.Timer = Assets.Plugins.TimeEvents.Main.CreateNonInternetTimeEvent();
				}
				baff.Timer.StartFromSerializationString(kvp.Value as string, false);
			}
		}
	}
}
