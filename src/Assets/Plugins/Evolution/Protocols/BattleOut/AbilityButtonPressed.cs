using Evolution.GameModel;
using ServerData;

namespace Evolution.Protocols.BattleOut
{
	/// <summary>The player used an ability (grenade, potion, ammo, airstrike); Unit is who uses it, null for the player.</summary>
	public sealed class AbilityButtonPressed : Command
	{
		public readonly Item Item;
		public readonly ModelUnit Unit;

		public AbilityButtonPressed(Item item, ModelUnit unit = null)
		{
			Item = item;
			Unit = unit;
		}
	}
}
