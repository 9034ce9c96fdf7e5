/*
 * Describes one real-money currency pack, loaded either from a JSON dictionary or from explicit
 * values. Integer amounts sit in IntEx holders behind private-set properties, and item references
 * are kept as ids that are resolved through the shared Storage on each access. The pricing helpers
 * read the global ModelGame instance. One applies bank discount percentages to Count. Another
 * picks a 25 or 50 percent bonus when a purchase id matches any pack's alternative ids, and the
 * GUI bonus compares price per unit against the smallest pack of the same item type.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace ServerData
{
    /// <summary>
    /// Описание пакета игровой валюты для покупки за реальные деньги.
    /// </summary>
    public class BankGood : ServerDataEntry
    {
        internal bool IsValid;
        internal string StorePrice = "0";
        internal string StoreCurrency = string.Empty;

        /// <summary>
        /// Конструктор, считывающий общие значения для всех платформ.
        /// </summary>
        /// <param name="id"></param>
        /// <param name="storage"></param>
        /// <param name="hash"></param>
        internal BankGood(int id, Storage storage, Dictionary<string, object> hash)
            : base(id)
        {
            this.Storage = storage;

            var getValues = new JsonUtils.GetValues(null, hash);

            // Any key missing from the dictionary takes the default given here: empty strings,
            // zero numbers and false flags.
            getValues.Get(out PurchaseId, "purchaseId", string.Empty);
            getValues.Get(out PurchaseId25, "purchaseId25", string.Empty);
            getValues.Get(out PurchaseId50, "purchaseId50", string.Empty);
            Number = JsonUtils.JsonGetInt("number", hash, 0);
            IconSize = JsonUtils.JsonGetInt("iconSize", hash, 0);
            getValues.Get(out _Item, "item", 0);
            Count = JsonUtils.JsonGetInt("count", hash, 0);
            getValues.Get(out _BonusItem, "bonusItem", 0);
            BonusCount = JsonUtils.JsonGetInt("bonusCount", hash, 0);
            getValues.Get(out Price, "price", 0.0f);
            getValues.Get(out Selected, "selected", false);
            BonusPercent = JsonUtils.JsonGetInt("bonusPercent", hash, 0);
            // The stored integer is cast to PlatformE as it is. A missing key yields 0, which is
            // not a named member, and unknown numbers stay as raw values.
            Platform = (PlatformE)System.Enum.ToObject(typeof(PlatformE), getValues.GetInt("platform", 0));
            getValues.Get(out OneTime, "oneTime", false);
        }

        /// <summary>
        /// Основной конструктор.
        /// </summary>
        /// <param name="id"></param>
        /// <param name="storage"></param>
        internal BankGood(Storage storage, int id
                 , string PurchaseId_
                 , string PurchaseId25_
                 , string PurchaseId50_
                 , int Number_
                 , int IconSize_
                 , int Item_
                 , int Count_
                 , int BonusItem_
                 , int BonusCount_
                 , float Price_
                 , bool Selected_
                 , int BonusPercent_
                 , PlatformE Platform_
                 , bool OneTime_)
            : base(id)
        {
            // Arguments are copied one to one; the integer ones pass through the private setters
            // into their IntEx holders.
            this.Storage = storage;
            this.PurchaseId = PurchaseId_;
            this.PurchaseId25 = PurchaseId25_;
            this.PurchaseId50 = PurchaseId50_;
            this.Number = Number_;
            this.IconSize = IconSize_;
            this._Item = Item_;
            this.Count = Count_;
            this._BonusItem = BonusItem_;
            this.BonusCount = BonusCount_;
            this.Price = Price_;
            this.Selected = Selected_;
            this.BonusPercent = BonusPercent_;
            this.Platform = Platform_;
            this.OneTime = OneTime_;
        }

        /// <summary>
        /// Count passed through AddPercent with the percent currently held in
        /// ModelGame.I.BankDiscounts.AddPercents.
        /// </summary>
        internal int CountWithBonus { get { return Count.AddPercent(ModelGame.I.BankDiscounts.AddPercents); } }

        /// <summary>
        /// The id is matched against the PurchaseId25 and PurchaseId50 of every pack, not only this
        /// one, yet the result is always built from this pack's Count. The second element is the
        /// percent that was applied.
        /// </summary>
        internal Tuple<int, int> CountWithBonusWithDiscount(string purshaceId)
        {
            var bankGoods = ModelGame.I.ServerData.BankGoods;
            var bankGood50 = bankGoods.FirstOrDefaultValue(x => x.PurchaseId50 == purshaceId);
            var bankGood25 = bankGoods.FirstOrDefaultValue(x => x.PurchaseId25 == purshaceId);
            // The emptiness check matters because packs parsed without alternative ids hold empty
            // strings, so an empty id would otherwise match them.
            if (!string.IsNullOrEmpty(purshaceId) && (bankGood50 != null || bankGood25 != null))
            {
                // The 25 percent match is checked first, so an id listed both as a 25 and as a 50
                // alternative gets 25.
                if (bankGood25 != null)
                    return Tuple.Create(Count.AddPercent(25), 25);
                if (bankGood50 != null)
                    return Tuple.Create(Count.AddPercent(50), 50);
            }
            // Without a matching id the global discount tuple is used: its first item feeds
            // AddPercent and its second is returned unchanged.
            var discount = ModelGame.I.BankDiscounts.AddPercentsWithDiscount;
            return Tuple.Create(Count.AddPercent(discount.Item1), discount.Item2);
        }

        internal int BonusPercentForGUI
        {
            get
            {
                // меньший пакет с таким же TypeId, что и у текущего
                BankGood bankGoodMoreProfitable = null;
                foreach (var pair in ModelGame.I.ServerData.BankGoods)
                {
                    // Scans all packs, this one included. On a tie in Count the first pack seen is
                    // kept, and one-time packs are never candidates.
                    if (pair.Value.Item.Type == Item.Type && !pair.Value.OneTime)
                        if (bankGoodMoreProfitable == null)
                            bankGoodMoreProfitable = pair.Value;
                        else if (pair.Value.Count < bankGoodMoreProfitable.Count)
                            bankGoodMoreProfitable = pair.Value;
                }

                // если выгоднее покупать несколько маленьких пакетов, то расчитываем скидку размера выгоды.
                // считаем размер выгоды после всех скидок на покупки за реал деньги
                if (bankGoodMoreProfitable != null && bankGoodMoreProfitable.Id != this.Id)
                {
                    // Compares price per unit of the smallest pack with price per unit of this
                    // pack after discount. If the smallest pack costs 1.0 for 10 and this pack
                    // costs 4.0 for 50 discounted units, a is 0.1, b is 0.08, c is 0.25 and the
                    // result is 25.
                    var a = (double)bankGoodMoreProfitable.Price / (double)(bankGoodMoreProfitable.Count);
                    var b = (double)this.Price / (double)this.CountWithBonusWithDiscount(null).Item1;
                    var c = (a - b) / b;
                    var result1 = (int)System.Math.Floor(c * 100.0);
                    return result1;
                }
                // When this pack is itself the smallest, or no candidate exists, the configured
                // percent is shown instead.
                var result2 = this.BonusPercent;
                return result2;
            }
        }

        /// <summary>
        /// Every bank good reports true here.
        /// </summary>
        public override bool IsHasMinMaxVersions { get { return true; } }
        internal int BonusCount { get { return this.BonusCount_countable_helper__.Val; } private set { this.BonusCount_countable_helper__.Val = value; } }
        /// <summary>
        /// Resolves the stored item id through Storage.Items on each read, so the result follows
        /// the current storage contents.
        /// </summary>
        internal Item BonusItem { get { return Utils.GetFrom(this, this.Storage.Items, _BonusItem, "BonusItem"); } }
        internal int BonusPercent { get { return this.BonusPercent_countable_helper__.Val; } private set { this.BonusPercent_countable_helper__.Val = value; } }
        internal int Count { get { return this.Count_countable_helper__.Val; } private set { this.Count_countable_helper__.Val = value; } }
        internal int IconSize { get { return this.IconSize_countable_helper__.Val; } private set { this.IconSize_countable_helper__.Val = value; } }
        internal Item Item { get { return Utils.GetFrom(this, this.Storage.Items, _Item, "Item"); } }
        internal int Number { get { return this.Number_countable_helper__.Val; } private set { this.Number_countable_helper__.Val = value; } }
        internal readonly bool OneTime;
        internal readonly PlatformE Platform;
        internal readonly float Price;
        internal readonly string PurchaseId;
        internal readonly string PurchaseId25;
        internal readonly string PurchaseId50;
        internal readonly bool Selected;
        internal readonly Storage Storage;
        /// <summary>
        /// Backing holders for the integer properties, which read and write only through Val.
        /// </summary>
        readonly Assets.Plugins.Common.IntEx BonusCount_countable_helper__ = Assets.Plugins.Common.IntEx.Create();
        readonly Assets.Plugins.Common.IntEx BonusPercent_countable_helper__ = Assets.Plugins.Common.IntEx.Create();
        readonly Assets.Plugins.Common.IntEx Count_countable_helper__ = Assets.Plugins.Common.IntEx.Create();
        readonly Assets.Plugins.Common.IntEx IconSize_countable_helper__ = Assets.Plugins.Common.IntEx.Create();
        readonly Assets.Plugins.Common.IntEx Number_countable_helper__ = Assets.Plugins.Common.IntEx.Create();
        readonly int _BonusItem;
        readonly int _Item;

        public override string ToString()
        {
            return string.Format("PurchaseId={0}, PurchaseId25={1}, PurchaseId50={2}, Number={3}, IconSize={4}, Item={5}, Count={6}, BonusItem={7}, BonusCount={8}, Price={9}, Selected={10}, BonusPercent={11}, Platform={12}, OneTime={13}"
                , Utils.ToString(this.PurchaseId)
                , Utils.ToString(this.PurchaseId25)
                , Utils.ToString(this.PurchaseId50)
                , Utils.ToString(this.Number)
                , Utils.ToString(this.IconSize)
                , Utils.ToString(this._Item)
                , Utils.ToString(this.Count)
                , Utils.ToString(this._BonusItem)
                , Utils.ToString(this.BonusCount)
                , Utils.ToString(this.Price)
                , Utils.ToString(this.Selected)
                , Utils.ToString(this.BonusPercent)
                , Utils.ToString((object)this.Platform)
                , Utils.ToString(this.OneTime)
                );
        }

        /// <summary>
        /// Правильность ссылок на другие объекты
        /// </summary>
        /// <returns></returns>
        internal bool IsAllLinksValid()
        {
            // Both item ids must resolve; the first failure returns false without checking the
            // second.
            if (!Utils.IsGetFromValid(this.Storage.Items, this._Item, "Item"))
                return false;
            if (!Utils.IsGetFromValid(this.Storage.Items, this._BonusItem, "BonusItem"))
                return false;
            return true;
        }

        /// <summary>
        /// The explicit values start at 1, so 0 is not a named member; None takes the largest int.
        /// </summary>
        public enum PlatformE { Any = 1, IOS = 2, Andoid = 3, None = int.MaxValue }
    }
}
