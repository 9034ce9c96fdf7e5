/*
 * Immutable command carrying a single float time set at construction.
 */
namespace Assets.Plugins.Evolution.Protocols.Battle
{
    internal sealed class PreDeathFreeze : global::Evolution.Protocols.Command
    {
        public readonly float Time;

        public PreDeathFreeze(float time)
        {
            Time = time;
        }
    }
}
