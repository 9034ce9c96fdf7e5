/*
 * Mutable command naming the attacker id, the enemy id and a weapon.
 */
namespace Evolution.Protocols.Battle
{
    internal sealed class PrepareForAttack : Command
    {
        public int MyId;
        public int EnemyId;
        public WeaponE Weapon;
    }
}
