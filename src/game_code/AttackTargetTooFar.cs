/*
 * Empty command with no data; its type alone signals the event.
 */
namespace Evolution.Protocols.Battle {
    internal sealed class AttackTargetTooFar : Command {
    }
}
