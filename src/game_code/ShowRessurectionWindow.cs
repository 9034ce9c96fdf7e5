namespace Evolution.Protocols.Battle
{
	/// <summary>The player died: offer the resurrection for Price.</summary>
	public sealed class ShowRessurectionWindow : Command
	{
		public readonly int Price;

		public ShowRessurectionWindow(int price)
		{
			Price = price;
		}
	}
}
