using Evolution.Protocols;

namespace Evolution.GameModel.Offers
{
	// An offer was activated, used (bought or declined) or ran out.
	public class OfferEvent : Command
	{
		public enum EventTypeE
		{
			None,
			Activate,
			Activated = Activate,
			Use,
			Expired
		}

		public OfferEvent(Offer offer, EventTypeE eventType)
		{
			Offer = offer;
			EventType = eventType;
		}

		public Offer Offer { get; private set; }

		public EventTypeE EventType { get; private set; }
	}
}
