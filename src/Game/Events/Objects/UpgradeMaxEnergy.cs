/*
 * Reports a raised energy maximum with the new MaxEnergy value and a price given as item-count
 * pairs.
 */
using Evolution.GameModel;
using Evolution.Protocols;
using ServerData;
using System;

namespace Evolution.Protocols.Game
{
    sealed class UpgradedMaxEnergy : Command
    {
        public UpgradedMaxEnergy(int maxEnergy, Tuple<Item, int>[] price)
        {
            MaxEnergy = maxEnergy;
            Price = price;
        }

        public readonly int MaxEnergy;
        public readonly Tuple<Item, int>[] Price;
    }
}
