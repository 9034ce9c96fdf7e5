/*
 * Carries one string from the device; EventType says whether Data is the social network's access
 * token or its access secret.
 */
namespace Evolution.Protocols.External
{
	/// <summary>The device hands a social network token.</summary>
	public sealed class SocialNetworkDataEvent : Command
	{
		public readonly EventTypeE EventType;
		public readonly string Data;

		public SocialNetworkDataEvent(EventTypeE eventType, string data)
		{
			EventType = eventType;
			Data = data;
		}

		public enum EventTypeE
		{
			AccessToken,
			AccessSecret,
		}
	}
}
