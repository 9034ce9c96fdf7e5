/*
 * Empty command with no data, deriving from the base command through a global-qualified name.
 */
namespace Assets.Plugins.Evolution.Protocols.Battle
{
    internal sealed class FullReloadFailed : global::Evolution.Protocols.Command {
    }
}
