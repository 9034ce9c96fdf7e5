/*
 * Immutable command carrying a single health value.
 */
namespace Evolution.Protocols.Battle
{
    internal sealed class Ressurection : Command
    {
        public readonly int Health;

        public Ressurection(int health)
        {
            Health = health;
        }
    }
}
