/*
 * Holds a workshop discount pair, Count and Discount, each in its own IntEx helper behind a
 * property with a private setter; an instance can be copied, read from a dictionary, or built from
 * two values.
 */
using Assets.Plugins.Common;
using System.Collections.Generic;

namespace ServerData
{
	public class WorkShopDiscount
	{
		private readonly IntEx Count_countable_helper__ = IntEx.Create();

		private readonly IntEx Discount_countable_helper__ = IntEx.Create();

		internal readonly Storage Storage;

		internal int Count
		{
			get
			{
				return Count_countable_helper__.Val;
			}
			private set
			{
				Count_countable_helper__.Val = value;
			}
		}

		internal int Discount
		{
			get
			{
				return Discount_countable_helper__.Val;
			}
			private set
			{
				Discount_countable_helper__.Val = value;
			}
		}

		/// <summary>
		/// Copies Val into this instance's own helpers, so the copies share no IntEx.
		/// </summary>
		internal WorkShopDiscount(WorkShopDiscount other)
		{
			Storage = other.Storage;
			Count_countable_helper__.Val = other.Count_countable_helper__.Val;
			Discount_countable_helper__.Val = other.Discount_countable_helper__.Val;
		}

		/// <summary>
		/// Each key passes 0 as its fallback, so an empty hash yields Count 0 and Discount 0.
		/// </summary>
		internal WorkShopDiscount(Storage storage, Dictionary<string, object> hash)
		{
			Storage = storage;
			JsonUtils.GetValues getValues = new JsonUtils.GetValues(null, hash);
			Count_countable_helper__.Val = JsonUtils.JsonGetInt("count", hash, 0);
			Discount_countable_helper__.Val = JsonUtils.JsonGetInt("discount", hash, 0);
		}

		internal WorkShopDiscount(Storage storage, int Count_, int Discount_)
		{
			Storage = storage;
			Count = Count_;
			Discount = Discount_;
		}

		public override string ToString()
		{
			return string.Format("Count={0}, Discount={1}", Utils.ToString(Count), Utils.ToString(Discount));
		}
	}
}
