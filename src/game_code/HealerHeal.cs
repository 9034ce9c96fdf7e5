/*
 * Immutable command holding one unit id; it can be constructed only inside the assembly.
 */
namespace Evolution.Protocols.Battle
{
    internal sealed class HealerHeal : Command
    {
        internal readonly int Id;

        internal HealerHeal(int id)
        {
            Id = id;
        }
    }
}
