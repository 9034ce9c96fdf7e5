/*
 * Commands reporting purchases: build and search squads, energy and health restores, item parts,
 * opening or buying time for a mine, and special offers. Most carry the price as an array of
 * item-count tuples plus what or how much was bought. BuyedOffer carries the offer and a
 * UniqueItem and has no price. Each constructor stores its arguments as given, without copying the
 * arrays.
 */
using Assets.Plugins.GameModel;
using Evolution.GameModel;
using Evolution.Protocols;
using ServerData;
using System;

namespace Evolution.Protocols.Game
{
    sealed class BuyedBuildSquad : Command
    {
        public BuyedBuildSquad(int count, Tuple<Item, int>[] price)
        {
            Count = count;
            Price = price;
        }

        public readonly int Count;
        public readonly Tuple<Item, int>[] Price;
    }

    sealed class BuyedEnergyRestore : Command
    {
        /// <summary>
        /// The argument order is price then count, the reverse of BuyedBuildSquad and
        /// BuyedSearchSquad; BuyedHealthRestore follows the same order.
        /// </summary>
        public BuyedEnergyRestore(Tuple<Item, int>[] price, int count)
        {
            Price = price;
            Count = count;
        }
        public readonly Tuple<Item, int>[] Price;
        public readonly int Count;
    }
    sealed class BuyedHealthRestore : Command
    {
        public BuyedHealthRestore(Tuple<Item, int>[] price, int count)
        {
            Price = price;
            Count = count;
        }
        public readonly Tuple<Item, int>[] Price;
        public readonly int Count;
    }
    sealed class BuyedItemsPart : Command
    {

        /// <summary>
        /// parts is stored as BuyedParts, and the other arguments keep their names.
        /// </summary>
        public BuyedItemsPart(ModelWarehouse.UniqueItem item, int parts, Tuple<Item, int>[] price)
        {
            BuyedParts = parts;
            Item = item;
            Price = price;
        }
        public readonly int BuyedParts;
        public readonly ModelWarehouse.UniqueItem Item;
        public readonly Tuple<Item, int>[] Price;
    }

    sealed class BuyedMineOpen : Command
    {
        public BuyedMineOpen(Mine mine, Tuple<Item, int>[] price)
        {
            Mine = mine;
            Price = price;
        }
        public readonly Mine Mine;
        public readonly Tuple<Item, int>[] Price;
    }

    /// <summary>
    /// This class has the same fields as BuyedMineOpen; only the type tells the two purchases
    /// apart.
    /// </summary>
    sealed class BuyedMineTime : Command
    {
        public BuyedMineTime(Mine mine, Tuple<Item, int>[] price)
        {
            Mine = mine;
            Price = price;
        }
        public readonly Mine Mine;
        public readonly Tuple<Item, int>[] Price;
    }

    /// <summary>
    /// Unlike the other purchases in this file, it has no price field.
    /// </summary>
    sealed class BuyedOffer : Command
    {

        internal BuyedOffer(SpecialOffers offer, ModelWarehouse.UniqueItem uniqueItem)
        {
            Offer = offer;
            UniqueItem = uniqueItem;
        }
        internal readonly SpecialOffers Offer;
        internal readonly ModelWarehouse.UniqueItem UniqueItem;
    }

    sealed class BuyedSearchSquad : Command
    {
        public BuyedSearchSquad(int count, Tuple<Item, int>[] price)
        {
            Count = count;
            Price = price;
        }

        public readonly int Count;
        public readonly Tuple<Item, int>[] Price;
    }
}
