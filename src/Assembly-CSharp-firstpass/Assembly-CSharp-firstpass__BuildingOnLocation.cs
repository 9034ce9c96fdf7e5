/*
 * Describes a building placed at a location: a building id, a zone, two mask strings, an initial
 * angle, a maximum level and a built flag. Instances come from a JSON-style dictionary, from
 * explicit values, or from copying another instance. Every field is readonly, so none changes
 * after construction. Building resolves the id through Storage.Buildings on each read, and
 * IsAllLinksValid checks that the id resolves.
 */
using System.Collections.Generic;
using Assets.Plugins.Common;
using Assets;

namespace ServerData {
	public class BuildingOnLocation {
		internal readonly string AssaultMask;
		internal readonly string BorderMask;
		internal readonly bool Builded;
		readonly int _Building;
		/// <summary>
		/// InitAngle and MaxLevel each live in a per-instance IntEx object that is read and written
		/// through Val, and the properties below wrap them.
		/// </summary>
		readonly IntEx InitAngle_countable_helper__ = IntEx.Create();
		readonly IntEx MaxLevel_countable_helper__ = IntEx.Create();
		internal readonly Storage Storage;
		internal readonly string Zone;

		internal BuildingOnLocation(BuildingOnLocation other) {
			Storage = other.Storage;
			_Building = other._Building;
			Zone = other.Zone;
			AssaultMask = other.AssaultMask;
			BorderMask = other.BorderMask;
			InitAngle_countable_helper__.Val = other.InitAngle_countable_helper__.Val;
			MaxLevel_countable_helper__.Val = other.MaxLevel_countable_helper__.Val;
			Builded = other.Builded;
		}

		/// <summary>
		/// The defaults passed are 0 for numbers, an empty string for text and false for builded.
		/// The two integers are read with JsonUtils.JsonGetInt and stored straight into their
		/// helpers.
		/// </summary>
		internal BuildingOnLocation(Storage storage, Dictionary<string, object> hash) {
			Storage = storage;
			var values = new JsonUtils.GetValues(null, hash);
			values.Get(out _Building, "building", 0);
			values.Get(out Zone, "zone", string.Empty);
			values.Get(out AssaultMask, "assaultMask", string.Empty);
			values.Get(out BorderMask, "borderMask", string.Empty);
			InitAngle_countable_helper__.Val = JsonUtils.JsonGetInt("initAngle", hash, 0);
			MaxLevel_countable_helper__.Val = JsonUtils.JsonGetInt("maxLevel", hash, 0);
			values.Get(out Builded, "builded", false);
		}

		internal BuildingOnLocation(Storage storage, int Building_, string Zone_, string AssaultMask_, string BorderMask_, int InitAngle_, int MaxLevel_, bool Builded_) {
			Storage = storage;
			_Building = Building_;
			Zone = Zone_;
			AssaultMask = AssaultMask_;
			BorderMask = BorderMask_;
			// Field initializers run before this body, so the IntEx helpers already exist when the
			// private setters store into them.
			InitAngle = InitAngle_;
			MaxLevel = MaxLevel_;
			Builded = Builded_;
		}

		internal Building Building { get { return Utils.GetFrom<Building>(Storage.Buildings, _Building, "Building"); } }

		internal int InitAngle { get { return InitAngle_countable_helper__.Val; } private set { InitAngle_countable_helper__.Val = value; } }

		internal int MaxLevel { get { return MaxLevel_countable_helper__.Val; } private set { MaxLevel_countable_helper__.Val = value; } }

		public override string ToString() {
			// Prints the raw building id, so formatting never looks anything up in Storage.
			return string.Format("Building={0}, Zone={1}, AssaultMask={2}, BorderMask={3}, InitAngle={4}, MaxLevel={5}, Builded={6}", Utils.ToString(_Building), Utils.ToString(Zone), Utils.ToString(AssaultMask), Utils.ToString(BorderMask), Utils.ToString(InitAngle), Utils.ToString(MaxLevel), Utils.ToString(Builded));
		}

		internal bool IsAllLinksValid() {
			if (!Utils.IsGetFromValid<Building>(Storage.Buildings, _Building, "Building")) return false;
			return true;
		}
	}
}
