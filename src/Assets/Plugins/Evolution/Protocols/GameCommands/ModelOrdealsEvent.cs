/*
 * Reports ordeal events from a ModelOrdeals, each with the Ordeal involved. There are two internal
 * constructors, and they differ only in the price. The three-argument form sets
 * CompleteForMoneyPrice to null, and the four-argument form stores the array it is given,
 * item-count pairs, without copying it.
 */
using Evolution.GameModel;
using Evolution.GameModel.Ordeals;
using Evolution.Protocols.Game;
using ServerData;
using System;

namespace Evolution.Protocols.Game
{
    public sealed class ModelOrdealsEvent : Command
    {
        public enum EventTypeE { Accept, Completed, News, NewsAccepted }
        internal ModelOrdealsEvent(ModelOrdeals model, EventTypeE eventType, Ordeal ordeal)
        {
            Model = model;
            EventType = eventType;
            Ordeal = ordeal;
            // This explicit null means that events built this way carry no price for completing
            // the ordeal.
            CompleteForMoneyPrice = null;
        }
        internal ModelOrdealsEvent(ModelOrdeals model, EventTypeE eventType, Ordeal ordeal, Tuple<Item,int>[] completeForMoneyPrice)
        {
            Model = model;
            EventType = eventType;
            Ordeal = ordeal;
            CompleteForMoneyPrice = completeForMoneyPrice;
        }
        public readonly ModelOrdeals Model;
        public readonly EventTypeE EventType;
        public readonly Ordeal Ordeal;
        /// <summary>В случае попытки закрытия испытания за донат</summary>
        public readonly Tuple<Item, int>[] CompleteForMoneyPrice;
    }
}
