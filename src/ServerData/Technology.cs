/*
 * Holds one tech-tree entry from server data: display strings, a sort order, a price map keyed by
 * item id, a research time and two lists of mixed element types. The JSON constructor fills those
 * lists by dispatching each element on its choice string to one of the nested Condition or
 * Discovery classes. Those classes read their own fields from the same element and keep linked
 * entries as ids. The ids are resolved against the shared Storage only when a property is read.
 * IsAllLinksValid runs the link checks over both lists, so it gives a meaningful answer only once
 * the Storage collections it looks into are filled.
 */
using System;
using System.Collections.Generic;
using Assets.Plugins.Common;

namespace ServerData
{
    /// <summary>
    /// Technology of the tech tree (laboratory, analytical centre): its price and research time (minutes),
    /// the conditions that open it and what it discovers.
    /// </summary>
    public class Technology : ServerDataEntry
    {
        /// <summary>
        /// Passed on to every nested condition and discovery this technology builds; all their link
        /// lookups go through it.
        /// </summary>
        internal readonly Storage Storage;
        internal readonly string Title;
        internal readonly string Info;
        internal readonly string Picture;
        /// <summary>
        /// Backing store for Order; every read and write of Order goes through this helper's Val.
        /// </summary>
        private readonly IntEx Order_countable_helper__ = IntEx.Create();
        /// <summary>
        /// Keys are item ids, which Price resolves through Storage.Items; values are handed out
        /// unchanged beside each item.
        /// </summary>
        private readonly Dictionary<int, int> _Price = new Dictionary<int, int>();
        internal readonly float ResearchTime;
        /// <summary>
        /// Elements are instances of the nested Condition classes, mixed in one list, so callers
        /// must type-test each one.
        /// </summary>
        internal readonly List<object> Conditions = new List<object>();
        /// <summary>
        /// Elements are instances of the nested Discovery classes, mixed the same way as
        /// Conditions.
        /// </summary>
        internal readonly List<object> DiscoveryList = new List<object>();

        /// <summary>
        /// Order is copied by value into this object's own helper, but the price map and both lists
        /// are the same objects as in other, so mutating one of them affects both technologies.
        /// </summary>
        internal Technology(Technology other)
            : base(other.Id)
        {
            Storage = other.Storage;
            Title = other.Title;
            Info = other.Info;
            Picture = other.Picture;
            Order_countable_helper__.Val = other.Order_countable_helper__.Val;
            _Price = other._Price;
            ResearchTime = other.ResearchTime;
            Conditions = other.Conditions;
            DiscoveryList = other.DiscoveryList;
        }

        /// <summary>
        /// Absent title, info and picture become empty strings; absent order and researchTime
        /// become 0.
        /// </summary>
        internal Technology(int id, Storage storage, Dictionary<string, object> hash)
            : base(id)
        {
            Storage = storage;
            var getValues = new JsonUtils.GetValues(null, hash);
            getValues.Get(out Title, "title", string.Empty);
            getValues.Get(out Info, "info", string.Empty);
            getValues.Get(out Picture, "picture", string.Empty);
            Order_countable_helper__.Val = JsonUtils.JsonGetInt("order", hash, 0);
            // Keys and values go into the dictionary created by the field initializer.
            getValues.Get(_Price, "price");
            getValues.Get(out ResearchTime, "researchTime", 0.0f);
            {
                Dictionary<string, object> conditionsHash;
                getValues.Get(out conditionsHash, "conditions");
                // CreateConditions turns a null hash, or one without a list key, into an empty
                // list, so a technology with no conditions gets an empty list rather than null.
                Conditions = CreateConditions(conditionsHash);
            }
            {
                Dictionary<string, object> discoveryListHash;
                getValues.Get(out discoveryListHash, "discoveryList");
                // Same handling as for conditions: no discoveryList data gives an empty list.
                DiscoveryList = CreateDiscoveryList(discoveryListHash);
            }
        }

        /// <summary>
        /// Builds a technology from values already in hand. The price map and both lists are stored
        /// as given, not copied.
        /// </summary>
        internal Technology(
            Storage storage,
            int id,
            string Title_,
            string Info_,
            string Picture_,
            int Order_,
            Dictionary<int, int> Price_,
            float ResearchTime_,
            List<object> Conditions_,
            List<object> DiscoveryList_)
            : base(id)
        {
            Storage = storage;
            Title = Title_;
            Info = Info_;
            Picture = Picture_;
            // Goes through Order's private setter, which writes into the helper created by the
            // field initializer.
            Order = Order_;
            _Price = Price_;
            ResearchTime = ResearchTime_;
            Conditions = Conditions_;
            DiscoveryList = DiscoveryList_;
        }

        /// <summary>
        /// Overrides the ServerDataEntry member with a constant, so every technology reports true.
        /// </summary>
        public override bool IsHasMinMaxVersions
        {
            get { return true; }
        }

        internal int Order
        {
            get { return Order_countable_helper__.Val; }
            private set { Order_countable_helper__.Val = value; }
        }

        /// <summary>
        /// Lazily pairs each price entry's item with its value, in the dictionary's enumeration
        /// order. The item is found by indexing Storage.Items with the key directly, not through
        /// Utils.GetFrom.
        /// </summary>
        internal IEnumerable<Tuple<Item, int>> Price
        {
            get
            {
                foreach (var kv in _Price)
                    yield return Tuple.Create(Storage.Items[kv.Key], kv.Value);
            }
        }

        public override string ToString()
        {
            // Formats the stored price map, keyed by item id, rather than the resolved Price
            // pairs, and the two lists as they are held.
            return string.Format("Title={0}, Info={1}, Picture={2}, Order={3}, Price={4}, ResearchTime={5}, Conditions={6}, DiscoveryList={7}"
                , Utils.ToString(Title)
                , Utils.ToString(Info)
                , Utils.ToString(Picture)
                , Utils.ToString(Order)
                , Utils.ToString(_Price)
                , Utils.ToString(ResearchTime)
                , Utils.ToString(Conditions)
                , Utils.ToString(DiscoveryList)
                );
        }

        /// <summary>
        /// Checks the conditions before the discoveries and stops at the first list that fails.
        /// </summary>
        internal bool IsAllLinksValid()
        {
            if (!GeneratorUtils.IsAllLinksValid(Conditions)) return false;
            if (!GeneratorUtils.IsAllLinksValid(DiscoveryList)) return false;
            return true;
        }

        /// <summary>
        /// Builds the condition list from the hash's list entry. Each element's choice string picks
        /// the class, and that class's constructor reads its fields from the same element. A null
        /// hash or one with no list key gives an empty list.
        /// </summary>
        private List<object> CreateConditions(Dictionary<string, object> data)
        {
            var list = new List<object>();
            if (data == null || !data.ContainsKey("list")) return list;
            var elements = JsonUtils.JsonGet<Dictionary<string, object>>("list", data);
            // Only the values of the list dictionary are used, so its keys are ignored and order
            // follows the dictionary's enumeration. The foreach cast throws InvalidCastException
            // if a value is not a Dictionary<string, object>.
            foreach (Dictionary<string, object> element in elements.Values)
            {
                // Matching is exact and case-sensitive. For example, choice conditionPlayerLevel
                // builds a ConditionPlayerLevel, and continue then moves on to the next element.
                var choice = JsonUtils.JsonGet<string>("choice", element);
                if (choice == "conditionItem") { list.Add(new ConditionItem(Storage, element)); continue; }
                if (choice == "conditionTech") { list.Add(new ConditionTech(Storage, element)); continue; }
                if (choice == "conditionPuzzle") { list.Add(new ConditionPuzzle(Storage, element)); continue; }
                if (choice == "conditionAnomaly") { list.Add(new ConditionAnomaly(Storage, element)); continue; }
                if (choice == "conditionPlayerLevel") { list.Add(new ConditionPlayerLevel(Storage, element)); continue; }
                if (choice == "conditionRejectedGrenade") { list.Add(new ConditionRejectedGrenade(Storage, element)); continue; }
                if (choice == "conditionWinBattle") { list.Add(new ConditionWinBattle(Storage, element)); continue; }
                if (choice == "conditionKillDominator") { list.Add(new ConditionKillDominator(Storage, element)); continue; }
                if (choice == "conditionKillBot") { list.Add(new ConditionKillBot(Storage, element)); continue; }
                if (choice == "conditionKillTagBot") { list.Add(new ConditionKillTagBot(Storage, element)); continue; }
                if (choice == "conditionKillBotOfKind") { list.Add(new ConditionKillBotOfKind(Storage, element)); continue; }
                if (choice == "conditionKillSniperShot") { list.Add(new ConditionKillSniperShot(Storage, element)); continue; }
                if (choice == "conditionKillPsyShot") { list.Add(new ConditionKillPsyShot(Storage, element)); continue; }
                if (choice == "conditionTerraform") { list.Add(new ConditionTerraform(Storage, element)); continue; }
                if (choice == "conditionBreakGame") { list.Add(new ConditionBreakGame(Storage, element)); continue; }
                if (choice == "conditionUseAbility") { list.Add(new ConditionUseAbility(Storage, element)); continue; }
                // Reached only when no choice matched; the element is reported through
                // GeneratorUtils and not added. A new condition kind therefore needs its own line
                // above this one.
                GeneratorUtils.CantCreateJBuilderElement(this, "Conditions", choice, element);
            }
            return list;
        }

        /// <summary>
        /// Uses the same dispatch and empty-input handling as CreateConditions, over the six
        /// discovery kinds.
        /// </summary>
        private List<object> CreateDiscoveryList(Dictionary<string, object> data)
        {
            var list = new List<object>();
            if (data == null || !data.ContainsKey("list")) return list;
            var elements = JsonUtils.JsonGet<Dictionary<string, object>>("list", data);
            foreach (Dictionary<string, object> element in elements.Values)
            {
                var choice = JsonUtils.JsonGet<string>("choice", element);
                if (choice == "discoveryBuilding") { list.Add(new DiscoveryBuilding(Storage, element)); continue; }
                if (choice == "discoveryItem") { list.Add(new DiscoveryItem(Storage, element)); continue; }
                if (choice == "discoveryAnomalyDrop") { list.Add(new DiscoveryAnomalyDrop(Storage, element)); continue; }
                if (choice == "discoveryUpgrade") { list.Add(new DiscoveryUpgrade(Storage, element)); continue; }
                if (choice == "discoveryBattleStyleAttack") { list.Add(new DiscoveryBattleStyleAttack(Storage, element)); continue; }
                if (choice == "discoveryAnalyticalCenter") { list.Add(new DiscoveryAnalyticalCenter(Storage, element)); continue; }
                // An unmatched choice is reported and left out of the list.
                GeneratorUtils.CantCreateJBuilderElement(this, "DiscoveryList", choice, element);
            }
            return list;
        }

        /// <summary>
        /// Condition that names one item by id.
        /// </summary>
        internal class ConditionItem : IIsAllLinksValid
        {
            internal readonly Storage Storage;
            private readonly int _Item;

            internal ConditionItem(Storage storage, Dictionary<string, object> data)
            {
                Storage = storage;
                // A missing item key stores 0.
                _Item = JsonUtils.JsonGetInt("item", data, 0);
            }

            internal ConditionItem(Storage storage, Item item)
            {
                Storage = storage;
                // A null item also stores 0, so both constructors use the same value for no item.
                _Item = item == null ? 0 : item.Id;
            }

            internal Item Item
            {
                // Resolved from Storage.Items on every read, not cached.
                get { return Utils.GetFrom(Storage.Items, _Item, "Technology"); }
            }

            /// <summary>
            /// Explicit interface implementation, so it can be called only through an
            /// IIsAllLinksValid reference.
            /// </summary>
            bool IIsAllLinksValid.IsAllLinksValid()
            {
                if (!Utils.IsGetFromValid(Storage.Items, _Item, "Technology")) return false;
                return true;
            }
        }

        /// <summary>
        /// Condition that names another technology by id.
        /// </summary>
        internal class ConditionTech : IIsAllLinksValid
        {
            internal readonly Storage Storage;
            private readonly int _Tech;

            internal ConditionTech(Storage storage, Dictionary<string, object> data)
            {
                Storage = storage;
                // A missing tech key stores 0, the same value a null tech gives in the other
                // constructor.
                _Tech = JsonUtils.JsonGetInt("tech", data, 0);
            }

            internal ConditionTech(Storage storage, Technology tech)
            {
                Storage = storage;
                _Tech = tech == null ? 0 : tech.Id;
            }

            internal Technology Tech
            {
                // Looked up in Storage.Technologys on every read.
                get { return Utils.GetFrom(Storage.Technologys, _Tech, "Technology"); }
            }

            bool IIsAllLinksValid.IsAllLinksValid()
            {
                if (!Utils.IsGetFromValid(Storage.Technologys, _Tech, "Technology")) return false;
                return true;
            }
        }

        /// <summary>
        /// Condition with only a count; it stores no link and does not implement IIsAllLinksValid.
        /// </summary>
        internal class ConditionPuzzle
        {
            internal readonly Storage Storage;
            private readonly IntEx Count_countable_helper__ = IntEx.Create();

            internal ConditionPuzzle(Storage storage, Dictionary<string, object> data)
            {
                Storage = storage;
                // A missing count key gives 0.
                Count_countable_helper__.Val = JsonUtils.JsonGetInt("count", data, 0);
            }

            internal ConditionPuzzle(Storage storage, int count)
            {
                Storage = storage;
                Count_countable_helper__.Val = count;
            }

            internal int Count
            {
                get { return Count_countable_helper__.Val; }
                private set { Count_countable_helper__.Val = value; }
            }
        }

        /// <summary>
        /// Same shape as ConditionPuzzle; CreateConditions builds it for choice conditionAnomaly.
        /// </summary>
        internal class ConditionAnomaly
        {
            internal readonly Storage Storage;
            private readonly IntEx Count_countable_helper__ = IntEx.Create();

            internal ConditionAnomaly(Storage storage, Dictionary<string, object> data)
            {
                Storage = storage;
                Count_countable_helper__.Val = JsonUtils.JsonGetInt("count", data, 0);
            }

            internal ConditionAnomaly(Storage storage, int count)
            {
                Storage = storage;
                Count_countable_helper__.Val = count;
            }

            internal int Count
            {
                get { return Count_countable_helper__.Val; }
                private set { Count_countable_helper__.Val = value; }
            }
        }

        /// <summary>
        /// Holds a level instead of a count and links nothing.
        /// </summary>
        internal class ConditionPlayerLevel
        {
            internal readonly Storage Storage;
            private readonly IntEx Level_countable_helper__ = IntEx.Create();

            internal ConditionPlayerLevel(Storage storage, Dictionary<string, object> data)
            {
                Storage = storage;
                // Read from the level key, with 0 when absent.
                Level_countable_helper__.Val = JsonUtils.JsonGetInt("level", data, 0);
            }

            internal ConditionPlayerLevel(Storage storage, int level)
            {
                Storage = storage;
                Level_countable_helper__.Val = level;
            }

            internal int Level
            {
                get { return Level_countable_helper__.Val; }
                private set { Level_countable_helper__.Val = value; }
            }
        }

        /// <summary>
        /// Count-only condition built for choice conditionRejectedGrenade.
        /// </summary>
        internal class ConditionRejectedGrenade
        {
            internal readonly Storage Storage;
            private readonly IntEx Count_countable_helper__ = IntEx.Create();

            internal ConditionRejectedGrenade(Storage storage, Dictionary<string, object> data)
            {
                Storage = storage;
                Count_countable_helper__.Val = JsonUtils.JsonGetInt("count", data, 0);
            }

            internal ConditionRejectedGrenade(Storage storage, int count)
            {
                Storage = storage;
                Count_countable_helper__.Val = count;
            }

            internal int Count
            {
                get { return Count_countable_helper__.Val; }
                private set { Count_countable_helper__.Val = value; }
            }
        }

        /// <summary>
        /// Count-only condition built for choice conditionWinBattle.
        /// </summary>
        internal class ConditionWinBattle
        {
            internal readonly Storage Storage;
            private readonly IntEx Count_countable_helper__ = IntEx.Create();

            internal ConditionWinBattle(Storage storage, Dictionary<string, object> data)
            {
                Storage = storage;
                Count_countable_helper__.Val = JsonUtils.JsonGetInt("count", data, 0);
            }

            internal ConditionWinBattle(Storage storage, int count)
            {
                Storage = storage;
                Count_countable_helper__.Val = count;
            }

            internal int Count
            {
                get { return Count_countable_helper__.Val; }
                private set { Count_countable_helper__.Val = value; }
            }
        }

        /// <summary>
        /// Count-only condition built for choice conditionKillDominator.
        /// </summary>
        internal class ConditionKillDominator
        {
            internal readonly Storage Storage;
            private readonly IntEx Count_countable_helper__ = IntEx.Create();

            internal ConditionKillDominator(Storage storage, Dictionary<string, object> data)
            {
                Storage = storage;
                Count_countable_helper__.Val = JsonUtils.JsonGetInt("count", data, 0);
            }

            internal ConditionKillDominator(Storage storage, int count)
            {
                Storage = storage;
                Count_countable_helper__.Val = count;
            }

            internal int Count
            {
                get { return Count_countable_helper__.Val; }
                private set { Count_countable_helper__.Val = value; }
            }
        }

        /// <summary>
        /// Condition linking one unit by id, with a snipeShot flag and a count. Its JSON key bot is
        /// resolved against Storage.Units here, while ConditionKillBotOfKind reads a key of the
        /// same name against Storage.BotKinds.
        /// </summary>
        internal class ConditionKillBot : IIsAllLinksValid
        {
            internal readonly Storage Storage;
            private readonly int _Bot;
            internal readonly bool SnipeShot;
            private readonly IntEx Count_countable_helper__ = IntEx.Create();

            internal ConditionKillBot(Storage storage, Dictionary<string, object> data)
            {
                Storage = storage;
                _Bot = JsonUtils.JsonGetInt("bot", data, 0);
                // snipeShot is false when the key is absent.
                SnipeShot = JsonUtils.JsonGet("snipeShot", data, false);
                Count_countable_helper__.Val = JsonUtils.JsonGetInt("count", data, 0);
            }

            internal ConditionKillBot(Storage storage, Unit bot, bool snipeShot, int count)
            {
                Storage = storage;
                // A null bot stores 0, the same value as a missing bot key.
                _Bot = bot == null ? 0 : bot.Id;
                SnipeShot = snipeShot;
                Count_countable_helper__.Val = count;
            }

            internal Unit Bot
            {
                get { return Utils.GetFrom(Storage.Units, _Bot, "Technology"); }
            }

            internal int Count
            {
                get { return Count_countable_helper__.Val; }
                private set { Count_countable_helper__.Val = value; }
            }

            bool IIsAllLinksValid.IsAllLinksValid()
            {
                if (!Utils.IsGetFromValid(Storage.Units, _Bot, "Technology")) return false;
                return true;
            }
        }

        /// <summary>
        /// The tag link is a BotTag looked up in Storage.BotTags, not a Tag from Storage.Tags.
        /// </summary>
        internal class ConditionKillTagBot : IIsAllLinksValid
        {
            internal readonly Storage Storage;
            private readonly int _Tag;
            internal readonly bool SnipeShot;
            private readonly IntEx Count_countable_helper__ = IntEx.Create();

            internal ConditionKillTagBot(Storage storage, Dictionary<string, object> data)
            {
                Storage = storage;
                _Tag = JsonUtils.JsonGetInt("tag", data, 0);
                // Same flag and count defaults as ConditionKillBot: false and 0.
                SnipeShot = JsonUtils.JsonGet("snipeShot", data, false);
                Count_countable_helper__.Val = JsonUtils.JsonGetInt("count", data, 0);
            }

            internal ConditionKillTagBot(Storage storage, BotTag tag, bool snipeShot, int count)
            {
                Storage = storage;
                _Tag = tag == null ? 0 : tag.Id;
                SnipeShot = snipeShot;
                Count_countable_helper__.Val = count;
            }

            internal BotTag Tag
            {
                get { return Utils.GetFrom(Storage.BotTags, _Tag, "Technology"); }
            }

            internal int Count
            {
                get { return Count_countable_helper__.Val; }
                private set { Count_countable_helper__.Val = value; }
            }

            bool IIsAllLinksValid.IsAllLinksValid()
            {
                if (!Utils.IsGetFromValid(Storage.BotTags, _Tag, "Technology")) return false;
                return true;
            }
        }

        /// <summary>
        /// Links a BotKind rather than a single unit, and has no snipeShot flag.
        /// </summary>
        internal class ConditionKillBotOfKind : IIsAllLinksValid
        {
            internal readonly Storage Storage;
            private readonly int _Bot;
            private readonly IntEx Count_countable_helper__ = IntEx.Create();

            internal ConditionKillBotOfKind(Storage storage, Dictionary<string, object> data)
            {
                Storage = storage;
                // The bot key here holds a BotKinds id.
                _Bot = JsonUtils.JsonGetInt("bot", data, 0);
                Count_countable_helper__.Val = JsonUtils.JsonGetInt("count", data, 0);
            }

            internal ConditionKillBotOfKind(Storage storage, BotKind bot, int count)
            {
                Storage = storage;
                _Bot = bot == null ? 0 : bot.Id;
                Count_countable_helper__.Val = count;
            }

            internal BotKind Bot
            {
                get { return Utils.GetFrom(Storage.BotKinds, _Bot, "Technology"); }
            }

            internal int Count
            {
                get { return Count_countable_helper__.Val; }
                private set { Count_countable_helper__.Val = value; }
            }

            bool IIsAllLinksValid.IsAllLinksValid()
            {
                if (!Utils.IsGetFromValid(Storage.BotKinds, _Bot, "Technology")) return false;
                return true;
            }
        }

        /// <summary>
        /// Count-only condition built for choice conditionKillSniperShot.
        /// </summary>
        internal class ConditionKillSniperShot
        {
            internal readonly Storage Storage;
            private readonly IntEx Count_countable_helper__ = IntEx.Create();

            internal ConditionKillSniperShot(Storage storage, Dictionary<string, object> data)
            {
                Storage = storage;
                Count_countable_helper__.Val = JsonUtils.JsonGetInt("count", data, 0);
            }

            internal ConditionKillSniperShot(Storage storage, int count)
            {
                Storage = storage;
                Count_countable_helper__.Val = count;
            }

            internal int Count
            {
                get { return Count_countable_helper__.Val; }
                private set { Count_countable_helper__.Val = value; }
            }
        }

        /// <summary>
        /// Count-only condition built for choice conditionKillPsyShot.
        /// </summary>
        internal class ConditionKillPsyShot
        {
            internal readonly Storage Storage;
            private readonly IntEx Count_countable_helper__ = IntEx.Create();

            internal ConditionKillPsyShot(Storage storage, Dictionary<string, object> data)
            {
                Storage = storage;
                Count_countable_helper__.Val = JsonUtils.JsonGetInt("count", data, 0);
            }

            internal ConditionKillPsyShot(Storage storage, int count)
            {
                Storage = storage;
                Count_countable_helper__.Val = count;
            }

            internal int Count
            {
                get { return Count_countable_helper__.Val; }
                private set { Count_countable_helper__.Val = value; }
            }
        }

        /// <summary>
        /// Count-only condition built for choice conditionTerraform.
        /// </summary>
        internal class ConditionTerraform
        {
            internal readonly Storage Storage;
            private readonly IntEx Count_countable_helper__ = IntEx.Create();

            internal ConditionTerraform(Storage storage, Dictionary<string, object> data)
            {
                Storage = storage;
                Count_countable_helper__.Val = JsonUtils.JsonGetInt("count", data, 0);
            }

            internal ConditionTerraform(Storage storage, int count)
            {
                Storage = storage;
                Count_countable_helper__.Val = count;
            }

            internal int Count
            {
                get { return Count_countable_helper__.Val; }
                private set { Count_countable_helper__.Val = value; }
            }
        }

        /// <summary>
        /// Count-only condition built for choice conditionBreakGame.
        /// </summary>
        internal class ConditionBreakGame
        {
            internal readonly Storage Storage;
            private readonly IntEx Count_countable_helper__ = IntEx.Create();

            internal ConditionBreakGame(Storage storage, Dictionary<string, object> data)
            {
                Storage = storage;
                Count_countable_helper__.Val = JsonUtils.JsonGetInt("count", data, 0);
            }

            internal ConditionBreakGame(Storage storage, int count)
            {
                Storage = storage;
                Count_countable_helper__.Val = count;
            }

            internal int Count
            {
                get { return Count_countable_helper__.Val; }
                private set { Count_countable_helper__.Val = value; }
            }
        }

        /// <summary>
        /// Condition that pairs an item link with a count; IsAllLinksValid checks only the item id.
        /// </summary>
        internal class ConditionUseAbility : IIsAllLinksValid
        {
            internal readonly Storage Storage;
            private readonly int _Item;
            private readonly IntEx Count_countable_helper__ = IntEx.Create();

            internal ConditionUseAbility(Storage storage, Dictionary<string, object> data)
            {
                Storage = storage;
                // Both keys default to 0 when absent.
                _Item = JsonUtils.JsonGetInt("item", data, 0);
                Count_countable_helper__.Val = JsonUtils.JsonGetInt("count", data, 0);
            }

            internal ConditionUseAbility(Storage storage, Item item, int count)
            {
                Storage = storage;
                _Item = item == null ? 0 : item.Id;
                Count_countable_helper__.Val = count;
            }

            internal Item Item
            {
                get { return Utils.GetFrom(Storage.Items, _Item, "Technology"); }
            }

            internal int Count
            {
                get { return Count_countable_helper__.Val; }
                private set { Count_countable_helper__.Val = value; }
            }

            bool IIsAllLinksValid.IsAllLinksValid()
            {
                if (!Utils.IsGetFromValid(Storage.Items, _Item, "Technology")) return false;
                return true;
            }
        }

        /// <summary>
        /// Discovery that links a building by id.
        /// </summary>
        internal class DiscoveryBuilding : IIsAllLinksValid
        {
            internal readonly Storage Storage;
            private readonly int _Building;

            internal DiscoveryBuilding(Storage storage, Dictionary<string, object> data)
            {
                Storage = storage;
                // A missing building key stores 0, the same value as a null building.
                _Building = JsonUtils.JsonGetInt("building", data, 0);
            }

            internal DiscoveryBuilding(Storage storage, Building building)
            {
                Storage = storage;
                _Building = building == null ? 0 : building.Id;
            }

            internal Building Building
            {
                // Looked up in Storage.Buildings on every read.
                get { return Utils.GetFrom(Storage.Buildings, _Building, "Technology"); }
            }

            bool IIsAllLinksValid.IsAllLinksValid()
            {
                if (!Utils.IsGetFromValid(Storage.Buildings, _Building, "Technology")) return false;
                return true;
            }
        }

        /// <summary>
        /// Discovery that links an item by id, read from the item key.
        /// </summary>
        internal class DiscoveryItem : IIsAllLinksValid
        {
            internal readonly Storage Storage;
            private readonly int _Item;

            internal DiscoveryItem(Storage storage, Dictionary<string, object> data)
            {
                Storage = storage;
                _Item = JsonUtils.JsonGetInt("item", data, 0);
            }

            internal DiscoveryItem(Storage storage, Item item)
            {
                Storage = storage;
                _Item = item == null ? 0 : item.Id;
            }

            internal Item Item
            {
                get { return Utils.GetFrom(Storage.Items, _Item, "Technology"); }
            }

            bool IIsAllLinksValid.IsAllLinksValid()
            {
                if (!Utils.IsGetFromValid(Storage.Items, _Item, "Technology")) return false;
                return true;
            }
        }

        /// <summary>
        /// Discovery whose drop key holds an id in Storage.Bonus.
        /// </summary>
        internal class DiscoveryAnomalyDrop : IIsAllLinksValid
        {
            internal readonly Storage Storage;
            private readonly int _Drop;

            internal DiscoveryAnomalyDrop(Storage storage, Dictionary<string, object> data)
            {
                Storage = storage;
                _Drop = JsonUtils.JsonGetInt("drop", data, 0);
            }

            internal DiscoveryAnomalyDrop(Storage storage, Bonus drop)
            {
                Storage = storage;
                _Drop = drop == null ? 0 : drop.Id;
            }

            internal Bonus Drop
            {
                // Resolved to a Bonus on every read.
                get { return Utils.GetFrom(Storage.Bonus, _Drop, "Technology"); }
            }

            bool IIsAllLinksValid.IsAllLinksValid()
            {
                if (!Utils.IsGetFromValid(Storage.Bonus, _Drop, "Technology")) return false;
                return true;
            }
        }

        /// <summary>
        /// Discovery that pairs an upgrade kind with an integer value; it links nothing, so it has
        /// no link check.
        /// </summary>
        internal class DiscoveryUpgrade
        {
            internal readonly Storage Storage;
            internal readonly UpgradeTypeE UpgradeType;
            private readonly IntEx Value_countable_helper__ = IntEx.Create();

            internal DiscoveryUpgrade(Storage storage, Dictionary<string, object> data)
            {
                Storage = storage;
                // An absent key gives the empty string. Each enum name is then compared in its own
                // if statement, and a name that matches none leaves UpgradeType at its default,
                // None. For example, SnipeShotColdown maps to UpgradeTypeE.SnipeShotColdown, while
                // snipeShotColdown maps to None.
                var upgradeTypeName = JsonUtils.JsonGet<string>("upgradeType", data, string.Empty);
                if (upgradeTypeName == "PsyShot") UpgradeType = UpgradeTypeE.PsyShot;
                if (upgradeTypeName == "RegenerationSpeedPercent") UpgradeType = UpgradeTypeE.RegenerationSpeedPercent;
                if (upgradeTypeName == "NewUsePriceCount") UpgradeType = UpgradeTypeE.NewUsePriceCount;
                if (upgradeTypeName == "GrenadeLauncherDamage") UpgradeType = UpgradeTypeE.GrenadeLauncherDamage;
                if (upgradeTypeName == "SnipeShotDamage") UpgradeType = UpgradeTypeE.SnipeShotDamage;
                if (upgradeTypeName == "SnipeShotColdown") UpgradeType = UpgradeTypeE.SnipeShotColdown;
                if (upgradeTypeName == "StasisShotDuration") UpgradeType = UpgradeTypeE.StasisShotDuration;
                if (upgradeTypeName == "StasisPreDeathDuration") UpgradeType = UpgradeTypeE.StasisPreDeathDuration;
                if (upgradeTypeName == "SecondAbilityGrenadeCooldown") UpgradeType = UpgradeTypeE.SecondAbilityGrenadeCooldown;
                if (upgradeTypeName == "SecondAbilityFreezeShotCooldown") UpgradeType = UpgradeTypeE.SecondAbilityFreezeShotCooldown;
                // value is read independently of the type and defaults to 0.
                Value_countable_helper__.Val = JsonUtils.JsonGetInt("value", data, 0);
            }

            /// <summary>
            /// Takes the enum directly, so any member, None included, can be stored without a name
            /// lookup.
            /// </summary>
            internal DiscoveryUpgrade(Storage storage, UpgradeTypeE upgradeType, int value)
            {
                Storage = storage;
                UpgradeType = upgradeType;
                Value_countable_helper__.Val = value;
            }

            internal int Value
            {
                get { return Value_countable_helper__.Val; }
                private set { Value_countable_helper__.Val = value; }
            }

            /// <summary>
            /// None is 0, which makes it the default for unmatched names. A new member needs its
            /// own comparison in the JSON constructor. Inserting a member before the end shifts the
            /// numeric values of the members after it.
            /// </summary>
            public enum UpgradeTypeE
            {
                None = 0,
                PsyShot,
                RegenerationSpeedPercent,
                NewUsePriceCount,
                GrenadeLauncherDamage,
                SnipeShotDamage,
                SnipeShotColdown,
                StasisShotDuration,
                StasisPreDeathDuration,
                SecondAbilityGrenadeCooldown,
                SecondAbilityFreezeShotCooldown
            }
        }

        /// <summary>
        /// Discovery carrying two percentages; it links nothing.
        /// </summary>
        internal class DiscoveryBattleStyleAttack
        {
            internal readonly Storage Storage;
            private readonly IntEx DamageAttackPercent_countable_helper__ = IntEx.Create();
            private readonly IntEx DamageReceivePercent_countable_helper__ = IntEx.Create();

            internal DiscoveryBattleStyleAttack(Storage storage, Dictionary<string, object> data)
            {
                Storage = storage;
                // Both percentages default to 0 when their keys are absent.
                DamageAttackPercent_countable_helper__.Val = JsonUtils.JsonGetInt("damageAttackPercent", data, 0);
                DamageReceivePercent_countable_helper__.Val = JsonUtils.JsonGetInt("damageReceivePercent", data, 0);
            }

            internal DiscoveryBattleStyleAttack(Storage storage, int damageAttackPercent, int damageReceivePercent)
            {
                Storage = storage;
                DamageAttackPercent_countable_helper__.Val = damageAttackPercent;
                DamageReceivePercent_countable_helper__.Val = damageReceivePercent;
            }

            internal int DamageAttackPercent
            {
                get { return DamageAttackPercent_countable_helper__.Val; }
                private set { DamageAttackPercent_countable_helper__.Val = value; }
            }

            internal int DamageReceivePercent
            {
                get { return DamageReceivePercent_countable_helper__.Val; }
                private set { DamageReceivePercent_countable_helper__.Val = value; }
            }
        }

        /// <summary>
        /// Discovery that selects one TechTypeE kind.
        /// </summary>
        internal class DiscoveryAnalyticalCenter
        {
            internal readonly Storage Storage;
            internal readonly TechTypeE Type;

            internal DiscoveryAnalyticalCenter(Storage storage, Dictionary<string, object> data)
            {
                Storage = storage;
                // Names are matched case-sensitively in lower camel case. For example,
                // botKindDamage sets botKindDamage, while a missing or unknown type leaves Type as
                // None.
                var typeName = JsonUtils.JsonGet<string>("type", data, string.Empty);
                if (typeName == "critUpgrade") Type = TechTypeE.critUpgrade;
                if (typeName == "sniperShotDamage") Type = TechTypeE.sniperShotDamage;
                if (typeName == "botKindDamage") Type = TechTypeE.botKindDamage;
            }

            /// <summary>
            /// Takes the enum directly, so no name matching happens here.
            /// </summary>
            internal DiscoveryAnalyticalCenter(Storage storage, TechTypeE type)
            {
                Storage = storage;
                Type = type;
            }

            /// <summary>
            /// None = 0 is the fallback value. Each other member must be matched by a comparison in
            /// the JSON constructor to be reachable from data.
            /// </summary>
            public enum TechTypeE
            {
                None = 0,
                critUpgrade,
                sniperShotDamage,
                botKindDamage
            }
        }
    }
}
