/*
 * Immutable command placing a unit id into a slot with a timeout, optionally carrying info for a
 * summoned unit.
 */
namespace Evolution.Protocols.Battle
{
    internal sealed class AddNewUnitToBattle : Command
    {
        internal readonly int Id;
        internal readonly int Slot;
        internal readonly int Timeout;
        internal readonly bool Summoned;
        internal readonly BattleUnitInfo SummonedInfo;

        internal AddNewUnitToBattle(int id, int slot, int timeout, BattleUnitInfo summoned = null)
        {
            Id = id;
            Slot = slot;
            Timeout = timeout;
            // Summoned is derived rather than passed in: it is true exactly when summoned info is
            // supplied, so the two fields never disagree.
            Summoned = summoned != null;
            SummonedInfo = summoned;
        }
    }
}
