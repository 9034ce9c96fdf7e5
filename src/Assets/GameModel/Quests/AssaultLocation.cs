/*
 * Tracks how many assault quests use each zone of a geo point's location, keeping one counter
 * table from the base data and one from the terraformed (clean) data. Each table starts at zero
 * for every listed zone. Zones picks the active table on every access, and AllocZone, AddRefZone
 * and ReleaseZone raise or lower its counts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ServerData;
using static Evolution.GameModel.ModelGlobe;
using Random = UnityEngine.Random;
using UnityEngine;

namespace Evolution.GameModel.Quests
{
    public class AssaultLocation
    {
        public readonly Dictionary<string, int> BaseZones;
        public readonly Dictionary<string, int> CleanZones;
        public readonly GeoPoint GeoPoint;

        internal AssaultLocation(GeoPoint geoPoint)
        {
            GeoPoint = geoPoint;
            BaseZones = GenerateZones(geoPoint.Location.BaseData.ZoneAssaultQuest);
            CleanZones = GenerateZones(geoPoint.Location.CleanData.ZoneAssaultQuest);
        }

        Dictionary<string, int> GenerateZones(string zoneName)
        {
            if (string.IsNullOrEmpty(zoneName))
            {
                // With no zone list the table is null, so the three counting methods do nothing
                // and AllocZone returns null.
                return null;
            }

            var names = zoneName.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            var dictionary = new Dictionary<string, int>();
            foreach (var name in names)
            {
                // Trimming plus indexer assignment merges repeats: "A, B,A" yields {A:0, B:0}.
                dictionary[name.Trim()] = 0;
            }
            return dictionary;
        }

        public void AddRefZone(string zone)
        {
            int value;
            if (Zones != null && Zones.TryGetValue(zone, out value))
            {
                Zones[zone] = value + 1;
            }
        }

        public string AllocZone()
        {
            int val = 0;
            var zones = new List<string>();
            if (Zones == null)
            {
                return null;
            }
            foreach (var zone in Zones)
            {
                // The empty-list check seeds val from the first entry; a lower count restarts the
                // tie list. For {A:1, B:0, C:0}, the candidates end as B and C.
                if (val > zone.Value || zones.Count == 0)
                {
                    val = zone.Value;
                    zones.Clear();
                    zones.Add(zone.Key);
                }
                else if (val == zone.Value)
                {
                    zones.Add(zone.Key);
                }
            }
            if (zones.Count > 0)
            {
                // The integer Random.Range excludes its upper bound, so the index stays within the
                // list.
                var zone = zones[Random.Range(0, zones.Count)];
                Zones[zone] = val + 1;
                return zone;
            }
            return null;
        }

        public void ReleaseZone(string zone)
        {
            int value;
            if(Zones != null && Zones.TryGetValue(zone, out value))
            {
                // There is no floor, so a release without a matching allocation drives the count
                // negative.
                Zones[zone] = value - 1;
            }
        }

        public Dictionary<string, int> Zones
        {
            get
            {
                // When the terraform state changes, the other table becomes active and the first
                // keeps its counts untouched.
                return GeoPoint.Location.IsTerraformed ? CleanZones : BaseZones;
            }
        }
    }
}
