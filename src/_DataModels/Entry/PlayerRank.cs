/*
 * Defines one rank a player can hold: a title and an icon, numeric requirements and growth values,
 * a price map from item id to count, and a bonus id. Most numbers live in IntEx helpers that are
 * read and written through their Val member, and the int properties wrap them so callers see plain
 * ints. The hash constructor reads these numbers with JsonUtils.JsonGetInt, defaulting to 0. The
 * bonus id stays unresolved until the Bonus property looks it up in Storage.Bonus, and the upgrade
 * price becomes item objects only when it is enumerated.
 */
using System;
using System.Collections.Generic;
using Assets.Plugins.Common;
using UnityEngine;

namespace ServerData
{
    /// <summary>
    /// Список всех возможных званий
    /// </summary>
    public class PlayerRank : ServerDataEntry
    {
        internal readonly string Icon;
        internal readonly Storage Storage;
        internal readonly string Title;
        private readonly int _Bonus;
        /// <summary>
        /// Each helper is created by its field initializer, which runs before any constructor body,
        /// so the constructors and private setters can write Val straight away.
        /// </summary>
        private readonly IntEx GiveSkillPoints_countable_helper__ = IntEx.Create();
        private readonly IntEx GrowDamagePercent_countable_helper__ = IntEx.Create();
        private readonly IntEx GrowStatsPercent_countable_helper__ = IntEx.Create();
        private readonly IntEx LevelReq_countable_helper__ = IntEx.Create();
        private readonly IntEx Order_countable_helper__ = IntEx.Create();
        private readonly IntEx TrainTime_countable_helper__ = IntEx.Create();
        private readonly IntEx Valour_countable_helper__ = IntEx.Create();
        /// <summary>
        /// Starts empty. The hash constructor fills this same instance, while the explicit
        /// constructor replaces it with the caller's dictionary.
        /// </summary>
        private readonly Dictionary<int, int> _UpgradePrice = new Dictionary<int, int>();

        internal PlayerRank(PlayerRank other)
            : base(other.Id)
        {
            Storage = other.Storage;
            Title = other.Title;
            Icon = other.Icon;
            // The helpers are fresh objects from the initializers and only their values are
            // copied, whereas _UpgradePrice below is shared by reference with the source rank.
            Valour_countable_helper__.Val = other.Valour_countable_helper__.Val;
            _UpgradePrice = other._UpgradePrice;
            TrainTime_countable_helper__.Val = other.TrainTime_countable_helper__.Val;
            GrowStatsPercent_countable_helper__.Val = other.GrowStatsPercent_countable_helper__.Val;
            GrowDamagePercent_countable_helper__.Val = other.GrowDamagePercent_countable_helper__.Val;
            Order_countable_helper__.Val = other.Order_countable_helper__.Val;
            GiveSkillPoints_countable_helper__.Val = other.GiveSkillPoints_countable_helper__.Val;
            this._Bonus = other._Bonus;
            LevelReq_countable_helper__.Val = other.LevelReq_countable_helper__.Val;
        }

        internal PlayerRank(int id, Storage storage, Dictionary<string, object> hash)
            : base(id)
        {
            Storage = storage;
            var tmp = new JsonUtils.GetValues(null, hash);
            tmp.Get(out Title, "title", string.Empty);
            tmp.Get(out Icon, "icon", string.Empty);

            Valour_countable_helper__.Val = JsonUtils.JsonGetInt("valour", hash, 0);
            // Filled in place from "upgradePrice". The keys are item ids and the values are
            // counts, which is how UpgradePrice reads them later.
            tmp.Get(_UpgradePrice, "upgradePrice");

            TrainTime_countable_helper__.Val = JsonUtils.JsonGetInt("trainTime", hash, 0);

            GrowStatsPercent_countable_helper__.Val = JsonUtils.JsonGetInt("growStatsPercent", hash, 0);

            GrowDamagePercent_countable_helper__.Val = JsonUtils.JsonGetInt("growDamagePercent", hash, 0);

            Order_countable_helper__.Val = JsonUtils.JsonGetInt("order", hash, 0);

            GiveSkillPoints_countable_helper__.Val = JsonUtils.JsonGetInt("giveSkillPoints", hash, 0);

            // The bonus stays an id, 0 when the key is missing, and the Bonus property resolves
            // it.
            tmp.Get(out _Bonus, "bonus", 0);

            LevelReq_countable_helper__.Val = JsonUtils.JsonGetInt("levelReq", hash, 0);
        }

        internal PlayerRank(
            Storage storage,
            int id,
            string Title_,
            string Icon_,
            int Valour_,
            Dictionary<int, int> UpgradePrice_,
            int TrainTime_,
            int GrowStatsPercent_,
            int GrowDamagePercent_,
            int Order_,
            int GiveSkillPoints_,
            int Bonus_,
            int LevelReq_) : base(id)
        {
            Storage = storage;
            Title = Title_;
            Icon = Icon_;
            // These assignments go through the private setters into the helpers created by the
            // field initializers.
            Valour = Valour_;
            // The caller's dictionary is kept as it is, so any later change the caller makes to it
            // shows up in this rank.
            _UpgradePrice = UpgradePrice_;
            TrainTime = TrainTime_;
            GrowStatsPercent = GrowStatsPercent_;
            GrowDamagePercent = GrowDamagePercent_;
            Order = Order_;
            GiveSkillPoints = GiveSkillPoints_;
            this._Bonus = Bonus_;
            LevelReq = LevelReq_;
        }

        /// <summary>
        /// Fixed to true for every rank.
        /// </summary>
        public override bool IsHasMinMaxVersions
        {
            get { return true; }
        }

        /// <summary>
        /// Бонус за достижение звания
        /// </summary>
        internal Bonus Bonus
        {
            // Resolved from Storage.Bonus on each read, with this rank passed along with the id.
            get { return Utils.GetFrom(this, Storage.Bonus, _Bonus, "Bonus"); }
        }

        /// <summary>
        /// Выдаётся бонус с очками скилла (на время прокачки скилла);
        /// </summary>
        internal int GiveSkillPoints
        {
            get { return GiveSkillPoints_countable_helper__.Val; }
            private set { GiveSkillPoints_countable_helper__.Val = value; }
        }

        internal int GrowDamagePercent
        {
            get { return GrowDamagePercent_countable_helper__.Val; }
            private set { GrowDamagePercent_countable_helper__.Val = value; }
        }

        /// <summary>
        /// (процент от добавляемого количества - 100..1000;)
        /// </summary>
        internal int GrowStatsPercent
        {
            get { return GrowStatsPercent_countable_helper__.Val; }
            private set { GrowStatsPercent_countable_helper__.Val = value; }
        }

        /// <summary>
        /// Какой уровень должен быть у игрока;
        /// </summary>
        internal int LevelReq
        {
            get { return LevelReq_countable_helper__.Val; }
            private set { LevelReq_countable_helper__.Val = value; }
        }

        /// <summary>
        /// Поле варда для сравнения званий
        /// </summary>
        internal int Order
        {
            get { return Order_countable_helper__.Val; }
            private set { Order_countable_helper__.Val = value; }
        }

        /// <summary>
        /// Перерыв после получения званияVIP 24 часа
        /// </summary>
        internal int TrainTime
        {
            get { return TrainTime_countable_helper__.Val; }
            private set { TrainTime_countable_helper__.Val = value; }
        }

        /// <summary>
        /// Цена перевода
        /// </summary>
        internal IEnumerable<System.Tuple<Item, int>> UpgradePrice
        {
            get
            {
                // This is an iterator, so nothing is looked up until the sequence is enumerated.
                // Each pass indexes Storage.Items again for every key. For example, an entry 5→3
                // yields the item stored under id 5 paired with the count 3.
                foreach (var kv in _UpgradePrice)
                {
                    yield return System.Tuple.Create(Storage.Items[kv.Key], kv.Value);
                }
            }
        }

        internal int Valour
        {
            get { return Valour_countable_helper__.Val; }
            private set { Valour_countable_helper__.Val = value; }
        }

        public override string ToString()
        {
            // Bonus is printed as its raw id, so formatting does not read Storage.Bonus.
            return string.Format("Title={0}, Icon={1}, Valour={2}, UpgradePrice={3}, TrainTime={4}, GrowStatsPercent={5}, GrowDamagePercent={6}, Order={7}, GiveSkillPoints={8}, Bonus={9}, LevelReq={10}", Utils.ToString(Title), Utils.ToString(Icon), Utils.ToString(Valour), Utils.ToString(_UpgradePrice), Utils.ToString(TrainTime), Utils.ToString(GrowStatsPercent), Utils.ToString(GrowDamagePercent), Utils.ToString(Order), Utils.ToString(GiveSkillPoints), Utils.ToString(_Bonus), Utils.ToString(LevelReq));
        }

        /// <summary>
        /// Convert all ids to pointers in a fields of an object.
        /// </summary>
        /// <returns>True - all ok. False - some error was occurred. <see cref="StorageBase.ProcessErrors(RestrictedStack{ServerException})"/><see cref="ServerDataException"/></returns>
        internal bool IsAllLinksValid()
        {
            // Only the bonus id is checked here. The item ids inside _UpgradePrice are not part of
            // this check.
            if (!(Utils.IsGetFromValid(Storage.Bonus, _Bonus, "Bonus"))) return false;

            return true;
        }
    }
}
