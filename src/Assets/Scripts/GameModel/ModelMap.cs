/*
 * Holds the locations of one server-defined map and passes update, restart, destroy and save calls
 * on to each of them. Loading from a save keeps only saved locations that still exist in the map's
 * server data, then appends new ones for server locations missing from the save. Saved locations
 * therefore come first in the list. It also holds mission counters with internal setters;
 * ModelOverlord raises and lowers OverlordCount as missions start and end. Progress fractions and
 * boss summaries are derived from location state.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Plugins.Common;
using Yarx;
using Random = UnityEngine.Random;

namespace Evolution.GameModel
{
    class ModelMap : ISaveable
    {
        private readonly List<ModelLocation> _locations = new List<ModelLocation>();
        private readonly ServerData.Map _data;

        public ModelMap(Dictionary<string, object> json, List<ActionD> postLoad)
        {
            _locations = new List<ModelLocation>();

            var cid = JsonUtils.JsonGetInt("id", json);
            _data = ModelGame.I.ServerData.Maps[cid];

            foreach (var jl in ((List<object>)json["locations"]))
            {
                var jd = (Dictionary<string, object>)jl;
                // Every saved location is constructed before its id is checked, because the check
                // uses the new location's CompareId.
                var loc = new ModelLocation(this, jd, postLoad);
                var locOnMap = Utils.Find(_data.Locations, x => loc.CompareId(x.Location.Id));
                if (locOnMap != null)
                    _locations.Add(loc);
            }

            //добавим локи, которых нет в сохранении
            foreach (var c in _data.Locations)
            {
                var loc = _locations.Find(x => x.CompareId(c.Location.Id));
                if (loc == null)
                    _locations.Add(new ModelLocation(this, c.Location));
            }
        }

        /// <summary>
        /// A fresh map gets one location per server entry, in server order.
        /// </summary>
        public ModelMap(ServerData.Map data)
        {
            _data = data;

            var locs = new List<ModelLocation>();
            foreach (var l in _data.Locations)
                locs.Add(new ModelLocation(this, l.Location));
            _locations = locs;
        }

        /// <summary>
        /// Each location saves itself as one element of the "locations" list, which the json
        /// constructor reads back together with the map id.
        /// </summary>
        public void Save(JsonSaver save)
        {
            save.Add("id", _data.Id);
            var locs = save.AddList("locations");
            foreach (var loc in _locations)
                ((ISaveable)loc).Save(locs.AddListElement());
        }

        internal void Destroy()
        {
            foreach (var loc in _locations)
                loc.Destroy();
            _locations.Clear();
        }

        /// <summary>
        /// Zeroes the dominion, trader and overlord counters but not CapturedCount, then restarts
        /// every location.
        /// </summary>
        public void Restart()
        {
            DominionCount = 0;
            TraderCount = 0;
            OverlordCount = 0;

            foreach (var loc in _locations)
                loc.Restart();
        }

        private ServerData.Storage serverData { get { return ModelGame.I.ServerData; } }

        internal ServerData.Map Data { get { return _data; } }
        public int Id { get { return _data.Id; } }
        /// <summary>
        /// Returns the live list, so callers see and can change the same collection the map
        /// updates.
        /// </summary>
        public List<ModelLocation> Locations { get { return _locations; } }

        public ModelLocation FirstLocation()
        {
            return _locations.Count > 0 ? _locations[0] : null;
        }

        public ModelLocation GetLocation(int locationId)
        {
            return _locations.Find(x => x.CompareId(locationId));
        }

        public void Update(float deltaTime)
        {
            foreach (var locationAIData in _locations)
                locationAIData.Update(deltaTime);
        }

        /// <summary>
        /// Returns the fraction of available locations, for example 3 of 4 gives 0.75. With no
        /// locations, isAll stays true and the result is 1, so there is no division by zero.
        /// </summary>
        public float GetAvailableStatus()
        {
            int completedCount = 0;
            bool isAll = true;
            foreach (var modelLocation in _locations)
            {
                completedCount += modelLocation.IsAvailable ? 1 : 0;
                if (!modelLocation.IsAvailable)
                    isAll = false;
            }
            return isAll ? 1 : (float)completedCount / _locations.Count;
        }

        /// <summary>
        /// Same calculation for terraformed locations; counter ends equal to the number of
        /// locations, and an empty map gives 1.
        /// </summary>
        public float GetTerraStatus()
        {
            int completedCount = 0;
            bool isAll = true;
            int counter = 0;
            foreach (var locationData in _locations)
            {
                counter++;
                completedCount += locationData.IsTerraformed ? 1 : 0;
                if (!locationData.IsTerraformed)
                    isAll = false;
            }
            return isAll ? 1 : (float)completedCount / counter;
        }

        public class BossInfo
        {
            public readonly ServerData.Unit Unit;
            public readonly bool IsDead;
            public readonly ModelLocation Location;

            public BossInfo(ServerData.Unit unit, bool isDead, ModelLocation location)
            {
                Unit = unit;
                IsDead = isDead;
                Location = location;
            }
        }

        /// <summary>
        /// Lazily yields one entry for each boss-flagged group in each location's attack history
        /// that contains a Boss-type unit. Such a group counts as dead when IsDie is non-null, and
        /// boss-flagged groups without a Boss unit are skipped.
        /// </summary>
        public IEnumerable<BossInfo> BossesInfo
        {
            get
            {
                foreach (var location in Locations)
                    foreach (var unitGroupData in location.AttackHistory)
                    {
                        if (!unitGroupData.IsBoss)
                            continue;

                        var b = unitGroupData.Units.Find(x => x.UnitInGroup.Type == ServerData.UnitInGroup.TypeE.Boss);
                        if (b != null)
                            yield return new BossInfo(b.Data, unitGroupData.IsDie != null, location);
                    }
            }
        }

        /// <summary>
        /// Clicks for location ids not on this map are ignored.
        /// </summary>
        public void UnitsGroupOnLocationClicked(LocationUnitBattleRequest msg)
        {
            var loc = GetLocation(msg.LocationId);
            if (loc != null)
                loc.UnitsGroupClicked(msg);
        }

        public void BattleConfirmed(LocationUnitBattleConfirm msg)
        {
            msg.Location.StartBattle(msg.UnitsGroupId);
        }

        public int DominionCount { get; internal set; }
        public int TraderCount { get; internal set; }
        public int OverlordCount { get; internal set; }
        public int CapturedCount { get; internal set; }

        /// <summary>
        /// The list is created only on the first match. With no match the method returns null;
        /// otherwise it returns the entry at the index Utils.Random gives for the range 0 to Count.
        /// </summary>
        internal ModelLocation GetRandomLocation(System.Predicate<ModelLocation> predicate)
        {
            List<ModelLocation> ls = null;
            foreach (var x in Locations)
                if (predicate(x))
                {
                    if (ls == null)
                        ls = new List<ModelLocation>();
                    ls.Add(x);
                }

            if (ls == null || ls.Count == 0)
                return null;
            return ls[Utils.Random(0, ls.Count)];
        }
    }
}
