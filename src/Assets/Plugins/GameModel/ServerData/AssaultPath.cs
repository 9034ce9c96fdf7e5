/*
 * Holds one spawn path setting, made of a spawn mask string and a maximum unit count. The values
 * are read from the spawnMask and maxUnits keys of a JSON dictionary, given as arguments, or
 * copied from another path. It holds no id links, so unlike the other entries it has no
 * IsAllLinksValid check.
 */
using System.Collections.Generic;

namespace ServerData {
	public class AssaultPath {
		internal readonly string SpawnMask;
		internal readonly Storage Storage;
		private readonly Assets.Plugins.Common.IntEx MaxUnits_countable_helper__ = Assets.Plugins.Common.IntEx.Create();
		internal AssaultPath(AssaultPath other) {
			this.Storage = other.Storage;
			this.SpawnMask = other.SpawnMask;
			this.MaxUnits_countable_helper__.Val = other.MaxUnits_countable_helper__.Val;
		}
		
		internal AssaultPath(Storage storage, Dictionary<string,object> hash) {
			this.Storage = storage;
			var hashget = new JsonUtils.GetValues(null, hash);
			hashget.Get(out this.SpawnMask, "spawnMask", string.Empty);
			// maxUnits is read with a default of 0, and spawnMask with a default of empty string.
			this.MaxUnits_countable_helper__.Val = JsonUtils.JsonGetInt("maxUnits", hash, 0);
		}
		
		internal AssaultPath(Storage storage, string SpawnMask_, int MaxUnits_) {
			this.Storage = storage;
			this.SpawnMask = SpawnMask_;
			this.MaxUnits = MaxUnits_;
		}
		
		internal int MaxUnits {
			get { return MaxUnits_countable_helper__.Val; }
			private set { MaxUnits_countable_helper__.Val = value; }
		}
		
		public override string ToString() {
			return string.Format("SpawnMask={0}, MaxUnits={1}", Utils.ToString(SpawnMask), Utils.ToString(MaxUnits));
		}
	}
}
