/*
 * Holds a building id paired with a count, built from a JSON-style dictionary, from explicit
 * values, or as a copy of another instance. The id is kept raw and turned into a Building through
 * the owning Storage each time Building is read. IsAllLinksValid reports whether that lookup would
 * succeed.
 */
using System.Collections.Generic;
using Assets.Plugins.Common;
using Assets;

namespace ServerData {
	public class BuildingCount {
		readonly int _Building;
		readonly IntEx Count_countable_helper__ = IntEx.Create();
		internal readonly Storage Storage;

		internal BuildingCount(BuildingCount other) {
			Storage = other.Storage;
			_Building = other._Building;
			// Copies the value into this instance's own IntEx rather than sharing the other
			// instance's helper object.
			Count_countable_helper__.Val = other.Count_countable_helper__.Val;
		}

		internal BuildingCount(Storage storage, Dictionary<string, object> hash) {
			Storage = storage;
			var values = new JsonUtils.GetValues(null, hash);
			values.Get(out _Building, "building", 0);
			Count_countable_helper__.Val = JsonUtils.JsonGetInt("count", hash, 0);
		}

		internal BuildingCount(Storage storage, int Building_, int Count_) {
			Storage = storage;
			_Building = Building_;
			Count = Count_;
		}

		/// <summary>
		/// Looks the id up in Storage.Buildings on every access, with nothing cached.
		/// </summary>
		internal Building Building { get { return Utils.GetFrom<Building>(Storage.Buildings, _Building, "Building"); } }

		internal int Count { get { return Count_countable_helper__.Val; } private set { Count_countable_helper__.Val = value; } }

		public override string ToString() {
			return string.Format("Building={0}, Count={1}", Utils.ToString(_Building), Utils.ToString(Count));
		}

		internal bool IsAllLinksValid() {
			if (!Utils.IsGetFromValid<Building>(Storage.Buildings, _Building, "Building")) return false;
			return true;
		}
	}
}
