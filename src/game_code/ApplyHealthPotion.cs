/*
 * Immutable command for a health potion item used on one arena side, carrying its cooldown, its
 * count and an array of per-unit health changes.
 */
namespace Evolution.Protocols.Battle
{
    internal sealed class ApplyHealthPotion : Command
    {
        public readonly int Cooldown;
        public readonly int Count;
        public readonly UnitHealthChange[] HealthChange;
        public readonly ServerData.Item Item;
        public readonly ArenaSideE Side;

        /// <summary>
        /// The health-change array is stored by reference, so later edits to the caller's array
        /// show through this command.
        /// </summary>
        internal ApplyHealthPotion(ArenaSideE side, ServerData.Item item, int cooldown, int count, UnitHealthChange[] healthChange)
        {
            Item = item;
            HealthChange = healthChange;
            Side = side;
            Cooldown = cooldown;
            Count = count;
        }

        /// <summary>
        /// Taken from the stored item each time it is read.
        /// </summary>
        public ServerData.Item.TypeE AbilityType
        {
            get { return Item.Type; }
        }

        /// <summary>
        /// Count and health changes are left out of the text.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}, Type: {1} Cooldown: {2} Side: {3}", base.ToString(), AbilityType, Cooldown, Side);
        }
    }
}
