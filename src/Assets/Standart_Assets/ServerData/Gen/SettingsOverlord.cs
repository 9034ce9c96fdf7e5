/*
 * Holds overlord settings parsed from a server data hash. These are capture entries, five
 * IntEx-backed ints (life time, period time, Coldown, minimum level, wave energy), ids of a units
 * group, an Npc and a quest, a replica string and wave bots. The ids stay raw ints and are
 * resolved against Storage only when UnitsGroup, Npc or Quest is read. IsAllLinksValid checks
 * those three ids so a caller can confirm the links before using the lookup properties.
 */
namespace ServerData
{
    using Assets.Plugins.Common;
    using System;
    using System.Collections.Generic;

    public class SettingsOverlord
    {
        /// <summary>
        /// These are ids into Storage collections, kept as ints and resolved by the matching
        /// properties.
        /// </summary>
        private readonly int _Npc;
        private readonly int _Quest;
        private CaptureEntry[] _Probs;
        private readonly int _UnitsGroup;
        private AssaultBot[] _WaveBots;
        /// <summary>
        /// The five IntEx holders are created per instance by field initializers, which run before
        /// any constructor body.
        /// </summary>
        private readonly IntEx Coldown_countable_helper__ = IntEx.Create();
        private readonly IntEx LifeTime_countable_helper__ = IntEx.Create();
        private readonly IntEx MinLevel_countable_helper__ = IntEx.Create();
        private readonly IntEx PeriodTime_countable_helper__ = IntEx.Create();
        internal readonly string Replica;
        internal readonly global::ServerData.Storage Storage;
        private readonly IntEx WaveEnergy_countable_helper__ = IntEx.Create();

        /// <summary>
        /// Ints are copied into this instance's own holders. The Probs and WaveBots arrays are
        /// shared with other by reference.
        /// </summary>
        internal SettingsOverlord(SettingsOverlord other)
        {
            this.Storage = other.Storage;
            this._Probs = other._Probs;
            this.LifeTime_countable_helper__.Val = other.LifeTime_countable_helper__.Val;
            this.PeriodTime_countable_helper__.Val = other.PeriodTime_countable_helper__.Val;
            this.Coldown_countable_helper__.Val = other.Coldown_countable_helper__.Val;
            this.MinLevel_countable_helper__.Val = other.MinLevel_countable_helper__.Val;
            this._UnitsGroup = other._UnitsGroup;
            this._Npc = other._Npc;
            this._Quest = other._Quest;
            this.Replica = other.Replica;
            this.WaveEnergy_countable_helper__.Val = other.WaveEnergy_countable_helper__.Val;
            this._WaveBots = other._WaveBots;
        }

        internal SettingsOverlord(global::ServerData.Storage storage, Dictionary<string, object> hash)
        {
            this.Storage = storage;
            JsonUtils.GetValues values = new JsonUtils.GetValues(null, hash);
            FuncD<Dictionary<string, object>, CaptureEntry> entryFactory = new FuncD<Dictionary<string, object>, CaptureEntry>(objHash => new CaptureEntry(storage, objHash));
            // Each "probs" element passes through StorageBase.IsValidVersionFilter and becomes a
            // CaptureEntry bound to the same storage.
            this._Probs = values.GetArray<CaptureEntry, Dictionary<string, object>>("probs", new Predicate<Dictionary<string, object>>(StorageBase.IsValidVersionFilter), entryFactory);
            // IntEx-backed values come directly from hash with JsonGetInt and 0 as the fallback.
            // Ids and Replica use the GetValues reader with 0 and string.Empty as fallbacks.
            this.LifeTime_countable_helper__.Val = JsonUtils.JsonGetInt("lifeTime", hash, 0);
            this.PeriodTime_countable_helper__.Val = JsonUtils.JsonGetInt("periodTime", hash, 0);
            this.Coldown_countable_helper__.Val = JsonUtils.JsonGetInt("coldown", hash, 0);
            this.MinLevel_countable_helper__.Val = JsonUtils.JsonGetInt("minLevel", hash, 0);
            values.Get<int>(out this._UnitsGroup, "unitsGroup", 0);
            values.Get<int>(out this._Npc, "npc", 0);
            values.Get<int>(out this._Quest, "quest", 0);
            values.Get<string>(out this.Replica, "replica", string.Empty);
            this.WaveEnergy_countable_helper__.Val = JsonUtils.JsonGetInt("waveEnergy", hash, 0);
            FuncD<Dictionary<string, object>, AssaultBot> botFactory = new FuncD<Dictionary<string, object>, AssaultBot>(objHash => new AssaultBot(storage, objHash));
            // Wave bots go through the same filter and are built as AssaultBot, the type
            // SettingsLocationAssault also uses for its bots.
            this._WaveBots = values.GetArray<AssaultBot, Dictionary<string, object>>("waveBots", new Predicate<Dictionary<string, object>>(StorageBase.IsValidVersionFilter), botFactory);
        }

        /// <summary>
        /// Ints go through the private setters into the holders. The arrays and Replica are kept as
        /// passed.
        /// </summary>
        internal SettingsOverlord(global::ServerData.Storage storage, CaptureEntry[] Probs_, int LifeTime_, int PeriodTime_, int Coldown_, int MinLevel_, int UnitsGroup_, int Npc_, int Quest_, string Replica_, int WaveEnergy_, AssaultBot[] WaveBots_)
        {
            this.Storage = storage;
            this._Probs = Probs_;
            this.LifeTime = LifeTime_;
            this.PeriodTime = PeriodTime_;
            this.Coldown = Coldown_;
            this.MinLevel = MinLevel_;
            this._UnitsGroup = UnitsGroup_;
            this._Npc = Npc_;
            this._Quest = Quest_;
            this.Replica = Replica_;
            this.WaveEnergy = WaveEnergy_;
            this._WaveBots = WaveBots_;
        }

        internal int Coldown
        {
            get => 
                this.Coldown_countable_helper__.Val;
            private set => 
                this.Coldown_countable_helper__.Val = value;
        }

        internal int LifeTime
        {
            get => 
                this.LifeTime_countable_helper__.Val;
            private set => 
                this.LifeTime_countable_helper__.Val = value;
        }

        internal int MinLevel
        {
            get => 
                this.MinLevel_countable_helper__.Val;
            private set => 
                this.MinLevel_countable_helper__.Val = value;
        }

        /// <summary>
        /// Looks up _Npc in Storage.Npcs on every read, so the result follows the storage at call
        /// time.
        /// </summary>
        internal Npc Npc =>
            Utils.GetFrom<Npc>(this.Storage.Npcs, this._Npc, "Npc");

        internal int PeriodTime
        {
            get => 
                this.PeriodTime_countable_helper__.Val;
            private set => 
                this.PeriodTime_countable_helper__.Val = value;
        }

        internal CaptureEntry[] Probs =>
            this._Probs;

        /// <summary>
        /// Uses the same lazy lookup for the quest id in Storage.Quests.
        /// </summary>
        internal global::ServerData.Quest Quest =>
            Utils.GetFrom<global::ServerData.Quest>(this.Storage.Quests, this._Quest, "Quest");

        /// <summary>
        /// Uses the same lazy lookup for the units-group id in Storage.UnitsGroups.
        /// </summary>
        internal UnitsGroup UnitsGroup =>
            Utils.GetFrom<UnitsGroup>(this.Storage.UnitsGroups, this._UnitsGroup, "UnitsGroup");

        internal AssaultBot[] WaveBots =>
            this._WaveBots;

        /// <summary>
        /// Only the constructors call the private setter, so WaveEnergy is fixed after
        /// construction.
        /// </summary>
        internal int WaveEnergy
        {
            get => 
                this.WaveEnergy_countable_helper__.Val;
            private set => 
                this.WaveEnergy_countable_helper__.Val = value;
        }

        /// <summary>
        /// Prints the three ids as raw ints instead of the resolved objects.
        /// </summary>
        public override string ToString() => 
            $"Probs={Utils.ToString<CaptureEntry>(this._Probs)}, LifeTime={Utils.ToString(this.LifeTime)}, PeriodTime={Utils.ToString(this.PeriodTime)}, Coldown={Utils.ToString(this.Coldown)}, MinLevel={Utils.ToString(this.MinLevel)}, UnitsGroup={Utils.ToString(this._UnitsGroup)}, Npc={Utils.ToString(this._Npc)}, Quest={Utils.ToString(this._Quest)}, Replica={Utils.ToString(this.Replica)}, WaveEnergy={Utils.ToString(this.WaveEnergy)}, WaveBots={Utils.ToString<AssaultBot>(this._WaveBots)}";

        /// <summary>
        /// Checks the units group, then the Npc, then the quest, and returns false at the first
        /// link IsGetFromValid rejects. A true result means all three passed.
        /// </summary>
        internal bool IsAllLinksValid()
        {
            if (!Utils.IsGetFromValid<UnitsGroup>(this.Storage.UnitsGroups, this._UnitsGroup, "UnitsGroup"))
            {
                return false;
            }
            if (!Utils.IsGetFromValid<Npc>(this.Storage.Npcs, this._Npc, "Npc"))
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
