/*
 * Immutable command describing an ammo item applied on one arena side, together with its cooldown
 * and count.
 */
namespace Evolution.Protocols.Battle
{
    internal sealed class ApplyAmmo : Command
    {
        public readonly int Cooldown;
        public readonly int Count;
        public readonly ServerData.Item Item;
        public readonly ArenaSideE Side;

        internal ApplyAmmo(ArenaSideE side, ServerData.Item item, int cooldown, int count)
        {
            Item = item;
            Side = side;
            Cooldown = cooldown;
            Count = count;
        }

        /// <summary>
        /// Read from the stored item on each access rather than kept separately, so it always
        /// matches Item.Type.
        /// </summary>
        public ServerData.Item.TypeE AbilityType
        {
            get { return Item.Type; }
        }

        /// <summary>
        /// Count is not included in the text form.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}, Type: {1} Cooldown: {2} Side: {3}", base.ToString(), AbilityType, Cooldown, Side);
        }
    }
}
