using ServerData;

namespace Assets.Plugins.Evolution.Protocols.GUICommands
{
	/// <summary>An ability was used: Count left, CooldownTime seconds before the next use.</summary>
	public sealed class GUIAbilityStart : global::Evolution.Protocols.Command
	{
		public readonly Item AbilityItem;
		public readonly int Count;
		public readonly float CooldownTime;

		public GUIAbilityStart(Item abilityItem, int count, float cooldownTime)
		{
			AbilityItem = abilityItem;
			Count = count;
			CooldownTime = cooldownTime;
		}
	}
}
