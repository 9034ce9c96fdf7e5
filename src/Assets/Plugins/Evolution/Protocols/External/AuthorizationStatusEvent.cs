namespace Evolution.Protocols.External
{
	/// <summary>The sign-in status of a social api (e.g. "gplus") changed: one of the UnityApi.SOCIAL_AUTH_STATUS_ values.</summary>
	public sealed class AuthorizationStatusEvent : Command
	{
		public readonly string Api;
		public readonly int Status;

		public AuthorizationStatusEvent(string api, int status)
		{
			Api = api;
			Status = status;
		}
	}
}
