/*
 * Tracks one time-limited upgrade discount for a single weapon item. Each internet-time message
 * from CommandsStreams drives OnInternetTime, which starts the discount clock on the first valid
 * time after creation, keeps the observable IsDiscountActive flag in step and fires the discount
 * once its window has passed. WeaponUpgraded ends it at once. The price properties read the
 * player's upgrade progress through a cached warehouse entry. The start date and fired flag
 * round-trip through a semicolon-separated string for saving.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Yarx;
using Yarx.Collections;
using Yarx.Subjects;

namespace Assets.Plugins.GameModel.Buildings
{
	internal class FactoryDiscount
	{
		/// <summary>
		/// Published to viewers; IsActive also requires the discount not to be fired.
		/// </summary>
		private readonly UnityBehavior<bool> _isDiscountActiveForExternalViewer = new UnityBehavior<bool>(false);

		private ModelWarehouse.UniqueItem _uniqueItem;

		internal readonly global::ServerData.Item Item;

		/// <summary>
		/// DateTime.MinValue means the clock has not started yet; every check below treats it that
		/// way.
		/// </summary>
		private DateTime _discountStartDate = DateTime.MinValue;

		/// <summary>
		/// Latest time message: Item1 says whether the time is valid, Item2 is the time itself.
		/// </summary>
		private Tuple<bool, DateTime> _lastInternetTime = Tuple.Create(false, DateTime.MinValue);

		private CompositeDisposable _subscriptions = new CompositeDisposable();

		internal bool Fired { get; private set; }

		internal bool IsActive
		{
			get
			{
				return !Fired && _isDiscountActiveForExternalViewer.CurrentValue;
			}
		}

		public IUnityReadonlyBehavior<bool> IsDiscountActive
		{
			get
			{
				return _isDiscountActiveForExternalViewer;
			}
		}

		internal FactoryDiscount(global::ServerData.Item item)
		{
			item.IsHasUpgradeOfferDiscount.Inv("item.IsHasUpgradeOfferDiscount", item);
			Fired = false;
			Item = item;
			_subscriptions.Add(CommandsStreams.InternetTime.Subscribe(OnInternetTime));
		}

		/// <summary>
		/// Used only when restoring from a saved string, so the saved start date and fired state
		/// carry over.
		/// </summary>
		private FactoryDiscount(global::ServerData.Item item, DateTime discountStartDate, bool fired)
		{
			item.IsHasUpgradeOfferDiscount.Inv("item.IsHasUpgradeOfferDiscount", item);
			Fired = fired;
			Item = item;
			_discountStartDate = discountStartDate;
			_subscriptions.Add(CommandsStreams.InternetTime.Subscribe(OnInternetTime));
		}

		internal void WeaponUpgraded()
		{
			DoFinish();
		}

		/// <summary>
		/// Looked up lazily on first use and cached, so the warehouse must already hold this item
		/// by then.
		/// </summary>
		private ModelWarehouse.UniqueItem UniqueItem
		{
			get
			{
				if (_uniqueItem == null)
				{
					_uniqueItem = ModelGame.I.Warehouse.GetUniqueItemById(Item.Id);
				}
				return _uniqueItem;
			}
		}

		/// <summary>
		/// Returns discounted diamond price, discount percent, the diamond item and the number of
		/// levels already reached.
		/// </summary>
		internal Tuple<int, int, global::ServerData.Item, int> PriceAndDiscount
		{
			get
			{
				int num = 0;
				int num2 = 0;
				foreach (ModelWarehouse.Upgrade item in UniqueItem.SkillUpgrades.Values)
				{
					if (item != null)
					{
						// The total counts every level; finished upgrades count as fully done.
						num2 += item.MaxLevel;
						if (item.MaxLevelAchieved)
						{
							num += item.MaxLevel;
						}
						else
						{
							num += item.Level;
						}
					}
				}
				int price = Item.UpgradeOfferDiscountDiamondPrice;
				// The price is scaled by the share of levels still to buy. For example, 10 total
				// levels with 4 reached passes 60 percent of the configured diamond price to
				// Utils.GetPercent.
				int num3 = Utils.GetPercent(price, 100.0 * (double)(num2 - num) / (double)num2);
				return new Tuple<int, int, global::ServerData.Item, int>(num3, Item.UpgradeOfferDiscountPercent, ModelGame.I.ServerData.GetItemByType(global::ServerData.Item.TypeE.Diamond), num);
			}
		}

		/// <summary>
		/// Alternative pricing: the remaining upgrade costs, converted to diamonds, less the
		/// discount percent.
		/// </summary>
		internal Tuple<int, int, global::ServerData.Item> PriceAndDiscountOld
		{
			get
			{
				ModelWarehouse.UniqueItem uniqueItem = UniqueItem;
				List<MutableTuple<global::ServerData.Item, int>> list = new List<MutableTuple<global::ServerData.Item, int>>();
				foreach (ModelWarehouse.Upgrade item in uniqueItem.SkillUpgrades.Values)
				{
					if (item == null || item.MaxLevelAchieved)
					{
						continue;
					}
					for (int i = item.Level; i < item.MaxLevel; i++)
					{
						Tuple<global::ServerData.Item, int>[] price = item.GetPrice(i);
						foreach (Tuple<global::ServerData.Item, int> pr in price)
						{
							// Merges costs per currency item by Id, so each currency appears once
							// in the list.
							MutableTuple<global::ServerData.Item, int> mutableTuple = list.Find((MutableTuple<global::ServerData.Item, int> x) => x.Item1.Id == pr.Item1.Id);
							if (mutableTuple == null)
							{
								mutableTuple = new MutableTuple<global::ServerData.Item, int>(pr.Item1, pr.Item2);
								list.Add(mutableTuple);
							}
							else
							{
								mutableTuple.Item2 += pr.Item2;
							}
						}
					}
				}
				double num = 0.0;
				foreach (MutableTuple<global::ServerData.Item, int> item2 in list)
				{
					global::ServerData.StoreGood storeGood = ModelGame.I.ServerData.StoreGoods.FirstOrDefaultValue((global::ServerData.StoreGood x) => x.Item.Id == item2.Item1.Id && !x.TraderGood);
					if (storeGood != null)
					{
						Tuple<global::ServerData.Item, int> tuple = storeGood.Price.FirstOrDefault((Tuple<global::ServerData.Item, int> x) => x.Item1.Type == global::ServerData.Item.TypeE.Diamond);
						if (tuple != null)
						{
							// The diamond cost of one unit. For example, 100 diamonds for a pack
							// of 1000 gives 0.1, so 500 units add 50 diamonds.
							double num2 = (double)tuple.Item2 / (double)storeGood.Count;
							num += (double)num2 * (double)item2.Item2;
						}
					}
					else if (item2.Item1.Type == global::ServerData.Item.TypeE.Gold)
					{
						// Gold with no store offer is valued at 0.1 diamond per unit.
						num += 0.1 * (double)item2.Item2;
					}
				}
				int upgradeOfferDiscountPercent = uniqueItem.Item.UpgradeOfferDiscountPercent;
				// The result is truncated when cast to int. For example, 50 diamonds at 20 percent
				// gives 40.
				double num3 = num - num * (double)upgradeOfferDiscountPercent / 100.0;
				return Tuple.Create((int)num3, upgradeOfferDiscountPercent, ModelGame.I.ServerData.GetItemByType(global::ServerData.Item.TypeE.Diamond));
			}
		}

		private void OnInternetTime(Tuple<bool, DateTime> msg)
		{
			if (Fired || ModelGame.I == null || ModelGame.I.ServerData == null || ModelGame.I.ServerData.SettingsBank == null)
			{
				return;
			}
			_lastInternetTime = msg;
			// If the time is not valid, the discount is hidden but not fired, so it can show again
			// later.
			if (!msg.Item1)
			{
				if (_isDiscountActiveForExternalViewer.CurrentValue)
				{
					_isDiscountActiveForExternalViewer.OnNext(false);
				}
			}
			else if (IsDiscountApply)
			{
				if (!_isDiscountActiveForExternalViewer.CurrentValue)
				{
					_isDiscountActiveForExternalViewer.OnNext(true);
				}
			}
			else if (!Fired && _discountStartDate == DateTime.MinValue)
			{
				_discountStartDate = _lastInternetTime.Item2;
				_isDiscountActiveForExternalViewer.OnNext(true);
			}
			else if (!Fired && DiscountTimeLeft <= TimeSpan.Zero)
			{
				DoFinish();
			}
		}

		private void DoFinish()
		{
			Fired = true;
			// Clearing the start date makes IsDiscountApply false from now on.
			_discountStartDate = DateTime.MinValue;
			_isDiscountActiveForExternalViewer.OnNext(false);
		}

		private bool IsDiscountApply
		{
			get
			{
				// This holds only inside the window [start, start + UpgradeOfferDiscountTime) on a
				// valid clock.
				return _discountStartDate != DateTime.MinValue && _lastInternetTime.Item1 && !Fired && _lastInternetTime.Item2 >= _discountStartDate && _lastInternetTime.Item2 - _discountStartDate < Item.UpgradeOfferDiscountTime;
			}
		}

		internal TimeSpan DiscountTimeLeft
		{
			get
			{
				if (IsDiscountApply)
				{
					return Item.UpgradeOfferDiscountTime - (_lastInternetTime.Item2 - _discountStartDate);
				}
				return TimeSpan.Zero;
			}
		}

		internal static Tuple<global::ServerData.Item, FactoryDiscount> LoadFromSerializationString(string text)
		{
			// The expected format is "id;startDateBinary;fired", as written by
			// GetSerializationString.
			string[] array = text.Split(new string[1] { ";" }, StringSplitOptions.RemoveEmptyEntries);
			if (array.Length != 3)
			{
				// Returns (null, null) if the string is malformed or the item Id is unknown.
				// Returns (item, null) if the item no longer offers a discount.
				return new Tuple<global::ServerData.Item, FactoryDiscount>(null, null);
			}
			int result = 0;
			long result2 = 0L;
			bool result3 = false;
			// An unstarted discount saves MinValue, whose binary form is 0. It fails this check,
			// so it is not restored.
			if (int.TryParse(array[0], out result) && ModelGame.I.ServerData.Items.ContainsKey(result) && long.TryParse(array[1], out result2) && result2 != 0L && bool.TryParse(array[2], out result3))
			{
				global::ServerData.Item item = ModelGame.I.ServerData.Items[result];
				DateTime dateTime = DateTime.FromBinary(result2);
				if (item.IsHasUpgradeOfferDiscount)
				{
					return Tuple.Create(item, new FactoryDiscount(item, dateTime, result3));
				}
				return new Tuple<global::ServerData.Item, FactoryDiscount>(item, null);
			}
			return new Tuple<global::ServerData.Item, FactoryDiscount>(null, null);
		}

		internal string GetSerializationString()
		{
			return string.Concat(string.Empty, Item.Id, ";", _discountStartDate.ToBinary(), ";", Fired.ToString());
		}
	}
}
