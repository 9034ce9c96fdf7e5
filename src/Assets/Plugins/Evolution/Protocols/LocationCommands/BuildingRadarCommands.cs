/*
 * Reports radar building steps: the request sent to buy shield time, the server's answer about
 * starting production, and completion. Each event carries a Success flag and an optional price.
 */
using Evolution.GameModel;
using Assets.Plugins.GameModel;
using System;
using ModelWarehouse = Assets.Plugins.GameModel.ModelWarehouse;

namespace Evolution.Protocols.Locations
{
    public sealed class BuildingRadarEvent : Command
    {
        public enum EventTypeE
        {
            /// <summary>Отправленый запрос на покупку щита по времени</summary>
            SendedBuyShieldTimeRequest,
            /// <summary>Ответ от сервера о старте производства</summary>
            StartProduceResponse,
            /// <summary>Завершение производства</summary>
            CompleteProduce,
        }
        /// <summary>
        /// success defaults to true and price to null, so passing only the model and the type gives
        /// a successful event with no price.
        /// </summary>
        internal BuildingRadarEvent(ModelBuildingRadar model, EventTypeE eventType, bool success = true, Tuple<ServerData.Item, int>[] price = null)
        {
            Model = model;
            EventType = eventType;
            Success = success;
            Price = price;
        }
        internal readonly ModelBuildingRadar Model;
        public readonly EventTypeE EventType;
        public readonly bool Success;
        public readonly Tuple<ServerData.Item, int>[] Price;
    }
}
