/*
 * Reports the production cycle of a factory building: start, completion and taking the product.
 * Each event names the ModelWarehouse.Upgrade item involved and can carry a price as item-count
 * pairs.
 */
using Evolution.GameModel;
using Assets.Plugins.GameModel;
using System;
using ModelWarehouse = Assets.Plugins.GameModel.ModelWarehouse;

namespace Evolution.Protocols.Locations
{
    public sealed class BuildingFactoryEvent : Command
    {
        public enum EventTypeE
        {
            /// <summary>Старт производства</summary>
            StartProduce,
            /// <summary>Завершение производства</summary>
            CompleteProduce,
            /// <summary>Забирание произведенного</summary>
            TakeProduct
        }
        /// <summary>
        /// price is optional and defaults to null, so events without a cost leave Price null.
        /// </summary>
        internal BuildingFactoryEvent(ModelBuildingFactory model, EventTypeE eventType, ModelWarehouse.Upgrade item, Tuple<ServerData.Item, int>[] price = null)
        {
            Model = model;
            EventType = eventType;
            Item = item;
            Price = price;
        }
        internal readonly ModelBuildingFactory Model;
        public readonly EventTypeE EventType;
        public readonly ModelWarehouse.Upgrade Item;
        public readonly Tuple<ServerData.Item, int>[] Price;
    }
}
