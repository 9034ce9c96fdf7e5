/*
 * Holds settings for a location assault: spawn delay and minimum and maximum tap damage in IntEx
 * holders, plus arrays of waves, bots and paths built from nested hashes. The hash constructor
 * parses them, the copy constructor clones another instance, and the third constructor takes ready
 * values. The class keeps no id links into Storage and defines no IsAllLinksValid.
 */
namespace ServerData
{
    using Assets.Plugins.Common;
    using System;
    using System.Collections.Generic;

    public class SettingsLocationAssault
    {
        private AssaultBot[] _Bots;
        private AssaultPath[] _Pathes;
        private AssaultWave[] _Waves;
        /// <summary>
        /// Each holder is created per instance by its field initializer before any constructor
        /// runs.
        /// </summary>
        private readonly IntEx MaxTapDamage_countable_helper__ = IntEx.Create();
        private readonly IntEx MinTapDamage_countable_helper__ = IntEx.Create();
        private readonly IntEx SpawnDelay_countable_helper__ = IntEx.Create();
        internal readonly global::ServerData.Storage Storage;

        /// <summary>
        /// Damage and delay values are copied into this instance's own holders. Waves, Bots and
        /// Pathes stay shared with other by reference.
        /// </summary>
        internal SettingsLocationAssault(SettingsLocationAssault other)
        {
            this.Storage = other.Storage;
            this.SpawnDelay_countable_helper__.Val = other.SpawnDelay_countable_helper__.Val;
            this.MinTapDamage_countable_helper__.Val = other.MinTapDamage_countable_helper__.Val;
            this.MaxTapDamage_countable_helper__.Val = other.MaxTapDamage_countable_helper__.Val;
            this._Waves = other._Waves;
            this._Bots = other._Bots;
            this._Pathes = other._Pathes;
        }

        internal SettingsLocationAssault(global::ServerData.Storage storage, Dictionary<string, object> hash)
        {
            this.Storage = storage;
            JsonUtils.GetValues values = new JsonUtils.GetValues(null, hash);
            // The three ints are read directly from hash with JsonGetInt, each falling back to 0
            // if its key is missing.
            this.SpawnDelay_countable_helper__.Val = JsonUtils.JsonGetInt("spawnDelay", hash, 0);
            this.MinTapDamage_countable_helper__.Val = JsonUtils.JsonGetInt("minTapDamage", hash, 0);
            this.MaxTapDamage_countable_helper__.Val = JsonUtils.JsonGetInt("maxTapDamage", hash, 0);
            FuncD<Dictionary<string, object>, AssaultWave> waveFactory = new FuncD<Dictionary<string, object>, AssaultWave>(objHash => new AssaultWave(storage, objHash));
            // The key here is "Waves" with a capital W, while "bots" and "pathes" are lower-case.
            // Each key string has to match the data exactly as written.
            this._Waves = values.GetArray<AssaultWave, Dictionary<string, object>>("Waves", new Predicate<Dictionary<string, object>>(StorageBase.IsValidVersionFilter), waveFactory);
            FuncD<Dictionary<string, object>, AssaultBot> botFactory = new FuncD<Dictionary<string, object>, AssaultBot>(objHash => new AssaultBot(storage, objHash));
            // Bots and paths follow the same pattern: elements pass IsValidVersionFilter, and the
            // factory builds each one with the same storage.
            this._Bots = values.GetArray<AssaultBot, Dictionary<string, object>>("bots", new Predicate<Dictionary<string, object>>(StorageBase.IsValidVersionFilter), botFactory);
            FuncD<Dictionary<string, object>, AssaultPath> pathFactory = new FuncD<Dictionary<string, object>, AssaultPath>(objHash => new AssaultPath(storage, objHash));
            this._Pathes = values.GetArray<AssaultPath, Dictionary<string, object>>("pathes", new Predicate<Dictionary<string, object>>(StorageBase.IsValidVersionFilter), pathFactory);
        }

        /// <summary>
        /// The private setters store the int arguments into the holders. The arrays are kept as
        /// passed, not copied.
        /// </summary>
        internal SettingsLocationAssault(global::ServerData.Storage storage, int SpawnDelay_, int MinTapDamage_, int MaxTapDamage_, AssaultWave[] Waves_, AssaultBot[] Bots_, AssaultPath[] Pathes_)
        {
            this.Storage = storage;
            this.SpawnDelay = SpawnDelay_;
            this.MinTapDamage = MinTapDamage_;
            this.MaxTapDamage = MaxTapDamage_;
            this._Waves = Waves_;
            this._Bots = Bots_;
            this._Pathes = Pathes_;
        }

        internal AssaultBot[] Bots =>
            this._Bots;

        /// <summary>
        /// Only the constructors call the private setter, so MaxTapDamage does not change after
        /// construction.
        /// </summary>
        internal int MaxTapDamage
        {
            get => 
                this.MaxTapDamage_countable_helper__.Val;
            private set => 
                this.MaxTapDamage_countable_helper__.Val = value;
        }

        internal int MinTapDamage
        {
            get => 
                this.MinTapDamage_countable_helper__.Val;
            private set => 
                this.MinTapDamage_countable_helper__.Val = value;
        }

        internal AssaultPath[] Pathes =>
            this._Pathes;

        internal int SpawnDelay
        {
            get => 
                this.SpawnDelay_countable_helper__.Val;
            private set => 
                this.SpawnDelay_countable_helper__.Val = value;
        }

        internal AssaultWave[] Waves =>
            this._Waves;

        /// <summary>
        /// Lists the three ints and all three arrays in the same order the hash constructor reads
        /// them.
        /// </summary>
        public override string ToString() => 
            $"SpawnDelay={Utils.ToString(this.SpawnDelay)}, MinTapDamage={Utils.ToString(this.MinTapDamage)}, MaxTapDamage={Utils.ToString(this.MaxTapDamage)}, Waves={Utils.ToString<AssaultWave>(this._Waves)}, Bots={Utils.ToString<AssaultBot>(this._Bots)}, Pathes={Utils.ToString<AssaultPath>(this._Pathes)}";
    }
}
