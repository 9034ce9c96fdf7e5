/*
 * Immutable command holding the shooter as MyId and the enemy id, both taken from the constructor
 * arguments.
 */
namespace Evolution.Protocols.Battle
{
    public sealed class ExecuteFreezeShot : Command
    {
        public readonly int MyId;
        public readonly int EnemyId;

        public ExecuteFreezeShot(int id, int enemyId)
        {
            MyId = id;
            EnemyId = enemyId;
        }
    }
}
