/*
 * Describes one resource generator: a bonus id, a min and max count, a lifetime, a cooldown and
 * the zone names it applies to. Values come from a parsed hash, from explicit arguments or from
 * another instance. The bonus id stays a raw int until the Bonus property looks it up in
 * Storage.Bonus, and IsAllLinksValid checks that same id.
 */
using System;
using System.Collections.Generic;
using Assets.Plugins.Common;

namespace ServerData
{
    /// <summary>
    /// Resource generator of a location: every cooldown seconds drops min..max bonuses of the drop in the zones (comma list).
    /// </summary>
    public class ResourceGenPoint
    {
        internal readonly Storage Storage;
        private readonly int _Bonus;
        /// <summary>
        /// Min and Max each live in their own IntEx, created by these initializers before any
        /// constructor body runs, so the constructors and private setters only write Val.
        /// </summary>
        private readonly IntEx Min_countable_helper__ = IntEx.Create();
        private readonly IntEx Max_countable_helper__ = IntEx.Create();
        internal readonly float LifeTime;
        internal readonly float Cooldown;
        internal readonly string[] Zones;

        /// <summary>
        /// Copies field by field. The Zones array is shared with other rather than duplicated, so
        /// writing into one instance's array shows in both.
        /// </summary>
        internal ResourceGenPoint(ResourceGenPoint other)
        {
            Storage = other.Storage;
            _Bonus = other._Bonus;
            Min_countable_helper__.Val = other.Min_countable_helper__.Val;
            Max_countable_helper__.Val = other.Max_countable_helper__.Val;
            LifeTime = other.LifeTime;
            Cooldown = other.Cooldown;
            Zones = other.Zones;
        }

        internal ResourceGenPoint(Storage storage, Dictionary<string, object> hash)
        {
            Storage = storage;
            var getValues = new JsonUtils.GetValues(null, hash);
            getValues.Get(out _Bonus, "bonus", 0);
            Min_countable_helper__.Val = JsonUtils.JsonGetInt("min", hash, 0);
            Max_countable_helper__.Val = JsonUtils.JsonGetInt("max", hash, 0);
            getValues.Get(out LifeTime, "lifeTime", 0.0f);
            getValues.Get(out Cooldown, "cooldown", 0.0f);
            {
                string zonesText;
                getValues.Get(out zonesText, "zones", string.Empty);
                // RemoveEmptyEntries drops empty pieces but trims nothing: "a,,b," gives
                // ["a","b"], "a, b" gives ["a"," b"], and an empty string gives an empty array.
                Zones = zonesText.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            }
        }

        internal ResourceGenPoint(
            Storage storage,
            int Bonus_,
            int Min_,
            int Max_,
            float LifeTime_,
            float Cooldown_,
            string[] Zones_)
        {
            Storage = storage;
            _Bonus = Bonus_;
            Min = Min_;
            Max = Max_;
            LifeTime = LifeTime_;
            Cooldown = Cooldown_;
            Zones = Zones_;
        }

        internal Bonus Bonus
        {
            // Resolves _Bonus against Storage.Bonus on every read instead of caching the record.
            get { return Utils.GetFrom(Storage.Bonus, _Bonus, "Bonus"); }
        }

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

        public override string ToString()
        {
            // Prints the raw bonus id, so ToString performs no Storage lookup.
            return string.Format("Bonus={0}, Min={1}, Max={2}, LifeTime={3}, Cooldown={4}, Zones={5}"
                , Utils.ToString(_Bonus)
                , Utils.ToString(Min)
                , Utils.ToString(Max)
                , Utils.ToString(LifeTime)
                , Utils.ToString(Cooldown)
                , Utils.ToString(Zones)
                );
        }

        internal bool IsAllLinksValid()
        {
            // The bonus is the only id link this type holds, so it is the only check.
            if (!Utils.IsGetFromValid(Storage.Bonus, _Bonus, "Bonus")) return false;
            return true;
        }
    }
}
