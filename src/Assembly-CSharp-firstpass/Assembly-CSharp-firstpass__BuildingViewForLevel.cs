/*
 * Maps a level number to an icon string and a model string. The level is held in an IntEx and the
 * two strings are readonly. Instances are built from a dictionary with the keys level, icon and
 * model, from explicit values, or as a copy of another instance.
 */
using System.Collections.Generic;
using Assets.Plugins.Common;
using Assets;

namespace ServerData {
	public class BuildingViewForLevel {
		internal readonly string Icon;
		internal readonly string Model;
		readonly IntEx Level_countable_helper__ = IntEx.Create();
		/// <summary>
		/// Nothing in this class reads it, because the class links to no other Storage record, so
		/// it only travels through copies.
		/// </summary>
		internal readonly Storage Storage;

		internal BuildingViewForLevel(BuildingViewForLevel other) {
			Storage = other.Storage;
			Level_countable_helper__.Val = other.Level_countable_helper__.Val;
			Icon = other.Icon;
			Model = other.Model;
		}

		internal BuildingViewForLevel(Storage storage, Dictionary<string, object> hash) {
			Storage = storage;
			var values = new JsonUtils.GetValues(null, hash);
			// The defaults passed are 0 for the level and empty strings for the icon and the
			// model.
			Level_countable_helper__.Val = JsonUtils.JsonGetInt("level", hash, 0);
			values.Get(out Icon, "icon", string.Empty);
			values.Get(out Model, "model", string.Empty);
		}

		internal BuildingViewForLevel(Storage storage, int Level_, string Icon_, string Model_) {
			Storage = storage;
			Level = Level_;
			Icon = Icon_;
			Model = Model_;
		}

		internal int Level { get { return Level_countable_helper__.Val; } private set { Level_countable_helper__.Val = value; } }

		public override string ToString() {
			return string.Format("Level={0}, Icon={1}, Model={2}", Utils.ToString(Level), Utils.ToString(Icon), Utils.ToString(Model));
		}
	}
}
