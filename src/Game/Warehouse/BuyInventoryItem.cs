using System;
using ServerData;

namespace Evolution.Protocols.Game
{
	/// <summary>An item was bought for the inventory, at this price.</summary>
	public sealed class BuyInventoryItem : Command
	{
		public readonly Tuple<Item, int>[] Price;

		public BuyInventoryItem(Tuple<Item, int>[] price)
		{
			Price = price;
		}
	}
}
