/*
 * Holds the quest settings: two integers (assault period and assault quest time), four entry
 * arrays, a daily-quest array and one raw string. Three constructors fill the same state. One
 * copies another instance, one parses a JSON-style dictionary, and one takes every value as an
 * argument. The two integers live in IntEx helper objects and are reached only through each
 * helper's Val. The arrays are kept by reference and exposed through getter-only properties, so
 * callers receive the stored array itself.
 */
namespace ServerData {
    public class SettingsQuest {
        /// <summary>
        /// Kept as the raw string from the data. Nothing here splits or checks it, and the parse
        /// constructor passes string.Empty as its fallback.
        /// </summary>
        internal readonly string DailyQuestsGroupsIndexes;
        /// <summary>
        /// The storage that owns this instance. The parse constructor hands it to every element
        /// factory, so nested entries are bound to the same storage.
        /// </summary>
        internal readonly Storage Storage;
        private CaptureEntry[] _AssaultProbs;
        private DailyQuest[] _DailyQuests;
        private KeyValueInt[] _GroupCountLimit;
        private KeyValueInt[] _RunnerVipBonus;
        private KeyValueInt[] _ValourBonus;

        /// <summary>
        /// Backing holder for AssaultPeriod. It is created by a field initializer, which runs
        /// before any constructor body, so every constructor can write its Val directly.
        /// </summary>
        private readonly Assets.Plugins.Common.IntEx AssaultPeriod_countable_helper__ = Assets.Plugins.Common.IntEx
            .Create();

        private readonly Assets.Plugins.Common.IntEx AssaultQuestTime_countable_helper__ =
            Assets.Plugins.Common.IntEx.Create();

        /// <summary>
        /// The integer values are copied into this object's own helpers. The array and string
        /// fields are assigned by reference, so both instances share the same arrays and a change
        /// to an element shows in both.
        /// </summary>
        internal SettingsQuest(SettingsQuest other) {
            Storage = other.Storage;
            AssaultPeriod_countable_helper__.Val = other.AssaultPeriod_countable_helper__.Val;
            _AssaultProbs = other._AssaultProbs;
            AssaultQuestTime_countable_helper__.Val = other.AssaultQuestTime_countable_helper__.Val;
            _GroupCountLimit = other._GroupCountLimit;
            _ValourBonus = other._ValourBonus;
            _RunnerVipBonus = other._RunnerVipBonus;
            DailyQuestsGroupsIndexes = other.DailyQuestsGroupsIndexes;
            _DailyQuests = other._DailyQuests;
        }

        internal SettingsQuest(Storage storage, System.Collections.Generic.Dictionary<string, object> hash) {
            Storage = storage;
            // The reader wraps the dictionary for the array and string fields. The two integers
            // are read with JsonUtils.JsonGetInt straight from the same dictionary, each with 0 as
            // fallback.
            JsonUtils.GetValues a = new JsonUtils.GetValues(null, hash);
            AssaultPeriod_countable_helper__.Val = JsonUtils.JsonGetInt("assaultPeriod", hash, 0);
            // GetArray gets StorageBase.IsValidVersionFilter as its filter and a factory that
            // turns each sub-dictionary into an element bound to the same storage. The same
            // pattern repeats for the other arrays below.
            _AssaultProbs = a.GetArray<CaptureEntry, System.Collections.Generic.Dictionary<string, object>>(
                "assaultProbs", StorageBase.IsValidVersionFilter,
                (System.Collections.Generic.Dictionary<string, object> objHash) => { return new CaptureEntry(storage, objHash); });
            AssaultQuestTime_countable_helper__.Val = JsonUtils.JsonGetInt("assaultQuestTime", hash, 0);
            _GroupCountLimit = a.GetArray<KeyValueInt, System.Collections.Generic.Dictionary<string, object>>(
                "groupCountLimit", StorageBase.IsValidVersionFilter,
                (System.Collections.Generic.Dictionary<string, object> objHash) => { return new KeyValueInt(storage, objHash); });
            _ValourBonus = a.GetArray<KeyValueInt, System.Collections.Generic.Dictionary<string, object>>(
                "valourBonus", StorageBase.IsValidVersionFilter,
                (System.Collections.Generic.Dictionary<string, object> objHash) => { return new KeyValueInt(storage, objHash); });
            _RunnerVipBonus = a.GetArray<KeyValueInt, System.Collections.Generic.Dictionary<string, object>>(
                "runnerVipBonus", StorageBase.IsValidVersionFilter,
                (System.Collections.Generic.Dictionary<string, object> objHash) => { return new KeyValueInt(storage, objHash); });
            // A readonly field may be passed as out here only because this runs inside a
            // constructor.
            a.Get(out DailyQuestsGroupsIndexes, "dailyQuestsGroupsIndexes", string.Empty);
            _DailyQuests = a.GetArray<DailyQuest, System.Collections.Generic.Dictionary<string, object>>("dailyQuests",
                StorageBase.IsValidVersionFilter,
                (System.Collections.Generic.Dictionary<string, object> objHash) => { return new DailyQuest(storage, objHash); });
        }

        /// <summary>
        /// The integers go through the private setters into the helpers. The arrays and the string
        /// are stored as passed, with no copy or null check.
        /// </summary>
        internal SettingsQuest(
            Storage storage, int AssaultPeriod_, CaptureEntry[] AssaultProbs_, int AssaultQuestTime_,
            KeyValueInt[] GroupCountLimit_, KeyValueInt[] ValourBonus_, KeyValueInt[] RunnerVipBonus_,
            string DailyQuestsGroupsIndexes_, DailyQuest[] DailyQuests_) {
            Storage = storage;
            this.AssaultPeriod = AssaultPeriod_;
            _AssaultProbs = AssaultProbs_;
            this.AssaultQuestTime = AssaultQuestTime_;
            _GroupCountLimit = GroupCountLimit_;
            _ValourBonus = ValourBonus_;
            _RunnerVipBonus = RunnerVipBonus_;
            DailyQuestsGroupsIndexes = DailyQuestsGroupsIndexes_;
            _DailyQuests = DailyQuests_;
        }

        /// <summary>
        /// The setter is private, so after construction this value changes only if code inside this
        /// class writes it. The same holds for AssaultQuestTime.
        /// </summary>
        internal int AssaultPeriod {
            get { return AssaultPeriod_countable_helper__.Val; }
            private set { AssaultPeriod_countable_helper__.Val = value; }
        }

        internal CaptureEntry[] AssaultProbs {
            get { return _AssaultProbs; }
        }

        internal int AssaultQuestTime {
            get { return AssaultQuestTime_countable_helper__.Val; }
            private set { AssaultQuestTime_countable_helper__.Val = value; }
        }

        internal DailyQuest[] DailyQuests {
            get { return _DailyQuests; }
        }

        internal KeyValueInt[] GroupCountLimit {
            get { return _GroupCountLimit; }
        }

        internal KeyValueInt[] RunnerVipBonus {
            get { return _RunnerVipBonus; }
        }

        internal KeyValueInt[] ValourBonus {
            get { return _ValourBonus; }
        }

        /// <summary>
        /// Formats each field through Utils.ToString in the order the parse constructor reads them.
        /// The arrays are passed as stored, so their text depends on how Utils.ToString renders
        /// arrays.
        /// </summary>
        public override string ToString() {
            return string.Format(
                "AssaultPeriod={0}, AssaultProbs={1}, AssaultQuestTime={2}, GroupCountLimit={3}, ValourBonus={4}, RunnerVipBonus={5}, DailyQuestsGroupsIndexes={6}, DailyQuests={7}",
                Utils.ToString(AssaultPeriod), Utils.ToString(_AssaultProbs), Utils.ToString(AssaultQuestTime),
                Utils.ToString(_GroupCountLimit), Utils.ToString(_ValourBonus), Utils.ToString(_RunnerVipBonus),
                Utils.ToString(DailyQuestsGroupsIndexes), Utils.ToString(_DailyQuests));
        }
    }
}
