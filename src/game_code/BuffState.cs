/*
 * Immutable command pairing a buff item with a count and an index, all set once in the
 * constructor.
 */
using ServerData;
namespace Evolution.Protocols.Battle
{
    internal sealed class BuffState : Command
    {
        public readonly Item Item;
        public readonly int Count;
        public readonly int Index;

        public BuffState(Item item, int count, int index)
        {
            Item = item;
            Count = count;
            Index = index;
        }
    }
}
