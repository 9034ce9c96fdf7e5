/*
 * Builds one quest entry from a hash: text fields, order and level bounds, ids into several
 * Storage tables, and two choice-driven parts. The "conditions" object becomes a list with one
 * condition object per value of its "list" map, and each value's "choice" string picks the class.
 * The "meta" object becomes at most one task object (a kill variant, a runner game or a video ad),
 * picked the same way. Linked entries stay ids that getters resolve through Utils.GetFrom on each
 * call. IsAllLinksValid checks those ids together with the condition and meta objects.
 */
using System;
using System.Collections.Generic;
using Assets.Plugins.Common;

namespace ServerData
{
    /// <summary>
    /// Quest of the quest list: a fight (kill a group, bots of tags for levels, concrete groups,
    /// groups of a category), a runner, a minigame, trash points or a video; its drop and open conditions.
    /// </summary>
    public class Quest : ServerDataEntry
    {
        internal readonly Storage Storage;
        internal readonly string Title;
        internal readonly string Info;
        internal readonly string Image;
        /// <summary>
        /// Each integer setting lives in its own IntEx and is reached only through Val or the
        /// matching private-set property.
        /// </summary>
        private readonly IntEx Order_countable_helper__ = IntEx.Create();
        private readonly IntEx MinLevel_countable_helper__ = IntEx.Create();
        private readonly IntEx MaxLevel_countable_helper__ = IntEx.Create();
        private readonly IntEx Count_countable_helper__ = IntEx.Create();
        /// <summary>
        /// These ids are resolved lazily by the Npc, Drop, TrashPoint and MiniGamePoint getters.
        /// The hash constructor stores 0 when a key is absent.
        /// </summary>
        private readonly int _Npc;
        private readonly int _Drop;
        private readonly int _TrashPoint;
        private readonly int _MiniGamePoint;
        /// <summary>
        /// Read from "assaultQuest" with false as the fallback. AssaultChance and AssaultUnitCount
        /// are kept next to this flag but are not tied to it anywhere in this class.
        /// </summary>
        internal readonly bool AssaultQuest;
        private readonly IntEx AssaultChance_countable_helper__ = IntEx.Create();
        private readonly IntEx AssaultUnitCount_countable_helper__ = IntEx.Create();
        /// <summary>
        /// The id behind the UnitsGroup getter. Unlike Group below, it is resolved against
        /// Storage.UnitsGroups and checked by IsAllLinksValid.
        /// </summary>
        private readonly int _UnitsGroup;
        /// <summary>
        /// Group is a plain integer. No getter resolves it, and IsAllLinksValid does not check it.
        /// </summary>
        private readonly IntEx Group_countable_helper__ = IntEx.Create();
        internal readonly string ArenaName;
        /// <summary>
        /// Holds PlayerLevelCondition, QuestDoneCondition, LocationTerramorfedCondition and
        /// LocationKilledAllCondition objects, typed as object. Callers must test the type of each
        /// element.
        /// </summary>
        internal readonly List<object> Conditions = new List<object>();
        /// <summary>
        /// Holds one of KillUnitsGroup, KillUnitsGroupForLevels, KillConcreteUnitsGroups,
        /// KillUnitsGroupsFromCategory, RunnerGame or VideoAd. It is null when "meta" is missing,
        /// has no "choice", or names an unknown choice.
        /// </summary>
        internal readonly object Meta;

        /// <summary>
        /// The scalar values are copied into fresh IntEx holders. Conditions and Meta are assigned
        /// by reference, so the copy and other share the same list and meta object, and a change to
        /// one is seen through both.
        /// </summary>
        internal Quest(Quest other)
            : base(other.Id)
        {
            Storage = other.Storage;
            Title = other.Title;
            Info = other.Info;
            Image = other.Image;
            Order_countable_helper__.Val = other.Order_countable_helper__.Val;
            MinLevel_countable_helper__.Val = other.MinLevel_countable_helper__.Val;
            MaxLevel_countable_helper__.Val = other.MaxLevel_countable_helper__.Val;
            Count_countable_helper__.Val = other.Count_countable_helper__.Val;
            _Npc = other._Npc;
            _Drop = other._Drop;
            _TrashPoint = other._TrashPoint;
            _MiniGamePoint = other._MiniGamePoint;
            AssaultQuest = other.AssaultQuest;
            AssaultChance_countable_helper__.Val = other.AssaultChance_countable_helper__.Val;
            AssaultUnitCount_countable_helper__.Val = other.AssaultUnitCount_countable_helper__.Val;
            _UnitsGroup = other._UnitsGroup;
            Group_countable_helper__.Val = other.Group_countable_helper__.Val;
            ArenaName = other.ArenaName;
            Conditions = other.Conditions;
            Meta = other.Meta;
        }

        /// <summary>
        /// Reads every key from the hash, passing a fallback of empty string, 0 or false. The two
        /// blocks at the end turn the nested "conditions" and "meta" objects into typed objects.
        /// Both blocks run after Storage is set, because CreateConditions and CreateMeta hand
        /// Storage to every object they build.
        /// </summary>
        internal Quest(int id, Storage storage, Dictionary<string, object> hash)
            : base(id)
        {
            Storage = storage;
            var getValues = new JsonUtils.GetValues(null, hash);
            getValues.Get(out Title, "title", string.Empty);
            getValues.Get(out Info, "info", string.Empty);
            getValues.Get(out Image, "image", string.Empty);
            Order_countable_helper__.Val = JsonUtils.JsonGetInt("order", hash, 0);
            MinLevel_countable_helper__.Val = JsonUtils.JsonGetInt("minLevel", hash, 0);
            MaxLevel_countable_helper__.Val = JsonUtils.JsonGetInt("maxLevel", hash, 0);
            Count_countable_helper__.Val = JsonUtils.JsonGetInt("count", hash, 0);
            getValues.Get(out _Npc, "npc", 0);
            getValues.Get(out _Drop, "drop", 0);
            getValues.Get(out _TrashPoint, "trashPoint", 0);
            getValues.Get(out _MiniGamePoint, "miniGamePoint", 0);
            getValues.Get(out AssaultQuest, "assaultQuest", false);
            AssaultChance_countable_helper__.Val = JsonUtils.JsonGetInt("assaultChance", hash, 0);
            AssaultUnitCount_countable_helper__.Val = JsonUtils.JsonGetInt("assaultUnitCount", hash, 0);
            getValues.Get(out _UnitsGroup, "unitsGroup", 0);
            Group_countable_helper__.Val = JsonUtils.JsonGetInt("group", hash, 0);
            getValues.Get(out ArenaName, "arenaName", string.Empty);
            {
                // If this comes back null or lacks "list", CreateConditions returns an empty list
                // rather than null. Conditions is therefore non-null after this constructor.
                Dictionary<string, object> conditionsHash;
                getValues.Get(out conditionsHash, "conditions");
                Conditions = CreateConditions(conditionsHash);
            }
            {
                // A null hash or one without "choice" makes CreateMeta return null, so Meta may be
                // null after this constructor.
                Dictionary<string, object> metaHash;
                getValues.Get(out metaHash, "meta");
                Meta = CreateMeta(metaHash);
            }
        }

        /// <summary>
        /// Takes already-resolved plain values. Links are given as ids, and Conditions and Meta are
        /// stored as passed, with no parsing or copying. The int settings go through the private
        /// setters into their IntEx holders.
        /// </summary>
        internal Quest(
            Storage storage,
            int id,
            string Title_,
            string Info_,
            string Image_,
            int Order_,
            int MinLevel_,
            int MaxLevel_,
            int Count_,
            int Npc_,
            int Drop_,
            int TrashPoint_,
            int MiniGamePoint_,
            bool AssaultQuest_,
            int AssaultChance_,
            int AssaultUnitCount_,
            int UnitsGroup_,
            int Group_,
            string ArenaName_,
            List<object> Conditions_,
            object Meta_)
            : base(id)
        {
            Storage = storage;
            Title = Title_;
            Info = Info_;
            Image = Image_;
            Order = Order_;
            MinLevel = MinLevel_;
            MaxLevel = MaxLevel_;
            Count = Count_;
            _Npc = Npc_;
            _Drop = Drop_;
            _TrashPoint = TrashPoint_;
            _MiniGamePoint = MiniGamePoint_;
            AssaultQuest = AssaultQuest_;
            AssaultChance = AssaultChance_;
            AssaultUnitCount = AssaultUnitCount_;
            _UnitsGroup = UnitsGroup_;
            Group = Group_;
            ArenaName = ArenaName_;
            Conditions = Conditions_;
            Meta = Meta_;
        }

        /// <summary>
        /// Quest overrides this base flag to return true. PuzzleGame does not override it.
        /// </summary>
        public override bool IsHasMinMaxVersions
        {
            get { return true; }
        }

        /// <summary>
        /// Order, MinLevel, MaxLevel and Count only forward to Val of their IntEx. The setters are
        /// private, so only the constructors here change them.
        /// </summary>
        internal int Order
        {
            get { return Order_countable_helper__.Val; }
            private set { Order_countable_helper__.Val = value; }
        }

        internal int MinLevel
        {
            get { return MinLevel_countable_helper__.Val; }
            private set { MinLevel_countable_helper__.Val = value; }
        }

        internal int MaxLevel
        {
            get { return MaxLevel_countable_helper__.Val; }
            private set { MaxLevel_countable_helper__.Val = value; }
        }

        internal int Count
        {
            get { return Count_countable_helper__.Val; }
            private set { Count_countable_helper__.Val = value; }
        }

        /// <summary>
        /// Each read calls Utils.GetFrom with this quest as the owner and "Npc" as the label, so
        /// the result follows the current contents of Storage.Npcs. The other link getters work the
        /// same way with their own table and label.
        /// </summary>
        internal Npc Npc
        {
            get { return Utils.GetFrom(this, Storage.Npcs, _Npc, "Npc"); }
        }

        internal Bonus Drop
        {
            get { return Utils.GetFrom(this, Storage.Bonus, _Drop, "Drop"); }
        }

        internal TrashPoint TrashPoint
        {
            get { return Utils.GetFrom(this, Storage.TrashPoints, _TrashPoint, "TrashPoint"); }
        }

        internal MiniGame MiniGamePoint
        {
            get { return Utils.GetFrom(this, Storage.MiniGames, _MiniGamePoint, "MiniGamePoint"); }
        }

        /// <summary>
        /// Like the properties above, AssaultChance and AssaultUnitCount forward to their IntEx and
        /// can be set only here.
        /// </summary>
        internal int AssaultChance
        {
            get { return AssaultChance_countable_helper__.Val; }
            private set { AssaultChance_countable_helper__.Val = value; }
        }

        internal int AssaultUnitCount
        {
            get { return AssaultUnitCount_countable_helper__.Val; }
            private set { AssaultUnitCount_countable_helper__.Val = value; }
        }

        internal UnitsGroup UnitsGroup
        {
            get { return Utils.GetFrom(this, Storage.UnitsGroups, _UnitsGroup, "UnitsGroup"); }
        }

        internal int Group
        {
            get { return Group_countable_helper__.Val; }
            private set { Group_countable_helper__.Val = value; }
        }

        /// <summary>
        /// Formats all 19 fields in declaration order. Links are printed as raw ids, so formatting
        /// does no Storage lookups.
        /// </summary>
        public override string ToString()
        {
            return string.Format("Title={0}, Info={1}, Image={2}, Order={3}, MinLevel={4}, MaxLevel={5}, Count={6}, Npc={7}, Drop={8}, TrashPoint={9}, MiniGamePoint={10}, AssaultQuest={11}, AssaultChance={12}, AssaultUnitCount={13}, UnitsGroup={14}, Group={15}, ArenaName={16}, Conditions={17}, Meta={18}"
                , Utils.ToString(Title)
                , Utils.ToString(Info)
                , Utils.ToString(Image)
                , Utils.ToString(Order)
                , Utils.ToString(MinLevel)
                , Utils.ToString(MaxLevel)
                , Utils.ToString(Count)
                , Utils.ToString(_Npc)
                , Utils.ToString(_Drop)
                , Utils.ToString(_TrashPoint)
                , Utils.ToString(_MiniGamePoint)
                , Utils.ToString(AssaultQuest)
                , Utils.ToString(AssaultChance)
                , Utils.ToString(AssaultUnitCount)
                , Utils.ToString(_UnitsGroup)
                , Utils.ToString(Group)
                , Utils.ToString(ArenaName)
                , Utils.ToString(Conditions)
                , Utils.ToString(Meta)
                );
        }

        /// <summary>
        /// Checks the five id links first (Npc, Drop, TrashPoint, MiniGamePoint, UnitsGroup), then
        /// Conditions, then Meta. It returns false at the first failure, so later checks are
        /// skipped. Group is not part of the check.
        /// </summary>
        internal bool IsAllLinksValid()
        {
            if (!Utils.IsGetFromValid(Storage.Npcs, _Npc, "Npc")) return false;
            if (!Utils.IsGetFromValid(Storage.Bonus, _Drop, "Drop")) return false;
            if (!Utils.IsGetFromValid(Storage.TrashPoints, _TrashPoint, "TrashPoint")) return false;
            if (!Utils.IsGetFromValid(Storage.MiniGames, _MiniGamePoint, "MiniGamePoint")) return false;
            if (!Utils.IsGetFromValid(Storage.UnitsGroups, _UnitsGroup, "UnitsGroup")) return false;
            if (!GeneratorUtils.IsAllLinksValid(Conditions)) return false;
            if (!GeneratorUtils.IsAllLinksValid(Meta)) return false;
            return true;
        }

        /// <summary>
        /// Builds one object per value of the "list" map and ignores the keys. For example,
        /// {"list": {"a": {"choice": "questDoneCondition", "quest": 7}}} yields a one-element list
        /// holding a QuestDoneCondition whose quest id is 7. The order of the result follows
        /// enumeration of the map's values.
        /// </summary>
        private List<object> CreateConditions(Dictionary<string, object> data)
        {
            var list = new List<object>();
            // A missing or empty "conditions" object gives an empty list, never null.
            if (data == null || !data.ContainsKey("list")) return list;
            var elements = JsonUtils.JsonGet<Dictionary<string, object>>("list", data);
            // Every value of "list" must be a dictionary, because the foreach cast throws
            // InvalidCastException on any other element type.
            foreach (Dictionary<string, object> element in elements.Values)
            {
                var choice = JsonUtils.JsonGet<string>("choice", element);
                // Choices are compared with exact, case-sensitive string equality. A match adds
                // one object, and continue skips the remaining tests and the fallback below.
                if (choice == "playerLevelCondition") { list.Add(new PlayerLevelCondition(Storage, element)); continue; }
                if (choice == "questDoneCondition") { list.Add(new QuestDoneCondition(Storage, element)); continue; }
                if (choice == "locationTerramorfedCondition") { list.Add(new LocationTerramorfedCondition(Storage, element)); continue; }
                if (choice == "locationKilledAllCondition") { list.Add(new LocationKilledAllCondition(Storage, element)); continue; }
                // An unmatched choice, including a missing "choice" key, is passed to
                // GeneratorUtils.CantCreateJBuilderElement. Nothing is added to the list, and the
                // loop moves on to the next element.
                GeneratorUtils.CantCreateJBuilderElement(this, "Conditions", choice, element);
            }
            return list;
        }

        /// <summary>
        /// Unlike CreateConditions, this reads "choice" directly from the "meta" object and returns
        /// a single object. For example, {"choice": "runnerGame", "maxTime": 60} yields a
        /// RunnerGame with MaxTime 60 and every other runner value at its fallback of 0.
        /// </summary>
        private object CreateMeta(Dictionary<string, object> data)
        {
            if (data == null || !data.ContainsKey("choice")) return null;
            var choice = JsonUtils.JsonGet<string>("choice", data);
            if (choice == "killUnitsGroup") return new KillUnitsGroup(Storage, data);
            if (choice == "killUnitsGroupForLevels") return new KillUnitsGroupForLevels(Storage, data);
            if (choice == "killConcreteUnitsGroups") return new KillConcreteUnitsGroups(Storage, data);
            if (choice == "killUnitsGroupsFromCategory") return new KillUnitsGroupsFromCategory(Storage, data);
            if (choice == "runnerGame") return new RunnerGame(Storage, data);
            if (choice == "videoAd") return new VideoAd(Storage, data);
            // An unknown choice is logged with its name, and null is returned, so Meta ends up
            // null.
            Utils.Log("CreateMeta failed " + choice);
            return null;
        }

        /// <summary>
        /// Holds only a required level. It has no Storage links and does not implement
        /// IIsAllLinksValid.
        /// </summary>
        internal class PlayerLevelCondition
        {
            internal readonly Storage Storage;
            private readonly IntEx Level_countable_helper__ = IntEx.Create();

            /// <summary>
            /// Missing "level" leaves Level at the fallback 0.
            /// </summary>
            internal PlayerLevelCondition(Storage storage, Dictionary<string, object> data)
            {
                Storage = storage;
                Level_countable_helper__.Val = JsonUtils.JsonGetInt("level", data, 0);
            }

            internal PlayerLevelCondition(Storage storage, int level)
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
        /// Points at another quest by id, resolved through Storage.Quests.
        /// </summary>
        internal class QuestDoneCondition : IIsAllLinksValid
        {
            internal readonly Storage Storage;
            private readonly int _Quest;

            internal QuestDoneCondition(Storage storage, Dictionary<string, object> data)
            {
                Storage = storage;
                _Quest = JsonUtils.JsonGetInt("quest", data, 0);
            }

            /// <summary>
            /// A null quest is stored as id 0. Otherwise the quest's Id is kept, not the object.
            /// </summary>
            internal QuestDoneCondition(Storage storage, Quest quest)
            {
                Storage = storage;
                _Quest = quest == null ? 0 : quest.Id;
            }

            internal Quest Quest
            {
                // Uses the GetFrom overload without an owner argument, unlike the Quest-level
                // getters that pass this.
                get { return Utils.GetFrom(Storage.Quests, _Quest, "Quest"); }
            }

            /// <summary>
            /// This is an explicit interface implementation, so it can be called only through an
            /// IIsAllLinksValid reference.
            /// </summary>
            bool IIsAllLinksValid.IsAllLinksValid()
            {
                if (!Utils.IsGetFromValid(Storage.Quests, _Quest, "Quest")) return false;
                return true;
            }
        }

        /// <summary>
        /// Holds one location id read from "location", resolved against Storage.Locations.
        /// </summary>
        internal class LocationTerramorfedCondition : IIsAllLinksValid
        {
            internal readonly Storage Storage;
            private readonly int _Location;

            internal LocationTerramorfedCondition(Storage storage, Dictionary<string, object> data)
            {
                Storage = storage;
                _Location = JsonUtils.JsonGetInt("location", data, 0);
            }

            /// <summary>
            /// A null location becomes id 0. Otherwise only its Id is kept.
            /// </summary>
            internal LocationTerramorfedCondition(Storage storage, Location location)
            {
                Storage = storage;
                _Location = location == null ? 0 : location.Id;
            }

            internal Location Location
            {
                get { return Utils.GetFrom(Storage.Locations, _Location, "Quest"); }
            }

            bool IIsAllLinksValid.IsAllLinksValid()
            {
                if (!Utils.IsGetFromValid(Storage.Locations, _Location, "Quest")) return false;
                return true;
            }
        }

        /// <summary>
        /// Has the same shape and lookups as LocationTerramorfedCondition. Only the "choice" string
        /// that CreateConditions matches to build it differs.
        /// </summary>
        internal class LocationKilledAllCondition : IIsAllLinksValid
        {
            internal readonly Storage Storage;
            private readonly int _Location;

            internal LocationKilledAllCondition(Storage storage, Dictionary<string, object> data)
            {
                Storage = storage;
                _Location = JsonUtils.JsonGetInt("location", data, 0);
            }

            internal LocationKilledAllCondition(Storage storage, Location location)
            {
                Storage = storage;
                _Location = location == null ? 0 : location.Id;
            }

            internal Location Location
            {
                get { return Utils.GetFrom(Storage.Locations, _Location, "Quest"); }
            }

            bool IIsAllLinksValid.IsAllLinksValid()
            {
                if (!Utils.IsGetFromValid(Storage.Locations, _Location, "Quest")) return false;
                return true;
            }
        }

        /// <summary>
        /// Holds three ranges: player level, enemy level and enemy count. It contains no ids and
        /// does not implement IIsAllLinksValid.
        /// </summary>
        internal class KillUnitsGroup
        {
            internal readonly Storage Storage;
            internal readonly MinMax PlayerLevel;
            internal readonly MinMax EnemiesLevel;
            internal readonly MinMax EnemiesCount;

            internal KillUnitsGroup(Storage storage, Dictionary<string, object> data)
            {
                Storage = storage;
                // An absent key yields a fresh empty dictionary, which MinMax then reads with its
                // own fallback of 0 for both "min" and "max".
                PlayerLevel = new MinMax(storage, JsonUtils.JsonGet("playerLevel", data, new Dictionary<string, object>()));
                EnemiesLevel = new MinMax(storage, JsonUtils.JsonGet("enemiesLevel", data, new Dictionary<string, object>()));
                EnemiesCount = new MinMax(storage, JsonUtils.JsonGet("enemiesCount", data, new Dictionary<string, object>()));
            }

            internal KillUnitsGroup(Storage storage, MinMax playerLevel, MinMax enemiesLevel, MinMax enemiesCount)
            {
                Storage = storage;
                PlayerLevel = playerLevel;
                EnemiesLevel = enemiesLevel;
                EnemiesCount = enemiesCount;
            }
        }

        /// <summary>
        /// Holds one entry per value of the "data" map, each entry with the same three ranges as
        /// KillUnitsGroup. The map keys are ignored.
        /// </summary>
        internal class KillUnitsGroupForLevels
        {
            internal readonly Storage Storage;
            internal readonly List<KillUnitsGroupForLevelsEntry> Data = new List<KillUnitsGroupForLevelsEntry>();

            internal KillUnitsGroupForLevels(Storage storage, Dictionary<string, object> data)
            {
                Storage = storage;
                // Without a "data" key the list stays empty.
                if (data.ContainsKey("data"))
                {
                    // The "as" casts yield null for values that are not dictionaries. Such nulls
                    // are passed on to the entry constructor unchanged.
                    foreach (var kvp in data["data"] as Dictionary<string, object>)
                        Data.Add(new KillUnitsGroupForLevelsEntry(storage, kvp.Value as Dictionary<string, object>));
                }
            }

            /// <summary>
            /// Replaces the initialized list with the given list reference, so later changes by the
            /// caller show through Data.
            /// </summary>
            internal KillUnitsGroupForLevels(Storage storage, List<KillUnitsGroupForLevelsEntry> data)
            {
                Storage = storage;
                Data = data;
            }

            /// <summary>
            /// Has the same three ranges and the same empty-dictionary fallback as KillUnitsGroup.
            /// An entry is one level band of the enclosing list.
            /// </summary>
            internal class KillUnitsGroupForLevelsEntry
            {
                internal readonly Storage Storage;
                internal readonly MinMax PlayerLevel;
                internal readonly MinMax EnemiesLevel;
                internal readonly MinMax EnemiesCount;

                internal KillUnitsGroupForLevelsEntry(Storage storage, Dictionary<string, object> data)
                {
                    Storage = storage;
                    PlayerLevel = new MinMax(storage, JsonUtils.JsonGet("playerLevel", data, new Dictionary<string, object>()));
                    EnemiesLevel = new MinMax(storage, JsonUtils.JsonGet("enemiesLevel", data, new Dictionary<string, object>()));
                    EnemiesCount = new MinMax(storage, JsonUtils.JsonGet("enemiesCount", data, new Dictionary<string, object>()));
                }

                internal KillUnitsGroupForLevelsEntry(Storage storage, MinMax playerLevel, MinMax enemiesLevel, MinMax enemiesCount)
                {
                    Storage = storage;
                    PlayerLevel = playerLevel;
                    EnemiesLevel = enemiesLevel;
                    EnemiesCount = enemiesCount;
                }
            }
        }

        /// <summary>
        /// Lists the units groups to kill, one entry per value of the "groups" map, each holding a
        /// single UnitsGroup id.
        /// </summary>
        internal class KillConcreteUnitsGroups
        {
            internal readonly Storage Storage;
            internal readonly List<KillConcreteUnitsGroupsEntry> Groups = new List<KillConcreteUnitsGroupsEntry>();

            internal KillConcreteUnitsGroups(Storage storage, Dictionary<string, object> data)
            {
                Storage = storage;
                // Without a "groups" key the list stays empty.
                if (data.ContainsKey("groups"))
                {
                    foreach (var kvp in data["groups"] as Dictionary<string, object>)
                        Groups.Add(new KillConcreteUnitsGroupsEntry(storage, kvp.Value as Dictionary<string, object>));
                }
            }

            /// <summary>
            /// Keeps the caller's list reference as is.
            /// </summary>
            internal KillConcreteUnitsGroups(Storage storage, List<KillConcreteUnitsGroupsEntry> groups)
            {
                Storage = storage;
                Groups = groups;
            }

            /// <summary>
            /// The only Storage link in this task type. It is checked through the explicit
            /// IIsAllLinksValid implementation below.
            /// </summary>
            internal class KillConcreteUnitsGroupsEntry : IIsAllLinksValid
            {
                internal readonly Storage Storage;
                private readonly int _Group;

                internal KillConcreteUnitsGroupsEntry(Storage storage, Dictionary<string, object> data)
                {
                    Storage = storage;
                    _Group = JsonUtils.JsonGetInt("group", data, 0);
                }

                /// <summary>
                /// A null group becomes id 0. Otherwise the group's Id is stored.
                /// </summary>
                internal KillConcreteUnitsGroupsEntry(Storage storage, UnitsGroup group)
                {
                    Storage = storage;
                    _Group = group == null ? 0 : group.Id;
                }

                internal UnitsGroup Group
                {
                    get { return Utils.GetFrom(Storage.UnitsGroups, _Group, "Quest"); }
                }

                bool IIsAllLinksValid.IsAllLinksValid()
                {
                    if (!Utils.IsGetFromValid(Storage.UnitsGroups, _Group, "Quest")) return false;
                    return true;
                }
            }
        }

        /// <summary>
        /// Each entry pairs a player-level range with a Tag id from "category", one entry per value
        /// of the "data" map.
        /// </summary>
        internal class KillUnitsGroupsFromCategory
        {
            internal readonly Storage Storage;
            internal readonly List<KillUnitsGroupFromCategoryEntry> Data = new List<KillUnitsGroupFromCategoryEntry>();

            internal KillUnitsGroupsFromCategory(Storage storage, Dictionary<string, object> data)
            {
                Storage = storage;
                // Without a "data" key the list stays empty.
                if (data.ContainsKey("data"))
                {
                    foreach (var kvp in data["data"] as Dictionary<string, object>)
                        Data.Add(new KillUnitsGroupFromCategoryEntry(storage, kvp.Value as Dictionary<string, object>));
                }
            }

            /// <summary>
            /// Keeps the caller's list reference as is.
            /// </summary>
            internal KillUnitsGroupsFromCategory(Storage storage, List<KillUnitsGroupFromCategoryEntry> data)
            {
                Storage = storage;
                Data = data;
            }

            /// <summary>
            /// Only the Tag id is a link. PlayerLevel holds plain numbers and plays no part in link
            /// validation.
            /// </summary>
            internal class KillUnitsGroupFromCategoryEntry : IIsAllLinksValid
            {
                internal readonly Storage Storage;
                internal readonly MinMax PlayerLevel;
                private readonly int _Category;

                internal KillUnitsGroupFromCategoryEntry(Storage storage, Dictionary<string, object> data)
                {
                    Storage = storage;
                    PlayerLevel = new MinMax(storage, JsonUtils.JsonGet("playerLevel", data, new Dictionary<string, object>()));
                    _Category = JsonUtils.JsonGetInt("category", data, 0);
                }

                /// <summary>
                /// A null category becomes id 0. Otherwise only its Id is kept.
                /// </summary>
                internal KillUnitsGroupFromCategoryEntry(Storage storage, MinMax playerLevel, Tag category)
                {
                    Storage = storage;
                    PlayerLevel = playerLevel;
                    _Category = category == null ? 0 : category.Id;
                }

                internal Tag Category
                {
                    get { return Utils.GetFrom(Storage.Tags, _Category, "Quest"); }
                }

                bool IIsAllLinksValid.IsAllLinksValid()
                {
                    if (!Utils.IsGetFromValid(Storage.Tags, _Category, "Quest")) return false;
                    return true;
                }
            }
        }

        /// <summary>
        /// Holds tuning numbers for the runner minigame. Float values are plain readonly fields,
        /// while the integer ones (missile bonus percent, both damage values, enemy health) live in
        /// IntEx holders behind private-set properties.
        /// </summary>
        internal class RunnerGame
        {
            internal readonly Storage Storage;
            internal readonly float MaxTime;
            internal readonly float DoubleObstacleProb;
            private readonly IntEx MissileBonusPercent_countable_helper__ = IntEx.Create();
            internal readonly float MissileBonusProb;
            internal readonly float FidoStartSpeed;
            internal readonly float FidoAccel;
            internal readonly float FidoMaxSpeed;
            private readonly IntEx FidoBulletDamage_countable_helper__ = IntEx.Create();
            private readonly IntEx FidoMissileDamage_countable_helper__ = IntEx.Create();
            internal readonly float FidoObstacleHitMultiplier;
            internal readonly float EnemyStartSpeed;
            internal readonly float EnemyAccel;
            internal readonly float EnemyMaxSpeed;
            internal readonly float EnemyFloorDurationMin;
            internal readonly float EnemyFloorDuration;
            internal readonly float EnemyTopDurationMin;
            internal readonly float EnemyTopDuration;
            internal readonly float EnemyStartDistance;
            private readonly IntEx EnemyHealth_countable_helper__ = IntEx.Create();
            internal readonly float EnemyObstacleHitMultiplier;
            internal readonly float RangeMin;
            internal readonly float RangeFiring;

            /// <summary>
            /// Each key is read on its own, with a fallback of 0, as a float through JsonGetFloat
            /// or as an int through JsonGetInt. There is no cross-field checking, so for example
            /// EnemyFloorDurationMin can exceed EnemyFloorDuration.
            /// </summary>
            internal RunnerGame(Storage storage, Dictionary<string, object> data)
            {
                Storage = storage;
                MaxTime = JsonUtils.JsonGetFloat("maxTime", data, 0);
                DoubleObstacleProb = JsonUtils.JsonGetFloat("doubleObstacleProb", data, 0);
                MissileBonusPercent_countable_helper__.Val = JsonUtils.JsonGetInt("missileBonusPercent", data, 0);
                MissileBonusProb = JsonUtils.JsonGetFloat("missileBonusProb", data, 0);
                FidoStartSpeed = JsonUtils.JsonGetFloat("fidoStartSpeed", data, 0);
                FidoAccel = JsonUtils.JsonGetFloat("fidoAccel", data, 0);
                FidoMaxSpeed = JsonUtils.JsonGetFloat("fidoMaxSpeed", data, 0);
                FidoBulletDamage_countable_helper__.Val = JsonUtils.JsonGetInt("fidoBulletDamage", data, 0);
                FidoMissileDamage_countable_helper__.Val = JsonUtils.JsonGetInt("fidoMissileDamage", data, 0);
                FidoObstacleHitMultiplier = JsonUtils.JsonGetFloat("fidoObstacleHitMultiplier", data, 0);
                EnemyStartSpeed = JsonUtils.JsonGetFloat("enemyStartSpeed", data, 0);
                EnemyAccel = JsonUtils.JsonGetFloat("enemyAccel", data, 0);
                EnemyMaxSpeed = JsonUtils.JsonGetFloat("enemyMaxSpeed", data, 0);
                EnemyFloorDurationMin = JsonUtils.JsonGetFloat("enemyFloorDurationMin", data, 0);
                EnemyFloorDuration = JsonUtils.JsonGetFloat("enemyFloorDuration", data, 0);
                EnemyTopDurationMin = JsonUtils.JsonGetFloat("enemyTopDurationMin", data, 0);
                EnemyTopDuration = JsonUtils.JsonGetFloat("enemyTopDuration", data, 0);
                EnemyStartDistance = JsonUtils.JsonGetFloat("enemyStartDistance", data, 0);
                EnemyHealth_countable_helper__.Val = JsonUtils.JsonGetInt("enemyHealth", data, 0);
                EnemyObstacleHitMultiplier = JsonUtils.JsonGetFloat("enemyObstacleHitMultiplier", data, 0);
                RangeMin = JsonUtils.JsonGetFloat("rangeMin", data, 0);
                RangeFiring = JsonUtils.JsonGetFloat("rangeFiring", data, 0);
            }

            /// <summary>
            /// The parameters follow the field declaration order. The four int values go straight
            /// into their IntEx holders.
            /// </summary>
            internal RunnerGame(Storage storage, float maxTime, float doubleObstacleProb, int missileBonusPercent, float missileBonusProb, float fidoStartSpeed, float fidoAccel, float fidoMaxSpeed, int fidoBulletDamage, int fidoMissileDamage, float fidoObstacleHitMultiplier, float enemyStartSpeed, float enemyAccel, float enemyMaxSpeed, float enemyFloorDurationMin, float enemyFloorDuration, float enemyTopDurationMin, float enemyTopDuration, float enemyStartDistance, int enemyHealth, float enemyObstacleHitMultiplier, float rangeMin, float rangeFiring)
            {
                Storage = storage;
                MaxTime = maxTime;
                DoubleObstacleProb = doubleObstacleProb;
                MissileBonusPercent_countable_helper__.Val = missileBonusPercent;
                MissileBonusProb = missileBonusProb;
                FidoStartSpeed = fidoStartSpeed;
                FidoAccel = fidoAccel;
                FidoMaxSpeed = fidoMaxSpeed;
                FidoBulletDamage_countable_helper__.Val = fidoBulletDamage;
                FidoMissileDamage_countable_helper__.Val = fidoMissileDamage;
                FidoObstacleHitMultiplier = fidoObstacleHitMultiplier;
                EnemyStartSpeed = enemyStartSpeed;
                EnemyAccel = enemyAccel;
                EnemyMaxSpeed = enemyMaxSpeed;
                EnemyFloorDurationMin = enemyFloorDurationMin;
                EnemyFloorDuration = enemyFloorDuration;
                EnemyTopDurationMin = enemyTopDurationMin;
                EnemyTopDuration = enemyTopDuration;
                EnemyStartDistance = enemyStartDistance;
                EnemyHealth_countable_helper__.Val = enemyHealth;
                EnemyObstacleHitMultiplier = enemyObstacleHitMultiplier;
                RangeMin = rangeMin;
                RangeFiring = rangeFiring;
            }

            /// <summary>
            /// MissileBonusPercent, FidoBulletDamage, FidoMissileDamage and EnemyHealth only
            /// forward to Val of their IntEx.
            /// </summary>
            internal int MissileBonusPercent
            {
                get { return MissileBonusPercent_countable_helper__.Val; }
                private set { MissileBonusPercent_countable_helper__.Val = value; }
            }

            internal int FidoBulletDamage
            {
                get { return FidoBulletDamage_countable_helper__.Val; }
                private set { FidoBulletDamage_countable_helper__.Val = value; }
            }

            internal int FidoMissileDamage
            {
                get { return FidoMissileDamage_countable_helper__.Val; }
                private set { FidoMissileDamage_countable_helper__.Val = value; }
            }

            internal int EnemyHealth
            {
                get { return EnemyHealth_countable_helper__.Val; }
                private set { EnemyHealth_countable_helper__.Val = value; }
            }
        }

        /// <summary>
        /// Carries only Storage. The hash constructor reads nothing from data.
        /// </summary>
        internal class VideoAd
        {
            internal readonly Storage Storage;

            internal VideoAd(Storage storage, Dictionary<string, object> data)
            {
                Storage = storage;
            }

            internal VideoAd(Storage storage)
            {
                Storage = storage;
            }
        }

        /// <summary>
        /// Holds an integer range. Both bounds are stored as given, and neither constructor orders
        /// them or compares them.
        /// </summary>
        internal class MinMax
        {
            internal readonly Storage Storage;
            private readonly IntEx Min_countable_helper__ = IntEx.Create();
            private readonly IntEx Max_countable_helper__ = IntEx.Create();

            /// <summary>
            /// Missing "min" or "max" gives 0. For example, an empty dictionary yields Min 0 and
            /// Max 0.
            /// </summary>
            internal MinMax(Storage storage, Dictionary<string, object> data)
            {
                Storage = storage;
                Min_countable_helper__.Val = JsonUtils.JsonGetInt("min", data, 0);
                Max_countable_helper__.Val = JsonUtils.JsonGetInt("max", data, 0);
            }

            internal MinMax(Storage storage, int min, int max)
            {
                Storage = storage;
                Min_countable_helper__.Val = min;
                Max_countable_helper__.Val = max;
            }

            /// <summary>
            /// Min and Max forward to Val of their IntEx and can be set only by the constructors.
            /// </summary>
            internal int Min
            {
                get { return Min_countable_helper__.Val; }
                private set { Min_countable_helper__.Val = value; }
            }

            internal int Max
            {
                get { return Max_countable_helper__.Val; }
                private set { Max_countable_helper__.Val = value; }
            }
        }
    }
}
