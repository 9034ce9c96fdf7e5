/*
 * Holds an item id with an item count and a price, read from a dictionary, given directly, or
 * copied from another instance. Each read of Item resolves the id into an Item from Storage.Items,
 * and IsAllLinksValid reports whether it resolves. The two numbers sit in IntEx helpers behind
 * private setters.
 */
using System.Collections.Generic;
using Assets.Plugins.Common;
using Assets;

namespace ServerData {
	public class DaysSuperRewardInfo {
		readonly int _Item;
		readonly IntEx ItemsCount_countable_helper__ = IntEx.Create();
		readonly IntEx Price_countable_helper__ = IntEx.Create();
		internal readonly Storage Storage;

		internal DaysSuperRewardInfo(DaysSuperRewardInfo other) {
			Storage = other.Storage;
			_Item = other._Item;
			ItemsCount_countable_helper__.Val = other.ItemsCount_countable_helper__.Val;
			Price_countable_helper__.Val = other.Price_countable_helper__.Val;
		}

		internal DaysSuperRewardInfo(Storage storage, Dictionary<string, object> hash) {
			Storage = storage;
			var values = new JsonUtils.GetValues(null, hash);
			// The keys item, itemsCount and price each get 0 as their default.
			values.Get(out _Item, "item", 0);
			ItemsCount_countable_helper__.Val = JsonUtils.JsonGetInt("itemsCount", hash, 0);
			Price_countable_helper__.Val = JsonUtils.JsonGetInt("price", hash, 0);
		}

		internal DaysSuperRewardInfo(Storage storage, int Item_, int ItemsCount_, int Price_) {
			Storage = storage;
			_Item = Item_;
			ItemsCount = ItemsCount_;
			Price = Price_;
		}

		internal Item Item { get { return Utils.GetFrom<Item>(Storage.Items, _Item, "Item"); } }

		internal int ItemsCount { get { return ItemsCount_countable_helper__.Val; } private set { ItemsCount_countable_helper__.Val = value; } }

		internal int Price { get { return Price_countable_helper__.Val; } private set { Price_countable_helper__.Val = value; } }

		public override string ToString() {
			return string.Format("Item={0}, ItemsCount={1}, Price={2}", Utils.ToString(_Item), Utils.ToString(ItemsCount), Utils.ToString(Price));
		}

		/// <summary>
		/// Only the item link is checked; ItemsCount and Price are not examined.
		/// </summary>
		internal bool IsAllLinksValid() {
			if (!Utils.IsGetFromValid<Item>(Storage.Items, _Item, "Item")) return false;
			return true;
		}
	}
}
