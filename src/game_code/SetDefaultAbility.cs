/*
 * Immutable command that enables or disables an item as the default ability; its ability type is
 * read from the item.
 */
using ServerData;
namespace Evolution.Protocols.Battle
{
    internal sealed class SetDefaultAbility : Command
    {
        public readonly Item Item;
        public readonly bool Enable;

        internal SetDefaultAbility(Item item, bool enable)
        {
            Item = item;
            Enable = enable;
        }

        public Item.TypeE AbilityType
        {
            get { return Item.Type; }
        }

        /// <summary>
        /// Only the type goes into the text; the enable flag is left out.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}, Type: {1}", base.ToString(), AbilityType);
        }
    }
}
