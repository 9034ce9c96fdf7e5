/*
 * Holds the trader settings: ten integers kept in IntEx helpers, two CaptureEntry arrays, a
 * replica string, and four integer ids that point into the storage's units groups, NPCs and
 * quests. Like SettingsQuest, it can be copied, parsed from a JSON-style dictionary, or built from
 * explicit values. The ids are stored raw and resolved against Storage on every access through
 * Utils.GetFrom. IsAllLinksValid checks the same four ids ahead of time with Utils.IsGetFromValid.
 * ToString prints the raw ids, so it performs no lookups.
 */
namespace ServerData {
    public class SettingsTrader {
        /// <summary>
        /// Raw string from the data, parsed with string.Empty as fallback. Because it is readonly,
        /// it is fixed once a constructor returns.
        /// </summary>
        internal readonly string Replica;
        internal readonly Storage Storage;
        /// <summary>
        /// _Npc, _NpcDiscount, _Quest and _UnitsGroup are ids, not objects: the matching properties
        /// look them up in Storage each time they are read. They are readonly, so only the
        /// constructors decide which entries they point at.
        /// </summary>
        private readonly int _Npc;
        private readonly int _NpcDiscount;
        private readonly int _Quest;
        private readonly int _UnitsGroup;
        /// <summary>
        /// _Probs and _ReputationDiscount are not readonly, but they are written only in the
        /// constructors here.
        /// </summary>
        private CaptureEntry[] _Probs;
        private CaptureEntry[] _ReputationDiscount;

        /// <summary>
        /// Each IntEx helper backs one integer property through its Val. Field initializers create
        /// them before any constructor body runs, so a constructor can write Val at once.
        /// </summary>
        private readonly Assets.Plugins.Common.IntEx Coldown_countable_helper__ = Assets.Plugins.Common.IntEx.Create();

        private readonly Assets.Plugins.Common.IntEx LifeTime_countable_helper__ = Assets.Plugins.Common.IntEx.Create();

        private readonly Assets.Plugins.Common.IntEx MaxCountHack_countable_helper__ = Assets.Plugins.Common.IntEx
            .Create();

        private readonly Assets.Plugins.Common.IntEx MaxCountPurchase_countable_helper__ =
            Assets.Plugins.Common.IntEx.Create();

        private readonly Assets.Plugins.Common.IntEx MaxCountSale_countable_helper__ = Assets.Plugins.Common.IntEx
            .Create();

        private readonly Assets.Plugins.Common.IntEx MinCountHack_countable_helper__ = Assets.Plugins.Common.IntEx
            .Create();

        private readonly Assets.Plugins.Common.IntEx MinCountPurchase_countable_helper__ =
            Assets.Plugins.Common.IntEx.Create();

        private readonly Assets.Plugins.Common.IntEx MinCountSale_countable_helper__ = Assets.Plugins.Common.IntEx
            .Create();

        private readonly Assets.Plugins.Common.IntEx NpcDiscountValue_countable_helper__ =
            Assets.Plugins.Common.IntEx.Create();

        private readonly Assets.Plugins.Common.IntEx Period_countable_helper__ = Assets.Plugins.Common.IntEx.Create();

        /// <summary>
        /// The integer values go into this object's own helpers, and the ids and string are copied.
        /// The two arrays are shared by reference, so edits to an array element show in both
        /// instances.
        /// </summary>
        internal SettingsTrader(SettingsTrader other) {
            Storage = other.Storage;
            _UnitsGroup = other._UnitsGroup;
            LifeTime_countable_helper__.Val = other.LifeTime_countable_helper__.Val;
            Period_countable_helper__.Val = other.Period_countable_helper__.Val;
            Coldown_countable_helper__.Val = other.Coldown_countable_helper__.Val;
            _Probs = other._Probs;
            _ReputationDiscount = other._ReputationDiscount;
            Replica = other.Replica;
            _Npc = other._Npc;
            _Quest = other._Quest;
            MinCountSale_countable_helper__.Val = other.MinCountSale_countable_helper__.Val;
            MaxCountSale_countable_helper__.Val = other.MaxCountSale_countable_helper__.Val;
            MinCountPurchase_countable_helper__.Val = other.MinCountPurchase_countable_helper__.Val;
            MaxCountPurchase_countable_helper__.Val = other.MaxCountPurchase_countable_helper__.Val;
            MinCountHack_countable_helper__.Val = other.MinCountHack_countable_helper__.Val;
            MaxCountHack_countable_helper__.Val = other.MaxCountHack_countable_helper__.Val;
            _NpcDiscount = other._NpcDiscount;
            NpcDiscountValue_countable_helper__.Val = other.NpcDiscountValue_countable_helper__.Val;
        }

        internal SettingsTrader(Storage storage, System.Collections.Generic.Dictionary<string, object> hash) {
            Storage = storage;
            // The reader handles the ids, arrays and string. The helper-backed integers are read
            // by JsonUtils.JsonGetInt from the same dictionary, all with 0 as fallback.
            JsonUtils.GetValues a = new JsonUtils.GetValues(null, hash);
            // Readonly ids can be filled through out only because this runs in a constructor.
            a.Get(out _UnitsGroup, "unitsGroup", 0);
            LifeTime_countable_helper__.Val = JsonUtils.JsonGetInt("lifeTime", hash, 0);
            Period_countable_helper__.Val = JsonUtils.JsonGetInt("period", hash, 0);
            Coldown_countable_helper__.Val = JsonUtils.JsonGetInt("coldown", hash, 0);
            // Both arrays use StorageBase.IsValidVersionFilter as filter and a factory that builds
            // each CaptureEntry from its sub-dictionary with the same storage.
            _Probs = a.GetArray<CaptureEntry, System.Collections.Generic.Dictionary<string, object>>("probs",
                StorageBase.IsValidVersionFilter,
                (System.Collections.Generic.Dictionary<string, object> objHash) => { return new CaptureEntry(storage, objHash); });
            _ReputationDiscount =
                a.GetArray<CaptureEntry, System.Collections.Generic.Dictionary<string, object>>("reputationDiscount",
                    StorageBase.IsValidVersionFilter,
                    (System.Collections.Generic.Dictionary<string, object> objHash) => { return new CaptureEntry(storage, objHash); });
            a.Get(out Replica, "replica", string.Empty);
            a.Get(out _Npc, "npc", 0);
            a.Get(out _Quest, "quest", 0);
            // The sale, purchase and hack limits are read as six separate keys. A missing key
            // therefore gets its own 0 fallback, independent of the other value in its pair.
            MinCountSale_countable_helper__.Val = JsonUtils.JsonGetInt("minCountSale", hash, 0);
            MaxCountSale_countable_helper__.Val = JsonUtils.JsonGetInt("maxCountSale", hash, 0);
            MinCountPurchase_countable_helper__.Val = JsonUtils.JsonGetInt("minCountPurchase", hash, 0);
            MaxCountPurchase_countable_helper__.Val = JsonUtils.JsonGetInt("maxCountPurchase", hash, 0);
            MinCountHack_countable_helper__.Val = JsonUtils.JsonGetInt("minCountHack", hash, 0);
            MaxCountHack_countable_helper__.Val = JsonUtils.JsonGetInt("maxCountHack", hash, 0);
            // npcDiscount is an NPC id resolved later by the NpcDiscount property.
            // npcDiscountValue is a plain integer kept in a helper.
            a.Get(out _NpcDiscount, "npcDiscount", 0);
            NpcDiscountValue_countable_helper__.Val = JsonUtils.JsonGetInt("npcDiscountValue", hash, 0);
        }

        /// <summary>
        /// The integers pass through the private setters into the helpers, and the ids, arrays and
        /// string are stored as given without checks. IsAllLinksValid can verify the ids
        /// afterwards.
        /// </summary>
        internal SettingsTrader(
            Storage storage, int UnitsGroup_, int LifeTime_, int Period_, int Coldown_, CaptureEntry[] Probs_,
            CaptureEntry[] ReputationDiscount_, string Replica_, int Npc_, int Quest_, int MinCountSale_,
            int MaxCountSale_, int MinCountPurchase_, int MaxCountPurchase_, int MinCountHack_, int MaxCountHack_,
            int NpcDiscount_, int NpcDiscountValue_) {
            Storage = storage;
            _UnitsGroup = UnitsGroup_;
            this.LifeTime = LifeTime_;
            this.Period = Period_;
            this.Coldown = Coldown_;
            _Probs = Probs_;
            _ReputationDiscount = ReputationDiscount_;
            this.Replica = Replica_;
            _Npc = Npc_;
            _Quest = Quest_;
            this.MinCountSale = MinCountSale_;
            this.MaxCountSale = MaxCountSale_;
            this.MinCountPurchase = MinCountPurchase_;
            this.MaxCountPurchase = MaxCountPurchase_;
            this.MinCountHack = MinCountHack_;
            this.MaxCountHack = MaxCountHack_;
            _NpcDiscount = NpcDiscount_;
            this.NpcDiscountValue = NpcDiscountValue_;
        }

        /// <summary>
        /// The helper-backed properties all have private setters, so only this class's constructors
        /// write them.
        /// </summary>
        internal int Coldown {
            get { return Coldown_countable_helper__.Val; }
            private set { Coldown_countable_helper__.Val = value; }
        }

        internal int LifeTime {
            get { return LifeTime_countable_helper__.Val; }
            private set { LifeTime_countable_helper__.Val = value; }
        }

        internal int MaxCountHack {
            get { return MaxCountHack_countable_helper__.Val; }
            private set { MaxCountHack_countable_helper__.Val = value; }
        }

        internal int MaxCountPurchase {
            get { return MaxCountPurchase_countable_helper__.Val; }
            private set { MaxCountPurchase_countable_helper__.Val = value; }
        }

        internal int MaxCountSale {
            get { return MaxCountSale_countable_helper__.Val; }
            private set { MaxCountSale_countable_helper__.Val = value; }
        }

        internal int MinCountHack {
            get { return MinCountHack_countable_helper__.Val; }
            private set { MinCountHack_countable_helper__.Val = value; }
        }

        internal int MinCountPurchase {
            get { return MinCountPurchase_countable_helper__.Val; }
            private set { MinCountPurchase_countable_helper__.Val = value; }
        }

        internal int MinCountSale {
            get { return MinCountSale_countable_helper__.Val; }
            private set { MinCountSale_countable_helper__.Val = value; }
        }

        /// <summary>
        /// Resolved on every read by Utils.GetFrom against Storage.Npcs, with the string naming the
        /// field. The result is not cached, so it reflects whatever Storage.Npcs holds at that
        /// moment.
        /// </summary>
        internal Npc Npc {
            get { return Utils.GetFrom(Storage.Npcs, (_Npc), "Npc"); }
        }

        /// <summary>
        /// Uses the same NPC table as Npc but its own id, so the two properties can point at
        /// different NPCs.
        /// </summary>
        internal Npc NpcDiscount {
            get { return Utils.GetFrom(Storage.Npcs, (_NpcDiscount), "NpcDiscount"); }
        }

        internal int NpcDiscountValue {
            get { return NpcDiscountValue_countable_helper__.Val; }
            private set { NpcDiscountValue_countable_helper__.Val = value; }
        }

        internal int Period {
            get { return Period_countable_helper__.Val; }
            private set { Period_countable_helper__.Val = value; }
        }

        internal CaptureEntry[] Probs {
            get { return _Probs; }
        }

        /// <summary>
        /// Looked up in Storage.Quests by the raw id each time it is read.
        /// </summary>
        internal Quest Quest {
            get { return Utils.GetFrom(Storage.Quests, (_Quest), "Quest"); }
        }

        internal CaptureEntry[] ReputationDiscount {
            get { return _ReputationDiscount; }
        }

        /// <summary>
        /// Looked up in Storage.UnitsGroups by the raw id each time it is read.
        /// </summary>
        internal UnitsGroup UnitsGroup {
            get { return Utils.GetFrom(Storage.UnitsGroups, (_UnitsGroup), "UnitsGroup"); }
        }

        /// <summary>
        /// Prints the raw ids for UnitsGroup, Npc, Quest and NpcDiscount rather than the resolved
        /// objects, so calling it makes no Storage lookups. The field order follows the parse
        /// constructor.
        /// </summary>
        public override string ToString() {
            return string.Format(
                "UnitsGroup={0}, LifeTime={1}, Period={2}, Coldown={3}, Probs={4}, ReputationDiscount={5}, Replica={6}, Npc={7}, Quest={8}, MinCountSale={9}, MaxCountSale={10}, MinCountPurchase={11}, MaxCountPurchase={12}, MinCountHack={13}, MaxCountHack={14}, NpcDiscount={15}, NpcDiscountValue={16}",
                Utils.ToString(_UnitsGroup), Utils.ToString(LifeTime), Utils.ToString(Period), Utils.ToString(Coldown),
                Utils.ToString(_Probs), Utils.ToString(_ReputationDiscount), Utils.ToString(Replica),
                Utils.ToString(_Npc), Utils.ToString(_Quest), Utils.ToString(MinCountSale), Utils.ToString(MaxCountSale),
                Utils.ToString(MinCountPurchase), Utils.ToString(MaxCountPurchase), Utils.ToString(MinCountHack),
                Utils.ToString(MaxCountHack), Utils.ToString(_NpcDiscount), Utils.ToString(NpcDiscountValue)
            );
        }

        /// <summary>
        /// Checks the four ids in the order UnitsGroup, Npc, Quest, NpcDiscount and returns false
        /// at the first that fails, so later ids are not checked. It returns true only when all
        /// four pass. The two CaptureEntry arrays are not part of this check.
        /// </summary>
        internal bool IsAllLinksValid() {
            if (!Utils.IsGetFromValid(Storage.UnitsGroups, _UnitsGroup, "UnitsGroup")) {
                return false;
            }

            if (!Utils.IsGetFromValid(Storage.Npcs, _Npc, "Npc")) {
                return false;
            }

            if (!Utils.IsGetFromValid(Storage.Quests, _Quest, "Quest")) {
                return false;
            }

            if (!Utils.IsGetFromValid(Storage.Npcs, _NpcDiscount, "NpcDiscount")) {
                return false;
            }

            return true;
        }
    }
}
