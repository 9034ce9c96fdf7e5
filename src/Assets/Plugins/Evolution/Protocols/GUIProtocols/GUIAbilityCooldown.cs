using ServerData;

namespace Assets.Plugins.Evolution.Protocols.GUICommands
{
	/// <summary>Cooldown of an ability button, as the fill amount shown.</summary>
	public sealed class GUIAbilityCooldown : global::Evolution.Protocols.Command
	{
		public readonly Item AbilityItem;
		public readonly float Cooldown;

		public GUIAbilityCooldown(Item abilityItem, float cooldown)
		{
			AbilityItem = abilityItem;
			Cooldown = cooldown;
		}
	}
}
