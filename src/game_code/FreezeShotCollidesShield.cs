/*
 * Immutable command carrying only the enemy id, set once in the constructor.
 */
namespace Evolution.Protocols.Battle
{
    public sealed class FreezeShotCollidesShield : Command
    {
        public readonly int EnemyId;

        public FreezeShotCollidesShield(int enemyId)
        {
            EnemyId = enemyId;
        }
    }
}
