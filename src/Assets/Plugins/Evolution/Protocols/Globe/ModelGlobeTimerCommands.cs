/*
 * Reports that a ModelGlobe timer ended and carries a Handled flag that starts false. A receiver
 * calls Handle to set the flag to true, and nothing in the class resets it.
 */
using Evolution.GameModel;
namespace Evolution.Protocols.Game
{
    public sealed class ModelGlobeTimerEvent : Command
    {
        public readonly ModelGlobe Model;
        public readonly EventTypeE EventType;
        public readonly ModelGlobe.EventTimerE EventTimer;

        internal ModelGlobeTimerEvent(ModelGlobe model, EventTypeE eventType, ModelGlobe.EventTimerE eventTimer)
        {
            Model = model;
            EventType = eventType;
            EventTimer = eventTimer;
            Handled = false;
        }

        public void Handle()
        {
            Handled = true;
        }
        public bool Handled { get; private set; }

        /// <summary>
        /// TimerEnded is the only event type defined.
        /// </summary>
        public enum EventTypeE
        {
            TimerEnded,
        }
    }
}
