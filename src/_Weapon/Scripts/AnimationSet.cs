/*
 * Holds one weapon's animation clip names, set in the inspector, and gathers the non-empty ones
 * into a single list the first time it is requested. GetAnimationList builds that list lazily
 * through InitList and AddNotEmptyString, then returns the same cached list on every later call.
 */
using System.Collections.Generic;
using UnityEngine;

public class AnimationSet : MonoBehaviour
{
	/// <summary>
	/// Null until the first GetAnimationList call, then the cached result, so later changes to the
	/// name fields are not picked up.
	/// </summary>
	private List<string> _set;

	public WeaponE WeaponType;

	public string IdleStand;
	public string IdleSit;
	public string IdleInventory;
	public string Up;
	public string Down;
	public string Run;
	public string Death;

	public string ReloadStand;
	public string ReloadSit;

	public string SniperDamage;
	public string SniperDamageStandUp;
	public string SniperDamageSitUp;

	public string GrenadeDamage;
	public string GrenadeThrowStand;
	public string GrenadeThrowSit;

	public string ChandeWeaponInStand;
	public string ChandeWeaponInSit;
	public string ChangeWeaponOutStand;
	public string ChangeWeaponOutSit;

	public string Victory;
	
	public string[] ShotsStand;
	public string[] ShotsSit;

	public string MeleeAttackStand;
	public float MeleeAttackStandDamageTime;

	public string PsyAttackStand;
	public string PsyAttackSit;

	public string Intro;

	public string SuperShot;

	public string WingShieldIntro;
	public string WingShieldIdle;
	public string WingShieldOutro;

	private void InitList()
	{
		// Names are added in field order, with each shot array's entries in array order;
		// duplicates are kept, so a name set in two fields appears twice. ShotsStand and ShotsSit
		// must be assigned, because foreach over a null array throws.
		_set = new List<string>();

		AddNotEmptyString(IdleStand);
		AddNotEmptyString(IdleSit);
		AddNotEmptyString(IdleInventory);
		AddNotEmptyString(Up);
		AddNotEmptyString(Down);
		AddNotEmptyString(Run);
		AddNotEmptyString(Death);
		AddNotEmptyString(ReloadStand);
		AddNotEmptyString(ReloadSit);
		AddNotEmptyString(SniperDamage);
		AddNotEmptyString(SniperDamageStandUp);
		AddNotEmptyString(SniperDamageSitUp);
		AddNotEmptyString(GrenadeDamage);
		AddNotEmptyString(GrenadeThrowStand);
		AddNotEmptyString(GrenadeThrowSit);
		AddNotEmptyString(ChandeWeaponInStand);
		AddNotEmptyString(ChandeWeaponInSit);
		AddNotEmptyString(ChangeWeaponOutStand);
		AddNotEmptyString(ChangeWeaponOutSit);
		AddNotEmptyString(Victory);
		foreach (var shot in ShotsStand)
		{
			AddNotEmptyString(shot);
		}
		foreach (var shot in ShotsSit)
		{
			AddNotEmptyString(shot);
		}
		AddNotEmptyString(MeleeAttackStand);
		AddNotEmptyString(PsyAttackStand);
		AddNotEmptyString(PsyAttackSit);
		AddNotEmptyString(Intro);
		AddNotEmptyString(SuperShot);
		AddNotEmptyString(WingShieldIntro);
		AddNotEmptyString(WingShieldIdle);
		AddNotEmptyString(WingShieldOutro);
	}

	private void AddNotEmptyString(string s)
	{
		// Only null and empty names are skipped; whitespace-only names are still added.
		if (s != null && !string.IsNullOrEmpty(s))
		{
			_set.Add(s);
		}
	}

	public List<string> GetAnimationList()
	{
		if (_set == null)
		{
			InitList();
		}
		return _set;
	}
}
