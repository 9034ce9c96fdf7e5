/*
 * Holds one goal entry from server data: display text, a dialog link kept as an integer id, a sort
 * order, and a condition object chosen from twenty nested condition classes by the condition's
 * "choice" string. The hash constructor reads the plain fields, then hands the nested "condition"
 * dictionary to CreateCondition, which builds the matching nested class with the same Storage.
 * Links are stored as int ids and resolved against a Storage collection only when their property
 * is read. Storage must be filled before Dialog or any condition link is read, and IsAllLinksValid
 * can check those ids first.
 */
namespace ServerData
{
    using System;
    using System.Collections.Generic;
    using Assets.Plugins.Common;

    /// <summary>
    /// A server data entry keyed by the id given to the ServerDataEntry base; every field is
    /// readonly, and Order can be changed only inside this class through its private setter.
    /// </summary>
    public class Goal : ServerDataEntry
    {
        /// <summary>
        /// Either null or an instance of one of the nested condition classes. It is typed as object
        /// because those classes declare no common base class, so callers tell the kinds apart by
        /// runtime type.
        /// </summary>
        internal readonly object Condition;
        internal readonly Storage Storage;
        internal readonly string Text;
        /// <summary>
        /// Raw dialog id. The Dialog property looks it up on every read instead of keeping the
        /// resolved object.
        /// </summary>
        private readonly int _Dialog;
        /// <summary>
        /// Each goal gets its own IntEx from this initializer. The copy constructor copies the Val
        /// into it, so two goals never share one holder.
        /// </summary>
        private readonly IntEx Order_countable_helper__ = IntEx.Create();

        /// <summary>
        /// Storage and Condition are copied as references, so the copy shares the same condition
        /// object with other. Order is copied by value into this instance's own IntEx.
        /// </summary>
        internal Goal(Goal other)
        : base(other.Id)
        {
            Storage = other.Storage;
            Text = other.Text;
            _Dialog = other._Dialog;
            Condition = other.Condition;
            Order_countable_helper__.Val = other.Order_countable_helper__.Val;
        }

        /// <summary>
        /// Builds a goal from a parsed JSON object: a missing "text" gives an empty string, and a
        /// missing "dialog" or "order" gives 0.
        /// </summary>
        internal Goal(int id, Storage storage, Dictionary<string, object> hash)
        : base(id)
        {
            Storage = storage;
            // Storage is assigned before anything else because CreateCondition below passes the
            // Storage field into every condition it builds.
            JsonUtils.GetValues getValues = new JsonUtils.GetValues(null, hash);
            getValues.Get(out Text, "text", System.String.Empty);
            getValues.Get(out _Dialog, "dialog", default(int));
            Dictionary<string, object> data;
            // The condition arrives as its own nested dictionary, whose "choice" key and other
            // keys CreateCondition reads.
            getValues.Get(out data, "condition");
            Condition = CreateCondition(data);
            // Order is read with JsonUtils.JsonGetInt rather than getValues.Get because its value
            // goes into the IntEx holder, and a property like Val cannot be passed as an out
            // argument.
            Order_countable_helper__.Val = JsonUtils.JsonGetInt("order", hash, default(int));
        }

        /// <summary>
        /// Takes ready values directly. Condition_ is stored as given without going through
        /// CreateCondition, so any object, or null, can be supplied.
        /// </summary>
        internal Goal(Storage storage, int id, string Text_, int Dialog_, object Condition_, int Order_)
        : base(id)
        {
            Storage = storage;
            Text = Text_;
            _Dialog = Dialog_;
            Condition = Condition_;
            // Goes through the private setter, which writes the same IntEx value the other
            // constructors set directly.
            Order = Order_;
        }

        /// <summary>
        /// Fixed to true for every goal, overriding the ServerDataEntry member.
        /// </summary>
        public override bool IsHasMinMaxVersions
        {
            get
            {
                return true;
            }
        }

        internal Dialog Dialog
        {
            get
            {
                // Passes this goal, the Dialogs collection, the raw id and the label "Dialog" to
                // Utils.GetFrom. The nested conditions pass no owner object in their lookups.
                return Utils.GetFrom<Dialog>(this, Storage.Dialogs, _Dialog, "Dialog");
            }
        }

        internal int Order
        {
            get { return Order_countable_helper__.Val; }
            private set { Order_countable_helper__.Val = value; }
        }

        public override string ToString()
        {
            // The dialog is printed as its raw id, so formatting a goal never resolves the link.
            return String.Format("Text={0}, Dialog={1}, Condition={2}, Order={3}", Utils.ToString(Text), Utils.ToString(_Dialog), Utils.ToString(Condition), Utils.ToString(Order));
        }

        /// <summary>
        /// Stops at the first failed check. The dialog id is checked against Storage.Dialogs, then
        /// the condition object is passed to GeneratorUtils.IsAllLinksValid, and true is returned
        /// only when both pass.
        /// </summary>
        internal bool IsAllLinksValid()
        {
            if (!Utils.IsGetFromValid<Dialog>(Storage.Dialogs, _Dialog, "Dialog"))
                return false;
            if (!GeneratorUtils.IsAllLinksValid(Condition))
                return false;
            return true;
        }

        /// <summary>
        /// Maps the "choice" string to a nested condition class by exact, case-sensitive match and
        /// passes the same dictionary on, so each class reads its own keys. For example,
        /// {"choice":"userLevel","level":5} yields a UserLevel with Level 5. A dictionary without
        /// "choice" gives null with no log entry.
        /// </summary>
        private object CreateCondition(Dictionary<string, object> data)
        {
            if (!data.ContainsKey("choice"))
                return null;
            switch (JsonUtils.JsonGet<string>("choice", data))
            {
                case "locationOpenedFirstTime":
                {
                    return new Goal.LocationOpenedFirstTime(Storage, data);
                }
                case "liveEnemiesOnLocationCount":
                {
                    return new Goal.LiveEnemiesOnLocationCount(Storage, data);
                }
                case "startFight":
                {
                    return new Goal.StartFight(Storage, data);
                }
                case "bossCome":
                {
                    return new Goal.BossCome(Storage, data);
                }
                case "firstEnterInBuilding":
                {
                    return new Goal.FirstEnterInBuilding(Storage, data);
                }
                case "unlockedLocationsOnMap":
                {
                    return new Goal.UnlockedLocationsOnMap(Storage, data);
                }
                case "userLevel":
                {
                    return new Goal.UserLevel(Storage, data);
                }
                case "firstEnterOnMap":
                {
                    return new Goal.FirstEnterOnMap(Storage, data);
                }
                case "anomalyCount":
                {
                    return new Goal.AnomalyCount(Storage, data);
                }
                case "buildingComplete":
                {
                    return new Goal.BuildingComplete(Storage, data);
                }
                case "openZoneOnLocation":
                {
                    return new Goal.OpenZoneOnLocation(Storage, data);
                }
                case "allyRankUp":
                {
                    return new Goal.AllyRankUp(Storage, data);
                }
                case "itemCraftDone":
                {
                    return new Goal.ItemCraftDone(Storage, data);
                }
                case "firstArmorPuton":
                {
                    return new Goal.FirstArmorPuton(Storage, data);
                }
                case "firstSniperPistolPuton":
                {
                    return new Goal.FirstSniperPistolPuton(Storage, data);
                }
                case "firstHeavyWeaponPuton":
                {
                    return new Goal.FirstHeavyWeaponPuton(Storage, data);
                }
                case "locationTerraforming":
                {
                    return new Goal.LocationTerraforming(Storage, data);
                }
                case "techLearned":
                {
                    return new Goal.TechLearned(Storage, data);
                }
                case "dropTake":
                {
                    return new Goal.DropTake(Storage, data);
                }
                case "techAvaliable":
                {
                    return new Goal.TechAvaliable(Storage, data);
                }
                default:
                {
                    // The choice is read again only for the log message. An unmatched choice then
                    // yields null, which the constructor stores as the Condition instead of
                    // throwing.
                    Utils.Log(new object[] { "CreateCondition failed " + JsonUtils.JsonGet<string>("choice", data) });
                    return null;
                }
            }
        }

        /// <summary>
        /// Condition with no data of its own: the dictionary constructor ignores data. With no
        /// links, it does not implement IIsAllLinksValid.
        /// </summary>
        internal class AllyRankUp
        {
            internal readonly Storage Storage;
            internal AllyRankUp(Storage storage, Dictionary<string, object> data)
            {
                Storage = storage;
            }

            internal AllyRankUp(Storage storage)
            {
                Storage = storage;
            }
        }

        /// <summary>
        /// Condition carrying only an integer Count, kept in an IntEx. It has no links, so it has
        /// no IIsAllLinksValid check.
        /// </summary>
        internal class AnomalyCount
        {
            internal readonly Storage Storage;
            private readonly IntEx Count_countable_helper__ = IntEx.Create();

            internal AnomalyCount(Storage storage, Dictionary<string, object> data)
            {
                Storage = storage;
                // A missing "count" gives 0.
                Count_countable_helper__.Val = JsonUtils.JsonGetInt("count", data, default(int));
            }

            internal AnomalyCount(Storage storage, int count)
            {
                Storage = storage;
                Count_countable_helper__.Val = count;
            }

            internal int Count
            {
                get { return Count_countable_helper__.Val; }
                private set { Count_countable_helper__.Val = value; }
            }
        }

        /// <summary>
        /// Condition that links to a units group by id. The JSON constructor reads "unitsGroup",
        /// giving 0 when it is absent, and the object constructor stores the group's Id.
        /// </summary>
        internal class BossCome : IIsAllLinksValid
        {
            internal readonly Storage Storage;
            private readonly int _UnitsGroup;

            internal BossCome(Storage storage, Dictionary<string, object> data)
            {
                Storage = storage;
                _UnitsGroup = JsonUtils.JsonGetInt("unitsGroup", data, default(int));
            }

            internal BossCome(Storage storage, UnitsGroup unitsGroup)
            {
                Storage = storage;
                // A null group is stored as 0, the same value a JSON object without "unitsGroup"
                // produces.
                _UnitsGroup = unitsGroup == null ? default(int) : unitsGroup.Id;
            }

            /// <summary>
            /// Explicit interface implementation: it can be called only through an IIsAllLinksValid
            /// reference, not on a BossCome variable directly.
            /// </summary>
            bool IIsAllLinksValid.IsAllLinksValid()
            {
                if (!Utils.IsGetFromValid<UnitsGroup>(Storage.UnitsGroups, _UnitsGroup, "Goal"))
                    return false;
                return true;
            }

            internal UnitsGroup UnitsGroup
            {
                get
                {
                    // Resolved from Storage.UnitsGroups on every read, with "Goal" as the label.
                    return Utils.GetFrom<UnitsGroup>(Storage.UnitsGroups, _UnitsGroup, "Goal");
                }
            }
        }

        /// <summary>
        /// Holds a building id from "building", laid out exactly like FirstEnterInBuilding. Only
        /// the runtime class tells the two conditions apart.
        /// </summary>
        internal class BuildingComplete : IIsAllLinksValid
        {
            internal readonly Storage Storage;
            private readonly int _Building;

            internal BuildingComplete(Storage storage, Dictionary<string, object> data)
            {
                Storage = storage;
                _Building = JsonUtils.JsonGetInt("building", data, default(int));
            }

            internal BuildingComplete(Storage storage, Building building)
            {
                Storage = storage;
                _Building = building == null ? default(int) : building.Id;
            }

            bool IIsAllLinksValid.IsAllLinksValid()
            {
                if (!Utils.IsGetFromValid<Building>(Storage.Buildings, _Building, "Goal"))
                    return false;
                return true;
            }

            internal Building Building
            {
                get
                {
                    return Utils.GetFrom<Building>(Storage.Buildings, _Building, "Goal");
                }
            }
        }

        /// <summary>
        /// Holds an item id from "item" and checks it against Storage.Items. FirstHeavyWeaponPuton
        /// stores and checks an item the same way.
        /// </summary>
        internal class DropTake : IIsAllLinksValid
        {
            internal readonly Storage Storage;
            private readonly int _Item;

            internal DropTake(Storage storage, Dictionary<string, object> data)
            {
                Storage = storage;
                _Item = JsonUtils.JsonGetInt("item", data, default(int));
            }

            internal DropTake(Storage storage, Item item)
            {
                Storage = storage;
                _Item = item == null ? default(int) : item.Id;
            }

            bool IIsAllLinksValid.IsAllLinksValid()
            {
                if (!Utils.IsGetFromValid<Item>(Storage.Items, _Item, "Goal"))
                    return false;
                return true;
            }

            internal Item Item
            {
                get
                {
                    return Utils.GetFrom<Item>(Storage.Items, _Item, "Goal");
                }
            }
        }

        /// <summary>
        /// Condition with no data: the Storage field is its only state, and the dictionary is not
        /// read.
        /// </summary>
        internal class FirstArmorPuton
        {
            internal readonly Storage Storage;
            internal FirstArmorPuton(Storage storage, Dictionary<string, object> data)
            {
                Storage = storage;
            }

            internal FirstArmorPuton(Storage storage)
            {
                Storage = storage;
            }
        }

        /// <summary>
        /// Building id from "building". A null building given to the object constructor is stored
        /// as 0.
        /// </summary>
        internal class FirstEnterInBuilding : IIsAllLinksValid
        {
            internal readonly Storage Storage;
            private readonly int _Building;

            internal FirstEnterInBuilding(Storage storage, Dictionary<string, object> data)
            {
                Storage = storage;
                _Building = JsonUtils.JsonGetInt("building", data, default(int));
            }

            internal FirstEnterInBuilding(Storage storage, Building building)
            {
                Storage = storage;
                _Building = building == null ? default(int) : building.Id;
            }

            bool IIsAllLinksValid.IsAllLinksValid()
            {
                if (!Utils.IsGetFromValid<Building>(Storage.Buildings, _Building, "Goal"))
                    return false;
                return true;
            }

            internal Building Building
            {
                get
                {
                    return Utils.GetFrom<Building>(Storage.Buildings, _Building, "Goal");
                }
            }
        }

        /// <summary>
        /// Reads its location id from "targetLocation", as LocationTerraforming does.
        /// LiveEnemiesOnLocationCount, LocationOpenedFirstTime and OpenZoneOnLocation read
        /// "location" instead.
        /// </summary>
        internal class FirstEnterOnMap : IIsAllLinksValid
        {
            internal readonly Storage Storage;
            private readonly int _TargetLocation;

            internal FirstEnterOnMap(Storage storage, Dictionary<string, object> data)
            {
                Storage = storage;
                _TargetLocation = JsonUtils.JsonGetInt("targetLocation", data, default(int));
            }

            internal FirstEnterOnMap(Storage storage, Location targetLocation)
            {
                Storage = storage;
                _TargetLocation = targetLocation == null ? default(int) : targetLocation.Id;
            }

            bool IIsAllLinksValid.IsAllLinksValid()
            {
                if (!Utils.IsGetFromValid<Location>(Storage.Locations, _TargetLocation, "Goal"))
                    return false;
                return true;
            }

            internal Location TargetLocation
            {
                get
                {
                    return Utils.GetFrom<Location>(Storage.Locations, _TargetLocation, "Goal");
                }
            }
        }

        /// <summary>
        /// Unlike FirstArmorPuton and FirstSniperPistolPuton, which carry no data, this condition
        /// holds an item id and validates it against Storage.Items.
        /// </summary>
        internal class FirstHeavyWeaponPuton : IIsAllLinksValid
        {
            internal readonly Storage Storage;
            private readonly int _Item;

            internal FirstHeavyWeaponPuton(Storage storage, Dictionary<string, object> data)
            {
                Storage = storage;
                _Item = JsonUtils.JsonGetInt("item", data, default(int));
            }

            internal FirstHeavyWeaponPuton(Storage storage, Item item)
            {
                Storage = storage;
                _Item = item == null ? default(int) : item.Id;
            }

            bool IIsAllLinksValid.IsAllLinksValid()
            {
                if (!Utils.IsGetFromValid<Item>(Storage.Items, _Item, "Goal"))
                    return false;
                return true;
            }

            internal Item Item
            {
                get
                {
                    return Utils.GetFrom<Item>(Storage.Items, _Item, "Goal");
                }
            }
        }

        /// <summary>
        /// Condition with no data. The data argument is unused but keeps the same constructor shape
        /// that CreateCondition calls for every case.
        /// </summary>
        internal class FirstSniperPistolPuton
        {
            internal readonly Storage Storage;
            internal FirstSniperPistolPuton(Storage storage, Dictionary<string, object> data)
            {
                Storage = storage;
            }

            internal FirstSniperPistolPuton(Storage storage)
            {
                Storage = storage;
            }
        }

        /// <summary>
        /// Condition with no data: no item is recorded, and the dictionary is not read.
        /// </summary>
        internal class ItemCraftDone
        {
            internal readonly Storage Storage;
            internal ItemCraftDone(Storage storage, Dictionary<string, object> data)
            {
                Storage = storage;
            }

            internal ItemCraftDone(Storage storage)
            {
                Storage = storage;
            }
        }

        /// <summary>
        /// Pairs a location id with an integer Count. For example, {"location":7,"count":3} stores
        /// location id 7 and Count 3.
        /// </summary>
        internal class LiveEnemiesOnLocationCount : IIsAllLinksValid
        {
            internal readonly Storage Storage;
            private readonly IntEx Count_countable_helper__ = IntEx.Create();
            private readonly int _Location;

            internal LiveEnemiesOnLocationCount(Storage storage, Dictionary<string, object> data)
            {
                Storage = storage;
                _Location = JsonUtils.JsonGetInt("location", data, default(int));
                Count_countable_helper__.Val = JsonUtils.JsonGetInt("count", data, default(int));
            }

            internal LiveEnemiesOnLocationCount(Storage storage, Location location, int count)
            {
                Storage = storage;
                _Location = location == null ? default(int) : location.Id;
                Count_countable_helper__.Val = count;
            }

            /// <summary>
            /// Only the location id is checked, because Count is a plain number and not a link.
            /// </summary>
            bool IIsAllLinksValid.IsAllLinksValid()
            {
                if (!Utils.IsGetFromValid<Location>(Storage.Locations, _Location, "Goal"))
                    return false;
                return true;
            }

            internal int Count
            {
                get { return Count_countable_helper__.Val; }
                private set { Count_countable_helper__.Val = value; }
            }
            internal Location Location
            {
                get
                {
                    return Utils.GetFrom<Location>(Storage.Locations, _Location, "Goal");
                }
            }
        }

        /// <summary>
        /// Holds a location id from "location", checked against Storage.Locations and resolved
        /// there on each read of Location.
        /// </summary>
        internal class LocationOpenedFirstTime : IIsAllLinksValid
        {
            internal readonly Storage Storage;
            private readonly int _Location;

            internal LocationOpenedFirstTime(Storage storage, Dictionary<string, object> data)
            {
                Storage = storage;
                _Location = JsonUtils.JsonGetInt("location", data, default(int));
            }

            internal LocationOpenedFirstTime(Storage storage, Location location)
            {
                Storage = storage;
                _Location = location == null ? default(int) : location.Id;
            }

            bool IIsAllLinksValid.IsAllLinksValid()
            {
                if (!Utils.IsGetFromValid<Location>(Storage.Locations, _Location, "Goal"))
                    return false;
                return true;
            }

            internal Location Location
            {
                get
                {
                    return Utils.GetFrom<Location>(Storage.Locations, _Location, "Goal");
                }
            }
        }

        /// <summary>
        /// Holds a location id from "targetLocation", checked and resolved through
        /// Storage.Locations.
        /// </summary>
        internal class LocationTerraforming : IIsAllLinksValid
        {
            internal readonly Storage Storage;
            private readonly int _TargetLocation;

            internal LocationTerraforming(Storage storage, Dictionary<string, object> data)
            {
                Storage = storage;
                _TargetLocation = JsonUtils.JsonGetInt("targetLocation", data, default(int));
            }

            internal LocationTerraforming(Storage storage, Location targetLocation)
            {
                Storage = storage;
                _TargetLocation = targetLocation == null ? default(int) : targetLocation.Id;
            }

            bool IIsAllLinksValid.IsAllLinksValid()
            {
                if (!Utils.IsGetFromValid<Location>(Storage.Locations, _TargetLocation, "Goal"))
                    return false;
                return true;
            }

            internal Location TargetLocation
            {
                get
                {
                    return Utils.GetFrom<Location>(Storage.Locations, _TargetLocation, "Goal");
                }
            }
        }

        /// <summary>
        /// Combines a location id with a zone name string. Only the location is validated, and the
        /// zone name is kept as text.
        /// </summary>
        internal class OpenZoneOnLocation : IIsAllLinksValid
        {
            internal readonly Storage Storage;
            internal readonly string ZoneName;
            private readonly int _Location;

            internal OpenZoneOnLocation(Storage storage, Dictionary<string, object> data)
            {
                Storage = storage;
                _Location = JsonUtils.JsonGetInt("location", data, default(int));
                // A missing "zoneName" gives an empty string. The object constructor instead
                // stores zoneName exactly as passed, including null.
                ZoneName = JsonUtils.JsonGet<string>("zoneName", data, System.String.Empty);
            }

            internal OpenZoneOnLocation(Storage storage, Location location, string zoneName)
            {
                Storage = storage;
                _Location = location == null ? default(int) : location.Id;
                ZoneName = zoneName;
            }

            bool IIsAllLinksValid.IsAllLinksValid()
            {
                if (!Utils.IsGetFromValid<Location>(Storage.Locations, _Location, "Goal"))
                    return false;
                return true;
            }

            internal Location Location
            {
                get
                {
                    return Utils.GetFrom<Location>(Storage.Locations, _Location, "Goal");
                }
            }
        }

        /// <summary>
        /// Same shape as BossCome: a units group id from "unitsGroup", checked against
        /// Storage.UnitsGroups.
        /// </summary>
        internal class StartFight : IIsAllLinksValid
        {
            internal readonly Storage Storage;
            private readonly int _UnitsGroup;

            internal StartFight(Storage storage, Dictionary<string, object> data)
            {
                Storage = storage;
                _UnitsGroup = JsonUtils.JsonGetInt("unitsGroup", data, default(int));
            }

            internal StartFight(Storage storage, UnitsGroup unitsGroup)
            {
                Storage = storage;
                _UnitsGroup = unitsGroup == null ? default(int) : unitsGroup.Id;
            }

            bool IIsAllLinksValid.IsAllLinksValid()
            {
                if (!Utils.IsGetFromValid<UnitsGroup>(Storage.UnitsGroups, _UnitsGroup, "Goal"))
                    return false;
                return true;
            }

            internal UnitsGroup UnitsGroup
            {
                get
                {
                    return Utils.GetFrom<UnitsGroup>(Storage.UnitsGroups, _UnitsGroup, "Goal");
                }
            }
        }

        /// <summary>
        /// Holds a technology id from "technology", resolved through Storage.Technologys.
        /// TechLearned has identical fields and checks.
        /// </summary>
        internal class TechAvaliable : IIsAllLinksValid
        {
            internal readonly Storage Storage;
            private readonly int _Technology;

            internal TechAvaliable(Storage storage, Dictionary<string, object> data)
            {
                Storage = storage;
                _Technology = JsonUtils.JsonGetInt("technology", data, default(int));
            }

            internal TechAvaliable(Storage storage, Technology technology)
            {
                Storage = storage;
                _Technology = technology == null ? default(int) : technology.Id;
            }

            bool IIsAllLinksValid.IsAllLinksValid()
            {
                if (!Utils.IsGetFromValid<Technology>(Storage.Technologys, _Technology, "Goal"))
                    return false;
                return true;
            }

            internal Technology Technology
            {
                get
                {
                    return Utils.GetFrom<Technology>(Storage.Technologys, _Technology, "Goal");
                }
            }
        }

        internal class TechLearned : IIsAllLinksValid
        {
            internal readonly Storage Storage;
            private readonly int _Technology;

            internal TechLearned(Storage storage, Dictionary<string, object> data)
            {
                Storage = storage;
                _Technology = JsonUtils.JsonGetInt("technology", data, default(int));
            }

            internal TechLearned(Storage storage, Technology technology)
            {
                Storage = storage;
                _Technology = technology == null ? default(int) : technology.Id;
            }

            bool IIsAllLinksValid.IsAllLinksValid()
            {
                if (!Utils.IsGetFromValid<Technology>(Storage.Technologys, _Technology, "Goal"))
                    return false;
                return true;
            }

            internal Technology Technology
            {
                get
                {
                    return Utils.GetFrom<Technology>(Storage.Technologys, _Technology, "Goal");
                }
            }
        }

        /// <summary>
        /// Holds a map id from "map" plus a Count from "count", each defaulting to 0.
        /// IsAllLinksValid checks only the map id, against Storage.Maps.
        /// </summary>
        internal class UnlockedLocationsOnMap : IIsAllLinksValid
        {
            internal readonly Storage Storage;
            private readonly IntEx Count_countable_helper__ = IntEx.Create();
            private readonly int _Map;

            internal UnlockedLocationsOnMap(Storage storage, Dictionary<string, object> data)
            {
                Storage = storage;
                _Map = JsonUtils.JsonGetInt("map", data, default(int));
                Count_countable_helper__.Val = JsonUtils.JsonGetInt("count", data, default(int));
            }

            internal UnlockedLocationsOnMap(Storage storage, Map map, int count)
            {
                Storage = storage;
                _Map = map == null ? default(int) : map.Id;
                Count_countable_helper__.Val = count;
            }

            bool IIsAllLinksValid.IsAllLinksValid()
            {
                if (!Utils.IsGetFromValid<Map>(Storage.Maps, _Map, "Goal"))
                    return false;
                return true;
            }

            internal int Count
            {
                get { return Count_countable_helper__.Val; }
                private set { Count_countable_helper__.Val = value; }
            }
            internal Map Map
            {
                get
                {
                    return Utils.GetFrom<Map>(Storage.Maps, _Map, "Goal");
                }
            }
        }

        /// <summary>
        /// Holds only a Level integer from "level", giving 0 when absent, kept in an IntEx like the
        /// other counts. It has no links and therefore no IIsAllLinksValid check.
        /// </summary>
        internal class UserLevel
        {
            internal readonly Storage Storage;
            private readonly IntEx Level_countable_helper__ = IntEx.Create();

            internal UserLevel(Storage storage, Dictionary<string, object> data)
            {
                Storage = storage;
                Level_countable_helper__.Val = JsonUtils.JsonGetInt("level", data, default(int));
            }

            internal UserLevel(Storage storage, int level)
            {
                Storage = storage;
                Level_countable_helper__.Val = level;
            }

            internal int Level
            {
                get { return Level_countable_helper__.Val; }
                private set { Level_countable_helper__.Val = value; }
            }
        }
    }
}
