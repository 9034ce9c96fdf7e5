using System.Collections.Generic;

namespace Assets.Plugins.SocialAspect
{
	// What the game knows of one network: the player's id there and the friends it listed.
	internal class SocialNetData
	{
		public readonly SocialNetsE Network;
		public string NetworkId;
		public readonly List<SocialFriendData> Friends = new List<SocialFriendData>();

		public SocialNetData(SocialNetsE network)
		{
			Network = network;
		}
	}
}
