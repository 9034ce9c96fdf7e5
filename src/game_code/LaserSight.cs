/*
 * Immutable command switching a unit's laser sight on or off, with an optional time that defaults
 * to zero.
 */
namespace Evolution.Protocols.Battle
{
    internal sealed class LaserSight : Command
    {
        public readonly int UnitId;
        public readonly bool On;
        public readonly float Time;

        public LaserSight(int unitId, bool isOn, float time = 0f)
        {
            UnitId = unitId;
            On = isOn;
            Time = time;
        }

        /// <summary>
        /// Derived from On, so the two can never disagree.
        /// </summary>
        public bool Off { get { return !On; } }
    }
}
