using Assets.Plugins.Common;

namespace Assets.Plugins.SocialAspect
{
	// The accounts a player can link: the device itself, Facebook, Game Center.
	public enum SocialNetsE
	{
		MobileDevice,
		Facebook,
		GameCenter
	}

	// The names of a network: for the device API and its answers (MR), and for the friends server with its token fields.
	public static class SocialNetsEExtensions
	{
		public static string GetNetIdMR(this SocialNetsE network)
		{
			switch (network)
			{
				case SocialNetsE.Facebook:
					return UnityApi.SocialNetsName.Facebook;
				case SocialNetsE.GameCenter:
					return UnityApi.SocialNetsName.GameCenter;
				default:
					return "MobileDevice";
			}
		}

		public static string GetNetIdServer(this SocialNetsE network)
		{
			switch (network)
			{
				case SocialNetsE.Facebook:
					return "fb";
				case SocialNetsE.GameCenter:
					return "gc";
				default:
					return "md";
			}
		}

		public static string GetServerFirstTokenId(this SocialNetsE network)
		{
			switch (network)
			{
				case SocialNetsE.Facebook:
					return "access_token";
				case SocialNetsE.GameCenter:
					return "player_id";
				default:
					return "device_id";
			}
		}

		// Only Game Center signs its player id; the others have one token.
		public static string GetServerSecondTokenId(this SocialNetsE network)
		{
			return network == SocialNetsE.GameCenter ? "signature" : null;
		}

		public static bool IsNeedSecondToken(this SocialNetsE network)
		{
			return network.GetServerSecondTokenId() != null;
		}
	}
}
