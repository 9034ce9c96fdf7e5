/*
 * Per-unit visual-effect configuration that maps weapon, damage type, crit, distance and ability
 * events to effect prefabs and the bone names where they appear. Lookup methods (shoot, damage,
 * death) only resolve a prefab and bone names through out parameters and leave spawning to the
 * caller. The Cast methods spawn directly through BattleController.I.FxManager, finding bones by
 * name under this object's parent transform. The static FxEnabled flag gates every lookup and cast
 * across all instances. Looping effects (prepare-move, captain buff, wing-attack preparing) are
 * tracked in private lists so their paired Kill methods can remove every instance spawned since
 * the last kill.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using Evolution.GameModel;
using UnityEngine;
using Object = UnityEngine.Object;

#endregion

/// <summary>
/// Because of ExecuteInEditMode, Start and the rest of the component lifecycle also run in the
/// editor, so the cache warning in Start can appear while editing scenes.
/// </summary>
[ExecuteInEditMode]
public class ContentFxs : MonoBehaviour
{
	public enum DamageTypeE
	{
		Normal = 0,
		Chemical = 1,
		Fire = 2,
		Energy = 3,
		Combastion = 4
	}

	public enum WeaponTypeE
	{
		Machinegun = 0,
		Pistol = 1,
		Shotgun = 2,
		None = 3,
		Heavygun = 4
	}

	/// <summary>
	/// Base for the effect entries: holds candidate bone names and decides whether an effect goes
	/// to one random bone or to all of them.
	/// </summary>
	public class WithPositions
	{
		public string[] Positions;
		public bool AtAllPosition;

		/// <summary>
		/// Returns a non-null array. With AtAllPosition false, one name is picked at random and an
		/// empty pick falls back to defaultName. For example, Positions {"a", ""} yields {"a"} or
		/// {defaultName}. With AtAllPosition true, the whole array is returned as is, empty strings
		/// included. Null or empty Positions yield {defaultName}.
		/// </summary>
		public string[] GetPosition(string defaultName)
		{
			if (Positions != null && Positions.Length > 0)
			{
				if (AtAllPosition == false)
				{
					// Unity's integer Random.Range excludes the upper bound, so the index is
					// always within 0..Length-1.
					string pname = Positions[UnityEngine.Random.Range(0, Positions.Length)];
					if (string.IsNullOrEmpty(pname))
						return new string[] { defaultName };
					return new string[] { pname };
				}
				return Positions;
			}
			return new string[] { defaultName };
		}
	}

	[Serializable]
	public class DamageEffectEntry : WithPositions
	{
		public GameObject Fx;
		public GameObject CritFx;
		public DamageTypeE DamageType;
		public bool InNearDistance;

		public GameObject GetFx(bool isCrit)
		{
			if (isCrit && CritFx != null)
				return CritFx;
			else
				return Fx;
		}
	}

	[Serializable]
	public class ShootEffectEntry : WithPositions
	{
		public GameObject Fx;
		public WeaponTypeE Weapon;
		public DamageTypeE DamageType;
		/// <summary>
		/// Read by GetShootFxPrefab and returned to the caller as the delay; an empty AnimationName
		/// makes the entry match any animation.
		/// </summary>
		public float DelaySeconds;
		public string AnimationName;
	}

	[Serializable]
	public class BulletDamageEffectEntry : WithPositions
	{
		public GameObject Fx;
		public WeaponTypeE Weapon;
		public DamageTypeE DamageType;
	}

	[Serializable]
	public class EffectEntry : WithPositions
	{
		public GameObject Fx;
	}

	/// <summary>
	/// Default bone name for shoot effects; the ability casts also look it up on the weapon object.
	/// </summary>
	private const string _shootPos = "wpn_fire";

	/// <summary>
	/// Static, so switching it off silences effects on every ContentFxs at once; lookups then
	/// return null outputs and casts spawn nothing.
	/// </summary>
	internal static bool FxEnabled = true;

	/// <summary>
	/// Only checked in Start, where both being empty triggers a logged warning.
	/// </summary>
	public Transform[] HitTransforms;
	public Transform[] MissTransforms;

	public EffectEntry SuperShot;
	public float SuperShotAnimationLength;
	public float SuperShotDelay;
	public ShootEffectEntry DefaultShoot;
	public ShootEffectEntry[] Shoots;

	public DamageEffectEntry DefaultDamage;
	public DamageEffectEntry[] Damages;
	public BulletDamageEffectEntry[] BulletDamages;

	public string ThrowGrenadeBoneName;

	/// <summary>
	/// Bone used for non-crit damage; GetDamageFxPrefab falls back to "pos_spinecenter" when it is
	/// empty, and the DoT casts use it when their entry has no positions.
	/// </summary>
	public string NormalDamagePos;
	public string CritDamagePos;

	public DamageEffectEntry[] OnDeath;

	public EffectEntry Heal;
	public EffectEntry BuffBullet;
	public EffectEntry PrepareMoveToDistance;

	public string BulletPrefabName = string.Empty;

	public EffectEntry SniperDamage;

	public EffectEntry MeleeDamage;
	public GameObject MeleeTrailPrefab;
	public string MeleeTrailBoneName;

	/// <summary>
	/// Instances spawned by CastPrepareMoveToDistance, kept until KillPrepareMoveToDistanceFx
	/// destroys them.
	/// </summary>
	private List<GameObject> _prepareMoveToDistanceFx = new List<GameObject>();

	public EffectEntry CapitanBuffEffect;
	private List<GameObject> _capitanBuffEffectInstances = new List<GameObject>();

	public EffectEntry DeathEffect;
	public float DeathEffectDelay;
	public bool AddDeathEffectToHierarchy;

	public EffectEntry CritEffect;

	public EffectEntry PsyDamageEffect;
	public EffectEntry PsyDeathEffect;

	public EffectEntry ShotgunAbility;
	public EffectEntry MachineGunAbility;
	public EffectEntry MachineGunAbilityDamage;
	public EffectEntry BlockDamage;

	public EffectEntry DotCorrosionDamage;
	public EffectEntry DotCombastionDamage;
	public DamageEffectEntry[] SuperShotDamages;

	public EffectEntry HealerEffect;

	public EffectEntry WingAttackPreparing;
	private List<GameObject> _wingAttackPreparingInstances = new List<GameObject>();
	public EffectEntry WingAttack;

	/// <summary>
	/// Logs the "HIT_MISS_CACHE_NEED_TO_BE_UPDATED" key with this object's name when neither hit
	/// nor miss transforms are set; nothing else is initialised here.
	/// </summary>
	private void Start()
	{
		if (HitTransforms.Length == 0
		&& MissTransforms.Length == 0)
			Utils.LogForce("HIT_MISS_CACHE_NEED_TO_BE_UPDATED", name);
	}

	/// <summary>
	/// Copies by reference: the arrays and entry objects end up shared with other, so editing an
	/// entry through one component changes it for both. SuperShotAnimationLength,
	/// AddDeathEffectToHierarchy and the private instance lists are left unchanged.
	/// </summary>
	internal void CopyFrom(ContentFxs other)
	{
		HitTransforms = other.HitTransforms;
		MissTransforms = other.MissTransforms;
		ThrowGrenadeBoneName = other.ThrowGrenadeBoneName;
		NormalDamagePos = other.NormalDamagePos;
		CritDamagePos = other.CritDamagePos;
		BulletPrefabName = other.BulletPrefabName;
		DefaultDamage = other.DefaultDamage;
		Damages = other.Damages;
		DefaultShoot = other.DefaultShoot;
		Shoots = other.Shoots;
		Heal = other.Heal;
		BuffBullet = other.BuffBullet;
		OnDeath = other.OnDeath;
		BulletDamages = other.BulletDamages;
		PrepareMoveToDistance = other.PrepareMoveToDistance;
		SniperDamage = other.SniperDamage;
		MeleeDamage = other.MeleeDamage;
		MeleeTrailPrefab = other.MeleeTrailPrefab;
		MeleeTrailBoneName = other.MeleeTrailBoneName;
		CapitanBuffEffect = other.CapitanBuffEffect;
		DeathEffect = other.DeathEffect;
		DeathEffectDelay = other.DeathEffectDelay;
		CritEffect = other.CritEffect;
		PsyDamageEffect = other.PsyDamageEffect;
		PsyDeathEffect = other.PsyDeathEffect;
		ShotgunAbility = other.ShotgunAbility;
		MachineGunAbility = other.MachineGunAbility;
		MachineGunAbilityDamage = other.MachineGunAbilityDamage;
		BlockDamage = other.BlockDamage;
		DotCorrosionDamage = other.DotCorrosionDamage;
		DotCombastionDamage = other.DotCombastionDamage;
		SuperShot = other.SuperShot;
		SuperShotDelay = other.SuperShotDelay;
		SuperShotDamages = other.SuperShotDamages;
		HealerEffect = other.HealerEffect;
		WingAttackPreparing = other.WingAttackPreparing;
		WingAttack = other.WingAttack;
	}

	/// <summary>
	/// Maps the game's damage-type string to DamageTypeE by exact, case-sensitive comparison. Null
	/// or any unlisted string gives Normal, so effects for unknown damage fall through to Normal
	/// entries.
	/// </summary>
	public static DamageTypeE GetDamageType(string damage)
	{
		DamageTypeE dmtypeEnum = DamageTypeE.Normal;
		if (damage == "DamTypeChemical")
			dmtypeEnum = DamageTypeE.Chemical;
		else if (damage == "DamTypeSpecial")
			dmtypeEnum = DamageTypeE.Energy;
		else if (damage == "DamTypeFire")
			dmtypeEnum = DamageTypeE.Fire;
		else if (damage == "DamageTypeCombastion")
			dmtypeEnum = DamageTypeE.Combastion;
		return dmtypeEnum;
	}

	/// <summary>
	/// Any WeaponE value not listed, including None, maps to WeaponTypeE.None.
	/// </summary>
	public static WeaponTypeE GetWeaponType(WeaponE weapon)
	{
		WeaponTypeE weaponEnum = WeaponTypeE.None;
		if (weapon == WeaponE.Pistol)
			weaponEnum = WeaponTypeE.Pistol;
		else if (weapon == WeaponE.Shotgun)
			weaponEnum = WeaponTypeE.Shotgun;
		else if (weapon == WeaponE.MachineGun)
			weaponEnum = WeaponTypeE.Machinegun;
		else if (weapon == WeaponE.Heavygun)
			weaponEnum = WeaponTypeE.Heavygun;
		return weaponEnum;
	}

	/// <summary>
	/// Resolves a shoot effect without spawning it. The outputs start as null/0, so a disabled or
	/// unmatched lookup returns nothing. For example, a shotgun with "DamTypeFire" takes the first
	/// Shoots entry with Weapon Shotgun, DamageType Fire and a prefab, provided its AnimationName
	/// is empty or equals animName. If none matches, DefaultShoot is used.
	/// </summary>
	public void GetShootFxPrefab(WeaponE weapon, string damage
		, string animName
		, out string[] bonesName, out GameObject fxPrefab
		, out float delay)
	{
		bonesName = null;
		fxPrefab = null;
		delay = 0;
		if (!FxEnabled)
			return;
		DamageTypeE dmtypeEnum = GetDamageType(damage);
		WeaponTypeE weaponEnum = GetWeaponType(weapon);

		if (Shoots != null && Shoots.Length > 0)
		{
			// Entries are scanned in array order and the first match wins, so a more specific
			// entry with an AnimationName must come before a generic one with the same weapon and
			// damage type.
			foreach (ShootEffectEntry effect in Shoots)
				if (effect.DamageType == dmtypeEnum && effect.Weapon == weaponEnum && effect.Fx != null)
				{
					if (string.IsNullOrEmpty(effect.AnimationName) || effect.AnimationName == animName)
					{
						bonesName = effect.GetPosition(_shootPos);
						if (bonesName != null)
						{
							fxPrefab = effect.Fx;
							delay = effect.DelaySeconds;
							break;
						}
					}
				}
		}

		// The fallback applies only when no entry produced a prefab, so DefaultShoot never
		// overrides a match.
		if (fxPrefab == null && DefaultShoot != null && DefaultShoot.Fx != null)
		{
			bonesName = DefaultShoot.GetPosition(_shootPos);
			if (bonesName != null)
			{
				fxPrefab = DefaultShoot.Fx;
				delay = DefaultShoot.DelaySeconds;
			}
		}
	}

	internal void GetBulletDamageFxPrefab(WeaponE weapon, string damage
			, out string boneName, out GameObject fxPrefab)
	{
		if (weapon == WeaponE.None)
			weapon = WeaponE.Pistol;
		boneName = null;
		fxPrefab = null;
	}

	/// <summary>
	/// Sniper hits short-circuit every other rule. Otherwise the first Damages entry with the
	/// matching damage type and distance class is used, then DefaultDamage. The bone depends only
	/// on isCrit. For example, a crit Chemical hit on the player takes the first Chemical entry
	/// with InNearDistance set, using its CritFx if present, at CritDamagePos or "pos_head".
	/// </summary>
	public void GetDamageFxPrefab(ModelUnit.RoleE targetRole, WeaponE weapon, string damage, bool isCrit, bool isSniper
		, out string boneName, out GameObject fxPrefab)
	{
		boneName = null;
		fxPrefab = null;
		if (!FxEnabled)
			return;

		// The sniper branch takes the first configured position rather than a random one. When
		// there are none it uses CritDamagePos as is, without the "pos_head" default applied
		// further down.
		if (isSniper && SniperDamage != null)
		{
			fxPrefab = SniperDamage.Fx;
			if (SniperDamage.Positions.Length > 0)
				boneName = SniperDamage.Positions[0];
			else
				boneName = CritDamagePos;
			return;
		}

		DamageTypeE dmtypeEnum = GetDamageType(damage);
		if (Damages != null && Damages.Length > 0)
		{
			foreach (DamageEffectEntry effect in Damages)
			{
				if (effect.DamageType == dmtypeEnum)
				{
					// A hit counts as near only when the target's role is Player, so only entries
					// whose InNearDistance equals that flag are eligible.
					bool isNear = targetRole == ModelUnit.RoleE.Player;
					if (isNear && effect.InNearDistance)
					{
						fxPrefab = effect.GetFx(isCrit);
						break;
					}
					else if (isNear == false && effect.InNearDistance == false)
					{
						fxPrefab = effect.GetFx(isCrit);
						break;
					}
				}
			}
		}

		// DefaultDamage also covers a matched entry whose chosen prefab is null, because the check
		// is on the result rather than on whether a match occurred.
		if (DefaultDamage != null && fxPrefab == null)
			fxPrefab = DefaultDamage.GetFx(isCrit);

		// The bone is set only when a prefab was found, so callers can treat a null boneName as
		// "nothing to show".
		if (fxPrefab != null)
		{
			if (isCrit)
				boneName = string.IsNullOrEmpty(CritDamagePos) ? "pos_head" : CritDamagePos;
			else
				boneName = string.IsNullOrEmpty(NormalDamagePos) ? "pos_spinecenter" : NormalDamagePos;
		}
	}

	/// <summary>
	/// Death effects have no default entry: when no OnDeath entry matches the damage type, both
	/// outputs stay null.
	/// </summary>
	public void GetDeathFxPrefab(string damage, out string boneName, out GameObject fxPrefab)
	{
		boneName = null;
		fxPrefab = null;
		if (!FxEnabled)
			return;

		DamageTypeE dmtypeEnum = GetDamageType(damage);
		if (OnDeath != null && OnDeath.Length > 0)
			foreach (DamageEffectEntry effect in OnDeath)
				if (effect.DamageType == dmtypeEnum)
				{
					fxPrefab = effect.Fx;
					string[] bones = effect.GetPosition("pos_spinecenter");
					// GetPosition returns either one name or all of them, so this random pick
					// places an AtAllPosition entry at just one of its bones.
					boneName = bones[UnityEngine.Random.Range(0, bones.Length)];
					break;
				}
	}

	/// <summary>
	/// Spawns one heal effect per valid bone. Each is created unparented and moved to the bone's
	/// current position, so it stays put instead of following the unit. Empty names and bones that
	/// are not found are skipped.
	/// </summary>
	internal void CastHeal()
	{
		if (!FxEnabled)
			return;

		if (Heal.Fx == null || Heal.Positions == null || Heal.Positions.Length == 0)
			return;

		foreach (string position in Heal.Positions)
		{
			if (string.IsNullOrEmpty(position))
				continue;
			Transform tr = gameObject.transform.parent.FindChildByName(position);
			if (tr == null)
				continue;
			GameObject fx = BattleController.I.FxManager.NewFx(Heal.Fx, default(FxParams));
			fx.transform.position = tr.transform.position;
		}
	}

	/// <summary>
	/// Unlike CastHeal, each buff effect is parented to its bone and therefore follows the
	/// animation.
	/// </summary>
	internal void CastBuffBullet()
	{
		if (!FxEnabled)
			return;

		if (BuffBullet.Fx == null || BuffBullet.Positions == null || BuffBullet.Positions.Length == 0)
			return;

		foreach (string position in BuffBullet.Positions)
		{
			if (string.IsNullOrEmpty(position))
				continue;
			Transform tr = gameObject.transform.parent.FindChildByName(position);
			if (tr == null)
				continue;
			BattleController.I.FxManager.NewFx(BuffBullet.Fx, default(FxParams), tr.transform);
		}
	}

	/// <summary>
	/// Spawns a single instance attached to this object's own transform. Positions only has to be
	/// non-empty to enable it. Each call adds another tracked instance, so repeated calls stack
	/// until the Kill method runs.
	/// </summary>
	internal void CastPrepareMoveToDistance()
	{
		if (!FxEnabled)
			return;

		if (PrepareMoveToDistance.Fx == null || PrepareMoveToDistance.Positions == null || PrepareMoveToDistance.Positions.Length == 0)
			return;

		_prepareMoveToDistanceFx.Add(BattleController.I.FxManager.NewFx(PrepareMoveToDistance.Fx, new FxParams(0f, false), gameObject.transform));
	}

	/// <summary>
	/// Kills every tracked instance and then clears the list, so a second call does nothing.
	/// </summary>
	internal void KillPrepareMoveToDistanceFx()
	{
		if (_prepareMoveToDistanceFx != null)
		{
			foreach (GameObject fx in _prepareMoveToDistanceFx)
				BattleController.I.FxManager.KillFx(fx);
			_prepareMoveToDistanceFx.Clear();
		}
	}

	/// <summary>
	/// One tracked instance per valid bone; KillCapitanBuffEffect removes them all.
	/// </summary>
	internal void CastCapitanBuffEffect()
	{
		if (!FxEnabled)
			return;

		if (CapitanBuffEffect.Fx == null || CapitanBuffEffect.Positions == null || CapitanBuffEffect.Positions.Length == 0)
			return;

		foreach (string position in CapitanBuffEffect.Positions)
		{
			if (string.IsNullOrEmpty(position))
				continue;
			Transform tr = gameObject.transform.parent.FindChildByName(position);
			if (tr == null)
				continue;
			_capitanBuffEffectInstances.Add(BattleController.I.FxManager.NewFx(CapitanBuffEffect.Fx, default(FxParams), tr.transform));
		}
	}

	internal void KillCapitanBuffEffect()
	{
		if (_capitanBuffEffectInstances != null)
		{
			foreach (GameObject fx in _capitanBuffEffectInstances)
				BattleController.I.FxManager.KillFx(fx);
			_capitanBuffEffectInstances.Clear();
		}
	}

	/// <summary>
	/// Passes every configured shoot, damage, crit, death and bullet-damage prefab to Touch; Shoots
	/// and Damages are iterated without a null check on the arrays themselves.
	/// </summary>
	internal void InitCaches()
	{
		if (DefaultShoot != null)
			Touch(DefaultShoot.Fx);
		foreach (ShootEffectEntry shootEffect in Shoots)
			if (shootEffect != null)
				Touch(shootEffect.Fx);
		if (DefaultDamage != null)
		{
			Touch(DefaultDamage.Fx);
			Touch(DefaultDamage.CritFx);
		}
		foreach (DamageEffectEntry damageEffect in Damages)
			if (damageEffect != null)
			{
				Touch(damageEffect.Fx);
				Touch(damageEffect.CritFx);
			}
		if (OnDeath != null)
			foreach (DamageEffectEntry damageEffect in OnDeath)
				Touch(damageEffect.Fx);
		if (BulletDamages != null)
			foreach (BulletDamageEffectEntry dmg in BulletDamages)
				Touch(dmg.Fx);
	}

	private void Touch(GameObject prefab)
	{
	}

	/// <summary>
	/// Same placement as CastHeal: spawned detached at each bone's position, with a null check on
	/// the entry itself as well.
	/// </summary>
	internal void CastMeleeDamage()
	{
		if (!FxEnabled)
			return;

		if (MeleeDamage == null || MeleeDamage.Fx == null || MeleeDamage.Positions == null || MeleeDamage.Positions.Length == 0)
			return;

		foreach (string position in MeleeDamage.Positions)
		{
			if (string.IsNullOrEmpty(position))
				continue;
			Transform tr = gameObject.transform.parent.FindChildByName(position);
			if (tr == null)
				continue;
			GameObject fx = BattleController.I.FxManager.NewFx(MeleeDamage.Fx, default(FxParams));
			fx.transform.position = tr.transform.position;
		}
	}

	/// <summary>
	/// The trail is parented to the named bone so it follows the melee swing; a missing prefab,
	/// empty name or unfound bone spawns nothing.
	/// </summary>
	internal void CastMeleeTrail()
	{
		if (!FxEnabled)
			return;

		if (MeleeTrailPrefab == null || string.IsNullOrEmpty(MeleeTrailBoneName))
			return;
		Transform tr = gameObject.transform.parent.FindChildByName(MeleeTrailBoneName);
		if (tr != null)
		{
			BattleController.I.FxManager.NewFx(MeleeTrailPrefab, default(FxParams), tr);
		}
	}

	/// <summary>
	/// The entry checks happen before any delay. With a positive delay the spawn runs later through
	/// a coroutine on this component, so it depends on this component still running when the delay
	/// ends.
	/// </summary>
	internal void CastDeathEffect()
	{
		if (!FxEnabled)
			return;

		if (DeathEffect.Fx == null || DeathEffect.Positions == null || DeathEffect.Positions.Length == 0)
			return;

		if (DeathEffectDelay <= 0)
			CastDeathEffectPrivate();
		else
		{
			StartCoroutine(Utils.DoSecondsLater(this, DeathEffectDelay, () => CastDeathEffectPrivate()));
		}
	}

	/// <summary>
	/// Spawns at each bone under the bone. When AddDeathEffectToHierarchy is false, each effect is
	/// detached afterwards so it keeps its world position but no longer moves with, or goes away
	/// with, the unit's hierarchy.
	/// </summary>
	private void CastDeathEffectPrivate()
	{
		foreach (string position in DeathEffect.Positions)
		{
			if (string.IsNullOrEmpty(position))
				continue;
			Transform tr = gameObject.transform.parent.FindChildByName(position);
			if (tr == null)
				continue;
			GameObject fx = BattleController.I.FxManager.NewFx(DeathEffect.Fx, default(FxParams), tr.transform);
			if (fx != null && AddDeathEffectToHierarchy == false)
				fx.transform.parent = null;
		}
	}

	/// <summary>
	/// Parented to each valid bone, like CastBuffBullet.
	/// </summary>
	internal void CastCritEffect()
	{
		if (!FxEnabled)
			return;

		if (CritEffect.Fx == null || CritEffect.Positions == null || CritEffect.Positions.Length == 0)
			return;

		foreach (string position in CritEffect.Positions)
		{
			if (string.IsNullOrEmpty(position))
				continue;

			Transform tr = gameObject.transform.parent.FindChildByName(position);
			if (tr == null)
				continue;

			BattleController.I.FxManager.NewFx(CritEffect.Fx, default(FxParams), tr.transform);
		}
	}

	/// <summary>
	/// Parented to each valid bone; CastPsyDeath below instead places detached copies at the bones'
	/// positions.
	/// </summary>
	internal void CastPsyDamage()
	{
		if (!FxEnabled)
			return;

		if (PsyDamageEffect.Fx == null || PsyDamageEffect.Positions == null || PsyDamageEffect.Positions.Length == 0)
			return;

		foreach (string position in PsyDamageEffect.Positions)
		{
			if (string.IsNullOrEmpty(position))
				continue;

			Transform tr = gameObject.transform.parent.FindChildByName(position);
			if (tr == null)
				continue;

			BattleController.I.FxManager.NewFx(PsyDamageEffect.Fx, default(FxParams), tr.transform);
		}
	}

	internal void CastPsyDeath()
	{
		if (!FxEnabled)
			return;

		if (PsyDeathEffect.Fx == null || PsyDeathEffect.Positions == null || PsyDeathEffect.Positions.Length == 0)
			return;

		foreach (string position in PsyDeathEffect.Positions)
		{
			if (string.IsNullOrEmpty(position))
				continue;

			Transform tr = gameObject.transform.parent.FindChildByName(position);
			if (tr == null)
				continue;
			GameObject fx = BattleController.I.FxManager.NewFx(PsyDeathEffect.Fx, default(FxParams));
			fx.transform.position = tr.transform.position;
		}
	}

	/// <summary>
	/// The unit component sits two levels up. The effect attaches to the "wpn_fire" child of the
	/// weapon object whose params equal the model's SecondWeaponParams. When no weapon tuple
	/// matches, nothing is spawned.
	/// </summary>
	internal void CastShotgunAbility()
	{
		if (!FxEnabled)
			return;

		if (ShotgunAbility.Fx == null)
			return;

		UnitController unit = gameObject.transform.parent.parent.GetComponent<UnitController>();
		Tuple<WeaponParams, GameObject, List<AnimationClip>> firstOrDefault = unit.WeaponTuples.FirstOrDefault(w => w.Item1 == unit.Model.SecondWeaponParams);
		if (firstOrDefault != null)
		{
			Transform shootPos = firstOrDefault.Item2.transform.FindChildByName(_shootPos);
			GameObject cast = BattleController.I.FxManager.NewFx(ShotgunAbility.Fx, default(FxParams), shootPos);
		}
	}

	/// <summary>
	/// Same lookup as CastShotgunAbility: the secondary weapon's "wpn_fire" child receives the
	/// machine-gun ability effect.
	/// </summary>
	internal void CastMachineGunAbility()
	{
		if (!FxEnabled)
			return;

		if (MachineGunAbility.Fx == null)
			return;

		UnitController unit = gameObject.transform.parent.parent.GetComponent<UnitController>();
		Tuple<WeaponParams, GameObject, List<AnimationClip>> firstOrDefault = unit.WeaponTuples.FirstOrDefault(w => w.Item1 == unit.Model.SecondWeaponParams);
		if (firstOrDefault != null)
		{
			Transform shootPos = firstOrDefault.Item2.transform.FindChildByName(_shootPos);
			GameObject cast = BattleController.I.FxManager.NewFx(MachineGunAbility.Fx, default(FxParams), shootPos);
		}
	}

	/// <summary>
	/// The damage effect is attached to this object's own transform, not to a bone.
	/// </summary>
	internal void CastMachineGunAbilityDamage()
	{
		if (!FxEnabled)
			return;

		if (MachineGunAbilityDamage.Fx == null)
			return;

		UnitController unit = gameObject.transform.parent.parent.GetComponent<UnitController>();

		BattleController.I.FxManager.NewFx(MachineGunAbilityDamage.Fx, default(FxParams), gameObject.transform);
	}

	/// <summary>
	/// Picks one random bone and spawns a detached effect at its position; an empty name or missing
	/// bone spawns nothing.
	/// </summary>
	internal void CastBlockDamage()
	{
		if (!FxEnabled)
			return;

		if (BlockDamage.Fx == null)
			return;

		int indexRandom = UnityEngine.Random.Range(0, BlockDamage.Positions.Length);

		string boneName = BlockDamage.Positions[indexRandom];

		if (string.IsNullOrEmpty(boneName))
			return;
		Transform tr = gameObject.transform.parent.FindChildByName(boneName);
		if (tr == null)
			return;
		GameObject fx = BattleController.I.FxManager.NewFx(BlockDamage.Fx, default(FxParams));
		fx.transform.position = tr.transform.position;
	}

	internal void CastDotCorrosionDamage()
	{
		if (!FxEnabled)
			return;

		if (DotCorrosionDamage.Fx == null)
			return;

		// The random index is used only when Positions has entries; otherwise NormalDamagePos is
		// the bone.
		int indexRandom = UnityEngine.Random.Range(0, DotCorrosionDamage.Positions.Length);

		string boneName = NormalDamagePos;
		if (DotCorrosionDamage.Positions.Length > 0)
			boneName = DotCorrosionDamage.Positions[indexRandom];

		if (string.IsNullOrEmpty(boneName))
			return;
		Transform tr = gameObject.transform.parent.FindChildByName(boneName);
		if (tr == null)
			return;
		GameObject fx = BattleController.I.FxManager.NewFx(DotCorrosionDamage.Fx, default(FxParams));
		fx.transform.position = tr.transform.position;
	}

	/// <summary>
	/// Same flow as CastDotCorrosionDamage with the combustion entry: one random bone, else
	/// NormalDamagePos, and a detached effect at that position.
	/// </summary>
	internal void CastDotCombastionDamage()
	{
		if (!FxEnabled)
			return;

		if (DotCombastionDamage.Fx == null)
			return;

		int indexRandom = UnityEngine.Random.Range(0, DotCombastionDamage.Positions.Length);

		string boneName = NormalDamagePos;
		if (DotCombastionDamage.Positions.Length > 0)
			boneName = DotCombastionDamage.Positions[indexRandom];

		if (string.IsNullOrEmpty(boneName))
			return;
		Transform tr = gameObject.transform.parent.FindChildByName(boneName);
		if (tr == null)
			return;
		GameObject fx = BattleController.I.FxManager.NewFx(DotCombastionDamage.Fx, default(FxParams));
		fx.transform.position = tr.transform.position;
	}

	/// <summary>
	/// One random bone, detached effect at its position, same flow as CastBlockDamage.
	/// </summary>
	internal void CastHealerEffect()
	{
		if (!FxEnabled)
			return;

		if (HealerEffect.Fx == null) return;

		int indexRandom = UnityEngine.Random.Range(0, HealerEffect.Positions.Length);

		string boneName = HealerEffect.Positions[indexRandom];

		if (string.IsNullOrEmpty(boneName)) return;

		Transform tr = gameObject.transform.parent.FindChildByName(boneName);

		if (tr == null) return;

		GameObject fx = BattleController.I.FxManager.NewFx(HealerEffect.Fx, default(FxParams));

		fx.transform.position = tr.transform.position;
	}

	/// <summary>
	/// Spawns one tracked instance per valid bone, parented to the bone, so
	/// KillWingAttackPreparingEffect can end the preparation effect before the attack.
	/// </summary>
	internal void CastWingAttackPreparingEffect()
	{
		if (!FxEnabled)
			return;

		if (WingAttackPreparing.Fx == null || WingAttackPreparing.Positions == null || WingAttackPreparing.Positions.Length == 0)
			return;

		foreach (string position in WingAttackPreparing.Positions)
		{
			if (string.IsNullOrEmpty(position))
				continue;
			Transform tr = gameObject.transform.parent.FindChildByName(position);
			if (tr == null)
				continue;
			_wingAttackPreparingInstances.Add(BattleController.I.FxManager.NewFx(WingAttackPreparing.Fx, default(FxParams), tr.transform));
		}
	}

	internal void KillWingAttackPreparingEffect()
	{
		if (_wingAttackPreparingInstances != null)
		{
			foreach (GameObject fx in _wingAttackPreparingInstances)
				BattleController.I.FxManager.KillFx(fx);
			_wingAttackPreparingInstances.Clear();
		}
	}

	/// <summary>
	/// Spawned with no parent and then given the bone's world position and rotation, so the attack
	/// effect starts aligned with the bone but does not follow it afterwards.
	/// </summary>
	internal void CastWingAttackEffect()
	{
		if (!FxEnabled)
			return;

		if (WingAttack.Fx == null)
			return;

		int indexRandom = UnityEngine.Random.Range(0, WingAttack.Positions.Length);

		string boneName = WingAttack.Positions[indexRandom];

		if (string.IsNullOrEmpty(boneName))
			return;
		Transform tr = gameObject.transform.parent.FindChildByName(boneName);
		if (tr == null)
			return;
		GameObject fx = BattleController.I.FxManager.NewFx(WingAttack.Fx, default(FxParams), null);
		fx.transform.position = tr.transform.position;
		fx.transform.rotation = tr.transform.rotation;
	}
}
