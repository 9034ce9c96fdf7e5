/*
 * Holds a currency's code, its in-game text and a BeforeAfter flag as a ServerDataEntry whose id
 * goes to the base constructor. Instances are built from a dictionary, from values, or as a copy
 * that reuses the other entry's Id.
 */
using System.Collections.Generic;
using Assets.Plugins.Common;
using Assets;

namespace ServerData {
	public class CurrencyInfo : ServerDataEntry {
		internal readonly bool BeforeAfter;
		internal readonly string Code;
		internal readonly string IngameText;
		internal readonly Storage Storage;

		internal CurrencyInfo(CurrencyInfo other) : base(other.Id) {
			Storage = other.Storage;
			Code = other.Code;
			IngameText = other.IngameText;
			BeforeAfter = other.BeforeAfter;
		}

		/// <summary>
		/// This constructor takes id before storage, while the value constructor below takes
		/// storage first.
		/// </summary>
		internal CurrencyInfo(int id, Storage storage, Dictionary<string, object> hash) : base(id) {
			Storage = storage;
			var values = new JsonUtils.GetValues(null, hash);
			values.Get(out Code, "code", string.Empty);
			values.Get(out IngameText, "ingameText", string.Empty);
			values.Get(out BeforeAfter, "beforeAfter", false);
		}

		internal CurrencyInfo(Storage storage, int id, string Code_, string IngameText_, bool BeforeAfter_) : base(id) {
			Storage = storage;
			Code = Code_;
			IngameText = IngameText_;
			BeforeAfter = BeforeAfter_;
		}

		public override string ToString() {
			return string.Format("Code={0}, IngameText={1}, BeforeAfter={2}", Utils.ToString(Code), Utils.ToString(IngameText), Utils.ToString(BeforeAfter));
		}
	}
}
