/*
 * Empty command with no fields; its type alone is the signal.
 */
namespace Evolution.Protocols.Battle
{
    internal sealed class BattleFirstWaveReady : Command
    {
    }
}
