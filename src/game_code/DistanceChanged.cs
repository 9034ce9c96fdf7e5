/*
 * Immutable command pairing a unit id with a distance band taken from the enum nested in
 * MoveToDistance.
 */
namespace Evolution.Protocols.Battle
{
    internal sealed class DistanceChanged : Command
    {
        public readonly int UnitId;
        public readonly MoveToDistance.DistanceE Distance;

        public DistanceChanged(int unitId, MoveToDistance.DistanceE distance)
        {
            UnitId = unitId;
            Distance = distance;
        }
    }
}
