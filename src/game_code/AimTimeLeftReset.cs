/*
 * Immutable command holding a single unit id, set once in the constructor.
 */
namespace Evolution.Protocols.Battle
{
    internal sealed class AimTimeLeftReset : Command
    {
        public readonly int UnitId;

        public AimTimeLeftReset(int unitId)
        {
            UnitId = unitId;
        }
    }
}
