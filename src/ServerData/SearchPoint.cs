/*
 * Holds one search point: a title, a location id, a level requirement, price and drop arrays of
 * BagElement, and an optional open condition. The hash constructor parses each part in turn and
 * hands the open-condition sub-hash to CreateOpenCondition. That method picks a None or
 * FightResult object by its "choice" string, or leaves the condition null. The location id is
 * resolved only when Location is read, and IsAllLinksValid checks it together with whatever
 * GeneratorUtils reports for the open condition.
 */
using System;
using System.Collections.Generic;
using Assets.Plugins.Common;

namespace ServerData
{
    /// <summary>
    /// Search point (mine, ordeal) of a location: its price (with the search time), the items a search finds (its drop: item and
    /// parts) and the fight result that opens it.
    /// </summary>
    public class SearchPoint : ServerDataEntry
    {
        internal readonly Storage Storage;
        internal readonly string Title;
        private readonly int _Location;
        private readonly IntEx LevelReq_countable_helper__ = IntEx.Create();
        private BagElement[] _Price;
        private BagElement[] _Drop;
        /// <summary>
        /// Typed as object because it holds null, a None or a FightResult, so readers have to test
        /// its runtime type.
        /// </summary>
        internal readonly object OpenCondition;

        /// <summary>
        /// Shallow copy: the Price and Drop arrays and the OpenCondition object are shared with
        /// other. Only the IntEx holding LevelReq belongs to this instance, and it receives the
        /// copied value.
        /// </summary>
        internal SearchPoint(SearchPoint other)
            : base(other.Id)
        {
            Storage = other.Storage;
            Title = other.Title;
            _Location = other._Location;
            LevelReq_countable_helper__.Val = other.LevelReq_countable_helper__.Val;
            _Price = other._Price;
            _Drop = other._Drop;
            OpenCondition = other.OpenCondition;
        }

        internal SearchPoint(int id, Storage storage, Dictionary<string, object> hash)
            : base(id)
        {
            // Storage has to be set before CreateOpenCondition runs below, because that method
            // passes the Storage field on to None and FightResult.
            Storage = storage;
            var getValues = new JsonUtils.GetValues(null, hash);
            getValues.Get(out Title, "title", string.Empty);
            getValues.Get(out _Location, "location", 0);
            LevelReq_countable_helper__.Val = JsonUtils.JsonGetInt("levelReq", hash, 0);
            // Each element of the "price" and "drop" arrays passes through
            // StorageBase.IsValidVersionFilter, and the elements it keeps become BagElement
            // instances bound to the same storage.
            _Price = getValues.GetArray("price", StorageBase.IsValidVersionFilter, objHash => new BagElement(storage, objHash));
            _Drop = getValues.GetArray("drop", StorageBase.IsValidVersionFilter, objHash => new BagElement(storage, objHash));
            {
                Dictionary<string, object> openConditionHash;
                // No fallback is given here; CreateOpenCondition accepts a null hash and returns
                // null for it.
                getValues.Get(out openConditionHash, "openCondition");
                OpenCondition = CreateOpenCondition(openConditionHash);
            }
        }

        internal SearchPoint(
            Storage storage,
            int id,
            string Title_,
            int Location_,
            int LevelReq_,
            BagElement[] Price_,
            BagElement[] Drop_,
            object OpenCondition_)
            : base(id)
        {
            Storage = storage;
            Title = Title_;
            _Location = Location_;
            LevelReq = LevelReq_;
            _Price = Price_;
            _Drop = Drop_;
            OpenCondition = OpenCondition_;
        }

        /// <summary>
        /// Fixed to true for every search point, independent of the parsed data.
        /// </summary>
        public override bool IsHasMinMaxVersions
        {
            get { return true; }
        }

        internal Location Location
        {
            // Resolves the stored id against Storage.Locations on every read. It passes this as
            // the first argument, an overload the other lookups here don't use.
            get { return Utils.GetFrom(this, Storage.Locations, _Location, "Location"); }
        }

        internal int LevelReq
        {
            get { return LevelReq_countable_helper__.Val; }
            private set { LevelReq_countable_helper__.Val = value; }
        }

        internal BagElement[] Price
        {
            get { return _Price; }
        }

        internal BagElement[] Drop
        {
            get { return _Drop; }
        }

        public override string ToString()
        {
            return string.Format("Title={0}, Location={1}, LevelReq={2}, Price={3}, Drop={4}, OpenCondition={5}"
                , Utils.ToString(Title)
                , Utils.ToString(_Location)
                , Utils.ToString(LevelReq)
                , Utils.ToString(_Price)
                , Utils.ToString(_Drop)
                , Utils.ToString(OpenCondition)
                );
        }

        internal bool IsAllLinksValid()
        {
            if (!Utils.IsGetFromValid(Storage.Locations, _Location, "Location")) return false;
            // The open condition goes to GeneratorUtils as is, including when it is null.
            if (!GeneratorUtils.IsAllLinksValid(OpenCondition)) return false;
            return true;
        }

        private object CreateOpenCondition(Dictionary<string, object> data)
        {
            // A null hash or one without a "choice" key yields null without logging; only a choice
            // that is present but not recognised is logged.
            if (data == null || !data.ContainsKey("choice")) return null;
            // The comparisons are ordinal and case-sensitive, so a choice of "FightResult" matches
            // neither branch, reaches the log line and gives null.
            var choice = JsonUtils.JsonGet<string>("choice", data);
            if (choice == "none") return new None(Storage, data);
            if (choice == "fightResult") return new FightResult(Storage, data);
            Utils.Log("CreateOpenCondition failed " + choice);
            return null;
        }

        /// <summary>
        /// Keeps only the storage and ignores its data hash, so the fact that it exists is all that
        /// sets it apart from null and FightResult.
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
        /// Holds a parameter kind, a comparison kind and two integers, Value and Count, either read
        /// from a hash or passed in directly.
        /// </summary>
        internal class FightResult
        {
            internal readonly Storage Storage;
            internal readonly ParamTypeE Param;
            internal readonly OpTypeE Operation;
            private readonly IntEx Value_countable_helper__ = IntEx.Create();
            private readonly IntEx Count_countable_helper__ = IntEx.Create();

            internal FightResult(Storage storage, Dictionary<string, object> data)
            {
                Storage = storage;
                var paramName = JsonUtils.JsonGet<string>("param", data, string.Empty);
                // The ifs are independent whole-string matches. A missing, misspelt or differently
                // cased name leaves Param at ParamTypeE.None, the zero default of the field:
                // "Survival" gives ParamTypeE.Survival, while "survival" gives None.
                if (paramName == "Accuracy") Param = ParamTypeE.Accuracy;
                if (paramName == "ShieldDmgAbsorbed") Param = ParamTypeE.ShieldDmgAbsorbed;
                if (paramName == "DamagePerSecond") Param = ParamTypeE.DamagePerSecond;
                if (paramName == "Survival") Param = ParamTypeE.Survival;
                if (paramName == "TotalDamage") Param = ParamTypeE.TotalDamage;
                if (paramName == "TotalDamagePlayer") Param = ParamTypeE.TotalDamagePlayer;
                if (paramName == "TotalDamageAlly") Param = ParamTypeE.TotalDamageAlly;
                var operationName = JsonUtils.JsonGet<string>("operation", data, string.Empty);
                // Same rule for Operation: "GreaterOrEqual" maps to OpTypeE.GreaterOrEqual, and
                // any other text leaves OpTypeE.None.
                if (operationName == "Less") Operation = OpTypeE.Less;
                if (operationName == "LessOrEqual") Operation = OpTypeE.LessOrEqual;
                if (operationName == "Equal") Operation = OpTypeE.Equal;
                if (operationName == "Greater") Operation = OpTypeE.Greater;
                if (operationName == "GreaterOrEqual") Operation = OpTypeE.GreaterOrEqual;
                // Both integers fall back to 0 when their key is absent.
                Value_countable_helper__.Val = JsonUtils.JsonGetInt("value", data, 0);
                Count_countable_helper__.Val = JsonUtils.JsonGetInt("count", data, 0);
            }

            internal FightResult(Storage storage, ParamTypeE param, OpTypeE operation, int value, int count)
            {
                Storage = storage;
                Param = param;
                Operation = operation;
                Value_countable_helper__.Val = value;
                Count_countable_helper__.Val = count;
            }

            internal int Value
            {
                get { return Value_countable_helper__.Val; }
                private set { Value_countable_helper__.Val = value; }
            }

            internal int Count
            {
                get { return Count_countable_helper__.Val; }
                private set { Count_countable_helper__.Val = value; }
            }

            /// <summary>
            /// Only None has an explicit number and the rest count up from it, so Accuracy is 1 and
            /// TotalDamageAlly is 7. Inserting a member renumbers every member after it.
            /// </summary>
            public enum ParamTypeE
            {
                None = 0,
                Accuracy,
                ShieldDmgAbsorbed,
                DamagePerSecond,
                Survival,
                TotalDamage,
                TotalDamagePlayer,
                TotalDamageAlly
            }

            /// <summary>
            /// Numbered the same way, from Less at 1 up to GreaterOrEqual at 5.
            /// </summary>
            public enum OpTypeE
            {
                None = 0,
                Less,
                LessOrEqual,
                Equal,
                Greater,
                GreaterOrEqual
            }
        }
    }
}
