/*
 * Describes one game item loaded from server data: its type, level, skills, prices, crafting
 * discounts, movement rules and links to other server records. Items are built from a JSON hash,
 * from explicit values, or by copying another item with one field changed. Related records are
 * kept as integer ids and resolved on each read against the tables of the shared Storage. Skills
 * are looked up by skill code and drive weapon classification, grenade and heal values, and
 * upgrade creation. Crafting prices are reduced by the discount tier that matches how often the
 * player has crafted the item, read from ModelGame.I.CraftList.
 */
using Assets.Plugins.Common;
using static Assets.Plugins.GameModel.ModelWarehouse;
using Evolution.GameModel;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ServerData
{
    /// <summary>
    /// Immutable apart from the skill array, which MergeSkills can replace. Every member that
    /// resolves an id or a skill works through Storage or the Skills array.
    /// </summary>
    public class Item : ServerDataEntry
    {
        /// <summary>
        /// Storage whose tables (Items, WeaponReloadDatas, MoveRules, DistanceAccuracys, Npcs)
        /// resolve every id field of this item and of its Meta rules.
        /// </summary>
        internal readonly Storage Storage;
        internal readonly string Picture;
        internal readonly string Title;
        /// <summary>
        /// Numeric values match the integer read from the "type" key of the JSON hash.
        /// </summary>
        public enum TypeE
        {
            Weapon = 1,
            Gold = 2,
            Armor = 3,
            Helm = 4,
            Diamond = 5,
            Mineral = 6,
            Energy = 7,
            Metal = 8,
            Grenade = 9,
            HealPotion = 10,
            Airstrike = 11,
            Ammo = 12,
            Equipment = 13,
            Exp = 14,
            Time = 15,
            Steklovit = 16,
            SteklovitCore = 17,
            Magmatit = 18,
            MagmatitDust = 19,
            Steel = 20,
            Medal = 21,
            Disc = 22,
            Gearwheel = 23,
            Valour = 24,
            AmmoShotgun = 25,
            AmmoMachinegun = 26,
            AmmoHeavygun = 27,
            Technology = 28,
            Reputation = 29,
            Document = 30,
            Stimulator = 31,
            TacticalPoints = 32,
            MarkerForDaysPrize = 33,
            Flag = 34,
            /// <summary>
            /// Returned by GetWeaponAmmoType when the weapon has no matching ammo item type.
            /// </summary>
            None = int.MaxValue
        }
        /// <summary>
        /// Not checked against the declared members; the JSON constructor can hold 0 or any other
        /// unnamed number here.
        /// </summary>
        internal readonly TypeE Type;
        /// <summary>
        /// Level, Parts, SortOrder and the two upgrade offer ints keep their value in an IntEx
        /// helper, read and written only through its Val.
        /// </summary>
        internal int Level { get { return Level_countable_helper__.Val; } private set { Level_countable_helper__.Val = value; } }
        private readonly Assets.Plugins.Common.IntEx Level_countable_helper__ = Assets.Plugins.Common.IntEx.Create();
        internal int Parts { get { return Parts_countable_helper__.Val; } private set { Parts_countable_helper__.Val = value; } }
        private readonly Assets.Plugins.Common.IntEx Parts_countable_helper__ = Assets.Plugins.Common.IntEx.Create();
        internal readonly string Info;
        /// <summary>
        /// Not readonly so that MergeSkills can replace the array through a ref argument.
        /// </summary>
        private Skill[] _Skills;
        /// <summary>
        /// Maps the id of a cost item to how many of it are needed; the Price property turns each
        /// key into an Item.
        /// </summary>
        private readonly Dictionary<int, int> _Price = new Dictionary<int, int>();
        internal int SortOrder { get { return SortOrder_countable_helper__.Val; } private set { SortOrder_countable_helper__.Val = value; } }
        private readonly Assets.Plugins.Common.IntEx SortOrder_countable_helper__ = Assets.Plugins.Common.IntEx.Create();
        /// <summary>
        /// The private int fields below are ids into Storage tables, resolved by the matching
        /// properties further down and checked by IsAllLinksValid.
        /// </summary>
        private readonly int _CreateFrom;
        private WorkShopDiscount[] _Discount;
        private readonly int _Reload;
        private readonly int _MoveRules;
        private readonly int _ReloadPvp;
        private readonly int _DistanceAccuracy;
        private readonly int _Helm;
        private readonly int _Npc;
        internal readonly string NpcSwfName;
        /// <summary>
        /// Movement rule objects (GotoNearFromFar, GotoMiddle, GotoNear) built by CreateMeta; the
        /// initializer is replaced in every constructor.
        /// </summary>
        internal readonly List<System.Object> Meta = new List<System.Object>();
        internal readonly float ProduceTime;
        /// <summary>
        /// Each entry names an item and a count; a non-empty array makes this item a set, see
        /// IsSetOfItems.
        /// </summary>
        private ItemCount[] _ItemsInSet;
        private readonly int _Upgrade;
        private SkillsUpgrade[] _SkillsUpgrade;
        internal readonly string FacebookTitle;
        internal readonly string FacebookText;
        internal readonly string FacebookUrl;
        internal readonly bool IsDontSell;
        private ItemCount[] _SellPrice;
        internal int UpgradeOfferDiscountPercent { get { return UpgradeOfferDiscountPercent_countable_helper__.Val; } private set { UpgradeOfferDiscountPercent_countable_helper__.Val = value; } }
        private readonly Assets.Plugins.Common.IntEx UpgradeOfferDiscountPercent_countable_helper__ = Assets.Plugins.Common.IntEx.Create();
        /// <summary>
        /// Counted as an active offer only when longer than zero minutes, see
        /// IsHasUpgradeOfferDiscount.
        /// </summary>
        internal readonly TimeSpan UpgradeOfferDiscountTime;
        internal int UpgradeOfferDiscountDiamondPrice { get { return UpgradeOfferDiscountDiamondPrice_countable_helper__.Val; } private set { UpgradeOfferDiscountDiamondPrice_countable_helper__.Val = value; } }
        private readonly Assets.Plugins.Common.IntEx UpgradeOfferDiscountDiamondPrice_countable_helper__ = Assets.Plugins.Common.IntEx.Create();
        /// <summary>
        /// Copies every field from other. Arrays, the price dictionary and the Meta list are
        /// reference types, so the copy shares those objects with other rather than holding its
        /// own.
        /// </summary>
        internal Item(Item other)
            : base(other.Id)
        {
            Storage = other.Storage;
            Picture = other.Picture;
            Title = other.Title;
            Type = other.Type;
            Level_countable_helper__.Val = other.Level_countable_helper__.Val;
            Parts_countable_helper__.Val = other.Parts_countable_helper__.Val;
            Info = other.Info;
            _Skills = other._Skills;
            _Price = other._Price;
            SortOrder_countable_helper__.Val = other.SortOrder_countable_helper__.Val;
            _CreateFrom = other._CreateFrom;
            _Discount = other._Discount;
            _Reload = other._Reload;
            _MoveRules = other._MoveRules;
            _ReloadPvp = other._ReloadPvp;
            _DistanceAccuracy = other._DistanceAccuracy;
            _Helm = other._Helm;
            _Npc = other._Npc;
            NpcSwfName = other.NpcSwfName;
            Meta = other.Meta;
            ProduceTime = other.ProduceTime;
            _ItemsInSet = other._ItemsInSet;
            _Upgrade = other._Upgrade;
            _SkillsUpgrade = other._SkillsUpgrade;
            FacebookTitle = other.FacebookTitle;
            FacebookText = other.FacebookText;
            FacebookUrl = other.FacebookUrl;
            IsDontSell = other.IsDontSell;
            _SellPrice = other._SellPrice;
            UpgradeOfferDiscountPercent_countable_helper__.Val = other.UpgradeOfferDiscountPercent_countable_helper__.Val;
            UpgradeOfferDiscountTime = other.UpgradeOfferDiscountTime;
            UpgradeOfferDiscountDiamondPrice_countable_helper__.Val = other.UpgradeOfferDiscountDiamondPrice_countable_helper__.Val;
        }
        /// <summary>
        /// Copy of other whose Reload points at the given reload data, so the Reload property
        /// resolves pvpReloadRule.Id instead of the value in other.
        /// </summary>
        internal Item(Item other, WeaponReloadData pvpReloadRule)
            : this(other)
        {
            _Reload = pvpReloadRule.Id;
        }
        /// <summary>
        /// Copy of other that keeps its move rules id only for an enemy; for anything else the id
        /// becomes 0 and the MoveRules property looks up id 0.
        /// </summary>
        internal Item(Item other, bool isEnemy)
            : this(other)
        {
            if (!isEnemy) _MoveRules = 0;
        }
        /// <summary>
        /// Reads every field from a JSON hash, using the stated default when a key gives none:
        /// empty string for text, 0 for numbers, false for IsDontSell.
        /// </summary>
        internal Item(int id, Storage storage, Dictionary<string, object> hash)
            : base(id)
        {
            // Must come before CreateMeta, which passes this Storage into each rule object it
            // builds.
            Storage = storage;

            JsonUtils.GetValues jsonValues = new JsonUtils.GetValues(null, hash);

            jsonValues.Get(out Picture, "picture", string.Empty);
            jsonValues.Get(out Title, "title", string.Empty);
            // Enum.ToObject accepts any integer, so a missing "type" gives (TypeE)0, which has no
            // named member.
            Type = (TypeE)Enum.ToObject(typeof(TypeE), jsonValues.GetInt("type", 0));
            Level_countable_helper__.Val = JsonUtils.JsonGetInt("level", hash, 0);
            Parts_countable_helper__.Val = JsonUtils.JsonGetInt("parts", hash, 0);
            jsonValues.Get(out Info, "info", string.Empty);
            // Each array below is read with StorageBase.IsValidVersionFilter, and every element is
            // built from its own hash with the same storage.
            _Skills = jsonValues.GetArray<Skill, Dictionary<string, object>>("skills", StorageBase.IsValidVersionFilter, objHash =>
            {
                return GeneratorUtils.CreateSkill(storage, objHash);
            });
            jsonValues.Get(_Price, "price");
            SortOrder_countable_helper__.Val = JsonUtils.JsonGetInt("sortOrder", hash, 0);
            jsonValues.Get(out _CreateFrom, "createFrom", 0);
            _Discount = jsonValues.GetArray<WorkShopDiscount, Dictionary<string, object>>("discount", StorageBase.IsValidVersionFilter, objHash =>
            {
                return new WorkShopDiscount(storage, objHash);
            });
            jsonValues.Get(out _Reload, "reload", 0);
            jsonValues.Get(out _MoveRules, "moveRules", 0);
            jsonValues.Get(out _ReloadPvp, "reloadPvp", 0);
            jsonValues.Get(out _DistanceAccuracy, "distanceAccuracy", 0);
            jsonValues.Get(out _Helm, "helm", 0);
            jsonValues.Get(out _Npc, "npc", 0);
            jsonValues.Get(out NpcSwfName, "npcSwfName", string.Empty);
            Dictionary<string, object> metaDataHash;
            jsonValues.Get(out metaDataHash, "meta");
            // CreateMeta returns an empty list when the meta hash has no "rules" key.
            Meta = CreateMeta(metaDataHash);
            jsonValues.Get(out ProduceTime, "produceTime", 0F);
            _ItemsInSet = jsonValues.GetArray<ItemCount, Dictionary<string, object>>("itemsInSet", StorageBase.IsValidVersionFilter, objHash =>
            {
                return new ItemCount(storage, objHash);
            });
            jsonValues.Get(out _Upgrade, "upgrade", 0);
            _SkillsUpgrade = jsonValues.GetArray<SkillsUpgrade, Dictionary<string, object>>("skillsUpgrade", StorageBase.IsValidVersionFilter, objHash =>
            {
                return new SkillsUpgrade(storage, objHash);
            });
            jsonValues.Get(out FacebookTitle, "facebookTitle", string.Empty);
            jsonValues.Get(out FacebookText, "facebookText", string.Empty);
            jsonValues.Get(out FacebookUrl, "facebookUrl", string.Empty);
            jsonValues.Get(out IsDontSell, "isDontSell", false);
            _SellPrice = jsonValues.GetArray<ItemCount, Dictionary<string, object>>("sellPrice", StorageBase.IsValidVersionFilter, objHash =>
            {
                return new ItemCount(storage, objHash);
            });
            UpgradeOfferDiscountPercent_countable_helper__.Val = JsonUtils.JsonGetInt("upgradeOfferDiscountPercent", hash, 0);
            // The only field read here without an explicit default.
            jsonValues.Get(out UpgradeOfferDiscountTime, "upgradeOfferDiscountTime");
            UpgradeOfferDiscountDiamondPrice_countable_helper__.Val = JsonUtils.JsonGetInt("upgradeOfferDiscountDiamondPrice", hash, 0);
        }
        /// <summary>
        /// GotoNearFromFar, GotoMiddle and GotoNear each hold the storage and a Prob value, taken
        /// from the "prob" key (default 0) or passed in directly; CreateMeta chooses among them by
        /// the "choice" key.
        /// </summary>
        internal class GotoNearFromFar
        {
            internal readonly Storage Storage;
            internal int Prob { get { return Prob_countable_helper__.Val; } private set { Prob_countable_helper__.Val = value; } }
            private readonly Assets.Plugins.Common.IntEx Prob_countable_helper__ = Assets.Plugins.Common.IntEx.Create();
            internal GotoNearFromFar(Storage storage, Dictionary<string, object> data)
            {
                Storage = storage;
                Prob_countable_helper__.Val = JsonUtils.JsonGetInt("prob", data, 0);
            }
            internal GotoNearFromFar(Storage storage, int prob)
            {
                Storage = storage;
                Prob_countable_helper__.Val = prob;
            }
        }
        internal class GotoMiddle
        {
            internal readonly Storage Storage;
            internal int Prob { get { return Prob_countable_helper__.Val; } private set { Prob_countable_helper__.Val = value; } }
            private readonly Assets.Plugins.Common.IntEx Prob_countable_helper__ = Assets.Plugins.Common.IntEx.Create();
            internal GotoMiddle(Storage storage, Dictionary<string, object> data)
            {
                Storage = storage;
                Prob_countable_helper__.Val = JsonUtils.JsonGetInt("prob", data, 0);
            }
            internal GotoMiddle(Storage storage, int prob)
            {
                Storage = storage;
                Prob_countable_helper__.Val = prob;
            }
        }
        internal class GotoNear
        {
            internal readonly Storage Storage;
            internal int Prob { get { return Prob_countable_helper__.Val; } private set { Prob_countable_helper__.Val = value; } }
            private readonly Assets.Plugins.Common.IntEx Prob_countable_helper__ = Assets.Plugins.Common.IntEx.Create();
            internal GotoNear(Storage storage, Dictionary<string, object> data)
            {
                Storage = storage;
                Prob_countable_helper__.Val = JsonUtils.JsonGetInt("prob", data, 0);
            }
            internal GotoNear(Storage storage, int prob)
            {
                Storage = storage;
                Prob_countable_helper__.Val = prob;
            }
        }
        /// <summary>
        /// Sets every field from explicit arguments; the IntEx-backed values go through their
        /// private setters, which write the same Val as the JSON constructor.
        /// </summary>
        internal Item(
            Storage storage,
            int id,
            string Picture_,
            string Title_,
            Item.TypeE Type_,
            int Level_,
            int Parts_,
            string Info_,
            Skill[] Skills_,
            Dictionary<int, int> Price_,
            int SortOrder_,
            int CreateFrom_,
            WorkShopDiscount[] Discount_,
            int Reload_,
            int MoveRules_,
            int ReloadPvp_,
            int DistanceAccuracy_,
            int Helm_,
            int Npc_,
            string NpcSwfName_,
            List<System.Object> Meta_,
            float ProduceTime_,
            ItemCount[] ItemsInSet_,
            int Upgrade_,
            SkillsUpgrade[] SkillsUpgrade_,
            string FacebookTitle_,
            string FacebookText_,
            string FacebookUrl_,
            bool IsDontSell_,
            ItemCount[] SellPrice_,
            int UpgradeOfferDiscountPercent_,
            System.TimeSpan UpgradeOfferDiscountTime_,
            int UpgradeOfferDiscountDiamondPrice_
        )
            : base(id)
        {
            Storage = storage;
            Picture = Picture_;
            Title = Title_;
            Type = Type_;
            Level = Level_;
            Parts = Parts_;
            Info = Info_;
            _Skills = Skills_;
            _Price = Price_;
            SortOrder = SortOrder_;
            _CreateFrom = CreateFrom_;
            _Discount = Discount_;
            _Reload = Reload_;
            _MoveRules = MoveRules_;
            _ReloadPvp = ReloadPvp_;
            _DistanceAccuracy = DistanceAccuracy_;
            _Helm = Helm_;
            _Npc = Npc_;
            NpcSwfName = NpcSwfName_;
            Meta = Meta_;
            ProduceTime = ProduceTime_;
            _ItemsInSet = ItemsInSet_;
            _Upgrade = Upgrade_;
            _SkillsUpgrade = SkillsUpgrade_;
            FacebookTitle = FacebookTitle_;
            FacebookText = FacebookText_;
            FacebookUrl = FacebookUrl_;
            IsDontSell = IsDontSell_;
            _SellPrice = SellPrice_;
            UpgradeOfferDiscountPercent = UpgradeOfferDiscountPercent_;
            UpgradeOfferDiscountTime = UpgradeOfferDiscountTime_;
            UpgradeOfferDiscountDiamondPrice = UpgradeOfferDiscountDiamondPrice_;
        }
        /// <summary>
        /// Player and Ally units get no move rules (null); every other role gets the item's
        /// resolved MoveRules.
        /// </summary>
        internal MoveRules GetMoveRulesInBattle(Evolution.GameModel.ModelUnit unit)
        {
            switch (unit.Role)
            {
                default:
                    return MoveRules;
                case ModelUnit.RoleE.Player:
                case ModelUnit.RoleE.Ally:
                    return null;
            }
        }
        /// <summary>
        /// Returns the price list with each count cut by the best discount tier reached. Example:
        /// tiers of Count 5 → 10 and Count 10 → 20 with 7 crafts give discount 10, so a cost of 250
        /// becomes 225.
        /// </summary>
        internal List<Tuple<Item, int>> GetPriceWithDiscount()
        {
            int count = 0;
            int discount = 0;
            // Orders discount tiers by ascending Count; the loop below depends on this order to
            // stop at the first tier not yet reached.
            Utils.Sort(Discount, (a, b) => a.Count >= b.Count ? (a.Count <= b.Count ? 0 : 1) : -1);
            Dictionary<Item, int> craftList = ModelGame.I.CraftList;
            // An item never crafted keeps count 0, so only tiers with Count 0 or less apply.
            if (craftList.ContainsKey(this)) count = craftList[this];
            // Each tier whose Count is reached overwrites discount, so the last reached tier wins;
            // with no tiers discount stays 0 and prices are unchanged.
            foreach (WorkShopDiscount item in Discount)
            {
                if (item.Count > count) break;
                discount = item.Discount;
            }
            return new List<Tuple<Item, int>>(Price.Select(x =>
            {
                // Float division keeps fractions before rounding: 33 with discount 15 gives 33 -
                // 4.95 = 28.05, rounded to 28.
                int cnt = Mathf.RoundToInt(x.Item2 - x.Item2 / 100f * discount);
                return Tuple.Create(x.Item1, cnt);
            }));
        }
        /// <summary>
        /// A flat "AddHP" skill takes priority; otherwise "AddHPInPercent" is applied to the
        /// current max health; with neither skill the result is 0.
        /// </summary>
        internal int GetAddHpValue()
        {
            Skill skill = GetSkillNT("AddHP");
            if (skill != null) return ServerDataExtensions.GetValueInt(skill);
            skill = GetSkillNT("AddHPInPercent");
            // The percentage is taken of ModelGame.I.MaxHealth at call time, so the same item
            // heals more as max health grows.
            if (skill != null) return Utils.GetPercent(ModelGame.I.MaxHealth.CurrentValue.Val, ServerDataExtensions.GetValueInt(skill));
            // Passes false, a message and the item id to Invs.Inv before falling back to 0.
            Invs.Inv(false, "GetAddHpValue filed, no skill", Id);
            return 0;
        }
        /// <summary>
        /// Returns null when no skill has the given code, unlike GetSkill, which throws.
        /// </summary>
        internal Skill GetSkillNT(string skillName)
        {
            return Utils.Find(Skills, x => x.SkillCode == skillName);
        }
        internal bool IsHasSkill(string skillName)
        {
            for (int i = 0; i < Skills.Length; i++) if (Skills[i].SkillCode == skillName) return true;
            return false;
        }
        /// <summary>
        /// An item counts as a bonus item only by carrying a skill with the code "BonusTime".
        /// </summary>
        internal bool IsBonusItem()
        {
            return IsHasSkill("BonusTime");
        }
        /// <summary>
        /// Same classification as the overload below, discarding the model name.
        /// </summary>
        internal WeaponE GetWeaponType()
        {
            string modelName = null;
            WeaponE ret = GetWeaponType(out modelName);
            return ret;
        }
        /// <summary>
        /// Pistols and items without a recognised model map to TypeE.None, since only the three
        /// listed weapon kinds have an ammo item type.
        /// </summary>
        internal Item.TypeE GetWeaponAmmoType()
        {
            switch (GetWeaponType())
            {
                case WeaponE.Heavygun: return TypeE.AmmoHeavygun;
                case WeaponE.MachineGun: return TypeE.AmmoMachinegun;
                case WeaponE.Shotgun: return TypeE.AmmoShotgun;
                default: return TypeE.None;
            }
        }
        /// <summary>
        /// Classifies by the prefix of the "Model" skill value, tested in the order Pistol,
        /// Machinegun, Shotgun, Heavygun; without a Model skill modelName is empty and the result
        /// is WeaponE.None.
        /// </summary>
        internal WeaponE GetWeaponType(out string modelName)
        {
            Skill skillModel = GetSkillNT("Model");
            modelName = skillModel == null ? string.Empty : skillModel.Value;
            if (modelName.StartsWith("Pistol")) return WeaponE.Pistol;
            if (modelName.StartsWith("Machinegun")) return WeaponE.MachineGun;
            if (modelName.StartsWith("Shotgun")) return WeaponE.Shotgun;
            if (modelName.StartsWith("Heavygun")) return WeaponE.Heavygun;
            return WeaponE.None;
        }
        /// <summary>
        /// Timeouts are kept in milliseconds and returned here as seconds, choosing the freeze
        /// grenade timeout when IsFreezeGrenade holds.
        /// </summary>
        internal float GrenadeAbilityCooldown()
        {
            Timeouts timeouts = ModelGame.I.ServerData.Timeouts;
            float ret = IsFreezeGrenade()
                ? Utils.FromMillisecondsToSeconds(timeouts.AbilityFreezeGrenadeCooldown)
                : Utils.FromMillisecondsToSeconds(timeouts.AbilityGrenadeCooldown);
            return ret;
        }
        /// <summary>
        /// Both skills must exist as SkillInt and be above zero; a skill with the right code but
        /// another Skill type counts as missing.
        /// </summary>
        internal bool IsFreezeGrenade()
        {
            SkillInt freezeSpeed = GetSkillNT<SkillInt>("FreezeSpeed");
            SkillInt freezeTime = GetSkillNT<SkillInt>("FreezeTime");
            return freezeSpeed != null && freezeTime != null && freezeSpeed.ValueAsInt > 0 && freezeTime.ValueAsInt > 0;
        }
        /// <summary>
        /// A skill that exists but has an empty or null value also yields defaultValue.
        /// </summary>
        internal string GetSkillValue(string skillName, string defaultValue)
        {
            Skill skill = Utils.Find(Skills, s => s.SkillCode == skillName);
            if (skill != null && !string.IsNullOrEmpty(skill.Value)) return skill.Value;
            return defaultValue;
        }
        internal bool IsSetOfItems() { return ItemsInSet != null && ItemsInSet.Length > 0; }
        /// <summary>
        /// For a set, returns the item of its first entry.
        /// </summary>
        internal Item GetItemOrFirstInSet() { return !IsSetOfItems() ? this : ItemsInSet[0].Item; }
        /// <summary>
        /// IsPistol and the three checks below test the same "Model" prefixes as GetWeaponType, and
        /// return false when the item has no Model skill.
        /// </summary>
        internal bool IsPistol()
        {
            Skill model = GetSkillNT("Model");
            if (model == null) return false;
            return model.Value.StartsWith("Pistol");
        }
        internal bool IsShotgun()
        {
            Skill model = GetSkillNT("Model");
            if (model == null) return false;
            return model.Value.StartsWith("Shotgun");
        }
        internal bool IsMachinegun()
        {
            Skill model = GetSkillNT("Model");
            if (model == null) return false;
            return model.Value.StartsWith("Machinegun");
        }
        internal bool IsHeavygun()
        {
            Skill model = GetSkillNT("Model");
            if (model == null) return false;
            return model.Value.StartsWith("Heavygun");
        }
        /// <summary>
        /// Throws when no skill has the code; the message includes this item's ToString dump.
        /// </summary>
        internal Skill GetSkill(string skillName)
        {
            Skill ret = Utils.Find(Skills, x => x.SkillCode == skillName);
            if (ret == null) throw new Exception(Utils.F("Can't find skill {0} in item {1}", skillName, this));
            return ret;
        }
        /// <summary>
        /// Also throws when the skill exists but is not of type T, because the as cast then yields
        /// null.
        /// </summary>
        internal T GetSkill<T>(string skillName) where T : Skill
        {
            T ret = Utils.Find(Skills, x => x.SkillCode == skillName) as T;
            if (ret == null) throw new Exception(Utils.F("Can't find skill {0} in item {1}", skillName, this));
            return ret;
        }
        /// <summary>
        /// Returns null when Skills is null, when no skill matches, or when the match is not a T.
        /// </summary>
        internal T GetSkillNT<T>(string skillName) where T : Skill
        {
            if (Skills == null) return null;
            T ret = Utils.Find(Skills, x => x.SkillCode == skillName) as T;
            return ret;
        }
        /// <summary>
        /// The flag is stored in ModelGame.I.Warehouse, keyed by this item, rather than in the item
        /// itself.
        /// </summary>
        public bool DontGetInBattle
        {
            get { return ModelGame.I.Warehouse.IsDontGetInBattle(this); }
            set { ModelGame.I.Warehouse.SetDontGetInBattle(this, value); }
        }
        /// <summary>
        /// Builds one upgrade per SkillsUpgrade entry, keyed by its skill code, at the given
        /// starting level.
        /// </summary>
        public Dictionary<string, Assets.Plugins.GameModel.ModelWarehouse.Upgrade> CreateUpgradesDictionary(int level = 0)
        {
            Dictionary<string, Assets.Plugins.GameModel.ModelWarehouse.Upgrade> ret = new Dictionary<string, Assets.Plugins.GameModel.ModelWarehouse.Upgrade>();
            foreach (SkillsUpgrade item in this.SkillsUpgrade)
            {
                Assets.Plugins.GameModel.ModelWarehouse.Upgrade upgrade = CreateUpgrade(item.SkillCode.Code, item, level);
                // Entries whose skill this item lacks are left out; two entries with the same code
                // make Dictionary.Add throw ArgumentException.
                if (upgrade != null) ret.Add(item.SkillCode.Code, upgrade);
            }
            return ret;
        }
        /// <summary>
        /// Returns null when the item has no skill named skillName.
        /// </summary>
        public Assets.Plugins.GameModel.ModelWarehouse.Upgrade CreateUpgrade(string skillName, SkillsUpgrade upgrade, int level = 0)
        {
            Skill skill = GetSkillNT(skillName);
            if (skill == null) return null;
            return new Assets.Plugins.GameModel.ModelWarehouse.Upgrade(this, skill, upgrade, level);
        }
        /// <summary>
        /// Finds the SkillsUpgrade entry for skillName first; null when there is none or when the
        /// item lacks the skill itself.
        /// </summary>
        public Assets.Plugins.GameModel.ModelWarehouse.Upgrade CreateUpgrade(string skillName, int level = 0)
        {
            SkillsUpgrade upgrade = Utils.Find(SkillsUpgrade, a => a.SkillCode.Code == skillName);
            if (upgrade == null) return null;
            return CreateUpgrade(skillName, upgrade, level);
        }
        /// <summary>
        /// Passes the field by ref, so the helper can replace the whole array that Skills returns.
        /// </summary>
        public void MergeSkills(Skill[] skills)
        {
            ServerDataExtensions.MergeSkills(ref _Skills, skills);
        }

        /// <summary>
        /// Prints raw stored values, so linked records appear as their integer ids rather than
        /// resolved objects.
        /// </summary>
        public override string ToString()
        {
            return string.Format(
                "Picture={0}, Title={1}, Type={2}, Level={3}, Parts={4}, Info={5}, Skills={6}, Price={7}, SortOrder={8}, CreateFrom={9}, Discount={10}, Reload={11}, MoveRules={12}, ReloadPvp={13}, DistanceAccuracy={14}, Helm={15}, Npc={16}, NpcSwfName={17}, Meta={18}, ProduceTime={19}, ItemsInSet={20}, Upgrade={21}, SkillsUpgrade={22}, FacebookTitle={23}, FacebookText={24}, FacebookUrl={25}, IsDontSell={26}, SellPrice={27}, UpgradeOfferDiscountPercent={28}, UpgradeOfferDiscountTime={29}, UpgradeOfferDiscountDiamondPrice={30}",
                Utils.ToString(Picture),
                Utils.ToString(Title),
                Utils.ToString((object)Type),
                Utils.ToString(Level),
                Utils.ToString(Parts),
                Utils.ToString(Info),
                Utils.ToString<Skill>(_Skills),
                Utils.ToString<int, int>(_Price),
                Utils.ToString(SortOrder),
                Utils.ToString(_CreateFrom),
                Utils.ToString<WorkShopDiscount>(_Discount),
                Utils.ToString(_Reload),
                Utils.ToString(_MoveRules),
                Utils.ToString(_ReloadPvp),
                Utils.ToString(_DistanceAccuracy),
                Utils.ToString(_Helm),
                Utils.ToString(_Npc),
                Utils.ToString(NpcSwfName),
                Utils.ToString<object>(Meta),
                Utils.ToString(ProduceTime),
                Utils.ToString<ItemCount>(_ItemsInSet),
                Utils.ToString(_Upgrade),
                Utils.ToString<SkillsUpgrade>(_SkillsUpgrade),
                Utils.ToString(FacebookTitle),
                Utils.ToString(FacebookText),
                Utils.ToString(FacebookUrl),
                Utils.ToString(IsDontSell),
                Utils.ToString<ItemCount>(_SellPrice),
                Utils.ToString(UpgradeOfferDiscountPercent),
                Utils.ToString((object)UpgradeOfferDiscountTime),
                Utils.ToString(UpgradeOfferDiscountDiamondPrice)
            );
        }
        /// <summary>
        /// Lazy: each enumeration looks every key up in Storage.Items again, and nothing is
        /// resolved until iterated.
        /// </summary>
        internal IEnumerable<Tuple<Item, int>> Price
        {
            get
            {
                foreach (var item in _Price)
                    yield return Tuple.Create(
                        Storage.Items[item.Key],
                        item.Value
                    );
            }
        }
        /// <summary>
        /// The id-backed properties resolve through Utils.GetFrom on every read, passing this item
        /// and the field name along with the stored id.
        /// </summary>
        internal Item CreateFrom
        {
            get
            {
                return Utils.GetFrom(this, Storage.Items, _CreateFrom, "CreateFrom");
            }
        }
        internal WorkShopDiscount[] Discount
        {
            get
            {
                return _Discount;
            }
        }
        internal WeaponReloadData Reload
        {
            get
            {
                return Utils.GetFrom(this, Storage.WeaponReloadDatas, _Reload, "Reload");
            }
        }
        /// <summary>
        /// Holds regardless of unit role; GetMoveRulesInBattle applies the role rule.
        /// </summary>
        internal MoveRules MoveRules
        {
            get
            {
                return Utils.GetFrom(this, Storage.MoveRules, _MoveRules, "MoveRules");
            }
        }
        internal WeaponReloadData ReloadPvp
        {
            get
            {
                return Utils.GetFrom(this, Storage.WeaponReloadDatas, _ReloadPvp, "ReloadPvp");
            }
        }
        internal DistanceAccuracy DistanceAccuracy
        {
            get
            {
                return Utils.GetFrom(this, Storage.DistanceAccuracys, _DistanceAccuracy, "DistanceAccuracy");
            }
        }
        internal Item Helm
        {
            get
            {
                return Utils.GetFrom(this, Storage.Items, _Helm, "Helm");
            }
        }
        internal Npc Npc
        {
            get
            {
                return Utils.GetFrom(this, Storage.Npcs, _Npc, "Npc");
            }
        }
        /// <summary>
        /// True only for a SkillInt "WingsDamage" above zero.
        /// </summary>
        internal bool IsHasWings
        {
            get
            {
                SkillInt wingsDamage = GetSkillNT<SkillInt>("WingsDamage");
                return wingsDamage != null && wingsDamage.ValueAsInt > 0;
            }
        }
        internal ItemCount[] ItemsInSet
        {
            get
            {
                return _ItemsInSet;
            }
        }
        internal Item Upgrade
        {
            get
            {
                return Utils.GetFrom(this, Storage.Items, _Upgrade, "Upgrade");
            }
        }
        internal Skill[] Skills
        {
            get
            {
                return _Skills;
            }
        }
        internal SkillsUpgrade[] SkillsUpgrade
        {
            get
            {
                return _SkillsUpgrade;
            }
        }
        internal ItemCount[] SellPrice
        {
            get
            {
                return _SellPrice;
            }
        }
        /// <summary>
        /// Only weapons qualify; the discount percent is not part of the check.
        /// </summary>
        internal bool IsHasUpgradeOfferDiscount
        {
            get
            {
                return Type == TypeE.Weapon && UpgradeOfferDiscountTime.TotalMinutes > 0 && UpgradeOfferDiscountDiamondPrice > 0;
            }
        }
        /// <summary>
        /// Checks the seven id fields and the Meta rules in turn and returns false at the first
        /// invalid one; elements of the array fields are not checked here.
        /// </summary>
        internal bool IsAllLinksValid()
        {
            if (!Utils.IsGetFromValid(Storage.Items, _CreateFrom, "CreateFrom")) return false;
            if (!Utils.IsGetFromValid(Storage.WeaponReloadDatas, _Reload, "Reload")) return false;
            if (!Utils.IsGetFromValid(Storage.MoveRules, _MoveRules, "MoveRules")) return false;
            if (!Utils.IsGetFromValid(Storage.WeaponReloadDatas, _ReloadPvp, "ReloadPvp")) return false;
            if (!Utils.IsGetFromValid(Storage.DistanceAccuracys, _DistanceAccuracy, "DistanceAccuracy")) return false;
            if (!Utils.IsGetFromValid(Storage.Items, _Helm, "Helm")) return false;
            if (!Utils.IsGetFromValid(Storage.Npcs, _Npc, "Npc")) return false;
            if (!GeneratorUtils.IsAllLinksValid(Meta)) return false;
            if (!Utils.IsGetFromValid(Storage.Items, _Upgrade, "Upgrade")) return false;
            return true;
        }
        /// <summary>
        /// Turns the "rules" hash of the meta data into rule objects, in the order rules.Values
        /// enumerates.
        /// </summary>
        private List<System.Object> CreateMeta(Dictionary<string, object> data)
        {
            List<System.Object> ret = new List<object>();
            // No "rules" key gives an empty list, not null.
            if (!data.ContainsKey("rules")) return ret;
            Dictionary<string, object> rules = JsonUtils.JsonGet<Dictionary<string, object>>("rules", data);
            // Every value of rules is cast to a hash, and its "choice" string selects the rule
            // class.
            foreach (Dictionary<string, object> item in rules.Values)
            {
                string jBuilderChoice = JsonUtils.JsonGet<string>("choice", item);
                if (jBuilderChoice == "gotoNearFromFar")
                {
                    ret.Add(new GotoNearFromFar(Storage, item));
                }
                else if (jBuilderChoice == "gotoMiddle")
                {
                    ret.Add(new GotoMiddle(Storage, item));
                }
                else if (jBuilderChoice == "gotoNear")
                {
                    ret.Add(new GotoNear(Storage, item));
                }
                else
                {
                    // Unknown choices are reported through GeneratorUtils and not added, so the
                    // list can be shorter than the rules hash.
                    GeneratorUtils.CantCreateJBuilderElement(this, "Meta", jBuilderChoice, item);
                }
            }
            return ret;
        }
    }
}
