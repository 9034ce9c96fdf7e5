/*
 * Holds one loader-phrase entry: its text, the flags that pick which kind of loading it belongs
 * to, and a level range. An entry is built from a parsed JSON dictionary, from explicit values, or
 * as a copy of another entry. MinLevel and MaxLevel live in IntEx helpers and are read and written
 * only through their Val, so every constructor fills those helpers rather than plain fields.
 */
using System;
using System.Collections.Generic;

namespace ServerData
{
    public class LoaderPhrases : ServerDataEntry
    {
        /// <summary>
        /// Only the Type property produces these values; Battle is what an entry gets when none of
        /// the three flags is set.
        /// </summary>
        internal enum TypeE { Battle, PVP, Runner, TestBattle }

        internal readonly bool IsForPVP;
        internal readonly bool IsForRunner;
        internal readonly bool IsTestBattle;

        internal readonly Storage Storage;

        internal readonly string Text;

        /// <summary>
        /// Copies every field of another entry, keeping its Id and sharing the same Storage
        /// reference.
        /// </summary>
        internal LoaderPhrases(LoaderPhrases other)
            : base(other.Id)
        {
            Storage = other.Storage;
            Text = other.Text;
            IsForPVP = other.IsForPVP;
            IsForRunner = other.IsForRunner;
            IsTestBattle = other.IsTestBattle;
            // This entry's own IntEx helpers already exist because field initializers run before
            // the constructor body, so only the numbers are copied across, not the helper objects.
            MinLevel_countable_helper__.Val = other.MinLevel_countable_helper__.Val;
            MaxLevel_countable_helper__.Val = other.MaxLevel_countable_helper__.Val;
        }

        /// <summary>
        /// The JSON keys read here match the parameter names of the explicit-value constructor
        /// below.
        /// </summary>
        internal LoaderPhrases(int id, Storage storage, Dictionary<string, object> hash)
            : base(id)
        {
            Storage = storage;

            var values = new JsonUtils.GetValues(null, hash);
            values.Get(out Text, "text", string.Empty);
            values.Get(out IsForPVP, "isForPVP", false);
            values.Get(out IsForRunner, "isForRunner", false);
            values.Get(out IsTestBattle, "isTestBattle", false);
            // The level bounds go through JsonUtils.JsonGetInt on the raw hash rather than through
            // the GetValues reader used for the text and flags.
            MinLevel_countable_helper__.Val = JsonUtils.JsonGetInt("minLevel", hash);
            MaxLevel_countable_helper__.Val = JsonUtils.JsonGetInt("maxLevel", hash);
        }

        /// <summary>
        /// The private setters of MinLevel and MaxLevel write into the same IntEx helpers that the
        /// other constructors fill directly.
        /// </summary>
        internal LoaderPhrases(Storage storage, int id,
            // Parameters taken from json
            string Text_,
            bool IsForPVP_,
            bool IsForRunner_,
            bool IsTestBattle_,
            int MinLevel_,
            int MaxLevel_
            )
            :
            base(id)
        {
            Storage = storage;

            // Init parameters taken from json
            Text = Text_;
            IsForPVP = IsForPVP_;
            IsForRunner = IsForRunner_;
            IsTestBattle = IsTestBattle_;
            MinLevel = MinLevel_;
            MaxLevel = MaxLevel_;
        }

        /// <summary>
        /// The flags are checked in a fixed order, so the first true one wins. For example,
        /// IsForPVP = true and IsForRunner = true gives PVP, and all three false gives Battle.
        /// </summary>
        internal TypeE Type
        {
            get
            {
                if (IsForPVP) return TypeE.PVP;
                if (IsForRunner) return TypeE.Runner;
                if (IsTestBattle) return TypeE.TestBattle;
                return TypeE.Battle;
            }
        }

        readonly Assets.Plugins.Common.IntEx MaxLevel_countable_helper__ = Assets.Plugins.Common.IntEx.Create();
        internal int MaxLevel { get { return MaxLevel_countable_helper__.Val; } private set { MaxLevel_countable_helper__.Val = value; } }
        readonly Assets.Plugins.Common.IntEx MinLevel_countable_helper__ = Assets.Plugins.Common.IntEx.Create();
        internal int MinLevel { get { return MinLevel_countable_helper__.Val; } private set { MinLevel_countable_helper__.Val = value; } }

        /// <summary>
        /// The level values are printed from the properties, so the numbers come out of the IntEx
        /// helpers.
        /// </summary>
        public override string ToString()
        {
            return string.Format("Text={0}, IsForPVP={1}, IsForRunner={2}, IsTestBattle={3}, MinLevel={4}, MaxLevel={5}",
                Utils.ToString(Text),
                Utils.ToString(IsForPVP),
                Utils.ToString(IsForRunner),
                Utils.ToString(IsTestBattle),
                Utils.ToString(MinLevel),
                Utils.ToString(MaxLevel)
            );
        }
    }
}
