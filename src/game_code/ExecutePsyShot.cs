/*
 * Immutable psy-shot command holding the attacking model unit, both ids, the damage, an enemy
 * health value and an amount of health added, each set from the constructor.
 */
using Evolution.GameModel;
namespace Evolution.Protocols.Battle
{
    public sealed class ExecutePsyShot : Command
    {
        public readonly int MyId;
        public readonly ModelUnit MyUnit;
        public readonly int EnemyId;
        public readonly int Damage;
        public readonly int EnemyHealth;
        public readonly int AddHealth;

        /// <summary>
        /// The attacker's id is passed separately rather than read from the unit, and the two are
        /// not checked against each other.
        /// </summary>
        public ExecutePsyShot(ModelUnit attacker, int id, int enemyId, int damage, int enemyHealth, int addHealth)
        {
            MyUnit = attacker;
            MyId = id;
            EnemyId = enemyId;
            Damage = damage;
            EnemyHealth = enemyHealth;
            AddHealth = addHealth;
        }
    }
}
