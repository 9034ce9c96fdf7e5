using Assets.Plugins.GameModel;

namespace Assets.Plugins.Evolution.Protocols.GUICommands
{
	/// <summary>Buy the missing parts of a unique item.</summary>
	public sealed class GUIBuyItemProgress : global::Evolution.Protocols.Command
	{
		public readonly ModelWarehouse.UniqueItem Item;

		public GUIBuyItemProgress(ModelWarehouse.UniqueItem item)
		{
			Item = item;
		}
	}
}
