/*
 * Reports research steps in a building: start, completion and collection. Each step is tied to a
 * Tech and optionally a price. Unlike the factory event, Model is typed as the general
 * ModelBuilding.
 */
using Evolution.GameModel;
using Assets.Plugins.GameModel;
using System;
using Evolution.GameModel.Technologies;

namespace Evolution.Protocols.Locations
{
    public sealed class BuildingLaboratoryEvent : Command
    {
        public enum EventTypeE
        {
            /// <summary>Старт исследования</summary>
            StartResearch,
            /// <summary>Завершение исследования</summary>
            CompleteResearch,
            /// <summary>Забирание произведенного</summary>
            TakeResearch
        }
        /// <summary>
        /// If price is omitted, Price is null.
        /// </summary>
        internal BuildingLaboratoryEvent(ModelBuilding model, EventTypeE eventType, Tech tech, Tuple<ServerData.Item, int>[] price = null)
        {
            Model = model;
            EventType = eventType;
            Tech = tech;
            Price = price;
        }
        /// <summary>
        /// Model is internal, so code outside this assembly sees only the event type, the tech and
        /// the price.
        /// </summary>
        internal readonly ModelBuilding Model;
        public readonly EventTypeE EventType;
        public readonly Tech Tech;
        public readonly Tuple<ServerData.Item, int>[] Price;
    }
}
