/*
 * Immutable command for the command streams: which ability item type is used up, and a flag for
 * whether it is the freeze grenade.
 */
using ServerData;

namespace Assets.Plugins.Evolution.Protocols.GUICommands
{
	/// <summary>The abilities of this type are used up.</summary>
	public sealed class GUIAbilityEnd : global::Evolution.Protocols.Command
	{
		public readonly Item.TypeE AbilityType;
		public readonly bool IsFreezeGrenade;

		public GUIAbilityEnd(Item.TypeE abilityType, bool isFreezeGrenade)
		{
			AbilityType = abilityType;
			IsFreezeGrenade = isFreezeGrenade;
		}
	}
}
