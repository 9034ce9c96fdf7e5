/*
 * Holds PvP rating settings: two integer limits, two strings, an attack cooldown and two
 * place-based bonus tables, each a list of entries with MinPlace and MaxPlace bounds. The hash
 * constructor reads the scalars, then hands the "placeBonuses" and "pvpBonuses" sub-dictionaries
 * to BonusPlace and PvpBonusPlace. Each of those builds one entry per value under its own
 * "entries" key. Entries keep bonus ids and resolve them on read: BonusPlaceEntry through
 * Storage.ForceOutPVPBonus, and PvpBonusPlaceEntry through Storage.Items. Both entry types expose
 * IsAllLinksValid only through the IIsAllLinksValid interface.
 */
using Assets.Plugins.Common;

//-------- file Assets/Plugins/ServerData/Settings/SettingsPvpRating.cs ------------
namespace ServerData
{
    using System;
    using System.Collections.Generic;

    public class SettingsPvpRating
    {
        /// <summary>
        /// Read with jsonGetter.Get and no explicit default, unlike the two strings.
        /// </summary>
        internal readonly TimeSpan AttackCooldown;
        internal readonly string InfoTabText;
        internal readonly BonusPlace PlaceBonuses;
        internal readonly string ProxyOpponentName;
        internal readonly PvpBonusPlace PvpBonuses;
        internal readonly Storage Storage;

        private readonly IntEx
            RatingMin_countable_helper__ = IntEx.Create();

        private readonly IntEx
            RatingPvpMaxPlace_countable_helper__ = IntEx.Create();

        /// <summary>
        /// Integers are copied by value into this instance's own IntEx fields. The two bonus tables
        /// are shared references, so both objects see the same Entries lists.
        /// </summary>
        internal SettingsPvpRating(SettingsPvpRating other)
        {
            Storage = other.Storage;

            RatingMin_countable_helper__.Val = other.RatingMin_countable_helper__.Val;
            RatingPvpMaxPlace_countable_helper__.Val = other.RatingPvpMaxPlace_countable_helper__.Val;
            InfoTabText = other.InfoTabText;
            ProxyOpponentName = other.ProxyOpponentName;
            AttackCooldown = other.AttackCooldown;
            PlaceBonuses = other.PlaceBonuses;
            PvpBonuses = other.PvpBonuses;
        }

        /// <summary>
        /// ratingMin and ratingPvpMaxPlace are read with 0 as the default and the two strings with
        /// string.Empty. AttackCooldown is given no explicit default.
        /// </summary>
        internal SettingsPvpRating(Storage storage, Dictionary<string, object> hash)
        {
            Storage = storage;
            var jsonGetter = new JsonUtils.GetValues(null, hash);

            RatingMin_countable_helper__.Val = JsonUtils.JsonGetInt("ratingMin", hash, 0);
            RatingPvpMaxPlace_countable_helper__.Val = JsonUtils.JsonGetInt("ratingPvpMaxPlace", hash, 0);

            jsonGetter.Get(out InfoTabText, "infoTabText", string.Empty);
            jsonGetter.Get(out ProxyOpponentName, "proxyOpponentName", string.Empty);
            jsonGetter.Get(out AttackCooldown, "attackCooldown");

            Dictionary<string, object> placeBonusesHash;
            // The sub-dictionary is passed on as obtained. BonusPlace calls ContainsKey on it, so
            // it must be a dictionary for construction to succeed.
            jsonGetter.Get(out placeBonusesHash, "placeBonuses");
            PlaceBonuses = new BonusPlace(storage, placeBonusesHash);

            Dictionary<string, object> pvpBonusesHash;
            jsonGetter.Get(out pvpBonusesHash, "pvpBonuses");
            PvpBonuses = new PvpBonusPlace(storage, pvpBonusesHash);
        }

        /// <summary>
        /// Stores the arguments as given; the bonus tables are kept by reference, not copied.
        /// </summary>
        internal SettingsPvpRating(Storage storage, int RatingMin_, int RatingPvpMaxPlace_, string InfoTabText_, string ProxyOpponentName_, TimeSpan AttackCooldown_, BonusPlace PlaceBonuses_, PvpBonusPlace PvpBonuses_)
        {
            Storage = storage;
            RatingMin = RatingMin_;
            RatingPvpMaxPlace = RatingPvpMaxPlace_;
            InfoTabText = InfoTabText_;
            ProxyOpponentName = ProxyOpponentName_;
            AttackCooldown = AttackCooldown_;
            PlaceBonuses = PlaceBonuses_;
            PvpBonuses = PvpBonuses_;
        }

        internal int RatingMin
        {
            private set { RatingMin_countable_helper__.Val = value; }
            get { return RatingMin_countable_helper__.Val; }
        }

        internal int RatingPvpMaxPlace
        {
            private set { RatingPvpMaxPlace_countable_helper__.Val = value; }
            get { return RatingPvpMaxPlace_countable_helper__.Val; }
        }

        public override string ToString()
        {
            return string.Format("RatingMin={0}, RatingPvpMaxPlace={1}, InfoTabText={2}, ProxyOpponentName={3}, AttackCooldown={4}, PlaceBonuses={5}, PvpBonuses={6}", Utils.ToString(RatingMin), Utils.ToString(RatingPvpMaxPlace), Utils.ToString(InfoTabText), Utils.ToString(ProxyOpponentName), Utils.ToString(AttackCooldown), Utils.ToString(PlaceBonuses), Utils.ToString(PvpBonuses));
        }

        /// <summary>
        /// Bonus table for place ranges, where each entry names a ForceOutPVPBonus by id.
        /// </summary>
        internal class BonusPlace
        {
            internal readonly Storage Storage;
            internal readonly List<BonusPlaceEntry> Entries = new List<BonusPlaceEntry>();

            /// <summary>
            /// Only the values of the "entries" dictionary are used. Its keys are ignored, and
            /// entries are added in the dictionary's enumeration order. A hash without "entries"
            /// leaves Entries empty. Example: {"entries": {"a": {"minPlace": 1, "maxPlace": 3,
            /// "bonus": 7}}} yields one entry with MinPlace 1, MaxPlace 3 and bonus id 7.
            /// </summary>
            internal BonusPlace(Storage storage, Dictionary<string, object> data)
            {
                Storage = storage;
                Entries = new List<BonusPlaceEntry>();
                if (data.ContainsKey("entries"))
                {
                    foreach (var entry in data["entries"] as Dictionary<string, object>)
                        Entries.Add(new BonusPlaceEntry(storage, entry.Value as Dictionary<string, object>));
                }
            }

            /// <summary>
            /// The given list becomes Entries itself, so later changes to that list show up here.
            /// </summary>
            internal BonusPlace(Storage storage, List<BonusPlaceEntry> entries)
            {
                Storage = storage;
                Entries = entries;
            }

            internal class BonusPlaceEntry : IIsAllLinksValid
            {
                internal readonly Storage Storage;

                private readonly int
                    _Bonus;

                private readonly IntEx
                    MaxPlace_countable_helper__ = IntEx.Create();

                private readonly IntEx
                    MinPlace_countable_helper__ = IntEx.Create();

                /// <summary>
                /// All three keys are read with 0 passed as the default.
                /// </summary>
                internal BonusPlaceEntry(Storage storage, Dictionary<string, object> data)
                {
                    Storage = storage;
                    MinPlace_countable_helper__.Val = JsonUtils.JsonGetInt("minPlace", data, 0);
                    MaxPlace_countable_helper__.Val = JsonUtils.JsonGetInt("maxPlace", data, 0);
                    _Bonus = JsonUtils.JsonGetInt("bonus", data, 0);
                }

                /// <summary>
                /// A null bonus is stored as id 0, the same value the hash constructor uses as its
                /// default. Otherwise only bonus.Id is kept, not the object.
                /// </summary>
                internal BonusPlaceEntry(Storage storage, int minPlace, int maxPlace, ForceOutPVPBonus bonus)
                {
                    Storage = storage;
                    MinPlace_countable_helper__.Val = minPlace;
                    MaxPlace_countable_helper__.Val = maxPlace;
                    _Bonus = bonus == null ? 0 : bonus.Id;
                }

                /// <summary>
                /// An explicit interface implementation, callable only through an IIsAllLinksValid
                /// reference. It checks the stored id against Storage.ForceOutPVPBonus with the
                /// same label that the Bonus getter uses.
                /// </summary>
                bool IIsAllLinksValid.IsAllLinksValid()
                {
                    if (!Utils.IsGetFromValid(Storage.ForceOutPVPBonus, _Bonus, "SettingsPvpRating")) return false;
                    return true;
                }

                /// <summary>
                /// Looks the id up on each read rather than caching the record.
                /// </summary>
                internal ForceOutPVPBonus Bonus
                {
                    get { return Utils.GetFrom(Storage.ForceOutPVPBonus, _Bonus, "SettingsPvpRating"); }
                }

                internal int MaxPlace
                {
                    private set { MaxPlace_countable_helper__.Val = value; }
                    get { return MaxPlace_countable_helper__.Val; }
                }

                internal int MinPlace
                {
                    private set { MinPlace_countable_helper__.Val = value; }
                    get { return MinPlace_countable_helper__.Val; }
                }
            }
        }

        /// <summary>
        /// Same layout as BonusPlace, but each entry names an Item and carries a count.
        /// </summary>
        internal class PvpBonusPlace
        {
            internal readonly Storage Storage;
            internal readonly List<PvpBonusPlaceEntry> Entries = new List<PvpBonusPlaceEntry>();

            /// <summary>
            /// As in BonusPlace: each value under "entries" becomes an entry in enumeration order,
            /// keys are ignored, and a hash without "entries" leaves the list empty.
            /// </summary>
            internal PvpBonusPlace(Storage storage, Dictionary<string, object> data)
            {
                Storage = storage;
                Entries = new List<PvpBonusPlaceEntry>();
                if (data.ContainsKey("entries"))
                {
                    foreach (var entry in data["entries"] as Dictionary<string, object>)
                        Entries.Add(new PvpBonusPlaceEntry(storage, entry.Value as Dictionary<string, object>));
                }
            }

            internal PvpBonusPlace(Storage storage, List<PvpBonusPlaceEntry> entries)
            {
                Storage = storage;
                Entries = entries;
            }

            internal class PvpBonusPlaceEntry : IIsAllLinksValid
            {
                internal readonly Storage Storage;

                private readonly int
                    _Bonus;

                private readonly IntEx
                    Count_countable_helper__ = IntEx.Create();

                private readonly IntEx
                    MaxPlace_countable_helper__ = IntEx.Create();

                private readonly IntEx
                    MinPlace_countable_helper__ = IntEx.Create();

                internal PvpBonusPlaceEntry(Storage storage, Dictionary<string, object> data)
                {
                    Storage = storage;
                    MinPlace_countable_helper__.Val = JsonUtils.JsonGetInt("minPlace", data, 0);
                    MaxPlace_countable_helper__.Val = JsonUtils.JsonGetInt("maxPlace", data, 0);
                    _Bonus = JsonUtils.JsonGetInt("bonus", data, 0);
                    // "count" is read with 0 as the default, like the other three fields.
                    Count_countable_helper__.Val = JsonUtils.JsonGetInt("count", data, 0);
                }

                /// <summary>
                /// A null bonus is stored as id 0; otherwise only bonus.Id is kept.
                /// </summary>
                internal PvpBonusPlaceEntry(Storage storage, int minPlace, int maxPlace, Item bonus, int count)
                {
                    Storage = storage;
                    MinPlace_countable_helper__.Val = minPlace;
                    MaxPlace_countable_helper__.Val = maxPlace;
                    _Bonus = bonus == null ? 0 : bonus.Id;
                    Count_countable_helper__.Val = count;
                }

                /// <summary>
                /// Checks the id against Storage.Items, the same table that the Bonus getter
                /// resolves from.
                /// </summary>
                bool IIsAllLinksValid.IsAllLinksValid()
                {
                    if (!Utils.IsGetFromValid(Storage.Items, _Bonus, "SettingsPvpRating")) return false;
                    return true;
                }

                internal Item Bonus
                {
                    get { return Utils.GetFrom(Storage.Items, _Bonus, "SettingsPvpRating"); }
                }

                internal int Count
                {
                    private set { Count_countable_helper__.Val = value; }
                    get { return Count_countable_helper__.Val; }
                }

                internal int MaxPlace
                {
                    private set { MaxPlace_countable_helper__.Val = value; }
                    get { return MaxPlace_countable_helper__.Val; }
                }

                internal int MinPlace
                {
                    private set { MinPlace_countable_helper__.Val = value; }
                    get { return MinPlace_countable_helper__.Val; }
                }
            }
        }
    }
}
