/*
 * Tracks how many search squads the player owns and how many are busy. The owned count is capped
 * at two through the setter, but LoadGame writes it directly without that check. StartWork and
 * StopWork move the busy count by one each.
 */
using Assets.Plugins.GameModel;
using Assets.Plugins.Common;
using ServerData;

namespace Evolution.GameModel
{
    class ModelSearchQuads
    {
  
        public ModelSearchQuads()
        {
        }

        const int _maxSearchSquadCount = 2;        
        
        int _searchSquadCount = 1;

        public int MaxSearchSquadCount { get { return _maxSearchSquadCount; } }
        public int SearchSquadCount
        {
            get { return _searchSquadCount; }
            set
            {
                // Values above the cap are ignored rather than clamped, so setting 3 leaves the
                // previous count in place.
                if (value <= MaxSearchSquadCount)
                    _searchSquadCount = value;
            }
        }
        public int InWorkCount { get; private set; }
    
        internal bool BuySearchSquad()
        {
           return false;
        }

        internal void LoadGame(int searchSquadCount)
        {
            _searchSquadCount = searchSquadCount;
        }

        internal void StartWork()
        {
            InWorkCount++;
        }

        internal void StopWork()
        {
            InWorkCount--;
        }
    }
}
