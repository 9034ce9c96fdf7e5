/*
 * Holds a daily quest's reward list and a terrors count, read from a dictionary, given directly,
 * or copied. Each reward becomes an ItemCount built with the same Storage as the quest.
 */
using System.Collections.Generic;
using Assets.Plugins.Common;
using Assets;

namespace ServerData {
	public class DailyQuest {
		ItemCount[] _Rewards;
		readonly IntEx TerrorsCount_countable_helper__ = IntEx.Create();
		internal readonly Storage Storage;

		internal DailyQuest(DailyQuest other) {
			Storage = other.Storage;
			// The copy shares the other quest's reward array reference, so both instances see the
			// same ItemCount objects.
			_Rewards = other._Rewards;
			TerrorsCount_countable_helper__.Val = other.TerrorsCount_countable_helper__.Val;
		}

		internal DailyQuest(Storage storage, Dictionary<string, object> hash) {
			Storage = storage;
			var values = new JsonUtils.GetValues(null, hash);
			// GetArray reads the rewards entry with StorageBase.IsValidVersionFilter as its
			// filter, and the lambda builds one ItemCount from each element's dictionary.
			_Rewards = values.GetArray<ItemCount, Dictionary<string,object>>("rewards", StorageBase.IsValidVersionFilter, objHash => {
				return new ItemCount(storage, objHash);
			});
			TerrorsCount_countable_helper__.Val = JsonUtils.JsonGetInt("terrorsCount", hash, 0);
		}

		internal DailyQuest(Storage storage, ItemCount[] Rewards_, int TerrorsCount_) {
			Storage = storage;
			_Rewards = Rewards_;
			TerrorsCount = TerrorsCount_;
		}

		internal ItemCount[] Rewards { get { return _Rewards; } }

		internal int TerrorsCount { get { return TerrorsCount_countable_helper__.Val; } private set { TerrorsCount_countable_helper__.Val = value; } }

		public override string ToString() {
			return string.Format("Rewards={0}, TerrorsCount={1}", Utils.ToString<ItemCount>(_Rewards), Utils.ToString(TerrorsCount));
		}
	}
}
