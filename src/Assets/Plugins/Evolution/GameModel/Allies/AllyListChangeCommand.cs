/*
 * Carries a unit whose place in the ally list changed, the reason for the change and an optional
 * caller value that the constructor stores in the inherited Tag.
 */
using Evolution.GameModel;
using Evolution.Protocols;
using ServerData;
using System;

namespace Evolution.Protocols
{
    public sealed class AllyListChangeCommand : Command
    {
        /// <summary>
        /// Initial is pinned to 1, so Buyed is 2 and the default value 0 matches no member.
        /// </summary>
        public enum ChangeReasonE
        {
            /// <summary>Изначальное заполнение списка</summary>
            Initial = 1,
            /// <summary>Покупка юнита в магазине</summary>
            Buyed,
        }
        public readonly ModelUnit Unit;
        public readonly ChangeReasonE Reason;
        public readonly Tuple<Item, int>[] Price;

        public AllyListChangeCommand(ModelUnit unit, ChangeReasonE reason, object TagData = null)
        {
            Unit = unit;
            Reason = reason;
            Tag = TagData;
        }
    }
}
