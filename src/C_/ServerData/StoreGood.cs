/*
 * Represents one store offer read from server data: the item sold, level range, bundle count,
 * prices per item id, discount, sort order, and trader and instant-purchase settings. It can be
 * built from a parsed JSON hash, from explicit values, or copied from another offer. Referenced
 * items and mini games are kept as ids and resolved through Storage on each read. Numeric fields
 * live in IntEx holders behind properties, and PriceInDiamondsForPartial combines the diamond
 * price, Discount and Count to price part of a bundle.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Plugins.Common;
using Assets.Plugins.TimeEvents;
using JetBrains.Annotations;
using UnityEngine;

// auto generated
namespace ServerData
{
    public class StoreGood : ServerDataEntry
    {
        /// <summary>
        /// Not set by any constructor here and not copied by the copy constructor.
        /// </summary>
        internal ITimeEvent Timer;

        internal readonly bool InstGood;
        internal readonly InstSectionE InstSection;
        internal readonly Storage Storage;
        internal readonly bool TraderGood;
        internal readonly TraderPurposeE TraderPurpose;
        /// <summary>
        /// Id of the sold item; the Item property resolves it through Storage.Items.
        /// </summary>
        private readonly int _Item;
        // MinMax fields
        private readonly IntEx CountMax_countable_helper__ = IntEx.Create();
        private readonly IntEx Count_countable_helper__ = IntEx.Create();
        private readonly IntEx Discount_countable_helper__ = IntEx.Create();
        private readonly IntEx MaxLevel_countable_helper__ = IntEx.Create();
        private readonly IntEx MinLevel_countable_helper__ = IntEx.Create();
        /// <summary>
        /// Maps an item id to the amount of that item in the price; the Price property turns the
        /// keys into Item objects.
        /// </summary>
        private readonly Dictionary<int, int> _Price = new Dictionary<int, int>();
        private readonly IntEx SortOrder_countable_helper__ = IntEx.Create();
        private readonly IntEx TraderChance_countable_helper__ = IntEx.Create();
        private readonly IntEx TraderRewardReputation_countable_helper__ = IntEx.Create();
        /// <summary>
        /// Id of a mini game, resolved by TraderMinigames through Storage.MiniGames.
        /// </summary>
        private readonly int _TraderMinigames;

        /// <summary>
        /// Copies every value field from other; the IntEx values go into this object's own holders,
        /// but the price dictionary is the same instance as other's, and Timer is left unset.
        /// </summary>
        internal StoreGood(StoreGood other) : base(other.Id)
        {
            Storage = other.Storage;
            _Item = other._Item;
            MinLevel_countable_helper__.Val = other.MinLevel_countable_helper__.Val;
            MaxLevel_countable_helper__.Val = other.MaxLevel_countable_helper__.Val;
            Count_countable_helper__.Val = other.Count_countable_helper__.Val;
            CountMax_countable_helper__.Val = other.CountMax_countable_helper__.Val;
            _Price = other._Price;
            Discount_countable_helper__.Val = other.Discount_countable_helper__.Val;
            SortOrder_countable_helper__.Val = other.SortOrder_countable_helper__.Val;
            TraderGood = other.TraderGood;
            TraderPurpose = other.TraderPurpose;
            TraderChance_countable_helper__.Val = other.TraderChance_countable_helper__.Val;
            TraderRewardReputation_countable_helper__.Val = other.TraderRewardReputation_countable_helper__.Val;
            _TraderMinigames = other._TraderMinigames;
            InstGood = other.InstGood;
            InstSection = other.InstSection;
        }

        internal StoreGood(int id, Storage storage, Dictionary<string, object> hash) : base(id)
        {
            Storage = storage;
            // Reads fields by JSON key; each enum takes the integer under its key, and
            // Enum.ToObject keeps that integer even when no member matches it.
            var valuse = new JsonUtils.GetValues(null, hash);
            valuse.Get(out _Item, "item");
            // Counters are read with JsonUtils.JsonGetInt straight from hash, the other fields
            // through valuse.
            MinLevel_countable_helper__.Val = JsonUtils.JsonGetInt("minLevel", hash);
            MaxLevel_countable_helper__.Val = JsonUtils.JsonGetInt("maxLevel", hash);
            Count_countable_helper__.Val = JsonUtils.JsonGetInt("count", hash);
            CountMax_countable_helper__.Val = JsonUtils.JsonGetInt("countMax", hash);
            valuse.Get(_Price, "price");
            Discount_countable_helper__.Val = JsonUtils.JsonGetInt("discount", hash);
            SortOrder_countable_helper__.Val = JsonUtils.JsonGetInt("sortOrder", hash);
            valuse.Get(out TraderGood, "traderGood");
            TraderPurpose = (TraderPurposeE) Enum.ToObject(typeof (TraderPurposeE), valuse.GetInt("traderPurpose"));
            TraderChance_countable_helper__.Val = JsonUtils.JsonGetInt("traderChance", hash);
            TraderRewardReputation_countable_helper__.Val = JsonUtils.JsonGetInt("traderRewardReputation", hash);
            valuse.Get(out _TraderMinigames, "traderMinigames");
            valuse.Get(out InstGood, "instGood");
            InstSection = (InstSectionE) Enum.ToObject(typeof (InstSectionE), valuse.GetInt("instSection"));
        }

        internal StoreGood(Storage storage, int id, int Item_, int MinLevel_, int MaxLevel_, int Count_, int CountMax_, Dictionary<int, int> Price_,
            int Discount_, int SortOrder_, bool TraderGood_, TraderPurposeE TraderPurpose_, int TraderChance_,
            int TraderRewardReputation_, int TraderMinigames_, bool InstGood_, InstSectionE InstSection_)
            : base(id)
        {
            Storage = storage;

            _Item = Item_;
            // Counters are set through the private property setters, which write into the IntEx
            // holders; Price_ is stored as given, not copied.
            MinLevel = MinLevel_;
            MaxLevel = MaxLevel_;
            Count = Count_;
            CountMax = CountMax_;
            _Price = Price_;
            Discount = Discount_;
            SortOrder = SortOrder_;
            TraderGood = TraderGood_;
            TraderPurpose = TraderPurpose_;
            TraderChance = TraderChance_;
            TraderRewardReputation = TraderRewardReputation_;
            _TraderMinigames = TraderMinigames_;

            InstGood = InstGood_;
            InstSection = InstSection_;
        }

        internal int Count
        {
            get { return Count_countable_helper__.Val; }
            private set { Count_countable_helper__.Val = value; }
        }

        internal int CountMax
        {
            get { return CountMax_countable_helper__.Val; }
            private set { CountMax_countable_helper__.Val = value; }
        }

        internal int Discount
        {
            get { return Discount_countable_helper__.Val; }
            private set { Discount_countable_helper__.Val = value; }
        }

        /// <summary>
        /// Looked up by id on every read via Utils.GetFrom; nothing is cached.
        /// </summary>
        internal Item Item { get { return Utils.GetFrom(this, Storage.Items, _Item, "Item"); } }

        internal int MaxLevel
        {
            get { return MaxLevel_countable_helper__.Val; }
            private set { MaxLevel_countable_helper__.Val = value; }
        }

        internal int MinLevel
        {
            get { return MinLevel_countable_helper__.Val; }
            private set { MinLevel_countable_helper__.Val = value; }
        }

        internal IEnumerable<Tuple<Item, int>> Price
        {
            get
            {
                // Lazily pairs each stored item id with Storage.Items[id] and its amount, in
                // dictionary order, every time it is enumerated.
                foreach (var price in _Price)
                    yield return Tuple.Create(Storage.Items[price.Key], price.Value);
            }
        }

        internal int SortOrder
        {
            get { return SortOrder_countable_helper__.Val; }
            private set { SortOrder_countable_helper__.Val = value; }
        }

        internal int TraderChance
        {
            get { return TraderChance_countable_helper__.Val; }
            private set { TraderChance_countable_helper__.Val = value; }
        }

        internal MiniGame TraderMinigames { get { return Utils.GetFrom(this, Storage.MiniGames, _TraderMinigames, "TraderMinigames"); } }

        internal int TraderRewardReputation
        {
            get { return TraderRewardReputation_countable_helper__.Val; }
            private set { TraderRewardReputation_countable_helper__.Val = value; }
        }

        public enum InstSectionE
        {
            /// <summary>
            /// Values 1 to 3 match the integers read from "instSection" in the hash constructor.
            /// </summary>
            Combat = 1,
            Noncombat = 2,
            Special = 3,
            None = int.MaxValue
        }

        public enum TraderPurposeE
        {
            Hack = 1,
            Sale = 2,
            Purchase = 3,
            None = int.MaxValue
        }

        /// <summary>
        /// Prints the raw ids for Item and TraderMinigames instead of resolving them, so it does
        /// not look them up in Storage.
        /// </summary>
        public override string ToString()
        {
            return string.Format(
                "Item={0}, MinLevel={1}, MaxLevel={2}, Count={3}, CountMax={4}, Price={5}, Discount={6}, SortOrder={7}, TraderGood={8}, TraderPurpose={9}, TraderChance={10}, TraderRewardReputation={11}, TraderMinigames={12}, InstGood={13}, InstSection={14}",
                Utils.ToString(_Item),
                Utils.ToString(MinLevel),
                Utils.ToString(MaxLevel),
                Utils.ToString(Count),
                Utils.ToString(CountMax),
                Utils.ToString(_Price),
                Utils.ToString(Discount),
                Utils.ToString(SortOrder),
                Utils.ToString(TraderGood),
                Utils.ToString(TraderPurpose),
                Utils.ToString(TraderChance),
                Utils.ToString(TraderRewardReputation),
                Utils.ToString(_TraderMinigames),
                Utils.ToString(InstGood),
                Utils.ToString(InstSection)
                );
        }

        /// <summary>
        /// Checks that both id links resolve, Item first, and returns false at the first one that
        /// does not.
        /// </summary>
        internal bool IsAllLinksValid()
        {
            if (!Utils.IsGetFromValid(Storage.Items, _Item, "Item")) return false;
            if (!Utils.IsGetFromValid(Storage.MiniGames, _TraderMinigames, "TraderMinigames")) return false;
            return true;
        }

        public int GetTimeInSec()
        {
            // Uses the item's BonusTime skill only when it exists and is positive; otherwise 0 is
            // returned.
            var skillBonusTime = Item.GetSkillNT<SkillInt>("BonusTime");
            if (skillBonusTime != null && skillBonusTime.ValueAsInt > 0) return skillBonusTime.ValueAsInt;
            return 0;
        }

        /// <summary>
        /// Получить цену в алмазах для <paramref name="count"/> предметов.
        /// </summary>
        public int PriceInDiamondsForPartial(int count)
        {
            // The sign is dropped, so a negative count is priced the same as its absolute value.
            if (count < 0) count = -count;

            var priceInDiamonds = Price.FirstOrDefault(item => item.Item1.Type == Item.TypeE.Diamond);
            // Takes the first price entry whose item has type Diamond and subtracts
            // Utils.GetPercent of it at Discount; with no diamond price the result is 0.
            var priceWithoutDiscount = priceInDiamonds != null ? priceInDiamonds.Item2 - Utils.GetPercent(priceInDiamonds.Item2, Discount) : 0;
            float priceWithoutDiscountFloat = priceWithoutDiscount;

            var priceOfOne = priceWithoutDiscountFloat/Count; // Цена одного предмета
            // Divides the discounted bundle price by Count and rounds the total up: for 95
            // diamonds, Count 10 and count 3, 9.5*3 = 28.5 gives 29.
            var all = Mathf.CeilToInt(priceOfOne*count); // Цена для всех предметов

            return all;
        }

        public override bool IsHasMinMaxVersions
        {
            // Always true for this type, whatever version bounds the data held.
            get { return true; }
        }
    }
}
