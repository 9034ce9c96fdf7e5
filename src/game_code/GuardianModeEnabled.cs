/*
 * Non-sealed immutable command holding a guardian id; it can be constructed only inside the
 * assembly.
 */
namespace Assets.Plugins.Evolution.Protocols.Battle
{
    internal class GuardianModeEnabled : global::Evolution.Protocols.Command
    {
        internal readonly int GuardianId;
        internal GuardianModeEnabled(int guardianId)
        {
            GuardianId = guardianId;
        }
    }
}
