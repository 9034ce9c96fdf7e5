/*
 * Command pairing MyId with EnemyId; unlike most commands here, its fields stay writable.
 */
namespace Evolution.Protocols.Battle
{
    public sealed class KillEnemy : Command
    {
        public int MyId;
        public int EnemyId;

        public KillEnemy(int myId, int enemyId)
        {
            MyId = myId;
            EnemyId = enemyId;
        }
    }
}
