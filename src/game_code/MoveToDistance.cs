/*
 * Mutable command moving a unit to one of three distance bands over a move time, plus an extension
 * that maps a pair of bands to a flight-time factor based on the nearer one.
 */
namespace Evolution.Protocols.Battle
{
    internal sealed class MoveToDistance : Command
    {
        /// <summary>
        /// Declared in the order Far, Middle, Near, so Far is the zero default.
        /// </summary>
        public enum DistanceE
        {
            Far,
            Middle,
            Near
        }

        public int UnitId;
        public DistanceE Distance;
        public float MoveTime;
    }

    internal static class MoveToDistanceExt
    {
        /// <summary>
        /// Uses the nearer of the two bands: Near gives 0.3, Middle 0.5 and Far 1; for example, Far
        /// and Middle yield 0.5.
        /// </summary>
        public static float FlyTimeK(this MoveToDistance.DistanceE self, MoveToDistance.DistanceE other)
        {
            MoveToDistance.DistanceE value = Min(self, other);
            if (value == MoveToDistance.DistanceE.Near) return 0.3f;
            if (value == MoveToDistance.DistanceE.Middle) return 0.5f;
            return 1f;
        }

        /// <summary>
        /// Nearness is decided by explicit checks, not by the enums' numeric values.
        /// </summary>
        private static MoveToDistance.DistanceE Min(MoveToDistance.DistanceE value, MoveToDistance.DistanceE other)
        {
            if (value == MoveToDistance.DistanceE.Near || other == MoveToDistance.DistanceE.Near) return MoveToDistance.DistanceE.Near;
            if (value == MoveToDistance.DistanceE.Middle || other == MoveToDistance.DistanceE.Middle) return MoveToDistance.DistanceE.Middle;
            return MoveToDistance.DistanceE.Far;
        }
    }
}
