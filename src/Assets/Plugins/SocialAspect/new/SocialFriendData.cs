/*
 * A friend as seen on one social network, with its network id and name, plus the server's id,
 * validation flag and win count.
 */
namespace Assets.Plugins.SocialAspect
{
	internal class SocialFriendData
	{
		/// <summary>
		/// Set once in the constructor; the other fields stay writable.
		/// </summary>
		public readonly SocialNetsE Network;

		public string NetworkId;

		public string Name;

		public bool ValidatedByServer;

		public string ServerId;

		public int WinsCount;

		public SocialFriendData(SocialNetsE network, string id, string name)
		{
			Network = network;
			NetworkId = id;
			Name = name;
		}

		public override string ToString()
		{
			return Utils.ParamsToString("{ Network=", Network, "Id=", NetworkId, "Name=", Name, "ValidatedByServer=", ValidatedByServer, "WinsCount=", WinsCount, "ServerId=", ServerId, "}");
		}
	}
}
