/*
 * Pairs a count with a value named RespProb, each kept in its own IntEx helper. Instances are read
 * from a dictionary's count and respProb keys with 0 as the default, given directly, or copied
 * from another entry. The class refers to no other storage record, so there is nothing to resolve
 * or validate.
 */
using System.Collections.Generic;
using Assets.Plugins.Common;
using Assets;

namespace ServerData {
	public class CaptureEntry {
		readonly IntEx Count_countable_helper__ = IntEx.Create();
		readonly IntEx RespProb_countable_helper__ = IntEx.Create();
		internal readonly Storage Storage;

		internal CaptureEntry(CaptureEntry other) {
			Storage = other.Storage;
			// Copying Val keeps the two entries independent, so a change to one helper does not
			// touch the other.
			Count_countable_helper__.Val = other.Count_countable_helper__.Val;
			RespProb_countable_helper__.Val = other.RespProb_countable_helper__.Val;
		}

		internal CaptureEntry(Storage storage, Dictionary<string, object> hash) {
			Storage = storage;
			var values = new JsonUtils.GetValues(null, hash);
			Count_countable_helper__.Val = JsonUtils.JsonGetInt("count", hash, 0);
			RespProb_countable_helper__.Val = JsonUtils.JsonGetInt("respProb", hash, 0);
		}

		internal CaptureEntry(Storage storage, int Count_, int RespProb_) {
			Storage = storage;
			Count = Count_;
			RespProb = RespProb_;
		}

		internal int Count { get { return Count_countable_helper__.Val; } private set { Count_countable_helper__.Val = value; } }

		internal int RespProb { get { return RespProb_countable_helper__.Val; } private set { RespProb_countable_helper__.Val = value; } }

		public override string ToString() {
			return string.Format("Count={0}, RespProb={1}", Utils.ToString(Count), Utils.ToString(RespProb));
		}
	}
}
