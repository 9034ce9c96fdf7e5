/*
 * Describes a move to a new place: a map, location, mine or building. Each single-argument
 * constructor fills exactly one of these and leaves the rest null. The full constructor also sets
 * coordinates, a zone name and a location-switch flag. ToString builds a one-line text with empty
 * strings for missing places.
 */
using Assets.Plugins.GameModel;
using Evolution.GameModel;

namespace Evolution.Protocols.Game
{
    sealed class CurrentPlaceChanged : Command
    {
        public CurrentPlaceChanged(ModelMap map)
        {
            NewMap = map;
        }

        public CurrentPlaceChanged(ModelLocation location)
        {
            NewLocation = location;
        }

        public CurrentPlaceChanged(Mine mine)
        {
            NewMine = mine;
        }

        public CurrentPlaceChanged(ModelBuilding building)
        {
            NewBuilding = building;
        }

        public CurrentPlaceChanged(ModelMap map, ModelLocation location, Mine mine, ModelBuilding building, System.Tuple<int, int> coord, string zoneName, bool switchOnLocation = false)
        {
            NewMap = map;
            NewLocation = location;
            NewMine = mine;
            NewBuilding = building;
            SwitchOnLocation = switchOnLocation;
            Coord = coord;
            ZoneName = zoneName;
        }
        public readonly ModelMap NewMap;
        public readonly ModelLocation NewLocation;
        public readonly Mine NewMine;
        public readonly ModelBuilding NewBuilding;
        public readonly bool SwitchOnLocation;
        public readonly System.Tuple<int, int> Coord;
        /// <summary>
        /// The initializer runs before every constructor, so ZoneName is empty rather than null
        /// unless the full constructor passes null.
        /// </summary>
        public readonly string ZoneName = string.Empty;
        
        public override string ToString()
        {
            // Each place is checked for null first, so events from the single-argument
            // constructors print empty text for the places they leave unset.
            return string.Format(Utils.F("NEWMAP {0} NEWLOC {1} NEWMINE {2} NEWBUILDING {3} SwitchOnLocation {4}",
                NewMap == null ? string.Empty : NewMap.Data.Title, 
                NewLocation == null ? string.Empty : NewLocation.Title,
                NewMine == null ? string.Empty : NewMine.Point.Title,
                NewBuilding == null ? string.Empty : NewBuilding.Title,
                ZoneName,
                SwitchOnLocation
                ));
        }
    }
}
