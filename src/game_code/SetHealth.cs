/*
 * Immutable command pairing a unit id with a health value; the constructor parameter named id
 * fills UnitId.
 */
namespace Evolution.Protocols.Battle
{
    internal sealed class SetHealth : Command
    {
        public readonly int UnitId;
        public readonly int Health;

        public SetHealth(int id, int health)
        {
            UnitId = id;
            Health = health;
        }
    }
}
