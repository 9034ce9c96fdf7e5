/*
 * Reports a started breaking game for a ModelDominion with its price as item-count pairs; the
 * constructor and the fields are internal to this assembly.
 */
using Evolution.GameModel;
using Evolution.Protocols;
using ServerData;
using System;

namespace Evolution.Protocols
{
    sealed class BreakingGameStarted : Command
    {
        internal BreakingGameStarted(ModelDominion dominion, Tuple<Item, int>[] price)
        {
            Dominion = dominion;
            Price = price;
        }

        internal readonly ModelDominion Dominion;
        internal readonly Tuple<Item,int>[] Price;
    }
}
