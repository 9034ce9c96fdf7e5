/*
 * Empty command with no fields; only its type signals the event.
 */
namespace Evolution.Protocols.Battle
{
    internal sealed class FinishSniperShotMode : Command
    {
    }
}
