using Evolution.GameModel;
using ServerData;

namespace Evolution.Protocols.Battle
{
	/// <summary>Show a hit on a unit (EnemyId) by another (MyId): a shot or melee attack, a wings shot
	/// or a psy shot.</summary>
	public sealed class ShowAttackDamage : Command
	{
		public readonly int MyId;
		public readonly int EnemyId;
		public int Damage;
		public readonly int EnemyHealth;
		public readonly WeaponE AttackWeapon;
		public readonly string DamageType;
		public bool IsCrit;
		public readonly bool IsMainDamage = true;
		public readonly bool ShowBlock;
		public readonly bool IsPsyShot;
		public readonly Item MeleeWeapon;
		public bool IsDotDamage;

		/// <summary>A shot or, with its melee weapon, a melee attack; showBlock: the armour took it.</summary>
		public ShowAttackDamage(ExecuteShot shot, Item meleeWeapon, bool showBlock)
		{
			MyId = shot.MyId;
			EnemyId = shot.EnemyId;
			Damage = shot.Damage;
			EnemyHealth = shot.EnemyHealth;
			AttackWeapon = shot.AttackWeapon;
			DamageType = shot.DamageType;
			IsCrit = shot.IsCrit;
			MeleeWeapon = meleeWeapon;
			ShowBlock = showBlock;
		}

		/// <summary>A wings shot; isMainDamage: the unit in the slot aimed at.</summary>
		public ShowAttackDamage(int attackerId, ModelUnit attacker, int damage, int enemyId, int enemyHealth, bool isMainDamage)
		{
			MyId = attackerId;
			EnemyId = enemyId;
			Damage = damage;
			EnemyHealth = enemyHealth;
			IsMainDamage = isMainDamage;
			AttackWeapon = attacker.CurrentInBattleWeaponParams.Type;
			DamageType = SkillsLiterals.DamageTypeWings;
		}

		public ShowAttackDamage(ExecutePsyShot shot)
		{
			MyId = shot.MyId;
			EnemyId = shot.EnemyId;
			Damage = shot.Damage;
			EnemyHealth = shot.EnemyHealth;
			IsPsyShot = true;
		}

		public bool IsMeleeAttack
		{
			get { return MeleeWeapon != null; }
		}
	}
}
