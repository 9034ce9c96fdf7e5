/*
 * Plain mutable command holding a unit id, a damage amount and a health value.
 */
namespace Evolution.Protocols.Battle
{
    internal sealed class ApplyDamage : Command
    {
        public int UnitId;
        public int Damage;
        public int Health;
    }
}
