/*
 * Holds a weapon's accuracy values for near, middle and far distance, plus a flag for crits at
 * near range, as a ServerDataEntry keyed by id. It is built by copying another entry with the same
 * id, by reading a JSON hash, or from explicit values, and, unlike the linked entries, it resolves
 * nothing through Storage.
 */
using System;
using System.Collections.Generic;
using Assets.Plugins.Common;

namespace ServerData
{
    /// <summary>
    /// Accuracy percent of a weapon at near, middle and far distance.
    /// </summary>
    public class DistanceAccuracy : ServerDataEntry
    {
        internal readonly Storage Storage;
        internal readonly float Near;
        internal readonly float Middle;
        internal readonly float Far;
        internal readonly bool CritOnNear;

        internal DistanceAccuracy(DistanceAccuracy other)
            : base(other.Id)
        {
            Storage = other.Storage;
            Near = other.Near;
            Middle = other.Middle;
            Far = other.Far;
            CritOnNear = other.CritOnNear;
        }

        internal DistanceAccuracy(int id, Storage storage, Dictionary<string, object> hash)
            : base(id)
        {
            Storage = storage;
            var getValues = new JsonUtils.GetValues(null, hash);
            // Each distance defaults to 0 when its key is absent, and CritOnNear defaults to
            // false; the values are not range-checked here.
            getValues.Get(out Near, "near", 0.0f);
            getValues.Get(out Middle, "middle", 0.0f);
            getValues.Get(out Far, "far", 0.0f);
            getValues.Get(out CritOnNear, "critOnNear", false);
        }

        internal DistanceAccuracy(
            Storage storage,
            int id,
            float Near_,
            float Middle_,
            float Far_,
            bool CritOnNear_)
            : base(id)
        {
            Storage = storage;
            Near = Near_;
            Middle = Middle_;
            Far = Far_;
            CritOnNear = CritOnNear_;
        }

        public override string ToString()
        {
            return string.Format("Near={0}, Middle={1}, Far={2}, CritOnNear={3}"
                , Utils.ToString(Near)
                , Utils.ToString(Middle)
                , Utils.ToString(Far)
                , Utils.ToString(CritOnNear)
                );
        }
    }
}
