/*
 * Reports a rank bought for a ModelUnit with its price; like AllyListChangeCommand, it stores an
 * optional TagData in the inherited Tag.
 */
using Evolution.GameModel;
using Evolution.Protocols;
using ServerData;
using System;

namespace Evolution.Protocols.Game
{
    sealed class UnitRankBuyed : Command
    {

        public UnitRankBuyed(ModelUnit unit, Tuple<Item, int>[] price, object TagData = null)
        {
            Unit = unit;
            Price = price;
            Tag = TagData;
        }

        public readonly ModelUnit Unit;
        public readonly Tuple<Item, int>[] Price;
    }
}
