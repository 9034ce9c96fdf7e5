/*
 * Empty command; its type alone carries the signal, with no data.
 */
namespace Evolution.Protocols.Battle
{
    internal sealed class RessurectionShowBank : Command
    {
    }
}
