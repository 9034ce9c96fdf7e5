/*
 * Reports that a warehouse UniqueItem was added or had its count increased; the constructor is
 * internal, and both properties are settable only inside the class.
 */
using Evolution.GameModel;
using Evolution.Protocols.Game;

namespace Evolution.Protocols.Game
{
    public sealed class UniqueItemEvent : Command
    {
        public enum EventTypeE { Added, IncreasedCount }
        internal UniqueItemEvent(Assets.Plugins.GameModel.ModelWarehouse.UniqueItem item, EventTypeE eventType)
        {
            Item = item;
            EventType = eventType;
        }
        public Assets.Plugins.GameModel.ModelWarehouse.UniqueItem Item { get; private set; }
        public EventTypeE EventType { get; private set; }
    }
}
