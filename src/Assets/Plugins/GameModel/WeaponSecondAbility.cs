/*
 * Models a weapon's secondary ability, either a grenade or a freeze shot. It holds a base cooldown
 * and, for freezing, a speed percent and a duration. Bullet cost, effective cooldown and grenade
 * fly time are read from the ModelGame.I server settings and tech tree each time these properties
 * are read, so they follow completed upgrades without rebuilding the object.
 */
using System;
using System.Linq;
using Evolution.GameModel;
using Evolution.GameModel.Technologies;
using static ServerData.Technology;

//Вторая способность оружия: ошеломляющий заряд/граната
public class WeaponSecondAbility {
	public enum TypeE {
		Grenade=1,
		FreezeShot=2,
	}
	
	public readonly TypeE Type;
	
	private float _cooldown;//задержка

	/// <summary>
	/// FreezeSpeedPercent and FreezeTime stay at 0 with this constructor.
	/// </summary>
	public WeaponSecondAbility(TypeE type, float cooldown) {
		Type = type;
		_cooldown = cooldown;
	}
	public WeaponSecondAbility(TypeE type, float cooldown, int freezeSpeedPercent, float freezeTime) {
		Type = type;
		_cooldown = cooldown;
		FreezeSpeedPercent = freezeSpeedPercent;
		FreezeTime = freezeTime;
	}
	
	public float FreezeSpeedPercent {
		get;
		private set;
	}
	
	public float FreezeTime {
		get;
		private set;
	}
	
	public int BulletsCost {
		get {
			int result=0;
			if( Type==TypeE.FreezeShot ) {
				result=ModelGame.I.ServerData.SettingsBattle.SecondAbilityStatisShotBullets;
			}
			else if( Type==TypeE.Grenade ) {
				result=ModelGame.I.ServerData.SettingsBattle.SecondAbilityGrenadeBullets;
			}
			// A zero or negative setting becomes 1, and so does a type that matches neither
			// branch, so the cost is at least one bullet; a setting of 3 stays 3.
			return result<=0 ? 1 : result;
		}
	}
	
	public float Cooldown {
		get {
			float result=_cooldown;
			if( Type==TypeE.Grenade ) {
				result = CalculateCooldown(result, ServerData.Technology.DiscoveryUpgrade.UpgradeTypeE.SecondAbilityGrenadeCooldown);
			}
			else if( Type==TypeE.FreezeShot ) {
				result = CalculateCooldown(result, ServerData.Technology.DiscoveryUpgrade.UpgradeTypeE.SecondAbilityFreezeShotCooldown);
			}
			return result;
		}
	}

	/// <summary>
	/// Only the largest Value among completed upgrades counts: with 30 and 50 completed, percent is
	/// 50 and baseCooldown.GetPercent(50) is returned. When the largest value is 100 or more,
	/// percent is 0 and the base comes back unchanged, and with no completed upgrades the base is
	/// returned as well.
	/// </summary>
	internal static float CalculateCooldown(float baseCooldown, ServerData.Technology.DiscoveryUpgrade.UpgradeTypeE upgradeType) {
		var upgrades = ModelGame.I.TechTree.GetUpgradeDiscoveryList(upgradeType, SelectionType.OnlyCompleted);
		if( upgrades.Count>0 ) {
			int maxpercent = upgrades.Max(x => x.Value);
			int percent = Math.Max(100-maxpercent, 0);
			if( percent>0 ) {
				baseCooldown = baseCooldown.GetPercent(percent);
			}
		}
		return baseCooldown;
	}

	internal static int AddTechBonus(int value, ServerData.Technology.DiscoveryUpgrade.UpgradeTypeE upgradeType) {
		// Passes 0 as the second argument to GetMaxUpgradeValue, and a bonus of zero or less
		// leaves value as it is.
		int bonus = ModelGame.I.TechTree.GetMaxUpgradeValue(upgradeType, 0);
		if( bonus>0 ) {
			value += value.GetPercent(bonus);
		}
		return value;
	}
	
	//время полета гранаты для UI
	public float GrenadeFlyTime {
		get {
			return ModelGame.I.ServerData.Timeouts.SecondAbilityGrenadeFlyTime.FromMillisecondsToSeconds();
		}
	}

	public override string ToString() {
		// Shows the base _cooldown, not the upgraded Cooldown.
		return Utils.F("Type={0} Cooldown={1}", Type, _cooldown);
	}
}
