/*
 * Immutable command holding a unit id and a start flag, both set once in the constructor.
 */
namespace Evolution.Protocols.Battle
{
    internal sealed class BotSniperShotMode : Command
    {
        public readonly int UnitId;
        public readonly bool Start;

        public BotSniperShotMode(int unitId, bool start)
        {
            UnitId = unitId;
            Start = start;
        }
    }
}
