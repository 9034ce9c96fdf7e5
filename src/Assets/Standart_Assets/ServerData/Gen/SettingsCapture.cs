/*
 * Holds capture settings: two timing values, a units-group id, a quest id, and arrays of capture
 * entries and price infos. The timing values live in IntEx holders and are exposed as int
 * properties. The ids are kept as raw ints and resolved against Storage only when Quest or
 * UnitsGroup is read. IsAllLinksValid lets a caller check both ids against Storage before relying
 * on those properties.
 */
namespace ServerData
{
    using Assets.Plugins.Common;
    using System;
    using System.Collections.Generic;

    public class SettingsCapture
    {
        private CapturePriceInfo[] _Prices;
        private CaptureEntry[] _Probs;
        private readonly int _Quest;
        private readonly int _UnitsGroup;
        /// <summary>
        /// Each instance creates its own IntEx holder in the field initializer. Field initializers
        /// run before any constructor body, so constructors can set Val right away.
        /// </summary>
        private readonly IntEx CapturePeriod_countable_helper__ = IntEx.Create();
        private readonly IntEx Coldown_countable_helper__ = IntEx.Create();
        internal readonly global::ServerData.Storage Storage;

        /// <summary>
        /// The timing values are copied into this instance's own holders. The Probs and Prices
        /// arrays end up shared with other by reference.
        /// </summary>
        internal SettingsCapture(SettingsCapture other)
        {
            this.Storage = other.Storage;
            this.CapturePeriod_countable_helper__.Val = other.CapturePeriod_countable_helper__.Val;
            this.Coldown_countable_helper__.Val = other.Coldown_countable_helper__.Val;
            this._UnitsGroup = other._UnitsGroup;
            this._Probs = other._Probs;
            this._Quest = other._Quest;
            this._Prices = other._Prices;
        }

        internal SettingsCapture(global::ServerData.Storage storage, Dictionary<string, object> hash)
        {
            this.Storage = storage;
            JsonUtils.GetValues values = new JsonUtils.GetValues(null, hash);
            // The timing values are read straight from hash with JsonGetInt, falling back to 0
            // when a key is absent. The other fields go through the GetValues reader.
            this.CapturePeriod_countable_helper__.Val = JsonUtils.JsonGetInt("capturePeriod", hash, 0);
            this.Coldown_countable_helper__.Val = JsonUtils.JsonGetInt("coldown", hash, 0);
            values.Get<int>(out this._UnitsGroup, "unitsGroup", 0);
            FuncD<Dictionary<string, object>, CaptureEntry> entryFactory = new FuncD<Dictionary<string, object>, CaptureEntry>(objHash => new CaptureEntry(storage, objHash));
            // Entries of "probs" are filtered with StorageBase.IsValidVersionFilter. Each hash
            // that passes becomes a CaptureEntry bound to the same storage.
            this._Probs = values.GetArray<CaptureEntry, Dictionary<string, object>>("probs", new Predicate<Dictionary<string, object>>(StorageBase.IsValidVersionFilter), entryFactory);
            values.Get<int>(out this._Quest, "quest", 0);
            FuncD<Dictionary<string, object>, CapturePriceInfo> priceFactory = new FuncD<Dictionary<string, object>, CapturePriceInfo>(objHash => new CapturePriceInfo(storage, objHash));
            this._Prices = values.GetArray<CapturePriceInfo, Dictionary<string, object>>("prices", new Predicate<Dictionary<string, object>>(StorageBase.IsValidVersionFilter), priceFactory);
        }

        internal SettingsCapture(global::ServerData.Storage storage, int CapturePeriod_, int Coldown_, int UnitsGroup_, CaptureEntry[] Probs_, int Quest_, CapturePriceInfo[] Prices_)
        {
            this.Storage = storage;
            this.CapturePeriod = CapturePeriod_;
            this.Coldown = Coldown_;
            this._UnitsGroup = UnitsGroup_;
            this._Probs = Probs_;
            this._Quest = Quest_;
            this._Prices = Prices_;
        }

        internal int CapturePeriod
        {
            get => 
                this.CapturePeriod_countable_helper__.Val;
            private set => 
                this.CapturePeriod_countable_helper__.Val = value;
        }

        internal int Coldown
        {
            get => 
                this.Coldown_countable_helper__.Val;
            private set => 
                this.Coldown_countable_helper__.Val = value;
        }

        internal CapturePriceInfo[] Prices =>
            this._Prices;

        internal CaptureEntry[] Probs =>
            this._Probs;

        /// <summary>
        /// Resolved on every read by looking up _Quest in Storage.Quests, so the result follows the
        /// storage as it is at call time. "Quest" is passed as the label.
        /// </summary>
        internal global::ServerData.Quest Quest =>
            Utils.GetFrom<global::ServerData.Quest>(this.Storage.Quests, this._Quest, "Quest");

        internal UnitsGroup UnitsGroup =>
            Utils.GetFrom<UnitsGroup>(this.Storage.UnitsGroups, this._UnitsGroup, "UnitsGroup");

        /// <summary>
        /// Prints the raw ids _UnitsGroup and _Quest rather than going through the Quest or
        /// UnitsGroup lookup properties.
        /// </summary>
        public override string ToString() => 
            $"CapturePeriod={Utils.ToString(this.CapturePeriod)}, Coldown={Utils.ToString(this.Coldown)}, UnitsGroup={Utils.ToString(this._UnitsGroup)}, Probs={Utils.ToString<CaptureEntry>(this._Probs)}, Quest={Utils.ToString(this._Quest)}, Prices={Utils.ToString<CapturePriceInfo>(this._Prices)}";

        /// <summary>
        /// Checks the units-group link first, then the quest link, and returns false at the first
        /// one IsGetFromValid rejects. The Probs and Prices arrays are not examined here.
        /// </summary>
        internal bool IsAllLinksValid()
        {
            if (!Utils.IsGetFromValid<UnitsGroup>(this.Storage.UnitsGroups, this._UnitsGroup, "UnitsGroup"))
            {
                return false;
            }
            if (!Utils.IsGetFromValid<global::ServerData.Quest>(this.Storage.Quests, this._Quest, "Quest"))
            {
                return false;
            }
            return true;
        }
    }
}
