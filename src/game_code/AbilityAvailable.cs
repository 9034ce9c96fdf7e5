/*
 * Immutable command naming an ability type that became available, with an optional freeze-grenade
 * flag that defaults to false.
 */
namespace Evolution.Protocols.Battle
{
    internal sealed class AbilityAvailable : Command
    {
        public readonly ServerData.Item.TypeE AbilityType;
        public readonly bool IsFreezeGrenade;
        public AbilityAvailable(ServerData.Item.TypeE type, bool isFreezeGrenade = false)
        {
            AbilityType = type;
            IsFreezeGrenade = isFreezeGrenade;
        }

        /// <summary>
        /// Only the ability type is appended to the base command text; the freeze-grenade flag is
        /// left out.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}, Type: {1}", base.ToString(), AbilityType);
        }
    }
}
