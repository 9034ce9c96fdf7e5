using System;
using System.Collections.Generic;
using System.Text;
using Yarx;
using Yarx.Collections;

namespace Assets.Plugins.GameModel.Buildings
{
	/// <summary>
	/// Holds every player's weapon discounts that are still live, plus the item Ids whose discount
	/// is used up or never applies. Saves both lists to named values.
	/// </summary>
	internal class FactoryDiscounts
	{
		private const string _separator = "|||";

		private const string _namedValueActiveDiscounts = "FactoryDiscountsActiveDiscounts";

		private const string _namedValueFiredDiscountItemsIds = "FactoryDiscountsFiredDiscountItemsIds";

		private List<FactoryDiscount> _activeDiscounts = new List<FactoryDiscount>();

		private List<int> _firedDiscountItemsIds = new List<int>();

		internal FactoryDiscount TouchItem(ModelWarehouse.UniqueItem uniqueItem)
		{
			// Without a valid internet time, no discount is created or returned.
			if (ModelGame.I.InternetTime.IsValidDate)
			{
				global::ServerData.Item item = uniqueItem.Item;
				if (item.Type == global::ServerData.Item.TypeE.Weapon && uniqueItem.IsCanUpgrade)
				{
					if (item.IsHasUpgradeOfferDiscount)
					{
						// A fired Id never gets a discount again, even after a new touch.
						if (_firedDiscountItemsIds.IndexOf(item.Id) >= 0)
						{
							return null;
						}
						FactoryDiscount factoryDiscount = _activeDiscounts.Find((FactoryDiscount x) => x.Item.Id == item.Id);
						// Reuses the existing discount for the item, so there is at most one per
						// item Id.
						if (_activeDiscounts.Find((FactoryDiscount x) => x.Item.Id == item.Id) == null)
						{
							factoryDiscount = new FactoryDiscount(item);
							_activeDiscounts.Add(factoryDiscount);
						}
						return factoryDiscount;
					}
				}
				else
				{
					_firedDiscountItemsIds.AddUnique(item.Id);
				}
			}
			return null;
		}

		internal void Reset()
		{
			_activeDiscounts.Clear();
			_firedDiscountItemsIds.Clear();
		}

		/// <summary>
		/// Moves fired discounts into the Id list, so they are neither saved as active nor
		/// recreated.
		/// </summary>
		private void RemoveFiredDiscounts()
		{
			if (_activeDiscounts.Count > 0)
			{
				foreach (FactoryDiscount activeDiscount in _activeDiscounts)
				{
					if (activeDiscount.Fired)
					{
						_firedDiscountItemsIds.AddUnique(activeDiscount.Item.Id);
					}
				}
				_activeDiscounts.RemoveAll((FactoryDiscount x) => x.Fired);
			}
		}

		internal void SaveToNamedValues()
		{
			// Pruning first ensures that only unfired discounts are written.
			RemoveFiredDiscounts();
			StringBuilder stringBuilder = new StringBuilder();
			foreach (FactoryDiscount activeDiscount in _activeDiscounts)
			{
				stringBuilder.Append(activeDiscount.GetSerializationString());
				// Each entry is followed by "|||", including the last one. The loader drops the
				// empty trailing piece.
				stringBuilder.Append("|||");
			}
			ModelGame.I.Values.Set("FactoryDiscountsActiveDiscounts", stringBuilder.ToString());
			ModelGame.I.Values.Set("FactoryDiscountsFiredDiscountItemsIds", Utils.ParamsToString(_firedDiscountItemsIds, string.Empty, ";", false));
		}

		internal void LoadFromNamedValues()
		{
			// Loading replaces all state in memory rather than merging into it.
			Reset();
			string[] array = ModelGame.I.Values.Get("FactoryDiscountsFiredDiscountItemsIds", string.Empty).Split(new string[1] { ";" }, StringSplitOptions.RemoveEmptyEntries);
			foreach (string text in array)
			{
				int result = 0;
				// Ids that do not parse, or that are not positive, are skipped.
				if (int.TryParse(text, out result) && result > 0)
				{
					_firedDiscountItemsIds.AddUnique(result);
				}
			}
			string[] array2 = ModelGame.I.Values.Get("FactoryDiscountsActiveDiscounts", string.Empty).Split(new string[1] { "|||" }, StringSplitOptions.RemoveEmptyEntries);
			foreach (string text2 in array2)
			{
				Tuple<global::ServerData.Item, FactoryDiscount> tuple = FactoryDiscount.LoadFromSerializationString(text2);
				if (tuple.Item2 != null)
				{
					_activeDiscounts.Add(tuple.Item2);
				}
				else if (tuple.Item1 != null)
				{
					_firedDiscountItemsIds.AddUnique(tuple.Item1.Id);
				}
			}
		}
	}
}
