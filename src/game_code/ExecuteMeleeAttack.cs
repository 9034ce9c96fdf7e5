/*
 * Immutable melee-attack command built by copying values out of a shot command.
 */
namespace Evolution.Protocols.Battle
{
    public sealed class ExecuteMeleeAttack : Command
    {
        public readonly int MyId;
        public readonly string DamageType;
        public readonly int EnemyId;
        public readonly int Damage;
        public readonly int EnemyHealth;

        /// <summary>
        /// The values are copied once here, so later changes to the shot's writable damage and
        /// health fields do not reach this command.
        /// </summary>
        public ExecuteMeleeAttack(ExecuteShot shot)
        {
            MyId = shot.MyId;
            DamageType = shot.DamageType;
            EnemyId = shot.EnemyId;
            Damage = shot.Damage;
            EnemyHealth = shot.EnemyHealth;
        }
    }
}
