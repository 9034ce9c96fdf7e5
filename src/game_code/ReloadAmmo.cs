/*
 * Mutable command holding a unit id, a timeout and a total time.
 */
namespace Evolution.Protocols.Battle
{
    internal sealed class ReloadAmmo : Command
    {
        public int UnitId;
        public int Timeout;
        public int TotalTime;
    }
}
