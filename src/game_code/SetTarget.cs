/*
 * Immutable command holding a unit id and a target id, both set in the constructor.
 */
namespace Evolution.Protocols.Battle
{
    internal sealed class SetTarget : Command
    {
        public readonly int UnitId;
        public readonly int TargetId;

        public SetTarget(int unitId, int targetId)
        {
            UnitId = unitId;
            TargetId = targetId;
        }
    }
}
