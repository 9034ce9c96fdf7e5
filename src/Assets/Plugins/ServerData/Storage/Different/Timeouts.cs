/*
 * Holds a set of timing settings read from one JSON hash: nineteen integer values, an array of
 * KeyValueInt entries, two TimeSpan values and two DateTime values. Every integer lives in its own
 * IntEx wrapper and is exposed as an int property with a private setter, so the values change only
 * inside the constructors. The hash constructor reads each integer key with 0 as the fallback. The
 * value constructor assigns through the properties, and the copy constructor duplicates the
 * wrapped values. None of the class's own fields is an id into another Storage table.
 */
namespace ServerData {
	public class Timeouts {
		/// <summary>
		/// The two TimeSpan and two DateTime fields are plain readonly values rather than IntEx
		/// wrappers.
		/// </summary>
		internal readonly System.TimeSpan AdBannerCancelButtonCooldown;

		internal readonly System.TimeSpan AdBannerCooldown;

		internal readonly System.DateTime RamadanEndDate;

		internal readonly System.DateTime RamadanStartDate;

		internal readonly Storage Storage;

		/// <summary>
		/// This field is not readonly, but only the constructors shown assign it. The
		/// SpecialOfferDelay property hands out this same array instance.
		/// </summary>
		private KeyValueInt[] _SpecialOfferDelay;

		/// <summary>
		/// The field initializer creates each wrapper before any constructor body runs. The value
		/// constructor relies on this when it writes through the private setters.
		/// </summary>
		private readonly Assets.Plugins.Common.IntEx AbilityAirstrikeCooldown_countable_helper__ = Assets.Plugins.Common.IntEx.Create();

		private readonly Assets.Plugins.Common.IntEx AbilityAmmoCooldown_countable_helper__ = Assets.Plugins.Common.IntEx.Create();

		private readonly Assets.Plugins.Common.IntEx AbilityFreezeGrenadeCooldown_countable_helper__ = Assets.Plugins.Common.IntEx.Create();

		private readonly Assets.Plugins.Common.IntEx AbilityGrenadeCooldown_countable_helper__ = Assets.Plugins.Common.IntEx.Create();

		private readonly Assets.Plugins.Common.IntEx AbilityHealPotionCooldown_countable_helper__ = Assets.Plugins.Common.IntEx.Create();

		private readonly Assets.Plugins.Common.IntEx Aim_countable_helper__ = Assets.Plugins.Common.IntEx.Create();

		private readonly Assets.Plugins.Common.IntEx Attack_countable_helper__ = Assets.Plugins.Common.IntEx.Create();

		private readonly Assets.Plugins.Common.IntEx Damage_countable_helper__ = Assets.Plugins.Common.IntEx.Create();

		private readonly Assets.Plugins.Common.IntEx DelayFirstWaveMax_countable_helper__ = Assets.Plugins.Common.IntEx.Create();

		private readonly Assets.Plugins.Common.IntEx DelayFirstWaveMin_countable_helper__ = Assets.Plugins.Common.IntEx.Create();

		private readonly Assets.Plugins.Common.IntEx GrenadeMakeDamageTimeBot_countable_helper__ = Assets.Plugins.Common.IntEx.Create();

		private readonly Assets.Plugins.Common.IntEx GrenadeMakeDamageTime_countable_helper__ = Assets.Plugins.Common.IntEx.Create();

		private readonly Assets.Plugins.Common.IntEx InitWait_countable_helper__ = Assets.Plugins.Common.IntEx.Create();

		private readonly Assets.Plugins.Common.IntEx IntroCameraTime_countable_helper__ = Assets.Plugins.Common.IntEx.Create();

		private readonly Assets.Plugins.Common.IntEx OfferPicturePeriod_countable_helper__ = Assets.Plugins.Common.IntEx.Create();

		private readonly Assets.Plugins.Common.IntEx PsyshotCooldown_countable_helper__ = Assets.Plugins.Common.IntEx.Create();

		private readonly Assets.Plugins.Common.IntEx Reload_countable_helper__ = Assets.Plugins.Common.IntEx.Create();

		private readonly Assets.Plugins.Common.IntEx SecondAbilityGrenadeFlyTime_countable_helper__ = Assets.Plugins.Common.IntEx.Create();

		private readonly Assets.Plugins.Common.IntEx ThrowGrenade_countable_helper__ = Assets.Plugins.Common.IntEx.Create();

		/// <summary>
		/// Copies every field from the source instance, including its Storage. Integer values are
		/// copied out of the source's wrappers into this instance's own wrappers.
		/// </summary>
		internal Timeouts(Timeouts other) {
			this.Storage = other.Storage;
			// Because only .Val is copied, each instance keeps separate wrappers, and a later
			// write to one never shows in the other.
			this.AbilityGrenadeCooldown_countable_helper__.Val = other.AbilityGrenadeCooldown_countable_helper__.Val;
			this.AbilityFreezeGrenadeCooldown_countable_helper__.Val = other.AbilityFreezeGrenadeCooldown_countable_helper__.Val;
			this.AbilityHealPotionCooldown_countable_helper__.Val = other.AbilityHealPotionCooldown_countable_helper__.Val;
			this.AbilityAmmoCooldown_countable_helper__.Val = other.AbilityAmmoCooldown_countable_helper__.Val;
			this.AbilityAirstrikeCooldown_countable_helper__.Val = other.AbilityAirstrikeCooldown_countable_helper__.Val;
			this.Aim_countable_helper__.Val = other.Aim_countable_helper__.Val;
			this.Reload_countable_helper__.Val = other.Reload_countable_helper__.Val;
			this.Attack_countable_helper__.Val = other.Attack_countable_helper__.Val;
			this.InitWait_countable_helper__.Val = other.InitWait_countable_helper__.Val;
			this.ThrowGrenade_countable_helper__.Val = other.ThrowGrenade_countable_helper__.Val;
			this.Damage_countable_helper__.Val = other.Damage_countable_helper__.Val;
			this.IntroCameraTime_countable_helper__.Val = other.IntroCameraTime_countable_helper__.Val;
			this.GrenadeMakeDamageTime_countable_helper__.Val = other.GrenadeMakeDamageTime_countable_helper__.Val;
			this.GrenadeMakeDamageTimeBot_countable_helper__.Val = other.GrenadeMakeDamageTimeBot_countable_helper__.Val;
			this.DelayFirstWaveMin_countable_helper__.Val = other.DelayFirstWaveMin_countable_helper__.Val;
			this.DelayFirstWaveMax_countable_helper__.Val = other.DelayFirstWaveMax_countable_helper__.Val;
			this.PsyshotCooldown_countable_helper__.Val = other.PsyshotCooldown_countable_helper__.Val;
			this.SecondAbilityGrenadeFlyTime_countable_helper__.Val = other.SecondAbilityGrenadeFlyTime_countable_helper__.Val;
			// Arrays are reference types, so the copy shares the source's KeyValueInt array rather
			// than getting a new one.
			this._SpecialOfferDelay = other._SpecialOfferDelay;
			this.OfferPicturePeriod_countable_helper__.Val = other.OfferPicturePeriod_countable_helper__.Val;
			this.AdBannerCooldown = other.AdBannerCooldown;
			this.AdBannerCancelButtonCooldown = other.AdBannerCancelButtonCooldown;
			this.RamadanStartDate = other.RamadanStartDate;
			this.RamadanEndDate = other.RamadanEndDate;
		}

		/// <summary>
		/// Reads every setting from the one hash passed in. The keys are camelCase forms of the
		/// property names, and the array entries are tied to the same storage.
		/// </summary>
		internal Timeouts(Storage storage, System.Collections.Generic.Dictionary<string, object> hash) {
			this.Storage = storage;
			JsonUtils.GetValues values = new JsonUtils.GetValues(null, hash);
			// JsonGetInt reads straight from the hash with 0 as the fallback, so each missing
			// timing key leaves that property at 0.
			this.AbilityGrenadeCooldown_countable_helper__.Val = JsonUtils.JsonGetInt("abilityGrenadeCooldown", hash, 0);
			this.AbilityFreezeGrenadeCooldown_countable_helper__.Val = JsonUtils.JsonGetInt("abilityFreezeGrenadeCooldown", hash, 0);
			this.AbilityHealPotionCooldown_countable_helper__.Val = JsonUtils.JsonGetInt("abilityHealPotionCooldown", hash, 0);
			this.AbilityAmmoCooldown_countable_helper__.Val = JsonUtils.JsonGetInt("abilityAmmoCooldown", hash, 0);
			this.AbilityAirstrikeCooldown_countable_helper__.Val = JsonUtils.JsonGetInt("abilityAirstrikeCooldown", hash, 0);
			this.Aim_countable_helper__.Val = JsonUtils.JsonGetInt("aim", hash, 0);
			this.Reload_countable_helper__.Val = JsonUtils.JsonGetInt("reload", hash, 0);
			this.Attack_countable_helper__.Val = JsonUtils.JsonGetInt("attack", hash, 0);
			this.InitWait_countable_helper__.Val = JsonUtils.JsonGetInt("initWait", hash, 0);
			this.ThrowGrenade_countable_helper__.Val = JsonUtils.JsonGetInt("throwGrenade", hash, 0);
			this.Damage_countable_helper__.Val = JsonUtils.JsonGetInt("damage", hash, 0);
			this.IntroCameraTime_countable_helper__.Val = JsonUtils.JsonGetInt("introCameraTime", hash, 0);
			this.GrenadeMakeDamageTime_countable_helper__.Val = JsonUtils.JsonGetInt("grenadeMakeDamageTime", hash, 0);
			this.GrenadeMakeDamageTimeBot_countable_helper__.Val = JsonUtils.JsonGetInt("grenadeMakeDamageTimeBot", hash, 0);
			this.DelayFirstWaveMin_countable_helper__.Val = JsonUtils.JsonGetInt("delayFirstWaveMin", hash, 0);
			this.DelayFirstWaveMax_countable_helper__.Val = JsonUtils.JsonGetInt("delayFirstWaveMax", hash, 0);
			this.PsyshotCooldown_countable_helper__.Val = JsonUtils.JsonGetInt("psyshotCooldown", hash, 0);
			this.SecondAbilityGrenadeFlyTime_countable_helper__.Val = JsonUtils.JsonGetInt("secondAbilityGrenadeFlyTime", hash, 0);
			// Builds the array from the "specialOfferDelay" list. Entries are first filtered by
			// StorageBase.IsValidVersionFilter, and each remaining hash becomes a KeyValueInt
			// built with the same storage.
			this._SpecialOfferDelay = values.GetArray<KeyValueInt, System.Collections.Generic.Dictionary<string, object>>("specialOfferDelay", new System.Predicate<System.Collections.Generic.Dictionary<string, object>>(StorageBase.IsValidVersionFilter), new FuncD<System.Collections.Generic.Dictionary<string, object>, KeyValueInt>((System.Collections.Generic.Dictionary<string, object> objHash) => {
				return new KeyValueInt(storage, objHash);
			} ));
			this.OfferPicturePeriod_countable_helper__.Val = JsonUtils.JsonGetInt("offerPicturePeriod", hash, 0);
			// These four reads use the Get overload without a fallback argument, so the value left
			// for a missing key depends on that overload.
			values.Get(out this.AdBannerCooldown, "adBannerCooldown");
			values.Get(out this.AdBannerCancelButtonCooldown, "adBannerCancelButtonCooldown");
			values.Get(out this.RamadanStartDate, "ramadanStartDate");
			values.Get(out this.RamadanEndDate, "ramadanEndDate");
		}

		/// <summary>
		/// Takes all twenty-four values in the same order that ToString prints them.
		/// </summary>
		internal Timeouts(Storage storage, int AbilityGrenadeCooldown_, int AbilityFreezeGrenadeCooldown_, int AbilityHealPotionCooldown_, int AbilityAmmoCooldown_, int AbilityAirstrikeCooldown_, int Aim_, int Reload_, int Attack_, int InitWait_, int ThrowGrenade_, int Damage_, int IntroCameraTime_, int GrenadeMakeDamageTime_, int GrenadeMakeDamageTimeBot_, int DelayFirstWaveMin_, int DelayFirstWaveMax_, int PsyshotCooldown_, int SecondAbilityGrenadeFlyTime_, KeyValueInt[] SpecialOfferDelay_, int OfferPicturePeriod_, System.TimeSpan AdBannerCooldown_, System.TimeSpan AdBannerCancelButtonCooldown_, System.DateTime RamadanStartDate_, System.DateTime RamadanEndDate_) {
			this.Storage = storage;
			// Setting through the properties writes into the wrappers the field initializers
			// already created.
			this.AbilityGrenadeCooldown = AbilityGrenadeCooldown_;
			this.AbilityFreezeGrenadeCooldown = AbilityFreezeGrenadeCooldown_;
			this.AbilityHealPotionCooldown = AbilityHealPotionCooldown_;
			this.AbilityAmmoCooldown = AbilityAmmoCooldown_;
			this.AbilityAirstrikeCooldown = AbilityAirstrikeCooldown_;
			this.Aim = Aim_;
			this.Reload = Reload_;
			this.Attack = Attack_;
			this.InitWait = InitWait_;
			this.ThrowGrenade = ThrowGrenade_;
			this.Damage = Damage_;
			this.IntroCameraTime = IntroCameraTime_;
			this.GrenadeMakeDamageTime = GrenadeMakeDamageTime_;
			this.GrenadeMakeDamageTimeBot = GrenadeMakeDamageTimeBot_;
			this.DelayFirstWaveMin = DelayFirstWaveMin_;
			this.DelayFirstWaveMax = DelayFirstWaveMax_;
			this.PsyshotCooldown = PsyshotCooldown_;
			this.SecondAbilityGrenadeFlyTime = SecondAbilityGrenadeFlyTime_;
			// Stores the caller's array reference as given. Later changes to that array's elements
			// show through SpecialOfferDelay.
			this._SpecialOfferDelay = SpecialOfferDelay_;
			this.OfferPicturePeriod = OfferPicturePeriod_;
			this.AdBannerCooldown = AdBannerCooldown_;
			this.AdBannerCancelButtonCooldown = AdBannerCancelButtonCooldown_;
			this.RamadanStartDate = RamadanStartDate_;
			this.RamadanEndDate = RamadanEndDate_;
		}

		/// <summary>
		/// Each int property here reads and writes only its own wrapper's Val. Only the value
		/// constructor uses the private setter.
		/// </summary>
		internal int AbilityAirstrikeCooldown {
			get {
				return this.AbilityAirstrikeCooldown_countable_helper__.Val;
			} private set {
				this.AbilityAirstrikeCooldown_countable_helper__.Val = value;
			}
		}

		internal int AbilityAmmoCooldown {
			get {
				return this.AbilityAmmoCooldown_countable_helper__.Val;
			} private set {
				this.AbilityAmmoCooldown_countable_helper__.Val = value;
			}
		}

		internal int AbilityFreezeGrenadeCooldown {
			get {
				return this.AbilityFreezeGrenadeCooldown_countable_helper__.Val;
			} private set {
				this.AbilityFreezeGrenadeCooldown_countable_helper__.Val = value;
			}
		}

		/// <summary>
		/// The five ability cooldowns are separate keys and separate wrappers, so changing one
		/// setting never affects another.
		/// </summary>
		internal int AbilityGrenadeCooldown {
			get {
				return this.AbilityGrenadeCooldown_countable_helper__.Val;
			} private set {
				this.AbilityGrenadeCooldown_countable_helper__.Val = value;
			}
		}

		internal int AbilityHealPotionCooldown {
			get {
				return this.AbilityHealPotionCooldown_countable_helper__.Val;
			} private set {
				this.AbilityHealPotionCooldown_countable_helper__.Val = value;
			}
		}

		internal int Aim {
			get {
				return this.Aim_countable_helper__.Val;
			} private set {
				this.Aim_countable_helper__.Val = value;
			}
		}

		internal int Attack {
			get {
				return this.Attack_countable_helper__.Val;
			} private set {
				this.Attack_countable_helper__.Val = value;
			}
		}

		internal int Damage {
			get {
				return this.Damage_countable_helper__.Val;
			} private set {
				this.Damage_countable_helper__.Val = value;
			}
		}

		/// <summary>
		/// DelayFirstWaveMax and DelayFirstWaveMin come from two separate keys. No code here keeps
		/// the minimum at or below the maximum, so with both keys missing each is 0.
		/// </summary>
		internal int DelayFirstWaveMax {
			get {
				return this.DelayFirstWaveMax_countable_helper__.Val;
			} private set {
				this.DelayFirstWaveMax_countable_helper__.Val = value;
			}
		}

		internal int DelayFirstWaveMin {
			get {
				return this.DelayFirstWaveMin_countable_helper__.Val;
			} private set {
				this.DelayFirstWaveMin_countable_helper__.Val = value;
			}
		}

		/// <summary>
		/// GrenadeMakeDamageTime and GrenadeMakeDamageTimeBot are independent values with
		/// independent keys. Neither one falls back to the other.
		/// </summary>
		internal int GrenadeMakeDamageTime {
			get {
				return this.GrenadeMakeDamageTime_countable_helper__.Val;
			} private set {
				this.GrenadeMakeDamageTime_countable_helper__.Val = value;
			}
		}

		internal int GrenadeMakeDamageTimeBot {
			get {
				return this.GrenadeMakeDamageTimeBot_countable_helper__.Val;
			} private set {
				this.GrenadeMakeDamageTimeBot_countable_helper__.Val = value;
			}
		}

		internal int InitWait {
			get {
				return this.InitWait_countable_helper__.Val;
			} private set {
				this.InitWait_countable_helper__.Val = value;
			}
		}

		internal int IntroCameraTime {
			get {
				return this.IntroCameraTime_countable_helper__.Val;
			} private set {
				this.IntroCameraTime_countable_helper__.Val = value;
			}
		}

		/// <summary>
		/// OfferPicturePeriod is read after the special-offer array, but it is stored like the
		/// other ints, in its own wrapper.
		/// </summary>
		internal int OfferPicturePeriod {
			get {
				return this.OfferPicturePeriod_countable_helper__.Val;
			} private set {
				this.OfferPicturePeriod_countable_helper__.Val = value;
			}
		}

		internal int PsyshotCooldown {
			get {
				return this.PsyshotCooldown_countable_helper__.Val;
			} private set {
				this.PsyshotCooldown_countable_helper__.Val = value;
			}
		}

		internal int Reload {
			get {
				return this.Reload_countable_helper__.Val;
			} private set {
				this.Reload_countable_helper__.Val = value;
			}
		}

		/// <summary>
		/// This one is read from "secondAbilityGrenadeFlyTime" with 0 as the fallback, like the
		/// other integers.
		/// </summary>
		internal int SecondAbilityGrenadeFlyTime {
			get {
				return this.SecondAbilityGrenadeFlyTime_countable_helper__.Val;
			} private set {
				this.SecondAbilityGrenadeFlyTime_countable_helper__.Val = value;
			}
		}

		/// <summary>
		/// Returns the stored array itself, the same one shared by copies made with the copy
		/// constructor. The property has no setter.
		/// </summary>
		internal KeyValueInt[] SpecialOfferDelay {
			get {
				return this._SpecialOfferDelay;
			}
		}

		internal int ThrowGrenade {
			get {
				return this.ThrowGrenade_countable_helper__.Val;
			} private set {
				this.ThrowGrenade_countable_helper__.Val = value;
			}
		}

		/// <summary>
		/// Lists all twenty-four values in constructor order. The array is formatted through the
		/// generic Utils.ToString overload for KeyValueInt, and the integers are read through their
		/// properties.
		/// </summary>
		public override string ToString() {
			return string.Format("AbilityGrenadeCooldown={0}, AbilityFreezeGrenadeCooldown={1}, AbilityHealPotionCooldown={2}, AbilityAmmoCooldown={3}, AbilityAirstrikeCooldown={4}, Aim={5}, Reload={6}, Attack={7}, InitWait={8}, ThrowGrenade={9}, Damage={10}, IntroCameraTime={11}, GrenadeMakeDamageTime={12}, GrenadeMakeDamageTimeBot={13}, DelayFirstWaveMin={14}, DelayFirstWaveMax={15}, PsyshotCooldown={16}, SecondAbilityGrenadeFlyTime={17}, SpecialOfferDelay={18}, OfferPicturePeriod={19}, AdBannerCooldown={20}, AdBannerCancelButtonCooldown={21}, RamadanStartDate={22}, RamadanEndDate={23}", Utils.ToString(this.AbilityGrenadeCooldown), Utils.ToString(this.AbilityFreezeGrenadeCooldown), Utils.ToString(this.AbilityHealPotionCooldown), Utils.ToString(this.AbilityAmmoCooldown), Utils.ToString(this.AbilityAirstrikeCooldown), Utils.ToString(this.Aim), Utils.ToString(this.Reload), Utils.ToString(this.Attack), Utils.ToString(this.InitWait), Utils.ToString(this.ThrowGrenade), Utils.ToString(this.Damage), Utils.ToString(this.IntroCameraTime), Utils.ToString(this.GrenadeMakeDamageTime), Utils.ToString(this.GrenadeMakeDamageTimeBot), Utils.ToString(this.DelayFirstWaveMin), Utils.ToString(this.DelayFirstWaveMax), Utils.ToString(this.PsyshotCooldown), Utils.ToString(this.SecondAbilityGrenadeFlyTime), Utils.ToString<KeyValueInt>(this._SpecialOfferDelay), Utils.ToString(this.OfferPicturePeriod), Utils.ToString(this.AdBannerCooldown), Utils.ToString(this.AdBannerCancelButtonCooldown), Utils.ToString(this.RamadanStartDate), Utils.ToString(this.RamadanEndDate));
		}
	} // class Timeouts
} // namespace ServerData
