/*
 * Holds one exploration point of a location: the zone its icon stands on, the zones it opens as
 * one string, a squad radius and a direction. It has no id and links to no other entry. The radius
 * sits in an IntEx helper that is reached only through SquadRadius. Points are built by copying,
 * from a JSON hash, or from explicit values.
 */
using System;
using System.Collections.Generic;
using Assets.Plugins.Common;

namespace ServerData
{
    /// <summary>
    /// Exploration point of a location: its icon zone, the zones it opens (comma list), the squad radius and arrow direction.
    /// </summary>
    public class ExplorationPoint
    {
        internal readonly Storage Storage;
        internal readonly string IconZoneName;
        /// <summary>
        /// Stored unsplit, exactly as read or passed in.
        /// </summary>
        internal readonly string OpenZones;
        private readonly IntEx SquadRadius_countable_helper__ = IntEx.Create();
        internal readonly DirectionE Direction;

        internal ExplorationPoint(ExplorationPoint other)
        {
            Storage = other.Storage;
            IconZoneName = other.IconZoneName;
            OpenZones = other.OpenZones;
            // Copies the value into this point's own helper rather than taking the other point's
            // helper.
            SquadRadius_countable_helper__.Val = other.SquadRadius_countable_helper__.Val;
            Direction = other.Direction;
        }

        internal ExplorationPoint(Storage storage, Dictionary<string, object> hash)
        {
            Storage = storage;
            var getValues = new JsonUtils.GetValues(null, hash);
            getValues.Get(out IconZoneName, "iconZoneName", string.Empty);
            getValues.Get(out OpenZones, "openZones", string.Empty);
            SquadRadius_countable_helper__.Val = JsonUtils.JsonGetInt("squadRadius", hash, 0);
            // A missing "direction" key gives 0, which is none of the eight compass values nor
            // None.
            Direction = (DirectionE)Enum.ToObject(typeof(DirectionE), getValues.GetInt("direction", 0));
        }

        internal ExplorationPoint(
            Storage storage,
            string IconZoneName_,
            string OpenZones_,
            int SquadRadius_,
            DirectionE Direction_)
        {
            Storage = storage;
            IconZoneName = IconZoneName_;
            OpenZones = OpenZones_;
            // Goes through the private setter, so the value lands in the helper created by the
            // field initializer.
            SquadRadius = SquadRadius_;
            Direction = Direction_;
        }

        internal int SquadRadius
        {
            get { return SquadRadius_countable_helper__.Val; }
            private set { SquadRadius_countable_helper__.Val = value; }
        }

        public override string ToString()
        {
            return string.Format("IconZoneName={0}, OpenZones={1}, SquadRadius={2}, Direction={3}"
                , Utils.ToString(IconZoneName)
                , Utils.ToString(OpenZones)
                , Utils.ToString(SquadRadius)
                , Utils.ToString((object)Direction)
                );
        }

        public enum DirectionE
        {
            North = 1,
            NorthEast = 2,
            East = 3,
            SouthEast = 4,
            South = 5,
            SouthWest = 6,
            West = 7,
            NorthWest = 8,
            None = int.MaxValue
        }
    }
}
