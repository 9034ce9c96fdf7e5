/*
 * Pairs a player, held as a ModelUnit, with one of two EventTypeE values. Unlike most commands
 * here it is not sealed, so it can be subclassed.
 */
using Evolution.GameModel;
using Evolution.Protocols;

namespace Evolution.Protocols
{
    public class PlayerEvent : Command
    {
        public enum EventTypeE
        {
            LevelUp,
            ForceOutPVPPointComplete
        }
        public PlayerEvent(ModelUnit player, EventTypeE eventType)
        {
            Player = player;
            EventType = eventType;
        }
        public readonly ModelUnit Player;
        public readonly EventTypeE EventType;
    }
}
