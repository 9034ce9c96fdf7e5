/*
 * Immutable command holding a unit id and a float time, both fixed at construction.
 */
namespace Evolution.Protocols.Battle
{
    internal sealed class BotSniperShotDiscard : Command
    {
        public readonly int UnitId;
        public readonly float Time;

        public BotSniperShotDiscard(int unitId, float time)
        {
            UnitId = unitId;
            Time = time;
        }
    }
}
