/*
 * Holds one weapon's reload, shooting, bot-sniper and ability settings as server data, keyed by an
 * id passed to ServerDataEntry. Each integer setting lives in its own IntEx helper and is exposed
 * through a property with a private setter, while the flags and the title are readonly fields, so
 * nothing outside the class can change them after construction. Three constructors fill an
 * instance: one copies another instance, one reads a JSON-style dictionary with fallback values,
 * and one takes every value as an argument. ToString lists all 29 settings for logging.
 */
using Assets.Plugins.Common;
using System.Collections.Generic;

namespace ServerData
{
	/// <summary>
	/// Only the id is passed up to the base; Storage and every setting are kept here.
	/// </summary>
	public class WeaponReloadData : ServerDataEntry
	{
		/// <summary>
		/// Each of the 21 helper fields is created by its initializer, which in C# runs before the
		/// base constructor and the constructor body, so every constructor can write .Val at once.
		/// A new setting needs a helper, a property, a line in all three constructors and a
		/// ToString entry.
		/// </summary>
		private readonly IntEx ReloadTime_countable_helper__ = IntEx.Create();

		private readonly IntEx ReloadStart_countable_helper__ = IntEx.Create();

		private readonly IntEx ReloadEnd_countable_helper__ = IntEx.Create();

		private readonly IntEx ForceStart_countable_helper__ = IntEx.Create();

		private readonly IntEx ForceEnd_countable_helper__ = IntEx.Create();

		private readonly IntEx ShotTime_countable_helper__ = IntEx.Create();

		private readonly IntEx ShotPeriodTime_countable_helper__ = IntEx.Create();

		private readonly IntEx AccuracyDownPercent_countable_helper__ = IntEx.Create();

		private readonly IntEx StopShotAim_countable_helper__ = IntEx.Create();

		/// <summary>
		/// The three AutomaticSnapShot helpers are read right after the isAutomatic flag but are
		/// filled whatever that flag holds.
		/// </summary>
		private readonly IntEx AutomaticSnapShotProb_countable_helper__ = IntEx.Create();

		private readonly IntEx AutomaticSnapShotTime_countable_helper__ = IntEx.Create();

		private readonly IntEx AutomaticSnapShotBullets_countable_helper__ = IntEx.Create();

		/// <summary>
		/// Stored whatever IsCanDoSniperShot holds; this class never checks the flag.
		/// </summary>
		private readonly IntEx SniperShotCooldown_countable_helper__ = IntEx.Create();

		/// <summary>
		/// The three BotSniperMode helpers and the BotSniperMode flag are read independently;
		/// neither limits the other.
		/// </summary>
		private readonly IntEx BotSniperModeAimProb_countable_helper__ = IntEx.Create();

		private readonly IntEx BotSniperModeTime_countable_helper__ = IntEx.Create();

		private readonly IntEx BotSniperModeAimTime_countable_helper__ = IntEx.Create();

		/// <summary>
		/// Both grenade helpers are filled even when IsAbilityGrenade is false.
		/// </summary>
		private readonly IntEx AbilityGrenadeCooldown_countable_helper__ = IntEx.Create();

		private readonly IntEx AbilityGrenadeDamagePercent_countable_helper__ = IntEx.Create();

		/// <summary>
		/// The three freeze-shot helpers are likewise filled regardless of IsAbilityFreezeShot.
		/// </summary>
		private readonly IntEx AbilityFreezeShotCooldown_countable_helper__ = IntEx.Create();

		private readonly IntEx AbilityFreezeShotTime_countable_helper__ = IntEx.Create();

		private readonly IntEx AbilityFreezeShotSpeedPercent_countable_helper__ = IntEx.Create();

		/// <summary>
		/// Given by the JSON and full-argument constructors and taken from the source instance by
		/// the copy constructor; no member here reads it.
		/// </summary>
		internal readonly Storage Storage;

		/// <summary>
		/// Falls back to string.Empty when the dictionary lacks "title"; the full-argument
		/// constructor stores whatever it receives, null included.
		/// </summary>
		internal readonly string Title;

		/// <summary>
		/// The seven flags are readonly and are filled in the JSON constructor through out
		/// arguments, which C# allows for readonly fields only inside a constructor; each read
		/// passes false as its fallback.
		/// </summary>
		internal readonly bool IsAutomatic;

		internal readonly bool IsCanDoSniperShot;

		internal readonly bool IgnoreAllUntilPlayerLive;

		internal readonly bool BotSniperMode;

		internal readonly bool IsAbilityGrenade;

		internal readonly bool IsAbilityFreezeShot;

		internal readonly bool IsHealer;

		/// <summary>
		/// Like every int property here, the getter reads the helper's Val and the private setter
		/// writes it, so only code inside this class can assign it; only the full-argument
		/// constructor uses the setters.
		/// </summary>
		internal int AbilityFreezeShotCooldown
		{
			get
			{
				return AbilityFreezeShotCooldown_countable_helper__.Val;
			}
			private set
			{
				AbilityFreezeShotCooldown_countable_helper__.Val = value;
			}
		}

		/// <summary>
		/// No clamping to a percent range is applied anywhere in this class; the integer is kept as
		/// received.
		/// </summary>
		internal int AbilityFreezeShotSpeedPercent
		{
			get
			{
				return AbilityFreezeShotSpeedPercent_countable_helper__.Val;
			}
			private set
			{
				AbilityFreezeShotSpeedPercent_countable_helper__.Val = value;
			}
		}

		/// <summary>
		/// The class attaches no unit to this or to any other time or cooldown value; they are kept
		/// as the raw integers received.
		/// </summary>
		internal int AbilityFreezeShotTime
		{
			get
			{
				return AbilityFreezeShotTime_countable_helper__.Val;
			}
			private set
			{
				AbilityFreezeShotTime_countable_helper__.Val = value;
			}
		}

		/// <summary>
		/// Set by every constructor whatever IsAbilityGrenade holds.
		/// </summary>
		internal int AbilityGrenadeCooldown
		{
			get
			{
				return AbilityGrenadeCooldown_countable_helper__.Val;
			}
			private set
			{
				AbilityGrenadeCooldown_countable_helper__.Val = value;
			}
		}

		/// <summary>
		/// An integer, not a fraction; as with the other Percent settings, nothing here converts or
		/// bounds it.
		/// </summary>
		internal int AbilityGrenadeDamagePercent
		{
			get
			{
				return AbilityGrenadeDamagePercent_countable_helper__.Val;
			}
			private set
			{
				AbilityGrenadeDamagePercent_countable_helper__.Val = value;
			}
		}

		internal int AccuracyDownPercent
		{
			get
			{
				return AccuracyDownPercent_countable_helper__.Val;
			}
			private set
			{
				AccuracyDownPercent_countable_helper__.Val = value;
			}
		}

		internal int AutomaticSnapShotBullets
		{
			get
			{
				return AutomaticSnapShotBullets_countable_helper__.Val;
			}
			private set
			{
				AutomaticSnapShotBullets_countable_helper__.Val = value;
			}
		}

		/// <summary>
		/// Held as an int, so any probability it carries is a whole number; nothing in this class
		/// bounds it.
		/// </summary>
		internal int AutomaticSnapShotProb
		{
			get
			{
				return AutomaticSnapShotProb_countable_helper__.Val;
			}
			private set
			{
				AutomaticSnapShotProb_countable_helper__.Val = value;
			}
		}

		internal int AutomaticSnapShotTime
		{
			get
			{
				return AutomaticSnapShotTime_countable_helper__.Val;
			}
			private set
			{
				AutomaticSnapShotTime_countable_helper__.Val = value;
			}
		}

		/// <summary>
		/// Like AutomaticSnapShotProb, an unbounded whole number read from "botSniperModeAimProb"
		/// with 0 as fallback.
		/// </summary>
		internal int BotSniperModeAimProb
		{
			get
			{
				return BotSniperModeAimProb_countable_helper__.Val;
			}
			private set
			{
				BotSniperModeAimProb_countable_helper__.Val = value;
			}
		}

		internal int BotSniperModeAimTime
		{
			get
			{
				return BotSniperModeAimTime_countable_helper__.Val;
			}
			private set
			{
				BotSniperModeAimTime_countable_helper__.Val = value;
			}
		}

		internal int BotSniperModeTime
		{
			get
			{
				return BotSniperModeTime_countable_helper__.Val;
			}
			private set
			{
				BotSniperModeTime_countable_helper__.Val = value;
			}
		}

		/// <summary>
		/// No ordering between ForceStart and ForceEnd is enforced; ForceStart may exceed ForceEnd.
		/// </summary>
		internal int ForceEnd
		{
			get
			{
				return ForceEnd_countable_helper__.Val;
			}
			private set
			{
				ForceEnd_countable_helper__.Val = value;
			}
		}

		internal int ForceStart
		{
			get
			{
				return ForceStart_countable_helper__.Val;
			}
			private set
			{
				ForceStart_countable_helper__.Val = value;
			}
		}

		/// <summary>
		/// ReloadStart and ReloadEnd are likewise stored without any check that the start precedes
		/// the end.
		/// </summary>
		internal int ReloadEnd
		{
			get
			{
				return ReloadEnd_countable_helper__.Val;
			}
			private set
			{
				ReloadEnd_countable_helper__.Val = value;
			}
		}

		internal int ReloadStart
		{
			get
			{
				return ReloadStart_countable_helper__.Val;
			}
			private set
			{
				ReloadStart_countable_helper__.Val = value;
			}
		}

		/// <summary>
		/// Independent of ReloadStart and ReloadEnd; no constructor derives one from the others.
		/// </summary>
		internal int ReloadTime
		{
			get
			{
				return ReloadTime_countable_helper__.Val;
			}
			private set
			{
				ReloadTime_countable_helper__.Val = value;
			}
		}

		/// <summary>
		/// Stored separately from ShotTime; neither value is computed from the other.
		/// </summary>
		internal int ShotPeriodTime
		{
			get
			{
				return ShotPeriodTime_countable_helper__.Val;
			}
			private set
			{
				ShotPeriodTime_countable_helper__.Val = value;
			}
		}

		internal int ShotTime
		{
			get
			{
				return ShotTime_countable_helper__.Val;
			}
			private set
			{
				ShotTime_countable_helper__.Val = value;
			}
		}

		internal int SniperShotCooldown
		{
			get
			{
				return SniperShotCooldown_countable_helper__.Val;
			}
			private set
			{
				SniperShotCooldown_countable_helper__.Val = value;
			}
		}

		/// <summary>
		/// Read from "stopShotAim" with 0 as fallback.
		/// </summary>
		internal int StopShotAim
		{
			get
			{
				return StopShotAim_countable_helper__.Val;
			}
			private set
			{
				StopShotAim_countable_helper__.Val = value;
			}
		}

		/// <summary>
		/// Copies another instance value by value: each setting's Val goes into this instance's own
		/// helper, so the two instances never share an IntEx. Storage and Title are assigned from
		/// other directly, and the base receives other.Id. A setting added to the class but left
		/// out here keeps whatever IntEx.Create starts it with.
		/// </summary>
		internal WeaponReloadData(WeaponReloadData other) : base(other.Id)
		{
			Storage = other.Storage;
			Title = other.Title;
			ReloadTime_countable_helper__.Val = other.ReloadTime_countable_helper__.Val;
			ReloadStart_countable_helper__.Val = other.ReloadStart_countable_helper__.Val;
			ReloadEnd_countable_helper__.Val = other.ReloadEnd_countable_helper__.Val;
			ForceStart_countable_helper__.Val = other.ForceStart_countable_helper__.Val;
			ForceEnd_countable_helper__.Val = other.ForceEnd_countable_helper__.Val;
			ShotTime_countable_helper__.Val = other.ShotTime_countable_helper__.Val;
			ShotPeriodTime_countable_helper__.Val = other.ShotPeriodTime_countable_helper__.Val;
			AccuracyDownPercent_countable_helper__.Val = other.AccuracyDownPercent_countable_helper__.Val;
			StopShotAim_countable_helper__.Val = other.StopShotAim_countable_helper__.Val;
			IsAutomatic = other.IsAutomatic;
			AutomaticSnapShotProb_countable_helper__.Val = other.AutomaticSnapShotProb_countable_helper__.Val;
			AutomaticSnapShotTime_countable_helper__.Val = other.AutomaticSnapShotTime_countable_helper__.Val;
			AutomaticSnapShotBullets_countable_helper__.Val = other.AutomaticSnapShotBullets_countable_helper__.Val;
			IsCanDoSniperShot = other.IsCanDoSniperShot;
			SniperShotCooldown_countable_helper__.Val = other.SniperShotCooldown_countable_helper__.Val;
			IgnoreAllUntilPlayerLive = other.IgnoreAllUntilPlayerLive;
			BotSniperMode = other.BotSniperMode;
			BotSniperModeAimProb_countable_helper__.Val = other.BotSniperModeAimProb_countable_helper__.Val;
			BotSniperModeTime_countable_helper__.Val = other.BotSniperModeTime_countable_helper__.Val;
			BotSniperModeAimTime_countable_helper__.Val = other.BotSniperModeAimTime_countable_helper__.Val;
			IsAbilityGrenade = other.IsAbilityGrenade;
			AbilityGrenadeCooldown_countable_helper__.Val = other.AbilityGrenadeCooldown_countable_helper__.Val;
			AbilityGrenadeDamagePercent_countable_helper__.Val = other.AbilityGrenadeDamagePercent_countable_helper__.Val;
			IsAbilityFreezeShot = other.IsAbilityFreezeShot;
			AbilityFreezeShotCooldown_countable_helper__.Val = other.AbilityFreezeShotCooldown_countable_helper__.Val;
			AbilityFreezeShotTime_countable_helper__.Val = other.AbilityFreezeShotTime_countable_helper__.Val;
			AbilityFreezeShotSpeedPercent_countable_helper__.Val = other.AbilityFreezeShotSpeedPercent_countable_helper__.Val;
			IsHealer = other.IsHealer;
		}

		/// <summary>
		/// Builds an instance from a parsed dictionary: the title and the seven flags go through
		/// GetValues, and the 21 integers go through JsonGetInt on the same hash. Each read passes
		/// a fallback (empty string, false or 0). For example, a hash holding only "reloadTime"
		/// gives ReloadTime from it, with 0 or false everywhere else.
		/// </summary>
		internal WeaponReloadData(int id, Storage storage, Dictionary<string, object> hash) : base(id)
		{
			Storage = storage;
			// Built with null as its first argument, reading from hash; only the title and the
			// flags use it.
			JsonUtils.GetValues getValues = new JsonUtils.GetValues(null, hash);
			getValues.Get(out Title, "title", string.Empty);
			ReloadTime_countable_helper__.Val = JsonUtils.JsonGetInt("reloadTime", hash, 0);
			ReloadStart_countable_helper__.Val = JsonUtils.JsonGetInt("reloadStart", hash, 0);
			ReloadEnd_countable_helper__.Val = JsonUtils.JsonGetInt("reloadEnd", hash, 0);
			ForceStart_countable_helper__.Val = JsonUtils.JsonGetInt("forceStart", hash, 0);
			ForceEnd_countable_helper__.Val = JsonUtils.JsonGetInt("forceEnd", hash, 0);
			ShotTime_countable_helper__.Val = JsonUtils.JsonGetInt("shotTime", hash, 0);
			ShotPeriodTime_countable_helper__.Val = JsonUtils.JsonGetInt("shotPeriodTime", hash, 0);
			AccuracyDownPercent_countable_helper__.Val = JsonUtils.JsonGetInt("accuracyDownPercent", hash, 0);
			StopShotAim_countable_helper__.Val = JsonUtils.JsonGetInt("stopShotAim", hash, 0);
			getValues.Get(out IsAutomatic, "isAutomatic", false);
			AutomaticSnapShotProb_countable_helper__.Val = JsonUtils.JsonGetInt("automaticSnapShotProb", hash, 0);
			AutomaticSnapShotTime_countable_helper__.Val = JsonUtils.JsonGetInt("automaticSnapShotTime", hash, 0);
			AutomaticSnapShotBullets_countable_helper__.Val = JsonUtils.JsonGetInt("automaticSnapShotBullets", hash, 0);
			getValues.Get(out IsCanDoSniperShot, "isCanDoSniperShot", false);
			SniperShotCooldown_countable_helper__.Val = JsonUtils.JsonGetInt("sniperShotCooldown", hash, 0);
			getValues.Get(out IgnoreAllUntilPlayerLive, "ignoreAllUntilPlayerLive", false);
			getValues.Get(out BotSniperMode, "botSniperMode", false);
			BotSniperModeAimProb_countable_helper__.Val = JsonUtils.JsonGetInt("botSniperModeAimProb", hash, 0);
			BotSniperModeTime_countable_helper__.Val = JsonUtils.JsonGetInt("botSniperModeTime", hash, 0);
			BotSniperModeAimTime_countable_helper__.Val = JsonUtils.JsonGetInt("botSniperModeAimTime", hash, 0);
			getValues.Get(out IsAbilityGrenade, "isAbilityGrenade", false);
			AbilityGrenadeCooldown_countable_helper__.Val = JsonUtils.JsonGetInt("abilityGrenadeCooldown", hash, 0);
			AbilityGrenadeDamagePercent_countable_helper__.Val = JsonUtils.JsonGetInt("abilityGrenadeDamagePercent", hash, 0);
			getValues.Get(out IsAbilityFreezeShot, "isAbilityFreezeShot", false);
			AbilityFreezeShotCooldown_countable_helper__.Val = JsonUtils.JsonGetInt("abilityFreezeShotCooldown", hash, 0);
			AbilityFreezeShotTime_countable_helper__.Val = JsonUtils.JsonGetInt("abilityFreezeShotTime", hash, 0);
			AbilityFreezeShotSpeedPercent_countable_helper__.Val = JsonUtils.JsonGetInt("abilityFreezeShotSpeedPercent", hash, 0);
			getValues.Get(out IsHealer, "isHealer", false);
		}

		/// <summary>
		/// Takes every value in the order the JSON constructor reads them and assigns through the
		/// private setters, which write the same helpers the other constructors fill; no value is
		/// checked or clamped.
		/// </summary>
		internal WeaponReloadData(Storage storage, int id, string Title_, int ReloadTime_, int ReloadStart_, int ReloadEnd_, int ForceStart_, int ForceEnd_, int ShotTime_, int ShotPeriodTime_, int AccuracyDownPercent_, int StopShotAim_, bool IsAutomatic_, int AutomaticSnapShotProb_, int AutomaticSnapShotTime_, int AutomaticSnapShotBullets_, bool IsCanDoSniperShot_, int SniperShotCooldown_, bool IgnoreAllUntilPlayerLive_, bool BotSniperMode_, int BotSniperModeAimProb_, int BotSniperModeTime_, int BotSniperModeAimTime_, bool IsAbilityGrenade_, int AbilityGrenadeCooldown_, int AbilityGrenadeDamagePercent_, bool IsAbilityFreezeShot_, int AbilityFreezeShotCooldown_, int AbilityFreezeShotTime_, int AbilityFreezeShotSpeedPercent_, bool IsHealer_) : base(id)
		{
			Storage = storage;
			Title = Title_;
			ReloadTime = ReloadTime_;
			ReloadStart = ReloadStart_;
			ReloadEnd = ReloadEnd_;
			ForceStart = ForceStart_;
			ForceEnd = ForceEnd_;
			ShotTime = ShotTime_;
			ShotPeriodTime = ShotPeriodTime_;
			AccuracyDownPercent = AccuracyDownPercent_;
			StopShotAim = StopShotAim_;
			IsAutomatic = IsAutomatic_;
			AutomaticSnapShotProb = AutomaticSnapShotProb_;
			AutomaticSnapShotTime = AutomaticSnapShotTime_;
			AutomaticSnapShotBullets = AutomaticSnapShotBullets_;
			IsCanDoSniperShot = IsCanDoSniperShot_;
			SniperShotCooldown = SniperShotCooldown_;
			IgnoreAllUntilPlayerLive = IgnoreAllUntilPlayerLive_;
			BotSniperMode = BotSniperMode_;
			BotSniperModeAimProb = BotSniperModeAimProb_;
			BotSniperModeTime = BotSniperModeTime_;
			BotSniperModeAimTime = BotSniperModeAimTime_;
			IsAbilityGrenade = IsAbilityGrenade_;
			AbilityGrenadeCooldown = AbilityGrenadeCooldown_;
			AbilityGrenadeDamagePercent = AbilityGrenadeDamagePercent_;
			IsAbilityFreezeShot = IsAbilityFreezeShot_;
			AbilityFreezeShotCooldown = AbilityFreezeShotCooldown_;
			AbilityFreezeShotTime = AbilityFreezeShotTime_;
			AbilityFreezeShotSpeedPercent = AbilityFreezeShotSpeedPercent_;
			IsHealer = IsHealer_;
		}

		/// <summary>
		/// Formats the title and the 28 other settings at indices 0 through 28, each passed through
		/// Utils.ToString; Id and Storage are left out. A placeholder added to the format string
		/// without a matching argument makes string.Format throw FormatException.
		/// </summary>
		public override string ToString()
		{
			return string.Format("Title={0}, ReloadTime={1}, ReloadStart={2}, ReloadEnd={3}, ForceStart={4}, ForceEnd={5}, ShotTime={6}, ShotPeriodTime={7}, AccuracyDownPercent={8}, StopShotAim={9}, IsAutomatic={10}, AutomaticSnapShotProb={11}, AutomaticSnapShotTime={12}, AutomaticSnapShotBullets={13}, IsCanDoSniperShot={14}, SniperShotCooldown={15}, IgnoreAllUntilPlayerLive={16}, BotSniperMode={17}, BotSniperModeAimProb={18}, BotSniperModeTime={19}, BotSniperModeAimTime={20}, IsAbilityGrenade={21}, AbilityGrenadeCooldown={22}, AbilityGrenadeDamagePercent={23}, IsAbilityFreezeShot={24}, AbilityFreezeShotCooldown={25}, AbilityFreezeShotTime={26}, AbilityFreezeShotSpeedPercent={27}, IsHealer={28}", Utils.ToString(Title), Utils.ToString(ReloadTime), Utils.ToString(ReloadStart), Utils.ToString(ReloadEnd), Utils.ToString(ForceStart), Utils.ToString(ForceEnd), Utils.ToString(ShotTime), Utils.ToString(ShotPeriodTime), Utils.ToString(AccuracyDownPercent), Utils.ToString(StopShotAim), Utils.ToString(IsAutomatic), Utils.ToString(AutomaticSnapShotProb), Utils.ToString(AutomaticSnapShotTime), Utils.ToString(AutomaticSnapShotBullets), Utils.ToString(IsCanDoSniperShot), Utils.ToString(SniperShotCooldown), Utils.ToString(IgnoreAllUntilPlayerLive), Utils.ToString(BotSniperMode), Utils.ToString(BotSniperModeAimProb), Utils.ToString(BotSniperModeTime), Utils.ToString(BotSniperModeAimTime), Utils.ToString(IsAbilityGrenade), Utils.ToString(AbilityGrenadeCooldown), Utils.ToString(AbilityGrenadeDamagePercent), Utils.ToString(IsAbilityFreezeShot), Utils.ToString(AbilityFreezeShotCooldown), Utils.ToString(AbilityFreezeShotTime), Utils.ToString(AbilityFreezeShotSpeedPercent), Utils.ToString(IsHealer));
		}
	}
}
