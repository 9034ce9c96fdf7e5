/*
 * Shot command built from attacker and target battle data; the weapon type and timeout are fixed
 * from the attacker's current weapon at creation, while damage, ammo, aim, crit and miss fields
 * stay writable so they can be filled in later.
 */
using Evolution.Battle.LocalServer;
namespace Evolution.Protocols.Battle
{
    public sealed class ExecuteShot : Command
    {
        /// <summary>
        /// Members start at 1, so default(TypeE) matches none of them; the Type field is
        /// initialised to Normal instead, and AimAmount starts at 1.0.
        /// </summary>
        public enum TypeE
        {
            Normal = 1,
            Headshot = 2,
            Lasershot = 3,
            BotHeadshot = 4,
            Supershot = 5
        }

        public readonly UnitBattleData Attacker;
        public readonly UnitBattleData Target;
        public string DamageType;
        public int Damage;
        public int EnemyHealth;
        public int Ammo;
        public float AimAmount = 1.0f;
        public bool IsCrit;
        public bool IsMiss;

        public readonly WeaponE AttackWeapon;

        public readonly float Timeout;

        public TypeE Type = TypeE.Normal;


        public ExecuteShot(UnitBattleData attacker, UnitBattleData target)
        {
            Attacker = attacker;
            Target = target;

            // Timeout and weapon type are copied out here, so a later weapon change on the
            // attacker does not alter this shot.
            WeaponParams attackedWeapon = attacker.Model.CurrentInBattleWeaponParams;

            Timeout = attackedWeapon.Timeout;
            AttackWeapon = attackedWeapon.Type;
        }

        /// <summary>
        /// Both ids are read from the stored battle data on every access.
        /// </summary>
        public int MyId { get { return Attacker.Id; } }
        public int EnemyId { get { return Target.Id; } }
    }
}
