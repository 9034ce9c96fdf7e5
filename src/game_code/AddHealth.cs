/*
 * Plain mutable command holding a unit id, an amount of health added and a health value, all set
 * by field assignment.
 */
namespace Evolution.Protocols.Battle
{
    internal sealed class AddHealth : Command
    {
        public int UnitId;
        public int HealthAdded;
        public int Health;
    }
}
