/*
 * Immutable command holding the id of one unit.
 */
namespace Evolution.Protocols.Battle
{
    public sealed class NoAmmo : Command
    {
        public readonly int UnitId;

        public NoAmmo(int unitId)
        {
            UnitId = unitId;
        }
    }
}
