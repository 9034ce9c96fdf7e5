/*
 * Immutable wings-shot command holding the attacking model unit, its id, the enemy id, the damage
 * and an enemy health value.
 */
using Evolution.GameModel;
namespace Evolution.Protocols.Battle
{
    public sealed class ExecuteWingsShot : Command
    {
        public readonly int MyId;
        public readonly ModelUnit MyUnit;
        public readonly int EnemyId;
        public readonly int Damage;
        public readonly int EnemyHealth;

        /// <summary>
        /// The id is given separately from the unit and is not compared with it.
        /// </summary>
        public ExecuteWingsShot(ModelUnit attacker, int id, int enemyId, int damage, int enemyHealth)
        {
            MyUnit = attacker;
            MyId = id;
            EnemyId = enemyId;
            Damage = damage;
            EnemyHealth = enemyHealth;
        }
    }
}
