/*
 * Empty command with no data, referencing the base command through global::.
 */
namespace Assets.Plugins.Evolution.Protocols.Battle
{
    internal sealed class FullReloadSuccessed : global::Evolution.Protocols.Command {
    }
}
