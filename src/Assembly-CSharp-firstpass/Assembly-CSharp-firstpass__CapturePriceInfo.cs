/*
 * Describes an item together with a minimum count, a maximum count and a Prob value, read from a
 * dictionary, given directly, or copied. The item is stored as an id and resolved through
 * Storage.Items whenever Item is read, and IsAllLinksValid tells whether that id resolves. The
 * three numbers live in IntEx helpers behind private setters, so only this class can change them.
 */
using System.Collections.Generic;
using Assets.Plugins.Common;
using Assets;

namespace ServerData {
	public class CapturePriceInfo {
		readonly int _Item;
		readonly IntEx MaxCount_countable_helper__ = IntEx.Create();
		readonly IntEx MinCount_countable_helper__ = IntEx.Create();
		readonly IntEx Prob_countable_helper__ = IntEx.Create();
		internal readonly Storage Storage;

		internal CapturePriceInfo(CapturePriceInfo other) {
			Storage = other.Storage;
			_Item = other._Item;
			MinCount_countable_helper__.Val = other.MinCount_countable_helper__.Val;
			MaxCount_countable_helper__.Val = other.MaxCount_countable_helper__.Val;
			Prob_countable_helper__.Val = other.Prob_countable_helper__.Val;
		}

		internal CapturePriceInfo(Storage storage, Dictionary<string, object> hash) {
			Storage = storage;
			var values = new JsonUtils.GetValues(null, hash);
			values.Get(out _Item, "item", 0);
			// Each bound is read on its own with 0 as the default. A dictionary holding only
			// maxCount 5 therefore gives MinCount 0 and MaxCount 5, and the pair is stored exactly
			// as read.
			MinCount_countable_helper__.Val = JsonUtils.JsonGetInt("minCount", hash, 0);
			MaxCount_countable_helper__.Val = JsonUtils.JsonGetInt("maxCount", hash, 0);
			Prob_countable_helper__.Val = JsonUtils.JsonGetInt("prob", hash, 0);
		}

		internal CapturePriceInfo(Storage storage, int Item_, int MinCount_, int MaxCount_, int Prob_) {
			Storage = storage;
			_Item = Item_;
			MinCount = MinCount_;
			MaxCount = MaxCount_;
			Prob = Prob_;
		}

		internal Item Item { get { return Utils.GetFrom<Item>(Storage.Items, _Item, "Item"); } }

		internal int MaxCount { get { return MaxCount_countable_helper__.Val; } private set { MaxCount_countable_helper__.Val = value; } }

		internal int MinCount { get { return MinCount_countable_helper__.Val; } private set { MinCount_countable_helper__.Val = value; } }

		internal int Prob { get { return Prob_countable_helper__.Val; } private set { Prob_countable_helper__.Val = value; } }

		public override string ToString() {
			// Uses the raw item id rather than Item, so formatting never consults Storage.
			return string.Format("Item={0}, MinCount={1}, MaxCount={2}, Prob={3}", Utils.ToString(_Item), Utils.ToString(MinCount), Utils.ToString(MaxCount), Utils.ToString(Prob));
		}

		internal bool IsAllLinksValid() {
			if (!Utils.IsGetFromValid<Item>(Storage.Items, _Item, "Item")) return false;
			return true;
		}
	}
}
