/*
 * Builds one special-offer record from a parsed JSON dictionary, from another record, or from
 * explicit values, keeping each integer setting in its own IntEx holder reached through
 * properties. The npc and the test units group are kept as integer ids and looked up in the shared
 * Storage each time their properties are read, and IsAllLinksValid checks those ids and the meta
 * object. CreateMeta turns the "choice" label into a None, Match3Mine or Match3Mine2 object, whose
 * colour, resource and reward lists are built from dictionaries of nested dictionaries. Storage
 * has to be set before CreateMeta runs, because every meta type is given it.
 */
using System.Collections.Generic;
using Assets.Plugins.Common;

namespace ServerData
{
    public class SpecialOffers : ServerDataEntry
    {
        internal readonly bool HasDisount;
        internal readonly string Info;
        internal readonly object Meta;
        /// <summary>
        /// Lookup source for the id-based properties and for every nested meta object. Each
        /// constructor sets it before anything else.
        /// </summary>
        internal readonly Storage Storage;
        internal readonly string Title;
        /// <summary>
        /// Raw npc id. The Npc property looks it up in Storage.Npcs on every read, and ToString
        /// prints this id rather than the object it points to.
        /// </summary>
        private readonly int _Npc;
        /// <summary>
        /// Raw units group id, looked up in Storage.UnitsGroups by the TestUnitsGroup property and
        /// checked by IsAllLinksValid.
        /// </summary>
        private readonly int _TestUnitsGroup;
        /// <summary>
        /// Each integer setting has its own IntEx, created per instance and used only through .Val.
        /// Because of this, copying an offer copies the value and not the holder.
        /// </summary>
        private readonly IntEx GroupIndex_countable_helper__ = IntEx.Create();
        private readonly IntEx LifeTime_countable_helper__ = IntEx.Create();
        private readonly IntEx MaxLevel_countable_helper__ = IntEx.Create();
        private readonly IntEx MinLevel_countable_helper__ = IntEx.Create();
        private readonly IntEx PerActionCount_countable_helper__ = IntEx.Create();
        private readonly IntEx PeriodTime_countable_helper__ = IntEx.Create();
        private readonly IntEx UseCount_countable_helper__ = IntEx.Create();
        /// <summary>
        /// The Items, NewPrice and Units getters hand these arrays out by reference, so a caller
        /// that changes an element changes this offer too.
        /// </summary>
        private ItemCount[] _Items;
        private ItemCount[] _NewPrice;
        private AllyUnit[] _Units;

        /// <summary>
        /// Copy constructor. Integer settings are copied value by value into this instance's own
        /// IntEx holders. The arrays, Meta and Storage are shared with the source, so an element
        /// changed in one offer's Items also shows up in the other's.
        /// </summary>
        internal SpecialOffers(SpecialOffers other)
            : base(other.Id)
        {
            Storage = other.Storage;
            Title = other.Title;
            GroupIndex_countable_helper__.Val = other.GroupIndex_countable_helper__.Val;
            _Items = other._Items;
            _Units = other._Units;
            _NewPrice = other._NewPrice;
            LifeTime_countable_helper__.Val = other.LifeTime_countable_helper__.Val;
            PeriodTime_countable_helper__.Val = other.PeriodTime_countable_helper__.Val;
            UseCount_countable_helper__.Val = other.UseCount_countable_helper__.Val;
            PerActionCount_countable_helper__.Val = other.PerActionCount_countable_helper__.Val;
            MinLevel_countable_helper__.Val = other.MinLevel_countable_helper__.Val;
            MaxLevel_countable_helper__.Val = other.MaxLevel_countable_helper__.Val;
            _Npc = other._Npc;
            HasDisount = other.HasDisount;
            Info = other.Info;
            Meta = other.Meta;
            _TestUnitsGroup = other._TestUnitsGroup;
        }

        internal SpecialOffers(int id
            , Storage storage
            , Dictionary<string, object> hash)
            : base(id)
        {
            Storage = storage;
            // Values come from two helpers. getter.Get reads the strings, bools, ids and meta, and
            // JsonUtils.JsonGetInt reads the IntEx-backed integers. Each call is given a fallback
            // of empty string, 0 or false.
            var getter = new JsonUtils.GetValues(null, hash);
            getter.Get(out Title, "title", string.Empty);
            GroupIndex_countable_helper__.Val = JsonUtils.JsonGetInt("groupIndex", hash, 0);
            // GetArray builds each array from the list under its key. It receives
            // StorageBase.IsValidVersionFilter and a factory that creates each element from its
            // own hash, using the same storage.
            _Items = getter.GetArray(
                "items"
                , StorageBase.IsValidVersionFilter
                , objHash => new ItemCount(storage, objHash));
            _Units = getter.GetArray(
                "units"
                , StorageBase.IsValidVersionFilter
                , objHash => new AllyUnit(storage, objHash));
            _NewPrice = getter.GetArray(
                "newPrice"
                , StorageBase.IsValidVersionFilter
                , objHash => new ItemCount(storage, objHash));
            LifeTime_countable_helper__.Val = JsonUtils.JsonGetInt("lifeTime", hash, 0);
            PeriodTime_countable_helper__.Val = JsonUtils.JsonGetInt("periodTime", hash, 0);
            UseCount_countable_helper__.Val = JsonUtils.JsonGetInt("useCount", hash, 0);
            PerActionCount_countable_helper__.Val = JsonUtils.JsonGetInt("perActionCount", hash, 0);
            MinLevel_countable_helper__.Val = JsonUtils.JsonGetInt("minLevel", hash, 0);
            MaxLevel_countable_helper__.Val = JsonUtils.JsonGetInt("maxLevel", hash, 0);
            // The npc and test units group ids stay raw here and are not looked up while parsing.
            // An id with no target is only looked up later, by the Npc and TestUnitsGroup getters
            // or by IsAllLinksValid.
            getter.Get(out _Npc, "npc", 0);
            getter.Get(out HasDisount, "hasDisount", false);
            getter.Get(out Info, "info", string.Empty);
            {
                // The meta dictionary is read without a fallback and passed straight to
                // CreateMeta. CreateMeta uses Storage, which this constructor set first.
                Dictionary<string, object> meta_;
                getter.Get(out meta_, "meta");
                Meta = CreateMeta(meta_);
            }
            getter.Get(out _TestUnitsGroup, "testUnitsGroup", 0);
        }

        /// <summary>
        /// Builds an offer from explicit values. Integer settings go through the private property
        /// setters into the IntEx holders. The arrays and Meta are stored as passed, not copied.
        /// </summary>
        internal SpecialOffers(
            Storage storage
            , int id
            , string Title_
            , int GroupIndex_
            , ItemCount[] Items_
            , AllyUnit[] Units_
            , ItemCount[] NewPrice_
            , int LifeTime_
            , int PeriodTime_
            , int UseCount_
            , int PerActionCount_
            , int MinLevel_
            , int MaxLevel_
            , int Npc_
            , bool HasDisount_
            , string Info_
            , object Meta_
            , int TestUnitsGroup_)
            : base(id)
        {
            Storage = storage;
            Title = Title_;
            GroupIndex = GroupIndex_;
            _Items = Items_;
            _Units = Units_;
            _NewPrice = NewPrice_;
            LifeTime = LifeTime_;
            PeriodTime = PeriodTime_;
            UseCount = UseCount_;
            PerActionCount = PerActionCount_;
            MinLevel = MinLevel_;
            MaxLevel = MaxLevel_;
            _Npc = Npc_;
            HasDisount = HasDisount_;
            Info = Info_;
            Meta = Meta_;
            _TestUnitsGroup = TestUnitsGroup_;
        }

        internal int GroupIndex
        {
            get { return GroupIndex_countable_helper__.Val; }
            private set { GroupIndex_countable_helper__.Val = value; }
        }

        internal ItemCount[] Items
        {
            get { return _Items; }
        }

        internal int LifeTime
        {
            get { return LifeTime_countable_helper__.Val; }
            private set { LifeTime_countable_helper__.Val = value; }
        }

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

        internal ItemCount[] NewPrice
        {
            get { return _NewPrice; }
        }

        internal Npc Npc
        {
            // Looked up in Storage.Npcs by id on every read, with this offer and the label "Npc"
            // passed to Utils.GetFrom. The result is not cached.
            get { return Utils.GetFrom(this, Storage.Npcs, _Npc, "Npc"); }
        }

        internal int PerActionCount
        {
            get { return PerActionCount_countable_helper__.Val; }
            private set { PerActionCount_countable_helper__.Val = value; }
        }

        internal int PeriodTime
        {
            get { return PeriodTime_countable_helper__.Val; }
            private set { PeriodTime_countable_helper__.Val = value; }
        }

        internal UnitsGroup TestUnitsGroup
        {
            // Looked up in Storage.UnitsGroups on every read, in the same way as Npc.
            get { return Utils.GetFrom(this, Storage.UnitsGroups, _TestUnitsGroup, "TestUnitsGroup"); }
        }

        internal AllyUnit[] Units
        {
            get { return _Units; }
        }

        internal int UseCount
        {
            get { return UseCount_countable_helper__.Val; }
            private set { UseCount_countable_helper__.Val = value; }
        }

        /// <summary>
        /// Formats all sixteen settings in the order of the format string. Npc and TestUnitsGroup
        /// appear as raw ids, so formatting does not look up those two links.
        /// </summary>
        public override string ToString()
        {
            return string.Format(
                "Title={0}, GroupIndex={1}, Items={2}, Units={3}, NewPrice={4}, LifeTime={5}, PeriodTime={6}, UseCount={7}, PerActionCount={8}, MinLevel={9}, MaxLevel={10}, Npc={11}, HasDisount={12}, Info={13}, Meta={14}, TestUnitsGroup={15}"
                ,
Utils.ToString(Title)
                ,Utils.ToString(GroupIndex)
                ,Utils.ToString(_Items)
                ,Utils.ToString(_Units)
                ,Utils.ToString(_NewPrice)
                ,Utils.ToString(LifeTime)
                ,Utils.ToString(PeriodTime)
                ,Utils.ToString(UseCount)
                ,Utils.ToString(PerActionCount)
                ,Utils.ToString(MinLevel)
                ,Utils.ToString(MaxLevel)
                ,Utils.ToString(_Npc)
                ,Utils.ToString(HasDisount)
                ,Utils.ToString(Info)
                ,Utils.ToString(Meta)
                ,Utils.ToString(_TestUnitsGroup));
        }

        /// <summary>
        /// Stops at the first failing check and returns false. The checks run in order: the npc id
        /// against Storage.Npcs, Meta through GeneratorUtils, then the test units group id.
        /// </summary>
        internal bool IsAllLinksValid()
        {
            if (!Utils.IsGetFromValid(Storage.Npcs, _Npc, "Npc")) return false;
            if (!GeneratorUtils.IsAllLinksValid(Meta)) return false;
            if (!Utils.IsGetFromValid(Storage.UnitsGroups, _TestUnitsGroup, "TestUnitsGroup")) return false;
            return true;
        }

        /// <summary>
        /// Picks the meta type by an exact, case-sensitive match on the "choice" string and passes
        /// the whole dictionary, including the choice key, to that type's constructor. For example,
        /// {"choice":"match3Mine","durationSeconds":60} gives a Match3Mine with DurationSeconds 60
        /// and empty lists. A missing choice returns null without logging, while an unknown label
        /// such as "match3mine" is logged and also returns null.
        /// </summary>
        private object CreateMeta(Dictionary<string, object> data)
        {
            if (!data.ContainsKey("choice")) return null;
            var chosenLabel = JsonUtils.JsonGet<string>("choice", data);

            if (chosenLabel == "none") return new None(Storage, data);
            if (chosenLabel == "match3Mine") return new Match3Mine(Storage, data);
            if (chosenLabel == "match3Mine2") return new Match3Mine2(Storage, data);
            Utils.Log("CreateMeta failed " + chosenLabel);

            return null;
        }

        /// <summary>
        /// Colour entry of the match-3 meta types. It holds only a weight, read with a fallback of
        /// 0.
        /// </summary>
        internal class ColorData
        {
            internal readonly Storage Storage;
            private readonly IntEx Weight_countable_helper__ = IntEx.Create();

            internal ColorData(Storage storage, Dictionary<string, object> data)
            {
                Storage = storage;
                Weight_countable_helper__.Val = JsonUtils.JsonGetInt("weight", data, 0);
            }

            internal ColorData(Storage storage, int weight)
            {
                Storage = storage;
                Weight_countable_helper__.Val = weight;
            }

            internal int Weight
            {
                get { return Weight_countable_helper__.Val; }
                private set { Weight_countable_helper__.Val = value; }
            }
        }

        /// <summary>
        /// Meta variant with a duration, a bonus spawn probability, a bonus cap, and colour and
        /// resource lists. Match3Mine2 repeats this layout and adds rewards.
        /// </summary>
        internal class Match3Mine
        {
            internal readonly Storage Storage;
            internal readonly List<ColorData> ColorsSettings = new List<ColorData>();
            internal readonly List<ResourceData> ResourcesSettings = new List<ResourceData>();
            private readonly IntEx BonusesMaxCount_countable_helper__ = IntEx.Create();
            private readonly IntEx BonusSpawnProbability_countable_helper__ = IntEx.Create();
            private readonly IntEx DurationSeconds_countable_helper__ = IntEx.Create();

            internal Match3Mine(Storage storage, Dictionary<string, object> data)
            {
                Storage = storage;
                DurationSeconds_countable_helper__.Val = JsonUtils.JsonGetInt("durationSeconds", data, 0);
                BonusSpawnProbability_countable_helper__.Val = JsonUtils.JsonGetInt("bonusSpawnProbability", data, 0);
                BonusesMaxCount_countable_helper__.Val = JsonUtils.JsonGetInt("bonusesMaxCount", data, 0);

                // Reassigns the readonly list set by its initializer, which is allowed inside a
                // constructor. Only the values of the colorsSettings dictionary are used and its
                // keys are dropped. So {"red":{"weight":3},"blue":{"weight":1}} gives two
                // ColorData entries with weights 3 and 1, in the dictionary's enumeration order.
                ColorsSettings = new List<ColorData>();
                if (data.ContainsKey("colorsSettings"))
                {
                    foreach (var kvp in data["colorsSettings"] as Dictionary<string, object>)
                    {
                        ColorsSettings.Add(new ColorData(storage, kvp.Value as Dictionary<string, object>));
                    }
                }

                // Same pattern for resources. When the key is absent the list stays empty rather
                // than null.
                ResourcesSettings = new List<ResourceData>();
                if (data.ContainsKey("resourcesSettings"))
                {
                    foreach (var kvp in data["resourcesSettings"] as Dictionary<string, object>)
                    {
                        ResourcesSettings.Add(new ResourceData(storage, kvp.Value as Dictionary<string, object>));
                    }
                }
            }

            /// <summary>
            /// Keeps the given lists by reference, so the caller's lists and this object's lists
            /// are the same instances.
            /// </summary>
            internal Match3Mine(
                Storage storage
                , int durationSeconds
                , int bonusSpawnProbability
                , int bonusesMaxCount
                , List<ColorData> colorsSettings
                , List<ResourceData> resourcesSettings)
            {
                Storage = storage;
                DurationSeconds_countable_helper__.Val = durationSeconds;
                BonusSpawnProbability_countable_helper__.Val = bonusSpawnProbability;
                BonusesMaxCount_countable_helper__.Val = bonusesMaxCount;
                ColorsSettings = colorsSettings;
                ResourcesSettings = resourcesSettings;
            }

            internal int BonusesMaxCount
            {
                get { return BonusesMaxCount_countable_helper__.Val; }
                private set { BonusesMaxCount_countable_helper__.Val = value; }
            }

            internal int BonusSpawnProbability
            {
                get { return BonusSpawnProbability_countable_helper__.Val; }
                private set { BonusSpawnProbability_countable_helper__.Val = value; }
            }

            internal int DurationSeconds
            {
                get { return DurationSeconds_countable_helper__.Val; }
                private set { DurationSeconds_countable_helper__.Val = value; }
            }
        }

        /// <summary>
        /// Parses the same fields as Match3Mine and adds a Rewards list, built the same way from
        /// the values of the "rewards" dictionary.
        /// </summary>
        internal class Match3Mine2
        {
            internal readonly Storage Storage;
            internal readonly List<ColorData> ColorsSettings = new List<ColorData>();
            internal readonly List<ResourceData> ResourcesSettings = new List<ResourceData>();
            internal readonly List<Reward> Rewards = new List<Reward>();
            private readonly IntEx BonusesMaxCount_countable_helper__ = IntEx.Create();
            private readonly IntEx BonusSpawnProbability_countable_helper__ = IntEx.Create();
            private readonly IntEx DurationSeconds_countable_helper__ = IntEx.Create();

            internal Match3Mine2(Storage storage, Dictionary<string, object> data)
            {
                Storage = storage;
                DurationSeconds_countable_helper__.Val = JsonUtils.JsonGetInt("durationSeconds", data, 0);
                BonusSpawnProbability_countable_helper__.Val = JsonUtils.JsonGetInt("bonusSpawnProbability", data, 0);
                BonusesMaxCount_countable_helper__.Val = JsonUtils.JsonGetInt("bonusesMaxCount", data, 0);

                ColorsSettings = new List<ColorData>();
                if (data.ContainsKey("colorsSettings"))
                {
                    foreach (var kvp in data["colorsSettings"] as Dictionary<string, object>)
                    {
                        ColorsSettings.Add(new ColorData(storage, kvp.Value as Dictionary<string, object>));
                    }
                }

                ResourcesSettings = new List<ResourceData>();
                if (data.ContainsKey("resourcesSettings"))
                {
                    foreach (var kvp in data["resourcesSettings"] as Dictionary<string, object>)
                    {
                        ResourcesSettings.Add(new ResourceData(storage, kvp.Value as Dictionary<string, object>));
                    }
                }

                // An absent "rewards" key gives an empty list. Each value dictionary becomes one
                // Reward, and its key is ignored.
                Rewards = new List<Reward>();
                if (data.ContainsKey("rewards"))
                {
                    foreach (var kvp in data["rewards"] as Dictionary<string, object>)
                    {
                        Rewards.Add(new Reward(storage, kvp.Value as Dictionary<string, object>));
                    }
                }
            }

            /// <summary>
            /// All three lists, rewards included, are kept by reference as passed.
            /// </summary>
            internal Match3Mine2(
                Storage storage
                , int durationSeconds
                , int bonusSpawnProbability
                , int bonusesMaxCount
                , List<ColorData> colorsSettings
                , List<ResourceData> resourcesSettings
                , List<Reward> rewards)
            {
                Storage = storage;
                DurationSeconds_countable_helper__.Val = durationSeconds;
                BonusSpawnProbability_countable_helper__.Val = bonusSpawnProbability;
                BonusesMaxCount_countable_helper__.Val = bonusesMaxCount;
                ColorsSettings = colorsSettings;
                ResourcesSettings = resourcesSettings;
                Rewards = rewards;
            }

            internal int BonusesMaxCount
            {
                get { return BonusesMaxCount_countable_helper__.Val; }
                private set { BonusesMaxCount_countable_helper__.Val = value; }
            }

            internal int BonusSpawnProbability
            {
                get { return BonusSpawnProbability_countable_helper__.Val; }
                private set { BonusSpawnProbability_countable_helper__.Val = value; }
            }

            internal int DurationSeconds
            {
                get { return DurationSeconds_countable_helper__.Val; }
                private set { DurationSeconds_countable_helper__.Val = value; }
            }

            /// <summary>
            /// Reward entry holding an item id and a count. The Item property looks the id up in
            /// Storage.Items on each read.
            /// </summary>
            internal class Reward : IIsAllLinksValid
            {
                internal readonly Storage Storage;
                private readonly int _Item;
                private readonly IntEx Count_countable_helper__ = IntEx.Create();

                internal Reward(Storage storage, Dictionary<string, object> data)
                {
                    Storage = storage;
                    _Item = JsonUtils.JsonGetInt("item", data, 0);
                    Count_countable_helper__.Val = JsonUtils.JsonGetInt("count", data, 0);
                }

                internal Reward(Storage storage, Item item, int count)
                {
                    Storage = storage;
                    // A null item is stored as id 0, the same fallback the dictionary constructor
                    // uses when "item" is missing.
                    _Item = item == null ? 0 : item.Id;
                    Count_countable_helper__.Val = count;
                }

                /// <summary>
                /// Explicit interface implementation, so it can only be called through an
                /// IIsAllLinksValid reference. It checks the item id against Storage.Items under
                /// the label "SpecialOffers".
                /// </summary>
                bool IIsAllLinksValid.IsAllLinksValid()
                {
                    if (!Utils.IsGetFromValid(Storage.Items, _Item, "SpecialOffers")) return false;
                    return true;
                }

                internal int Count
                {
                    get { return Count_countable_helper__.Val; }
                    private set { Count_countable_helper__.Val = value; }
                }

                internal Item Item
                {
                    get { return Utils.GetFrom(Storage.Items, _Item, "SpecialOffers"); }
                }
            }
        }

        /// <summary>
        /// Meta variant for the "none" choice. It keeps only Storage and ignores the data
        /// dictionary.
        /// </summary>
        internal class None
        {
            internal readonly Storage Storage;

            internal None(Storage storage, Dictionary<string, object> data)
            {
                Storage = storage;
            }

            internal None(Storage storage)
            {
                Storage = storage;
            }
        }

        /// <summary>
        /// Resource entry of the match-3 meta types: an item id with a weight and a count, each
        /// read with a fallback of 0.
        /// </summary>
        internal class ResourceData : IIsAllLinksValid
        {
            internal readonly Storage Storage;
            private readonly int _Item;
            private readonly IntEx Count_countable_helper__ = IntEx.Create();
            private readonly IntEx Weight_countable_helper__ = IntEx.Create();

            internal ResourceData(Storage storage, Dictionary<string, object> data)
            {
                Storage = storage;
                _Item = JsonUtils.JsonGetInt("item", data, 0);
                Weight_countable_helper__.Val = JsonUtils.JsonGetInt("weight", data, 0);
                Count_countable_helper__.Val = JsonUtils.JsonGetInt("count", data, 0);
            }

            internal ResourceData(Storage storage, Item item, int weight, int count)
            {
                Storage = storage;
                // A null item maps to id 0, the same value the dictionary constructor falls back
                // to.
                _Item = item == null ? 0 : item.Id;
                Weight_countable_helper__.Val = weight;
                Count_countable_helper__.Val = count;
            }

            /// <summary>
            /// Like Reward, this check can only be called through the interface, and it tests only
            /// the item id.
            /// </summary>
            bool IIsAllLinksValid.IsAllLinksValid()
            {
                if (!Utils.IsGetFromValid(Storage.Items, _Item, "SpecialOffers")) return false;
                return true;
            }

            internal int Count
            {
                get { return Count_countable_helper__.Val; }
                private set { Count_countable_helper__.Val = value; }
            }

            internal Item Item
            {
                // Looked up in Storage.Items on every read. Unlike the offer-level links, no owner
                // object is passed to Utils.GetFrom.
                get { return Utils.GetFrom(Storage.Items, _Item, "SpecialOffers"); }
            }

            internal int Weight
            {
                get { return Weight_countable_helper__.Val; }
                private set { Weight_countable_helper__.Val = value; }
            }
        }
    }
}
