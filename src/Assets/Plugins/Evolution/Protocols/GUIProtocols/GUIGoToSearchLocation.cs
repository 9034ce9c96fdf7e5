using ServerData;

namespace Assets.Plugins.Evolution.Protocols.GUICommands
{
	/// <summary>Go to an open search point that drops this item.</summary>
	public sealed class GUIGoToSearchLocation : global::Evolution.Protocols.Command
	{
		public readonly Item Item;

		public GUIGoToSearchLocation(Item item)
		{
			Item = item;
		}
	}
}
