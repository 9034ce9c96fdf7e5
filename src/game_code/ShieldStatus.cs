/*
 * Immutable command telling whether to show or hide a unit's shield.
 */
namespace Evolution.Protocols.Battle
{
    internal sealed class ShieldStatus : Command
    {
        public readonly int UnitId;
        public readonly bool Show;

        public ShieldStatus(int unitId, bool show)
        {
            UnitId = unitId;
            Show = show;
        }

        /// <summary>
        /// Always the opposite of Show.
        /// </summary>
        public bool Hide { get { return !Show; } }
    }
}
