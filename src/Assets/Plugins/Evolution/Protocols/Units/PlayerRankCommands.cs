/*
 * Reports a unit's rank change by keeping both the current and the previous PlayerRank; the
 * constructor takes the current rank before the old one.
 */
using ServerData;
using Evolution.GameModel;

namespace Evolution.Protocols.Game
{
    sealed class PlayerRankChanged : Command
    {
        public readonly PlayerRank CurrentRank;
        public readonly PlayerRank OldRank;
        public readonly ModelUnit Unit;
        public PlayerRankChanged(ModelUnit unit, PlayerRank current, PlayerRank oldRank)
        {
            Unit = unit;
            CurrentRank = current;
            OldRank = oldRank;
        }
    }
}
