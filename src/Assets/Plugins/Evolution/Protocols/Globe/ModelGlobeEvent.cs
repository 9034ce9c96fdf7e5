/*
 * Reports globe events either for a whole ModelGlobe or for one GeoPoint. The second constructor
 * takes the model from the point's Owner, so callers pass only the point.
 */
using Evolution.GameModel;
using Evolution.Protocols;
using Evolution.Protocols.Game;

namespace Evolution.Protocols.Game
{
    public sealed class ModelGlobeEvent : Command
    {
        public enum EventTypeE { News, NewsAccepted, GeoPointVisit, Invalidate }
        /// <summary>
        /// GeoPoint stays null for events built with this constructor.
        /// </summary>
        internal ModelGlobeEvent(ModelGlobe model, EventTypeE eventType)
        {
            Model = model;
            EventType = eventType;
        }
        internal ModelGlobeEvent(ModelGlobe.GeoPoint geoPoint, EventTypeE eventType)
        {
            Model = geoPoint.Owner;
            GeoPoint = geoPoint;
            EventType = eventType;
        }
        public ModelGlobe Model { get; private set; }
        public EventTypeE EventType { get; private set; }
        public ModelGlobe.GeoPoint GeoPoint { get; private set; }
        
    }
}
