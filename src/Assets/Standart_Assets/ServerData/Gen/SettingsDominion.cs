/*
 * Holds dominion settings parsed from a server data hash. These are seven int values in IntEx
 * holders (timings, chain sizes, max level), two strings, the ids of a Bonus drop and an Npc, and
 * arrays of capture entries and break prices. The hash constructor fills all of them, the copy
 * constructor clones another instance, and the third constructor takes each value as an argument.
 * Drop and Npc are resolved against Storage on each access, and IsAllLinksValid checks those two
 * ids.
 */
namespace ServerData
{
    using Assets.Plugins.Common;
    using System;
    using System.Collections.Generic;

    public class SettingsDominion
    {
        private PriceCount[] _BreakPrice;
        private readonly int _Drop;
        private readonly int _Npc;
        private CaptureEntry[] _Probs;
        /// <summary>
        /// There is one IntEx holder per numeric setting. Field initializers create them all before
        /// any constructor body runs, so the private setters and the copy constructor can write Val
        /// directly.
        /// </summary>
        private readonly IntEx BreakTimeout_countable_helper__ = IntEx.Create();
        private readonly IntEx CapturePeriod_countable_helper__ = IntEx.Create();
        private readonly IntEx ChainLength_countable_helper__ = IntEx.Create();
        private readonly IntEx ChainShowElementTime_countable_helper__ = IntEx.Create();
        private readonly IntEx Coldown_countable_helper__ = IntEx.Create();
        private readonly IntEx Duration_countable_helper__ = IntEx.Create();
        private readonly IntEx MaxLevel_countable_helper__ = IntEx.Create();
        /// <summary>
        /// Replica and SwfName are readonly fields set once in a constructor. In the hash
        /// constructor, string.Empty is passed as their fallback when the key is missing.
        /// </summary>
        internal readonly string Replica;
        internal readonly global::ServerData.Storage Storage;
        internal readonly string SwfName;

        /// <summary>
        /// Numeric values are copied into fresh holders owned by this instance. The Probs and
        /// BreakPrice arrays and the strings are shared with other by reference.
        /// </summary>
        internal SettingsDominion(SettingsDominion other)
        {
            this.Storage = other.Storage;
            this.CapturePeriod_countable_helper__.Val = other.CapturePeriod_countable_helper__.Val;
            this.Coldown_countable_helper__.Val = other.Coldown_countable_helper__.Val;
            this.SwfName = other.SwfName;
            this._Probs = other._Probs;
            this.Duration_countable_helper__.Val = other.Duration_countable_helper__.Val;
            this._Drop = other._Drop;
            this.Replica = other.Replica;
            this._Npc = other._Npc;
            this.ChainLength_countable_helper__.Val = other.ChainLength_countable_helper__.Val;
            this.ChainShowElementTime_countable_helper__.Val = other.ChainShowElementTime_countable_helper__.Val;
            this.BreakTimeout_countable_helper__.Val = other.BreakTimeout_countable_helper__.Val;
            this._BreakPrice = other._BreakPrice;
            this.MaxLevel_countable_helper__.Val = other.MaxLevel_countable_helper__.Val;
        }

        internal SettingsDominion(global::ServerData.Storage storage, Dictionary<string, object> hash)
        {
            this.Storage = storage;
            JsonUtils.GetValues values = new JsonUtils.GetValues(null, hash);
            // IntEx-backed values come straight from hash via JsonGetInt with 0 as the fallback.
            // Ids, strings and arrays are read through the GetValues reader instead.
            this.CapturePeriod_countable_helper__.Val = JsonUtils.JsonGetInt("capturePeriod", hash, 0);
            this.Coldown_countable_helper__.Val = JsonUtils.JsonGetInt("coldown", hash, 0);
            values.Get<string>(out this.SwfName, "swfName", string.Empty);
            FuncD<Dictionary<string, object>, CaptureEntry> entryFactory = new FuncD<Dictionary<string, object>, CaptureEntry>(objHash => new CaptureEntry(storage, objHash));
            // Each "probs" element passes through StorageBase.IsValidVersionFilter, and the
            // factory builds a CaptureEntry from it with the same storage.
            this._Probs = values.GetArray<CaptureEntry, Dictionary<string, object>>("probs", new Predicate<Dictionary<string, object>>(StorageBase.IsValidVersionFilter), entryFactory);
            this.Duration_countable_helper__.Val = JsonUtils.JsonGetInt("duration", hash, 0);
            values.Get<int>(out this._Drop, "drop", 0);
            values.Get<string>(out this.Replica, "replica", string.Empty);
            values.Get<int>(out this._Npc, "npc", 0);
            this.ChainLength_countable_helper__.Val = JsonUtils.JsonGetInt("chainLength", hash, 0);
            this.ChainShowElementTime_countable_helper__.Val = JsonUtils.JsonGetInt("chainShowElementTime", hash, 0);
            this.BreakTimeout_countable_helper__.Val = JsonUtils.JsonGetInt("breakTimeout", hash, 0);
            FuncD<Dictionary<string, object>, PriceCount> priceFactory = new FuncD<Dictionary<string, object>, PriceCount>(objHash => new PriceCount(storage, objHash));
            // "breakPrice" follows the same pattern: filtered hashes become PriceCount objects
            // tied to this storage.
            this._BreakPrice = values.GetArray<PriceCount, Dictionary<string, object>>("breakPrice", new Predicate<Dictionary<string, object>>(StorageBase.IsValidVersionFilter), priceFactory);
            this.MaxLevel_countable_helper__.Val = JsonUtils.JsonGetInt("maxLevel", hash, 0);
        }

        /// <summary>
        /// Sets the IntEx-backed values through the private property setters, which write into the
        /// holders created by the field initializers. Arrays and strings are kept as passed.
        /// </summary>
        internal SettingsDominion(global::ServerData.Storage storage, int CapturePeriod_, int Coldown_, string SwfName_, CaptureEntry[] Probs_, int Duration_, int Drop_, string Replica_, int Npc_, int ChainLength_, int ChainShowElementTime_, int BreakTimeout_, PriceCount[] BreakPrice_, int MaxLevel_)
        {
            this.Storage = storage;
            this.CapturePeriod = CapturePeriod_;
            this.Coldown = Coldown_;
            this.SwfName = SwfName_;
            this._Probs = Probs_;
            this.Duration = Duration_;
            this._Drop = Drop_;
            this.Replica = Replica_;
            this._Npc = Npc_;
            this.ChainLength = ChainLength_;
            this.ChainShowElementTime = ChainShowElementTime_;
            this.BreakTimeout = BreakTimeout_;
            this._BreakPrice = BreakPrice_;
            this.MaxLevel = MaxLevel_;
        }

        internal PriceCount[] BreakPrice =>
            this._BreakPrice;

        /// <summary>
        /// Only the constructors call the private setter, so the value is fixed after construction;
        /// the same holds for the other IntEx-backed properties here.
        /// </summary>
        internal int BreakTimeout
        {
            get => 
                this.BreakTimeout_countable_helper__.Val;
            private set => 
                this.BreakTimeout_countable_helper__.Val = value;
        }

        internal int CapturePeriod
        {
            get => 
                this.CapturePeriod_countable_helper__.Val;
            private set => 
                this.CapturePeriod_countable_helper__.Val = value;
        }

        internal int ChainLength
        {
            get => 
                this.ChainLength_countable_helper__.Val;
            private set => 
                this.ChainLength_countable_helper__.Val = value;
        }

        internal int ChainShowElementTime
        {
            get => 
                this.ChainShowElementTime_countable_helper__.Val;
            private set => 
                this.ChainShowElementTime_countable_helper__.Val = value;
        }

        internal int Coldown
        {
            get => 
                this.Coldown_countable_helper__.Val;
            private set => 
                this.Coldown_countable_helper__.Val = value;
        }

        /// <summary>
        /// Looks up _Drop in Storage.Bonus on every read. Only the id is stored, so the result
        /// follows whatever Storage holds at call time.
        /// </summary>
        internal Bonus Drop =>
            Utils.GetFrom<Bonus>(this.Storage.Bonus, this._Drop, "Drop");

        internal int Duration
        {
            get => 
                this.Duration_countable_helper__.Val;
            private set => 
                this.Duration_countable_helper__.Val = value;
        }

        internal int MaxLevel
        {
            get => 
                this.MaxLevel_countable_helper__.Val;
            private set => 
                this.MaxLevel_countable_helper__.Val = value;
        }

        /// <summary>
        /// Uses the same lazy lookup as Drop, this time finding _Npc in Storage.Npcs.
        /// </summary>
        internal Npc Npc =>
            Utils.GetFrom<Npc>(this.Storage.Npcs, this._Npc, "Npc");

        internal CaptureEntry[] Probs =>
            this._Probs;

        /// <summary>
        /// Prints Drop and Npc as the raw ids _Drop and _Npc, without going through the lookup
        /// properties.
        /// </summary>
        public override string ToString() => 
            $"CapturePeriod={Utils.ToString(this.CapturePeriod)}, Coldown={Utils.ToString(this.Coldown)}, SwfName={Utils.ToString(this.SwfName)}, Probs={Utils.ToString<CaptureEntry>(this._Probs)}, Duration={Utils.ToString(this.Duration)}, Drop={Utils.ToString(this._Drop)}, Replica={Utils.ToString(this.Replica)}, Npc={Utils.ToString(this._Npc)}, ChainLength={Utils.ToString(this.ChainLength)}, ChainShowElementTime={Utils.ToString(this.ChainShowElementTime)}, BreakTimeout={Utils.ToString(this.BreakTimeout)}, BreakPrice={Utils.ToString<PriceCount>(this._BreakPrice)}, MaxLevel={Utils.ToString(this.MaxLevel)}";

        /// <summary>
        /// Validates the Drop link before the Npc link and stops at the first one IsGetFromValid
        /// rejects. Arrays and the other values are not checked.
        /// </summary>
        internal bool IsAllLinksValid()
        {
            if (!Utils.IsGetFromValid<Bonus>(this.Storage.Bonus, this._Drop, "Drop"))
            {
                return false;
            }
            if (!Utils.IsGetFromValid<Npc>(this.Storage.Npcs, this._Npc, "Npc"))
            {
                return false;
            }
            return true;
        }
    }
}
