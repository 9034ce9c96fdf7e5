namespace Evolution.Protocols.External
{
	/// <summary>The ad manager (Adman) changed: banners loaded (AdmanResult: there is news), shown or hidden.</summary>
	public sealed class ObdeLorEvent : Command
	{
		public readonly EventTypeE EventType;
		public readonly bool AdmanResult;

		public ObdeLorEvent(EventTypeE eventType, bool admanResult)
		{
			EventType = eventType;
			AdmanResult = admanResult;
		}

		public enum EventTypeE
		{
			Show,
			Hide,
			AdmanChange,
		}
	}
}
