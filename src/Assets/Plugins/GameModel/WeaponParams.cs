/*
 * Describes one weapon used by a unit, or a standalone weapon item, for battle: fire timing,
 * sniper mode, accuracy, effects, prefab path, secondary ability and ammunition. Most values are
 * read live from the item's Reload block and skills, with defaults when that block is absent.
 * Reset validates the item, derives the timing, effect and prefab data, and rebuilds the second
 * ability. Ammo is split between the loaded magazine (_ammoCount) and a total reserve. For a
 * player's weapon the reserve lives in a warehouse item, but between InitForBattle and
 * FinishBattle it lives in a private in-battle copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Evolution.GameModel;
using Evolution.GameModel.Technologies;
using ServerData;
using static ServerData.Technology;

public class WeaponParams {
	internal readonly ModelUnit OwnerUnit;
	internal readonly ModelUnit.RoleE OwnerUnitRole;

	internal ServerData.Item FictiveWeapon;
	
	internal float ShotTime = -1;//время выстрела (само по-себе развеиствление и самонаведение нули на это значение не влияют)
	/// <summary>
	/// Reset only overwrites this when the item's ReloadTime is positive, so it stays -1 when there
	/// is no positive reload time.
	/// </summary>
	internal float ReloadTime = -1;//время автоматической перезарядки
	internal Dictionary<string, string> FireFxPrefabNames;
	
	private WeaponSecondAbility _secondAbility;
	
	internal int ForcedAmmoCount;
	
	/// <summary>
	/// For secondary pistol condiiton
	/// </summary>
	internal readonly bool Secondary;

	/// <summary>
	/// Reset runs last because it reads Item, which resolves through OwnerUnit, Slot and Secondary,
	/// so these must be assigned first.
	/// </summary>
	internal WeaponParams(ModelUnit unit, ModelUnit.CurrentWeaponSlotE slot, bool secondary=false) {
		OwnerUnit = unit;
		OwnerUnitRole = unit.Role;
		Secondary = secondary;
		Slot = slot;
		Reset();
	}

	/// <summary>
	/// Builds params for a bare item with no owner unit: OwnerUnit stays null and Slot keeps its
	/// default value, so Item simply returns FictiveWeapon.
	/// </summary>
	internal WeaponParams(ServerData.Item item) {
		FictiveWeapon=item;
		Reset();
	}


	internal WeaponE Type {
		get;
		private set;
	}
	internal string Prefab { get; private set; }

	/// <summary>
	/// Основное внутриигровое оружие
	/// </summary>
	internal ServerData.Item Item {
		// A set FictiveWeapon wins over the unit's slots; with no fictive weapon and a slot not
		// matched below, the result is null and Reset throws.
		get {
			if( FictiveWeapon==null ) {
				if( Slot==ModelUnit.CurrentWeaponSlotE.Pistol ) {
					return Secondary ? OwnerUnit.SecondaryPistol : OwnerUnit.Weapon;
				}
				if( Slot==ModelUnit.CurrentWeaponSlotE.HeavyWeapon ) {
					return OwnerUnit.SecondWeapon;
				}
				if( Slot==ModelUnit.CurrentWeaponSlotE.Melee ) {
					return OwnerUnit.MeleeWeapon;
				}
			}
			return FictiveWeapon;
		}
	}

	internal bool IsCanAttackFarDistance {
		get {
			return true;
		}
	}
	
	internal bool IsKillSelfAfterAttack {
		get {
			MoveRules moverules = Item.GetMoveRulesInBattle(OwnerUnit);
			return moverules!=null && moverules.DieAfterAttack;
		}
	}
	
	internal float Timeout {
		get {
			// Default of 1.5 seconds when the weapon has no positive ShotTime.
			float result = 1.5f;
			// An owned weapon uses the unit's current in-battle weapon rather than this slot's
			// Item.
			ServerData.Item weapon = OwnerUnit==null ? FictiveWeapon : OwnerUnit.CurrentInBattleWeapon;
			if( weapon.Reload!=null && weapon.Reload.ShotTime>0 ) {
				result = weapon.Reload.ShotTime.FromMillisecondsToSeconds();//в милиссекундах
			}
			if( OwnerUnit!=null && OwnerUnit.Pose==Evolution.Protocols.Battle.ChangePose.PoseE.Sit ) {
				SettingsBattle battle = ModelGame.I.ServerData.SettingsBattle;
				// Sitting lengthens the shot time by a settings percent, which differs for the
				// player and for other units; a percent of zero or less leaves it unchanged.
				int percent = OwnerUnit.Role==ModelUnit.RoleE.Player ? battle.SitAddShotTimePercent : battle.SitEnemyAddShotTimePercent;
				if( percent>0 ) {
					return result + result.GetPercent(percent);
				}
			}
			return result;
		}
	}

	internal float AutomaticSniperModePrepareTime {
		get { return Item.Reload==null ? 0 : Item.Reload.AutomaticSnapShotTime.FromMillisecondsToSeconds(); }
	}
	internal bool IsCanDoSniperShot {
		get {
			if( Item.Reload!=null ) {
				return OwnerUnit.Role==ModelUnit.RoleE.Bot ? Item.Reload.BotSniperMode : Item.Reload.IsCanDoSniperShot;
			}
			return false;
		}
	}

	internal bool IsCritOnNear {
		get {
			return Item.DistanceAccuracy!=null && Item.DistanceAccuracy.CritOnNear;
		}
	}

	public WeaponSecondAbility SeconAbility {
		get {
			return _secondAbility;
		}
	}
	public void ResetSecondAbility() {
		_secondAbility = null;
		// The ability is cleared first and is only recreated when a matching tech upgrade has been
		// completed, so with no completed upgrade the weapon has no second ability.
		if( Item.Reload!=null ) {
			if( Item.Reload.IsAbilityGrenade ) {
				var upgrades = ModelGame.I.TechTree.GetUpgradeDiscoveryList(
					ServerData.Technology.DiscoveryUpgrade.UpgradeTypeE.GrenadeLauncherDamage, SelectionType.OnlyCompleted);
				if( upgrades.Count>0 ) {
					_secondAbility = new WeaponSecondAbility( WeaponSecondAbility.TypeE.Grenade, Item.Reload.AbilityGrenadeCooldown.FromMillisecondsToSeconds() );
				}
			}
			else if( Item.Reload.IsAbilityFreezeShot ) {
				var upgrades = ModelGame.I.TechTree.GetUpgradeDiscoveryList(
					ServerData.Technology.DiscoveryUpgrade.UpgradeTypeE.StasisShotDuration, SelectionType.OnlyCompleted);
				if( upgrades.Count>0 ) {
					// The base freeze duration grows by the highest completed StasisShotDuration
					// upgrade value, taken as a percent via GetPercent.
					float freezeTime = Item.Reload.AbilityFreezeShotTime.FromMillisecondsToSeconds();
					int bonusTime = ModelGame.I.TechTree.GetMaxUpgradeValue(ServerData.Technology.DiscoveryUpgrade.UpgradeTypeE.StasisShotDuration, 0);
					if( bonusTime>0 ) {
						freezeTime += freezeTime.GetPercent(bonusTime);
					}
					_secondAbility = new WeaponSecondAbility( WeaponSecondAbility.TypeE.FreezeShot,
						Item.Reload.AbilityFreezeShotCooldown.FromMillisecondsToSeconds(),
						Item.Reload.AbilityFreezeShotSpeedPercent, freezeTime );
				}
			}
		}
	}

	internal float SniperShotCooldown {
		get {
			float result = Item.Reload==null ? 0 : Item.Reload.SniperShotCooldown.FromMillisecondsToSeconds();
			var upgrades = ModelGame.I.TechTree.GetUpgradeDiscoveryList(ServerData.Technology.DiscoveryUpgrade.UpgradeTypeE.SnipeShotColdown, SelectionType.OnlyCompleted);
			if( upgrades.Count>0 ) {
				// Only the strongest completed upgrade counts; for example a best value of 30
				// gives percent 70, so the cooldown becomes GetPercent(70) of its base.
				int maxpercent = upgrades.Max(x => x.Value);
				int percent = Math.Max(100-maxpercent, 0);
				if( percent>0 ) {
					result = result.GetPercent(percent);
				}
			}
			return result;
		}
	}
	
	
	internal int AutomaticSniperModeProb {
		get { return Item.Reload==null ? 0 : Item.Reload.AutomaticSnapShotProb; }
	}
	internal int AutomaticSniperBullets {
		get { return Item.Reload==null ? 0 : Item.Reload.AutomaticSnapShotBullets; }
	}

	
	internal int SniperTargetViewIdForThisWeapon {
		get {
			SkillInt skill = Item.GetSkillNT<SkillInt>("SniperTargetName");
			// Without the SniperTargetName skill the view id defaults to 1.
			return skill==null ? 1 : skill.ValueAsInt;
		}
	}

	/// <summary>
	/// Игнорировать все объекты кроме автомата игрока
	/// </summary>
	internal bool IgnoreAllUntilPlayerLive {
		get {
			return Item.Reload!=null && Item.Reload.IgnoreAllUntilPlayerLive;
		}
	}


	//максимально возможное смещение от истинной точки при стрельбе
	internal float StopShotAim {
		// Converts a percent to a fraction, e.g. 25 becomes 0.25; with no Reload block the offset
		// is 1.
		get { return Item.Reload==null ? 1 : (float) Item.Reload.StopShotAim/100; }
	}

	//Период времени между выстрелами
	internal float ShotPeriod {
		get {
			// With no Reload block the shot period falls back to Timeout.
			return Item.Reload==null ? Timeout : Item.Reload.ShotPeriodTime.FromMillisecondsToSeconds();
		}
	}
	
	internal ModelUnit.CurrentWeaponSlotE Slot { get; private set; }
	
	internal int AmmoCount {
		get { return _ammoCount; }
	}
	private int _ammoCount;
	public void ReloadAmmo(int count) {
		// Does nothing unless the requested count exceeds what is already loaded.
		int rid = Math.Max(count-_ammoCount, 0);
		if( rid==0 ) {
			return;
		}
		int totalLeft = TotalAmmo;
		// A reserve of -1 means it is not tracked, so the load is not limited; otherwise the load
		// is capped by the reserve, e.g. a request for 10 with 5 left in reserve loads 5. The
		// reserve itself is not reduced here, only when shots are spent.
		if( totalLeft>=0 && totalLeft<count ) {
			count = totalLeft;
		}
		_ammoCount = count;
	}
	
	internal int SpendSingleAmmo() {
		return SpendAmmo(1);
	}
	internal int SpendAmmo(int count) {
		// Returns 0 without spending anything when too few rounds are loaded; otherwise it returns
		// the rounds still loaded, which can also be 0.
		if( _ammoCount<count ) {
			return 0;
		}
		SubTotalAmmo(count);
		_ammoCount-=count;
		// Only the player's heavy-weapon shots are added to the battle's usage statistics.
		if( Slot==ModelUnit.CurrentWeaponSlotE.HeavyWeapon && OwnerUnitRole==ModelUnit.RoleE.Player ) {
			ModelGame.I.BattleData.BulletsCountUsedByPlayer.AddValue(Item, count);
		}
		return _ammoCount;
	}


	internal bool IsAutomatic {
		get { return Item.Reload==null ? false : Item.Reload.IsAutomatic; }
	}

	internal int AccuracyDownPercent {
		get {
			// Capped at 100; a missing Reload block counts as 100.
			return Math.Min(Item.Reload==null ? 100 : Item.Reload.AccuracyDownPercent, 100);
		}
	}

	internal float AccuracyDownNormalize {
		get {
			// Percent as a fraction, e.g. 40 becomes 0.4, never below 0.
			return Math.Max(Item.Reload==null ? 0 : (float)Item.Reload.AccuracyDownPercent/100, 0);
		}
	}

	internal void Reset() {
		string unitModel = OwnerUnit==null ? string.Empty : OwnerUnit.Model;
		var item = Item;
		// Item can only be null here, so the message always formats a null item.
		if( item==null ) {
			throw new Exception(Utils.F("weaponItem os null. Wrong item type {0}, {1}", item, unitModel));
		}
		if( item.Type!=ServerData.Item.TypeE.Weapon && item.Type!=ServerData.Item.TypeE.Grenade ) {
			throw new Exception(Utils.F("WeaponParams.Init failed. Wrong item type {0}", item));
		}

		if( item.Reload!=null ) {
			if( item.Reload.ReloadTime>0 ) {
				ReloadTime = item.Reload.ReloadTime.FromMillisecondsToSeconds(); //в милиссекундах
			}
		}

		string weaponType;
		Type = item.GetWeaponType(out weaponType);
		string fxPrefix = string.Empty;
		string path=string.Empty;
		switch (Type)
		{
			case WeaponE.Pistol:	
				fxPrefix = "Effects/pistol_shot/pistol_";
				path = "Weapons/Pistols/";
				break;
			case WeaponE.MachineGun:
				fxPrefix = "Effects/machinegun_shot/machinegun_";
				path = "Weapons/Machineguns/";
				break;

			case WeaponE.Shotgun:
				fxPrefix = "Effects/shotgun_shot/shotgun_";
				path = "Weapons/Shotgun/";
				break;

			case WeaponE.Heavygun:
				fxPrefix = "Effects/heavygun_shot/heavygun_";
				path = "Weapons/Heavyguns/";
				break;

			default:
				Prefab = string.Empty;
				break;
		}
	
		// The ambal model uses one shared shot effect for every damage type instead of the
		// per-type effects.
		if( unitModel!=null && unitModel=="ambal" ) {
			FireFxPrefabNames = CreateSingleFx("Effects/ambal_shot/ambal_shot");
		} else {
			FireFxPrefabNames = CreateMultipleFx(fxPrefix);
		}
		
		if( Type!=WeaponE.Grenade ) {
			// For example a pistol whose weapon type string is w gets the prefab
			// Weapons/Pistols/w/w.
			Prefab=path + weaponType + "/" + weaponType;
		}
		
		// Called last so that it reads the item already validated above.
		ResetSecondAbility();
	}

	public int MaxAmmo {
		get {
			int result = 0;
			ServerData.Item item = this.Item;
			if( item!=null ) {
				ServerData.SkillInt skillAmmo = item.GetSkillNT<ServerData.SkillInt>("Bullets");
				if( skillAmmo!=null ) {
					// Magazine size comes from the Bullets skill; for the player it is then passed
					// through the unique item's Bullets upgrade.
					result += skillAmmo.ValueAsInt;
				}
				if( OwnerUnit!=null && OwnerUnit.Role==ModelUnit.RoleE.Player ) {
					Assets.Plugins.GameModel.ModelWarehouse.UniqueItem uitem = OwnerUnit.GetWeaponUniqueItem(item);
					if( uitem!=null ) {
						result = uitem.GetUpgradedValue("Bullets", result);
					}
				}
			}
			return result;
		}
	}

	private int _inBattleTotalAmmo;
	private bool _initedForBattle;
	public void InitForBattle() {
		// The flag is cleared first so that TotalAmmo reads the warehouse value, then set so that
		// later reads and writes use the in-battle copy.
		_initedForBattle = false;
		_inBattleTotalAmmo = TotalAmmo;
		_initedForBattle = true;
	}
	public void FinishBattle(bool moveTotalAmmoToWarehouse) {
		if( !_initedForBattle ) {
			return;
		}
		// The flag is cleared before assigning TotalAmmo, so the setter writes the in-battle count
		// back to the warehouse item rather than to the copy.
		_initedForBattle = false;
		if( moveTotalAmmoToWarehouse ) {
			TotalAmmo = _inBattleTotalAmmo;
		}
		_inBattleTotalAmmo = 0;
	}

	public bool IsNoAmmo {
		get {
			// A reserve of -1 (not tracked) is never treated as empty, so only an empty magazine
			// with a reserve of exactly 0 counts as out of ammo.
			if( AmmoCount==0 ) {
				int total = TotalAmmo;
				if( total==0 ) {
					return true;
				}
			}
			return false;
		}
	}

	public int TotalAmmo {
		get {
			// Outside a battle, -1 is returned when no reserve is tracked; otherwise the warehouse
			// item's current count is returned.
			if( !_initedForBattle ) {
				int maxTotal = MaxTotalAmmo;
				if( maxTotal==-1 ) {
					return -1;
				}
				var totalItem = TotalAmmoItem;
				return totalItem==null ? -1 : (int) totalItem.Count.CurrentValue;
			}
			return _inBattleTotalAmmo;
		}
		private set {
			if( !_initedForBattle ) {
				var totalItem = TotalAmmoItem;
				if( totalItem!=null ) {
					// The new count is pushed through the warehouse item's Count with OnNext.
					totalItem.Count.OnNext(value);
				}
			} else {
				_inBattleTotalAmmo = value;
			}
		}
	}

	private bool IsInPlayerHand {
		get {
			return OwnerUnit!=null && OwnerUnit.Role==ModelUnit.RoleE.Player;
		}
	}
	private Assets.Plugins.GameModel.ModelWarehouse.CountableItem _totalAmmoItem;
	private Assets.Plugins.GameModel.ModelWarehouse.CountableItem TotalAmmoItem {
		get {
			// The warehouse item is looked up lazily for the player only. A null lookup is not
			// cached, so it is tried again on each access.
			if( IsInPlayerHand && _totalAmmoItem==null && Item!=null ) {
				_totalAmmoItem = ModelGame.I.Warehouse.GetTotalAmmoItem(Item.GetWeaponType());
			}
			return _totalAmmoItem;
		}
	}
	/// <summary>
	/// -2 marks a value that has not been computed yet, and -1 means no reserve is tracked.
	/// </summary>
	private int _maxTotalAmmo = -2;
	public int MaxTotalAmmo {
		get {
			// Non-player weapons return -1 every time without caching anything.
			if( !IsInPlayerHand ) {
				return -1;
			}
			if( _maxTotalAmmo==-2 ) {
				_maxTotalAmmo = ModelGame.I.Warehouse.GetMaxAmmo(Item.GetWeaponType(), OwnerUnit);
				// The value is forced to -1 if the warehouse has no total-ammo item, so any later
				// read returns the cached -1.
				if( TotalAmmoItem==null ) {
					_maxTotalAmmo=-1;
				}
			}
			return _maxTotalAmmo;
		}
	}

	public void SubTotalAmmo(int ammo) {
		int maxTotal = MaxTotalAmmo;
		if( maxTotal==-1 ) {
			return;
		}
		// The reserve is clamped at 0, so spending more than remains empties it instead of going
		// negative.
		TotalAmmo = Math.Max(TotalAmmo-ammo, 0);
	}

	private Dictionary<string, string> CreateMultipleFx(string animsPrefix) {
		var result = new Dictionary<string, string>();
		// Keys are damage types and values are effect paths, e.g. with the pistol prefix the
		// DamTypeFire key maps to Effects/pistol_shot/pistol_fire.
		result.Add("Damage", animsPrefix + "shoot");
		result.Add("DamTypeSpecial", animsPrefix + "energy");
		result.Add("DamTypeFire", animsPrefix + "fire");
		result.Add("DamTypeChemical", animsPrefix + "nuke");
		return result;
	}
	
	private Dictionary<string, string> CreateSingleFx(string path) {
		var result = new Dictionary<string, string>();
		result.Add("Damage", path);
		result.Add("DamTypeSpecial", path);
		result.Add("DamTypeFire", path);
		result.Add("DamTypeChemical", path);
		return result;
	}
}
