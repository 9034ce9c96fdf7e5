/*
 * Reports unit training steps in a training building: start, completion, cancellation and taking
 * the unit back. Each event names the ModelUnit and can carry a price.
 */
using Evolution.GameModel;
using ServerData;
using System;

namespace Evolution.Protocols.Locations
{
    public sealed class BuildingPolygonEvent : Command
    {
        public enum EventTypeE
        {
            /// <summary>Старт тренировки</summary>
            StartTrain,
            /// <summary>Тренировка завершена</summary>
            TrainComplete,            
            /// <summary>Отменили тренировку юнита</summary>
            TrainCancel,
            /// <summary>Забрали торчанина из тренировки</summary>
            UnitTake            
        }
        /// <summary>
        /// price defaults to null when it is not given.
        /// </summary>
        internal BuildingPolygonEvent(ModelBuildingPolygon model, EventTypeE eventType, ModelUnit unit, Tuple<Item, int>[] price = null)
        {
            Model = model;
            EventType = eventType;
            Unit = unit;
            Price = price;
        }
        /// <summary>
        /// The setters are private, so values are fixed once the constructor returns; Model is also
        /// internal.
        /// </summary>
        internal ModelBuildingPolygon Model { get; private set; }
        public EventTypeE EventType { get; private set; }
        public ModelUnit Unit { get; private set; }
        public Tuple<Item, int>[] Price { get; private set; }
    }
}
