/*
 * Immutable command holding a unit id and a float preparation time, both set in the constructor.
 */
namespace Evolution.Protocols.Battle
{
    internal sealed class PrepareMoveToDistance : Command
    {
        public readonly int UnitId;
        public readonly float PrepareTime;

        public PrepareMoveToDistance(int unitId, float prepareTime)
        {
            UnitId = unitId;
            this.PrepareTime = prepareTime;
        }
    }
}
