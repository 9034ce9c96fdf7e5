/*
 * Immutable command carrying a single integer percent set at construction.
 */
namespace Evolution.Protocols.Battle
{
    internal sealed class PsyShotPercent : Command
    {
        public readonly int Percent;
        public PsyShotPercent(int percent)
        {
            Percent = percent;
        }
    }
}
