/*
 * Holds battle tuning values and exposes them to the rest of the assembly as read-only properties
 * and fields. Values arrive in one of three ways: read from a parsed JSON dictionary, copied from
 * another instance, or passed in one by one. Most integer settings live in per-instance IntEx
 * holders that the properties read and write through Val, while floats, a TimeSpan, a bool, two
 * element tables and two bonus ids are kept in plain fields. The bonus ids are turned into Bonus
 * objects through the shared Storage only when their properties are read. IsAllLinksValid checks
 * those two ids, and ToString renders the values into one string.
 */
using System;
using System.Collections.Generic;
using Assets.Plugins.Common;

namespace ServerData
{
    /// <summary>
    /// Battle settings: damage, crit, sitting, shields, sniper, grenades, abilities, stasis, ressurection, drop, HUD and sound thresholds.
    /// </summary>
    public class SettingsBattle
    {
        /// <summary>
        /// Store that the two bonus ids are resolved against; the JSON and explicit-value
        /// constructors take it as an argument, and the copy constructor reuses the source's
        /// reference, so a copy resolves FacebookReward and FacebookRewardReject against the same
        /// Storage.Bonus as its source.
        /// </summary>
        internal readonly Storage Storage;
        /// <summary>
        /// Each int setting is kept in its own IntEx, created by a field initializer when the
        /// instance is constructed, and is only ever touched through its Val; the matching internal
        /// property further down wraps that Val so code outside the class sees a plain int.
        /// </summary>
        private readonly IntEx Crit_countable_helper__ = IntEx.Create();
        /// <summary>
        /// Plain float outside the IntEx scheme; because it is readonly it can only be assigned
        /// inside a constructor, which is why the JSON constructor fills it through an out argument
        /// there rather than in a helper method.
        /// </summary>
        internal readonly float DamageDispersion;
        private readonly IntEx BaseLuck_countable_helper__ = IntEx.Create();
        private readonly IntEx BaseWeaponsSkillLevel_countable_helper__ = IntEx.Create();
        private readonly IntEx ImmTakeDamage_countable_helper__ = IntEx.Create();
        private readonly IntEx ImmTakeDamageUnits_countable_helper__ = IntEx.Create();
        private readonly IntEx SitDamagePercent_countable_helper__ = IntEx.Create();
        private readonly IntEx SitDodgeAdd_countable_helper__ = IntEx.Create();
        private readonly IntEx SitAddShotTimePercent_countable_helper__ = IntEx.Create();
        private readonly IntEx SitEnemyAddShotTimePercent_countable_helper__ = IntEx.Create();
        private readonly IntEx ShildGetDamagePercent_countable_helper__ = IntEx.Create();
        private readonly IntEx ShildGetEnergyDamagePercent_countable_helper__ = IntEx.Create();
        private readonly IntEx ShotgunMiddleDamagePercent_countable_helper__ = IntEx.Create();
        private readonly IntEx ShotgunFarDamagePercent_countable_helper__ = IntEx.Create();
        private readonly IntEx SniperAddDamagePercent_countable_helper__ = IntEx.Create();
        /// <summary>
        /// Another plain readonly float with no property wrapper, so callers read this internal
        /// field directly; the JSON constructor fills it from the sniperHeadshotAngle key with 0.0f
        /// passed as the default.
        /// </summary>
        internal readonly float SniperHeadshotAngle;
        private readonly IntEx BotSniperShotModeDamagePercent_countable_helper__ = IntEx.Create();
        private readonly IntEx BotCommanderDamageBonus_countable_helper__ = IntEx.Create();
        private readonly IntEx LuckyReloadDamageBonusPercents_countable_helper__ = IntEx.Create();
        private readonly IntEx GrenadeDamagePercentDistance1_countable_helper__ = IntEx.Create();
        private readonly IntEx GrenadeDamagePercentDistance2_countable_helper__ = IntEx.Create();
        /// <summary>
        /// Elements are built one by one from the tablePlayerLevelGrenadeDamage entries; the field
        /// is not readonly, but only the constructors assign it, and the
        /// TablePlayerLevelGrenadeDamage property hands out this same array reference rather than a
        /// copy.
        /// </summary>
        private KeyValueInt[] _TablePlayerLevelGrenadeDamage;
        /// <summary>
        /// Elements are EtDamageTypeArmorType objects built from tableDamageArmorPercent with the
        /// same Storage; like the other table, the array reference is shared between an instance
        /// and any copy made from it.
        /// </summary>
        private EtDamageTypeArmorType[] _TableDamageArmorPercent;
        /// <summary>
        /// Three AnalyticalCenter settings stored independently; each is read from its own
        /// camelCase key and none of them is derived from another in this class.
        /// </summary>
        private readonly IntEx AnalyticalCenterCritAddPercent_countable_helper__ = IntEx.Create();
        private readonly IntEx AnalyticalCenterSniperDamagePercent_countable_helper__ = IntEx.Create();
        private readonly IntEx AnalyticalCenterDamageAddPercent_countable_helper__ = IntEx.Create();
        private readonly IntEx AdrenalinHealthPercentMin_countable_helper__ = IntEx.Create();
        private readonly IntEx AutoReloadAmmoWhenSitPercent_countable_helper__ = IntEx.Create();
        private readonly IntEx AutoRestoreHealthPercent_countable_helper__ = IntEx.Create();
        private readonly IntEx DelayBetweenShootAndDamage_countable_helper__ = IntEx.Create();
        private readonly IntEx PsyShotDamageDelay_countable_helper__ = IntEx.Create();
        private readonly IntEx PsyShotSpendResourceCount_countable_helper__ = IntEx.Create();
        private readonly IntEx PsyShotHealthK_countable_helper__ = IntEx.Create();
        private readonly IntEx SecondAbilityGrenadeBullets_countable_helper__ = IntEx.Create();
        private readonly IntEx SecondAbilityStatisShotBullets_countable_helper__ = IntEx.Create();
        /// <summary>
        /// Plain readonly TimeSpan filled from wingsCooldown; it is the only scalar setting the
        /// JSON constructor reads without passing a default value.
        /// </summary>
        internal readonly TimeSpan WingsCooldown;
        /// <summary>
        /// Min and max are read from groupShiledStandupMin and groupShiledStandupMax as two
        /// unrelated ints; this class applies no ordering between them, so callers get exactly the
        /// pair the data holds.
        /// </summary>
        private readonly IntEx GroupShiledStandupMin_countable_helper__ = IntEx.Create();
        private readonly IntEx GroupShiledStandupMax_countable_helper__ = IntEx.Create();
        /// <summary>
        /// Plain readonly bool; the JSON constructor passes false as its default when reading
        /// capitanSitWhenPlayerLook.
        /// </summary>
        internal readonly bool CapitanSitWhenPlayerLook;
        /// <summary>
        /// Three PreDeathStatic settings kept side by side; each has its own key and holder, and
        /// changing the key strings in the JSON constructor is what changes where they come from.
        /// </summary>
        private readonly IntEx PreDeathStaticHpPercent_countable_helper__ = IntEx.Create();
        private readonly IntEx PreDeathStaticTimeSeconds_countable_helper__ = IntEx.Create();
        private readonly IntEx PreDeathStaticBotsSpeedPercent_countable_helper__ = IntEx.Create();
        /// <summary>
        /// Four Ressurection settings; their JSON keys begin with ressurection and are looked up by
        /// exact string, so the spelling in the key literals has to match the incoming data, not
        /// the property names.
        /// </summary>
        private readonly IntEx RessurectionMaxCount_countable_helper__ = IntEx.Create();
        private readonly IntEx RessurectionPrice_countable_helper__ = IntEx.Create();
        private readonly IntEx RessurectionBotSpeedPercent_countable_helper__ = IntEx.Create();
        private readonly IntEx RessurectionBotTime_countable_helper__ = IntEx.Create();
        private readonly IntEx MaxExpForBattle_countable_helper__ = IntEx.Create();
        private readonly IntEx DropRadius_countable_helper__ = IntEx.Create();
        private readonly IntEx DropAutotakeTime_countable_helper__ = IntEx.Create();
        /// <summary>
        /// Integer bonus id rather than a Bonus; it is stored raw and resolved through
        /// Storage.Bonus each time FacebookReward is read, so no constructor checks whether the id
        /// resolves; that is left to the read or to IsAllLinksValid.
        /// </summary>
        private readonly int _FacebookReward;
        /// <summary>
        /// Second bonus id, handled exactly like _FacebookReward and resolved only by the
        /// FacebookRewardReject property or checked by IsAllLinksValid.
        /// </summary>
        private readonly int _FacebookRewardReject;
        /// <summary>
        /// Three blood thresholds held as separate ints from bloodTreshold01, bloodTreshold02 and
        /// bloodTreshold03; the class keeps them independent and does not sort or compare them.
        /// </summary>
        private readonly IntEx BloodTreshold01_countable_helper__ = IntEx.Create();
        private readonly IntEx BloodTreshold02_countable_helper__ = IntEx.Create();
        private readonly IntEx BloodTreshold03_countable_helper__ = IntEx.Create();
        private readonly IntEx BotHpBarTreshold_countable_helper__ = IntEx.Create();
        private readonly IntEx SoundNearDeadPercent_countable_helper__ = IntEx.Create();
        private readonly IntEx SoundNearVictory_countable_helper__ = IntEx.Create();
        /// <summary>
        /// Last field and the last value every constructor assigns; kept as a plain float and read
        /// from soundsPeriodInSec with 0.0f passed as the default.
        /// </summary>
        internal readonly float SoundsPeriodInSec;

        /// <summary>
        /// Copy constructor. This instance's IntEx holders are created by its own field
        /// initializers before this body runs, so only each Val is copied across, while Storage and
        /// both tables are copied as references and stay shared with other. A null other throws
        /// NullReferenceException at the first member access. A setting added to the class needs a
        /// line here as well, or copies will not carry its value over.
        /// </summary>
        internal SettingsBattle(SettingsBattle other)
        {
            // Same Storage object, not a clone, so bonus ids on both instances resolve against the
            // same Storage.Bonus.
            Storage = other.Storage;
            // Copies the int value into this instance's holder instead of assigning the holder
            // reference; every IntEx setting in this constructor follows the same pattern.
            Crit_countable_helper__.Val = other.Crit_countable_helper__.Val;
            // Plain float fields are copied by value with a direct assignment because they have no
            // holder.
            DamageDispersion = other.DamageDispersion;
            BaseLuck_countable_helper__.Val = other.BaseLuck_countable_helper__.Val;
            BaseWeaponsSkillLevel_countable_helper__.Val = other.BaseWeaponsSkillLevel_countable_helper__.Val;
            ImmTakeDamage_countable_helper__.Val = other.ImmTakeDamage_countable_helper__.Val;
            ImmTakeDamageUnits_countable_helper__.Val = other.ImmTakeDamageUnits_countable_helper__.Val;
            SitDamagePercent_countable_helper__.Val = other.SitDamagePercent_countable_helper__.Val;
            SitDodgeAdd_countable_helper__.Val = other.SitDodgeAdd_countable_helper__.Val;
            SitAddShotTimePercent_countable_helper__.Val = other.SitAddShotTimePercent_countable_helper__.Val;
            SitEnemyAddShotTimePercent_countable_helper__.Val = other.SitEnemyAddShotTimePercent_countable_helper__.Val;
            ShildGetDamagePercent_countable_helper__.Val = other.ShildGetDamagePercent_countable_helper__.Val;
            ShildGetEnergyDamagePercent_countable_helper__.Val = other.ShildGetEnergyDamagePercent_countable_helper__.Val;
            ShotgunMiddleDamagePercent_countable_helper__.Val = other.ShotgunMiddleDamagePercent_countable_helper__.Val;
            ShotgunFarDamagePercent_countable_helper__.Val = other.ShotgunFarDamagePercent_countable_helper__.Val;
            SniperAddDamagePercent_countable_helper__.Val = other.SniperAddDamagePercent_countable_helper__.Val;
            SniperHeadshotAngle = other.SniperHeadshotAngle;
            BotSniperShotModeDamagePercent_countable_helper__.Val = other.BotSniperShotModeDamagePercent_countable_helper__.Val;
            BotCommanderDamageBonus_countable_helper__.Val = other.BotCommanderDamageBonus_countable_helper__.Val;
            LuckyReloadDamageBonusPercents_countable_helper__.Val = other.LuckyReloadDamageBonusPercents_countable_helper__.Val;
            GrenadeDamagePercentDistance1_countable_helper__.Val = other.GrenadeDamagePercentDistance1_countable_helper__.Val;
            GrenadeDamagePercentDistance2_countable_helper__.Val = other.GrenadeDamagePercentDistance2_countable_helper__.Val;
            // Array reference assignment: both instances now point at the same KeyValueInt array
            // and the same element objects, so a change to an element made through one is visible
            // through the other.
            _TablePlayerLevelGrenadeDamage = other._TablePlayerLevelGrenadeDamage;
            // Same sharing applies to the damage/armor table; neither array is cloned.
            _TableDamageArmorPercent = other._TableDamageArmorPercent;
            AnalyticalCenterCritAddPercent_countable_helper__.Val = other.AnalyticalCenterCritAddPercent_countable_helper__.Val;
            AnalyticalCenterSniperDamagePercent_countable_helper__.Val = other.AnalyticalCenterSniperDamagePercent_countable_helper__.Val;
            AnalyticalCenterDamageAddPercent_countable_helper__.Val = other.AnalyticalCenterDamageAddPercent_countable_helper__.Val;
            AdrenalinHealthPercentMin_countable_helper__.Val = other.AdrenalinHealthPercentMin_countable_helper__.Val;
            AutoReloadAmmoWhenSitPercent_countable_helper__.Val = other.AutoReloadAmmoWhenSitPercent_countable_helper__.Val;
            AutoRestoreHealthPercent_countable_helper__.Val = other.AutoRestoreHealthPercent_countable_helper__.Val;
            DelayBetweenShootAndDamage_countable_helper__.Val = other.DelayBetweenShootAndDamage_countable_helper__.Val;
            PsyShotDamageDelay_countable_helper__.Val = other.PsyShotDamageDelay_countable_helper__.Val;
            PsyShotSpendResourceCount_countable_helper__.Val = other.PsyShotSpendResourceCount_countable_helper__.Val;
            PsyShotHealthK_countable_helper__.Val = other.PsyShotHealthK_countable_helper__.Val;
            SecondAbilityGrenadeBullets_countable_helper__.Val = other.SecondAbilityGrenadeBullets_countable_helper__.Val;
            SecondAbilityStatisShotBullets_countable_helper__.Val = other.SecondAbilityStatisShotBullets_countable_helper__.Val;
            // TimeSpan is a value type, so this copies the cooldown itself and the two instances
            // cannot affect each other's value.
            WingsCooldown = other.WingsCooldown;
            GroupShiledStandupMin_countable_helper__.Val = other.GroupShiledStandupMin_countable_helper__.Val;
            GroupShiledStandupMax_countable_helper__.Val = other.GroupShiledStandupMax_countable_helper__.Val;
            CapitanSitWhenPlayerLook = other.CapitanSitWhenPlayerLook;
            PreDeathStaticHpPercent_countable_helper__.Val = other.PreDeathStaticHpPercent_countable_helper__.Val;
            PreDeathStaticTimeSeconds_countable_helper__.Val = other.PreDeathStaticTimeSeconds_countable_helper__.Val;
            PreDeathStaticBotsSpeedPercent_countable_helper__.Val = other.PreDeathStaticBotsSpeedPercent_countable_helper__.Val;
            RessurectionMaxCount_countable_helper__.Val = other.RessurectionMaxCount_countable_helper__.Val;
            RessurectionPrice_countable_helper__.Val = other.RessurectionPrice_countable_helper__.Val;
            RessurectionBotSpeedPercent_countable_helper__.Val = other.RessurectionBotSpeedPercent_countable_helper__.Val;
            RessurectionBotTime_countable_helper__.Val = other.RessurectionBotTime_countable_helper__.Val;
            MaxExpForBattle_countable_helper__.Val = other.MaxExpForBattle_countable_helper__.Val;
            DropRadius_countable_helper__.Val = other.DropRadius_countable_helper__.Val;
            DropAutotakeTime_countable_helper__.Val = other.DropAutotakeTime_countable_helper__.Val;
            // Raw bonus id copied as an int; no Bonus lookup happens here, so copying never
            // depends on whether the id resolves.
            _FacebookReward = other._FacebookReward;
            _FacebookRewardReject = other._FacebookRewardReject;
            BloodTreshold01_countable_helper__.Val = other.BloodTreshold01_countable_helper__.Val;
            BloodTreshold02_countable_helper__.Val = other.BloodTreshold02_countable_helper__.Val;
            BloodTreshold03_countable_helper__.Val = other.BloodTreshold03_countable_helper__.Val;
            BotHpBarTreshold_countable_helper__.Val = other.BotHpBarTreshold_countable_helper__.Val;
            SoundNearDeadPercent_countable_helper__.Val = other.SoundNearDeadPercent_countable_helper__.Val;
            SoundNearVictory_countable_helper__.Val = other.SoundNearVictory_countable_helper__.Val;
            // SoundsPeriodInSec is the final assignment, keeping this constructor in the same
            // field order as the declarations so a missing line is easy to spot.
            SoundsPeriodInSec = other.SoundsPeriodInSec;
        }

        /// <summary>
        /// Builds settings from a parsed JSON object. Ints are read with JsonUtils.JsonGetInt
        /// directly from hash, while floats, the TimeSpan, the bool, the bonus ids and both tables
        /// go through one GetValues reader over the same hash. Each key is the camelCase form of
        /// the property name, looked up by exact string, so renaming a property does not change
        /// which key is read, but editing a key literal does.
        /// </summary>
        internal SettingsBattle(Storage storage, Dictionary<string, object> hash)
        {
            // Storage is stored first; the two table element constructors below also receive
            // storage directly through their lambdas.
            Storage = storage;
            // One GetValues reader serves every non-IntEx read; null is passed as its first
            // argument and hash as its dictionary, so both reading styles see the same entries.
            var getValues = new JsonUtils.GetValues(null, hash);
            // Example: if hash maps "crit" to 15, Crit becomes 15; the trailing 0 is the default
            // passed for this key, and every JsonGetInt call in this constructor passes the same
            // 0.
            Crit_countable_helper__.Val = JsonUtils.JsonGetInt("crit", hash, 0);
            // The out argument writes straight into the readonly field, which C# allows only
            // inside a constructor; moving this read into a separate method would not compile.
            getValues.Get(out DamageDispersion, "damageDispersion", 0.0f);
            BaseLuck_countable_helper__.Val = JsonUtils.JsonGetInt("baseLuck", hash, 0);
            BaseWeaponsSkillLevel_countable_helper__.Val = JsonUtils.JsonGetInt("baseWeaponsSkillLevel", hash, 0);
            ImmTakeDamage_countable_helper__.Val = JsonUtils.JsonGetInt("immTakeDamage", hash, 0);
            ImmTakeDamageUnits_countable_helper__.Val = JsonUtils.JsonGetInt("immTakeDamageUnits", hash, 0);
            SitDamagePercent_countable_helper__.Val = JsonUtils.JsonGetInt("sitDamagePercent", hash, 0);
            SitDodgeAdd_countable_helper__.Val = JsonUtils.JsonGetInt("sitDodgeAdd", hash, 0);
            SitAddShotTimePercent_countable_helper__.Val = JsonUtils.JsonGetInt("sitAddShotTimePercent", hash, 0);
            SitEnemyAddShotTimePercent_countable_helper__.Val = JsonUtils.JsonGetInt("sitEnemyAddShotTimePercent", hash, 0);
            ShildGetDamagePercent_countable_helper__.Val = JsonUtils.JsonGetInt("shildGetDamagePercent", hash, 0);
            ShildGetEnergyDamagePercent_countable_helper__.Val = JsonUtils.JsonGetInt("shildGetEnergyDamagePercent", hash, 0);
            ShotgunMiddleDamagePercent_countable_helper__.Val = JsonUtils.JsonGetInt("shotgunMiddleDamagePercent", hash, 0);
            ShotgunFarDamagePercent_countable_helper__.Val = JsonUtils.JsonGetInt("shotgunFarDamagePercent", hash, 0);
            SniperAddDamagePercent_countable_helper__.Val = JsonUtils.JsonGetInt("sniperAddDamagePercent", hash, 0);
            // Float read the same way as DamageDispersion, writing the readonly field through out
            // with 0.0f as the default.
            getValues.Get(out SniperHeadshotAngle, "sniperHeadshotAngle", 0.0f);
            BotSniperShotModeDamagePercent_countable_helper__.Val = JsonUtils.JsonGetInt("botSniperShotModeDamagePercent", hash, 0);
            BotCommanderDamageBonus_countable_helper__.Val = JsonUtils.JsonGetInt("botCommanderDamageBonus", hash, 0);
            LuckyReloadDamageBonusPercents_countable_helper__.Val = JsonUtils.JsonGetInt("luckyReloadDamageBonusPercents", hash, 0);
            GrenadeDamagePercentDistance1_countable_helper__.Val = JsonUtils.JsonGetInt("grenadeDamagePercentDistance1", hash, 0);
            GrenadeDamagePercentDistance2_countable_helper__.Val = JsonUtils.JsonGetInt("grenadeDamagePercentDistance2", hash, 0);
            // Reads the tablePlayerLevelGrenadeDamage array with StorageBase.IsValidVersionFilter
            // as the filter argument; the lambda builds each KeyValueInt from its own nested
            // dictionary and the same storage, and the resulting array is what
            // TablePlayerLevelGrenadeDamage returns.
            _TablePlayerLevelGrenadeDamage = getValues.GetArray("tablePlayerLevelGrenadeDamage", StorageBase.IsValidVersionFilter, objHash => new KeyValueInt(storage, objHash));
            // Same GetArray pattern for tableDamageArmorPercent, with each element built as an
            // EtDamageTypeArmorType from its nested dictionary and the same storage.
            _TableDamageArmorPercent = getValues.GetArray("tableDamageArmorPercent", StorageBase.IsValidVersionFilter, objHash => new EtDamageTypeArmorType(storage, objHash));
            AnalyticalCenterCritAddPercent_countable_helper__.Val = JsonUtils.JsonGetInt("analyticalCenterCritAddPercent", hash, 0);
            AnalyticalCenterSniperDamagePercent_countable_helper__.Val = JsonUtils.JsonGetInt("analyticalCenterSniperDamagePercent", hash, 0);
            AnalyticalCenterDamageAddPercent_countable_helper__.Val = JsonUtils.JsonGetInt("analyticalCenterDamageAddPercent", hash, 0);
            AdrenalinHealthPercentMin_countable_helper__.Val = JsonUtils.JsonGetInt("adrenalinHealthPercentMin", hash, 0);
            AutoReloadAmmoWhenSitPercent_countable_helper__.Val = JsonUtils.JsonGetInt("autoReloadAmmoWhenSitPercent", hash, 0);
            AutoRestoreHealthPercent_countable_helper__.Val = JsonUtils.JsonGetInt("autoRestoreHealthPercent", hash, 0);
            DelayBetweenShootAndDamage_countable_helper__.Val = JsonUtils.JsonGetInt("delayBetweenShootAndDamage", hash, 0);
            PsyShotDamageDelay_countable_helper__.Val = JsonUtils.JsonGetInt("psyShotDamageDelay", hash, 0);
            PsyShotSpendResourceCount_countable_helper__.Val = JsonUtils.JsonGetInt("psyShotSpendResourceCount", hash, 0);
            PsyShotHealthK_countable_helper__.Val = JsonUtils.JsonGetInt("psyShotHealthK", hash, 0);
            SecondAbilityGrenadeBullets_countable_helper__.Val = JsonUtils.JsonGetInt("secondAbilityGrenadeBullets", hash, 0);
            SecondAbilityStatisShotBullets_countable_helper__.Val = JsonUtils.JsonGetInt("secondAbilityStatisShotBullets", hash, 0);
            // The only scalar read here without a default argument, so what happens when
            // wingsCooldown is absent is decided by that Get overload, not by this constructor.
            getValues.Get(out WingsCooldown, "wingsCooldown");
            GroupShiledStandupMin_countable_helper__.Val = JsonUtils.JsonGetInt("groupShiledStandupMin", hash, 0);
            GroupShiledStandupMax_countable_helper__.Val = JsonUtils.JsonGetInt("groupShiledStandupMax", hash, 0);
            // Bool read with false passed as its default, written straight into the readonly field
            // through out.
            getValues.Get(out CapitanSitWhenPlayerLook, "capitanSitWhenPlayerLook", false);
            PreDeathStaticHpPercent_countable_helper__.Val = JsonUtils.JsonGetInt("preDeathStaticHpPercent", hash, 0);
            PreDeathStaticTimeSeconds_countable_helper__.Val = JsonUtils.JsonGetInt("preDeathStaticTimeSeconds", hash, 0);
            PreDeathStaticBotsSpeedPercent_countable_helper__.Val = JsonUtils.JsonGetInt("preDeathStaticBotsSpeedPercent", hash, 0);
            RessurectionMaxCount_countable_helper__.Val = JsonUtils.JsonGetInt("ressurectionMaxCount", hash, 0);
            RessurectionPrice_countable_helper__.Val = JsonUtils.JsonGetInt("ressurectionPrice", hash, 0);
            RessurectionBotSpeedPercent_countable_helper__.Val = JsonUtils.JsonGetInt("ressurectionBotSpeedPercent", hash, 0);
            RessurectionBotTime_countable_helper__.Val = JsonUtils.JsonGetInt("ressurectionBotTime", hash, 0);
            MaxExpForBattle_countable_helper__.Val = JsonUtils.JsonGetInt("maxExpForBattle", hash, 0);
            DropRadius_countable_helper__.Val = JsonUtils.JsonGetInt("dropRadius", hash, 0);
            DropAutotakeTime_countable_helper__.Val = JsonUtils.JsonGetInt("dropAutotakeTime", hash, 0);
            // Only the bonus id is read; this constructor never touches Storage.Bonus, so the
            // bonuses do not need to be loaded when these settings are built, only when
            // FacebookReward is read.
            getValues.Get(out _FacebookReward, "facebookReward", 0);
            // Reject-bonus id read with 0 as its default, on the same terms as facebookReward.
            getValues.Get(out _FacebookRewardReject, "facebookRewardReject", 0);
            BloodTreshold01_countable_helper__.Val = JsonUtils.JsonGetInt("bloodTreshold01", hash, 0);
            BloodTreshold02_countable_helper__.Val = JsonUtils.JsonGetInt("bloodTreshold02", hash, 0);
            BloodTreshold03_countable_helper__.Val = JsonUtils.JsonGetInt("bloodTreshold03", hash, 0);
            BotHpBarTreshold_countable_helper__.Val = JsonUtils.JsonGetInt("botHpBarTreshold", hash, 0);
            SoundNearDeadPercent_countable_helper__.Val = JsonUtils.JsonGetInt("soundNearDeadPercent", hash, 0);
            SoundNearVictory_countable_helper__.Val = JsonUtils.JsonGetInt("soundNearVictory", hash, 0);
            // Final read, ending in the same field order as the declarations; each key is looked
            // up by name in the same hash, independent of the reads before it.
            getValues.Get(out SoundsPeriodInSec, "soundsPeriodInSec", 0.0f);
        }

        /// <summary>
        /// Builds an instance from explicit values, one parameter per setting in field order plus
        /// the Storage. Int settings go through the private property setters into IntEx holders
        /// that already exist, because field initializers run before a constructor body. Arrays are
        /// stored as given rather than copied, and FacebookReward_ and FacebookRewardReject_ are
        /// bonus ids, not Bonus objects.
        /// </summary>
        internal SettingsBattle(
            Storage storage,
            int Crit_,
            float DamageDispersion_,
            int BaseLuck_,
            int BaseWeaponsSkillLevel_,
            int ImmTakeDamage_,
            int ImmTakeDamageUnits_,
            int SitDamagePercent_,
            int SitDodgeAdd_,
            int SitAddShotTimePercent_,
            int SitEnemyAddShotTimePercent_,
            int ShildGetDamagePercent_,
            int ShildGetEnergyDamagePercent_,
            int ShotgunMiddleDamagePercent_,
            int ShotgunFarDamagePercent_,
            int SniperAddDamagePercent_,
            float SniperHeadshotAngle_,
            int BotSniperShotModeDamagePercent_,
            int BotCommanderDamageBonus_,
            int LuckyReloadDamageBonusPercents_,
            int GrenadeDamagePercentDistance1_,
            int GrenadeDamagePercentDistance2_,
            KeyValueInt[] TablePlayerLevelGrenadeDamage_,
            EtDamageTypeArmorType[] TableDamageArmorPercent_,
            int AnalyticalCenterCritAddPercent_,
            int AnalyticalCenterSniperDamagePercent_,
            int AnalyticalCenterDamageAddPercent_,
            int AdrenalinHealthPercentMin_,
            int AutoReloadAmmoWhenSitPercent_,
            int AutoRestoreHealthPercent_,
            int DelayBetweenShootAndDamage_,
            int PsyShotDamageDelay_,
            int PsyShotSpendResourceCount_,
            int PsyShotHealthK_,
            int SecondAbilityGrenadeBullets_,
            int SecondAbilityStatisShotBullets_,
            TimeSpan WingsCooldown_,
            int GroupShiledStandupMin_,
            int GroupShiledStandupMax_,
            bool CapitanSitWhenPlayerLook_,
            int PreDeathStaticHpPercent_,
            int PreDeathStaticTimeSeconds_,
            int PreDeathStaticBotsSpeedPercent_,
            int RessurectionMaxCount_,
            int RessurectionPrice_,
            int RessurectionBotSpeedPercent_,
            int RessurectionBotTime_,
            int MaxExpForBattle_,
            int DropRadius_,
            int DropAutotakeTime_,
            int FacebookReward_,
            int FacebookRewardReject_,
            int BloodTreshold01_,
            int BloodTreshold02_,
            int BloodTreshold03_,
            int BotHpBarTreshold_,
            int SoundNearDeadPercent_,
            int SoundNearVictory_,
            float SoundsPeriodInSec_)
        {
            // Storage is taken as given and is later used only when the bonus properties or
            // IsAllLinksValid are called.
            Storage = storage;
            // Assigning through the private setter writes Crit_countable_helper__.Val; every int
            // property below is set the same way, so adding an int setting needs a holder field, a
            // property with a private setter and a line here.
            Crit = Crit_;
            // Plain fields have no property wrapper, so they are assigned directly; readonly
            // fields accept this only inside a constructor.
            DamageDispersion = DamageDispersion_;
            BaseLuck = BaseLuck_;
            BaseWeaponsSkillLevel = BaseWeaponsSkillLevel_;
            ImmTakeDamage = ImmTakeDamage_;
            ImmTakeDamageUnits = ImmTakeDamageUnits_;
            SitDamagePercent = SitDamagePercent_;
            SitDodgeAdd = SitDodgeAdd_;
            SitAddShotTimePercent = SitAddShotTimePercent_;
            SitEnemyAddShotTimePercent = SitEnemyAddShotTimePercent_;
            ShildGetDamagePercent = ShildGetDamagePercent_;
            ShildGetEnergyDamagePercent = ShildGetEnergyDamagePercent_;
            ShotgunMiddleDamagePercent = ShotgunMiddleDamagePercent_;
            ShotgunFarDamagePercent = ShotgunFarDamagePercent_;
            SniperAddDamagePercent = SniperAddDamagePercent_;
            SniperHeadshotAngle = SniperHeadshotAngle_;
            BotSniperShotModeDamagePercent = BotSniperShotModeDamagePercent_;
            BotCommanderDamageBonus = BotCommanderDamageBonus_;
            LuckyReloadDamageBonusPercents = LuckyReloadDamageBonusPercents_;
            GrenadeDamagePercentDistance1 = GrenadeDamagePercentDistance1_;
            GrenadeDamagePercentDistance2 = GrenadeDamagePercentDistance2_;
            // The caller's array reference is kept as is, so later changes the caller makes to
            // that array show up through TablePlayerLevelGrenadeDamage.
            _TablePlayerLevelGrenadeDamage = TablePlayerLevelGrenadeDamage_;
            // Same for the damage/armor table: no defensive copy is taken.
            _TableDamageArmorPercent = TableDamageArmorPercent_;
            AnalyticalCenterCritAddPercent = AnalyticalCenterCritAddPercent_;
            AnalyticalCenterSniperDamagePercent = AnalyticalCenterSniperDamagePercent_;
            AnalyticalCenterDamageAddPercent = AnalyticalCenterDamageAddPercent_;
            AdrenalinHealthPercentMin = AdrenalinHealthPercentMin_;
            AutoReloadAmmoWhenSitPercent = AutoReloadAmmoWhenSitPercent_;
            AutoRestoreHealthPercent = AutoRestoreHealthPercent_;
            DelayBetweenShootAndDamage = DelayBetweenShootAndDamage_;
            PsyShotDamageDelay = PsyShotDamageDelay_;
            PsyShotSpendResourceCount = PsyShotSpendResourceCount_;
            PsyShotHealthK = PsyShotHealthK_;
            SecondAbilityGrenadeBullets = SecondAbilityGrenadeBullets_;
            SecondAbilityStatisShotBullets = SecondAbilityStatisShotBullets_;
            // TimeSpan is copied by value into the readonly field.
            WingsCooldown = WingsCooldown_;
            GroupShiledStandupMin = GroupShiledStandupMin_;
            GroupShiledStandupMax = GroupShiledStandupMax_;
            CapitanSitWhenPlayerLook = CapitanSitWhenPlayerLook_;
            PreDeathStaticHpPercent = PreDeathStaticHpPercent_;
            PreDeathStaticTimeSeconds = PreDeathStaticTimeSeconds_;
            PreDeathStaticBotsSpeedPercent = PreDeathStaticBotsSpeedPercent_;
            RessurectionMaxCount = RessurectionMaxCount_;
            RessurectionPrice = RessurectionPrice_;
            RessurectionBotSpeedPercent = RessurectionBotSpeedPercent_;
            RessurectionBotTime = RessurectionBotTime_;
            MaxExpForBattle = MaxExpForBattle_;
            DropRadius = DropRadius_;
            DropAutotakeTime = DropAutotakeTime_;
            // Assigned to the backing id field because FacebookReward itself has only a getter,
            // and that getter returns a resolved Bonus rather than the id.
            _FacebookReward = FacebookReward_;
            _FacebookRewardReject = FacebookRewardReject_;
            BloodTreshold01 = BloodTreshold01_;
            BloodTreshold02 = BloodTreshold02_;
            BloodTreshold03 = BloodTreshold03_;
            BotHpBarTreshold = BotHpBarTreshold_;
            SoundNearDeadPercent = SoundNearDeadPercent_;
            SoundNearVictory = SoundNearVictory_;
            // Last assignment, matching the end of the parameter list.
            SoundsPeriodInSec = SoundsPeriodInSec_;
        }

        /// <summary>
        /// Every int property has this shape: the getter reads the IntEx Val and the private setter
        /// writes it, so outside code can read but not change the value; the explicit-value
        /// constructor is the only place in this class that calls these setters.
        /// </summary>
        internal int Crit
        {
            get { return Crit_countable_helper__.Val; }
            private set { Crit_countable_helper__.Val = value; }
        }

        internal int BaseLuck
        {
            get { return BaseLuck_countable_helper__.Val; }
            private set { BaseLuck_countable_helper__.Val = value; }
        }

        internal int BaseWeaponsSkillLevel
        {
            get { return BaseWeaponsSkillLevel_countable_helper__.Val; }
            private set { BaseWeaponsSkillLevel_countable_helper__.Val = value; }
        }

        /// <summary>
        /// ImmTakeDamage and ImmTakeDamageUnits are two separate values from separate keys; the
        /// class does not combine them.
        /// </summary>
        internal int ImmTakeDamage
        {
            get { return ImmTakeDamage_countable_helper__.Val; }
            private set { ImmTakeDamage_countable_helper__.Val = value; }
        }

        internal int ImmTakeDamageUnits
        {
            get { return ImmTakeDamageUnits_countable_helper__.Val; }
            private set { ImmTakeDamageUnits_countable_helper__.Val = value; }
        }

        /// <summary>
        /// The four Sit settings are independent ints; any percent arithmetic on them happens in
        /// their callers, not here.
        /// </summary>
        internal int SitDamagePercent
        {
            get { return SitDamagePercent_countable_helper__.Val; }
            private set { SitDamagePercent_countable_helper__.Val = value; }
        }

        internal int SitDodgeAdd
        {
            get { return SitDodgeAdd_countable_helper__.Val; }
            private set { SitDodgeAdd_countable_helper__.Val = value; }
        }

        internal int SitAddShotTimePercent
        {
            get { return SitAddShotTimePercent_countable_helper__.Val; }
            private set { SitAddShotTimePercent_countable_helper__.Val = value; }
        }

        internal int SitEnemyAddShotTimePercent
        {
            get { return SitEnemyAddShotTimePercent_countable_helper__.Val; }
            private set { SitEnemyAddShotTimePercent_countable_helper__.Val = value; }
        }

        /// <summary>
        /// Shield percents for normal and energy damage are stored separately, read from
        /// shildGetDamagePercent and shildGetEnergyDamagePercent.
        /// </summary>
        internal int ShildGetDamagePercent
        {
            get { return ShildGetDamagePercent_countable_helper__.Val; }
            private set { ShildGetDamagePercent_countable_helper__.Val = value; }
        }

        internal int ShildGetEnergyDamagePercent
        {
            get { return ShildGetEnergyDamagePercent_countable_helper__.Val; }
            private set { ShildGetEnergyDamagePercent_countable_helper__.Val = value; }
        }

        internal int ShotgunMiddleDamagePercent
        {
            get { return ShotgunMiddleDamagePercent_countable_helper__.Val; }
            private set { ShotgunMiddleDamagePercent_countable_helper__.Val = value; }
        }

        internal int ShotgunFarDamagePercent
        {
            get { return ShotgunFarDamagePercent_countable_helper__.Val; }
            private set { ShotgunFarDamagePercent_countable_helper__.Val = value; }
        }

        internal int SniperAddDamagePercent
        {
            get { return SniperAddDamagePercent_countable_helper__.Val; }
            private set { SniperAddDamagePercent_countable_helper__.Val = value; }
        }

        internal int BotSniperShotModeDamagePercent
        {
            get { return BotSniperShotModeDamagePercent_countable_helper__.Val; }
            private set { BotSniperShotModeDamagePercent_countable_helper__.Val = value; }
        }

        internal int BotCommanderDamageBonus
        {
            get { return BotCommanderDamageBonus_countable_helper__.Val; }
            private set { BotCommanderDamageBonus_countable_helper__.Val = value; }
        }

        internal int LuckyReloadDamageBonusPercents
        {
            get { return LuckyReloadDamageBonusPercents_countable_helper__.Val; }
            private set { LuckyReloadDamageBonusPercents_countable_helper__.Val = value; }
        }

        /// <summary>
        /// The two grenade distance percents are separate values; this class does not order them or
        /// use one to derive the other.
        /// </summary>
        internal int GrenadeDamagePercentDistance1
        {
            get { return GrenadeDamagePercentDistance1_countable_helper__.Val; }
            private set { GrenadeDamagePercentDistance1_countable_helper__.Val = value; }
        }

        internal int GrenadeDamagePercentDistance2
        {
            get { return GrenadeDamagePercentDistance2_countable_helper__.Val; }
            private set { GrenadeDamagePercentDistance2_countable_helper__.Val = value; }
        }

        /// <summary>
        /// Returns the stored array reference, not a copy, so a caller that writes an element
        /// changes the value every holder of this instance, and of its copies, will see.
        /// </summary>
        internal KeyValueInt[] TablePlayerLevelGrenadeDamage
        {
            get { return _TablePlayerLevelGrenadeDamage; }
        }

        /// <summary>
        /// Same direct-reference getter for the damage/armor table.
        /// </summary>
        internal EtDamageTypeArmorType[] TableDamageArmorPercent
        {
            get { return _TableDamageArmorPercent; }
        }

        internal int AnalyticalCenterCritAddPercent
        {
            get { return AnalyticalCenterCritAddPercent_countable_helper__.Val; }
            private set { AnalyticalCenterCritAddPercent_countable_helper__.Val = value; }
        }

        internal int AnalyticalCenterSniperDamagePercent
        {
            get { return AnalyticalCenterSniperDamagePercent_countable_helper__.Val; }
            private set { AnalyticalCenterSniperDamagePercent_countable_helper__.Val = value; }
        }

        internal int AnalyticalCenterDamageAddPercent
        {
            get { return AnalyticalCenterDamageAddPercent_countable_helper__.Val; }
            private set { AnalyticalCenterDamageAddPercent_countable_helper__.Val = value; }
        }

        internal int AdrenalinHealthPercentMin
        {
            get { return AdrenalinHealthPercentMin_countable_helper__.Val; }
            private set { AdrenalinHealthPercentMin_countable_helper__.Val = value; }
        }

        internal int AutoReloadAmmoWhenSitPercent
        {
            get { return AutoReloadAmmoWhenSitPercent_countable_helper__.Val; }
            private set { AutoReloadAmmoWhenSitPercent_countable_helper__.Val = value; }
        }

        internal int AutoRestoreHealthPercent
        {
            get { return AutoRestoreHealthPercent_countable_helper__.Val; }
            private set { AutoRestoreHealthPercent_countable_helper__.Val = value; }
        }

        internal int DelayBetweenShootAndDamage
        {
            get { return DelayBetweenShootAndDamage_countable_helper__.Val; }
            private set { DelayBetweenShootAndDamage_countable_helper__.Val = value; }
        }

        internal int PsyShotDamageDelay
        {
            get { return PsyShotDamageDelay_countable_helper__.Val; }
            private set { PsyShotDamageDelay_countable_helper__.Val = value; }
        }

        internal int PsyShotSpendResourceCount
        {
            get { return PsyShotSpendResourceCount_countable_helper__.Val; }
            private set { PsyShotSpendResourceCount_countable_helper__.Val = value; }
        }

        internal int PsyShotHealthK
        {
            get { return PsyShotHealthK_countable_helper__.Val; }
            private set { PsyShotHealthK_countable_helper__.Val = value; }
        }

        internal int SecondAbilityGrenadeBullets
        {
            get { return SecondAbilityGrenadeBullets_countable_helper__.Val; }
            private set { SecondAbilityGrenadeBullets_countable_helper__.Val = value; }
        }

        internal int SecondAbilityStatisShotBullets
        {
            get { return SecondAbilityStatisShotBullets_countable_helper__.Val; }
            private set { SecondAbilityStatisShotBullets_countable_helper__.Val = value; }
        }

        /// <summary>
        /// Read-only view of the min value; the max is exposed separately, and nothing here keeps
        /// min no greater than max.
        /// </summary>
        internal int GroupShiledStandupMin
        {
            get { return GroupShiledStandupMin_countable_helper__.Val; }
            private set { GroupShiledStandupMin_countable_helper__.Val = value; }
        }

        internal int GroupShiledStandupMax
        {
            get { return GroupShiledStandupMax_countable_helper__.Val; }
            private set { GroupShiledStandupMax_countable_helper__.Val = value; }
        }

        internal int PreDeathStaticHpPercent
        {
            get { return PreDeathStaticHpPercent_countable_helper__.Val; }
            private set { PreDeathStaticHpPercent_countable_helper__.Val = value; }
        }

        internal int PreDeathStaticTimeSeconds
        {
            get { return PreDeathStaticTimeSeconds_countable_helper__.Val; }
            private set { PreDeathStaticTimeSeconds_countable_helper__.Val = value; }
        }

        internal int PreDeathStaticBotsSpeedPercent
        {
            get { return PreDeathStaticBotsSpeedPercent_countable_helper__.Val; }
            private set { PreDeathStaticBotsSpeedPercent_countable_helper__.Val = value; }
        }

        /// <summary>
        /// Ressurection values are kept as plain ints; the price and the count are not tied
        /// together in this class.
        /// </summary>
        internal int RessurectionMaxCount
        {
            get { return RessurectionMaxCount_countable_helper__.Val; }
            private set { RessurectionMaxCount_countable_helper__.Val = value; }
        }

        internal int RessurectionPrice
        {
            get { return RessurectionPrice_countable_helper__.Val; }
            private set { RessurectionPrice_countable_helper__.Val = value; }
        }

        internal int RessurectionBotSpeedPercent
        {
            get { return RessurectionBotSpeedPercent_countable_helper__.Val; }
            private set { RessurectionBotSpeedPercent_countable_helper__.Val = value; }
        }

        internal int RessurectionBotTime
        {
            get { return RessurectionBotTime_countable_helper__.Val; }
            private set { RessurectionBotTime_countable_helper__.Val = value; }
        }

        internal int MaxExpForBattle
        {
            get { return MaxExpForBattle_countable_helper__.Val; }
            private set { MaxExpForBattle_countable_helper__.Val = value; }
        }

        internal int DropRadius
        {
            get { return DropRadius_countable_helper__.Val; }
            private set { DropRadius_countable_helper__.Val = value; }
        }

        internal int DropAutotakeTime
        {
            get { return DropAutotakeTime_countable_helper__.Val; }
            private set { DropAutotakeTime_countable_helper__.Val = value; }
        }

        /// <summary>
        /// Resolves the stored id through Utils.GetFrom against Storage.Bonus on every read,
        /// passing the property name along with the id; the result is not cached, so each read
        /// repeats the lookup.
        /// </summary>
        internal Bonus FacebookReward
        {
            get { return Utils.GetFrom(Storage.Bonus, _FacebookReward, "FacebookReward"); }
        }

        /// <summary>
        /// Same on-demand lookup for the reject bonus, using its own id and the name
        /// FacebookRewardReject.
        /// </summary>
        internal Bonus FacebookRewardReject
        {
            get { return Utils.GetFrom(Storage.Bonus, _FacebookRewardReject, "FacebookRewardReject"); }
        }

        /// <summary>
        /// First of three independent blood thresholds; no ordering between the three is enforced
        /// here.
        /// </summary>
        internal int BloodTreshold01
        {
            get { return BloodTreshold01_countable_helper__.Val; }
            private set { BloodTreshold01_countable_helper__.Val = value; }
        }

        internal int BloodTreshold02
        {
            get { return BloodTreshold02_countable_helper__.Val; }
            private set { BloodTreshold02_countable_helper__.Val = value; }
        }

        internal int BloodTreshold03
        {
            get { return BloodTreshold03_countable_helper__.Val; }
            private set { BloodTreshold03_countable_helper__.Val = value; }
        }

        internal int BotHpBarTreshold
        {
            get { return BotHpBarTreshold_countable_helper__.Val; }
            private set { BotHpBarTreshold_countable_helper__.Val = value; }
        }

        internal int SoundNearDeadPercent
        {
            get { return SoundNearDeadPercent_countable_helper__.Val; }
            private set { SoundNearDeadPercent_countable_helper__.Val = value; }
        }

        internal int SoundNearVictory
        {
            get { return SoundNearVictory_countable_helper__.Val; }
            private set { SoundNearVictory_countable_helper__.Val = value; }
        }

        /// <summary>
        /// Formats 57 values into one string with placeholders {0} through {56}; each goes through
        /// Utils.ToString, the two tables are passed as arrays, and the bonus settings as their raw
        /// ids, so formatting does no lookup in Storage.Bonus.
        /// </summary>
        public override string ToString()
        {
            // string.Format matches placeholders to arguments by position, so inserting a setting
            // means adding its name=placeholder pair and its argument at the same index and
            // renumbering the rest; a placeholder index past the last argument throws
            // FormatException.
            return string.Format("Crit={0}, DamageDispersion={1}, BaseLuck={2}, BaseWeaponsSkillLevel={3}, ImmTakeDamage={4}, ImmTakeDamageUnits={5}, SitDamagePercent={6}, SitDodgeAdd={7}, SitAddShotTimePercent={8}, SitEnemyAddShotTimePercent={9}, ShildGetDamagePercent={10}, ShildGetEnergyDamagePercent={11}, ShotgunMiddleDamagePercent={12}, ShotgunFarDamagePercent={13}, SniperAddDamagePercent={14}, SniperHeadshotAngle={15}, BotSniperShotModeDamagePercent={16}, BotCommanderDamageBonus={17}, LuckyReloadDamageBonusPercents={18}, GrenadeDamagePercentDistance1={19}, GrenadeDamagePercentDistance2={20}, TablePlayerLevelGrenadeDamage={21}, TableDamageArmorPercent={22}, AnalyticalCenterCritAddPercent={23}, AnalyticalCenterSniperDamagePercent={24}, AnalyticalCenterDamageAddPercent={25}, AdrenalinHealthPercentMin={26}, AutoReloadAmmoWhenSitPercent={27}, AutoRestoreHealthPercent={28}, DelayBetweenShootAndDamage={29}, PsyShotDamageDelay={30}, PsyShotSpendResourceCount={31}, SecondAbilityGrenadeBullets={32}, SecondAbilityStatisShotBullets={33}, WingsCooldown={34}, GroupShiledStandupMin={35}, GroupShiledStandupMax={36}, CapitanSitWhenPlayerLook={37}, PreDeathStaticHpPercent={38}, PreDeathStaticTimeSeconds={39}, PreDeathStaticBotsSpeedPercent={40}, RessurectionMaxCount={41}, RessurectionPrice={42}, RessurectionBotSpeedPercent={43}, RessurectionBotTime={44}, MaxExpForBattle={45}, DropRadius={46}, DropAutotakeTime={47}, FacebookReward={48}, FacebookRewardReject={49}, BloodTreshold01={50}, BloodTreshold02={51}, BloodTreshold03={52}, BotHpBarTreshold={53}, SoundNearDeadPercent={54}, SoundNearVictory={55}, SoundsPeriodInSec={56}"
                , Utils.ToString(Crit)
                , Utils.ToString(DamageDispersion)
                , Utils.ToString(BaseLuck)
                , Utils.ToString(BaseWeaponsSkillLevel)
                , Utils.ToString(ImmTakeDamage)
                , Utils.ToString(ImmTakeDamageUnits)
                , Utils.ToString(SitDamagePercent)
                , Utils.ToString(SitDodgeAdd)
                , Utils.ToString(SitAddShotTimePercent)
                , Utils.ToString(SitEnemyAddShotTimePercent)
                , Utils.ToString(ShildGetDamagePercent)
                , Utils.ToString(ShildGetEnergyDamagePercent)
                , Utils.ToString(ShotgunMiddleDamagePercent)
                , Utils.ToString(ShotgunFarDamagePercent)
                , Utils.ToString(SniperAddDamagePercent)
                , Utils.ToString(SniperHeadshotAngle)
                , Utils.ToString(BotSniperShotModeDamagePercent)
                , Utils.ToString(BotCommanderDamageBonus)
                , Utils.ToString(LuckyReloadDamageBonusPercents)
                , Utils.ToString(GrenadeDamagePercentDistance1)
                , Utils.ToString(GrenadeDamagePercentDistance2)
                , Utils.ToString(_TablePlayerLevelGrenadeDamage)
                , Utils.ToString(_TableDamageArmorPercent)
                , Utils.ToString(AnalyticalCenterCritAddPercent)
                , Utils.ToString(AnalyticalCenterSniperDamagePercent)
                , Utils.ToString(AnalyticalCenterDamageAddPercent)
                , Utils.ToString(AdrenalinHealthPercentMin)
                , Utils.ToString(AutoReloadAmmoWhenSitPercent)
                , Utils.ToString(AutoRestoreHealthPercent)
                , Utils.ToString(DelayBetweenShootAndDamage)
                , Utils.ToString(PsyShotDamageDelay)
                , Utils.ToString(PsyShotSpendResourceCount)
                , Utils.ToString(SecondAbilityGrenadeBullets)
                , Utils.ToString(SecondAbilityStatisShotBullets)
                , Utils.ToString(WingsCooldown)
                , Utils.ToString(GroupShiledStandupMin)
                , Utils.ToString(GroupShiledStandupMax)
                , Utils.ToString(CapitanSitWhenPlayerLook)
                , Utils.ToString(PreDeathStaticHpPercent)
                , Utils.ToString(PreDeathStaticTimeSeconds)
                , Utils.ToString(PreDeathStaticBotsSpeedPercent)
                , Utils.ToString(RessurectionMaxCount)
                , Utils.ToString(RessurectionPrice)
                , Utils.ToString(RessurectionBotSpeedPercent)
                , Utils.ToString(RessurectionBotTime)
                , Utils.ToString(MaxExpForBattle)
                , Utils.ToString(DropRadius)
                , Utils.ToString(DropAutotakeTime)
                , Utils.ToString(_FacebookReward)
                , Utils.ToString(_FacebookRewardReject)
                , Utils.ToString(BloodTreshold01)
                , Utils.ToString(BloodTreshold02)
                , Utils.ToString(BloodTreshold03)
                , Utils.ToString(BotHpBarTreshold)
                , Utils.ToString(SoundNearDeadPercent)
                , Utils.ToString(SoundNearVictory)
                , Utils.ToString(SoundsPeriodInSec)
                );
        }

        /// <summary>
        /// Checks the two bonus links, FacebookReward first, and returns false at the first id that
        /// Utils.IsGetFromValid rejects, true only when both pass; tables and int settings are not
        /// examined. Example: a valid _FacebookReward with an invalid _FacebookRewardReject returns
        /// false after both checks, while an invalid _FacebookReward returns false without checking
        /// the second.
        /// </summary>
        internal bool IsAllLinksValid()
        {
            if (!Utils.IsGetFromValid(Storage.Bonus, _FacebookReward, "FacebookReward")) return false;
            if (!Utils.IsGetFromValid(Storage.Bonus, _FacebookRewardReject, "FacebookRewardReject")) return false;
            // Reached only when both bonus ids passed the check.
            return true;
        }
    }
}
