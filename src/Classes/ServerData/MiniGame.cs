/*
 * Holds one mini-game entry: its title and images, tuning numbers for the different game kinds, a
 * few flags, and a link to a drop bonus stored as a raw id. The constructors build an entry from a
 * parsed JSON dictionary, from explicit values, or by copying another entry. The integer settings
 * live in IntEx helpers reached through Val. The Type property works out which game kind applies
 * from those settings. The drop id is only resolved against Storage.Bonus when Drop is read, and
 * IsAllLinksValid checks in advance that it resolves.
 */
using System;
using System.Collections.Generic;

namespace ServerData
{
    public class MiniGame : ServerDataEntry
    {
        public enum GameTypeE { Colors, Pair, Chain }

        /// <summary>
        /// Easy to Impossible carry the values 1 to 4. None is Int32.MaxValue, and Type treats that
        /// value as the sign of "no pair game".
        /// </summary>
        public enum PairGameDifficultyE
        {
            Easy = 1,
            Normal = 2,
            Hard = 3,
            Impossible = 4,
            None = Int32.MaxValue,
        }

        internal readonly bool Detonate;

        internal readonly string Image;

        internal readonly bool IsDominatorHackType;

        internal readonly bool Monster;

        internal readonly bool Organic;

        internal readonly PairGameDifficultyE PairGameDifficulty;

        internal readonly Storage Storage;

        internal readonly string SwfName;

        internal readonly string Title;

        /// <summary>
        /// Raw bonus id. The Drop property turns it into a Bonus, and ToString prints it as the
        /// plain id.
        /// </summary>
        readonly int _Drop;

        /// <summary>
        /// Copies every field of another entry under the same Id and shares its Storage reference.
        /// </summary>
        internal MiniGame(MiniGame other)
            : base(other.Id)
        {
            Storage = other.Storage;
            Title = other.Title;
            // Only the numbers are copied. This instance's helpers were already created by its
            // field initializers before this body ran.
            ColorsCount_countable_helper__.Val = other.ColorsCount_countable_helper__.Val;
            Timeout_countable_helper__.Val = other.Timeout_countable_helper__.Val;
            _Drop = other._Drop;
            Image = other.Image;
            SwfName = other.SwfName;
            ChainLength_countable_helper__.Val = other.ChainLength_countable_helper__.Val;
            ChainShowElementTime_countable_helper__.Val = other.ChainShowElementTime_countable_helper__.Val;
            IsDominatorHackType = other.IsDominatorHackType;
            Detonate = other.Detonate;
            Monster = other.Monster;
            Organic = other.Organic;
            PairGameDifficulty = other.PairGameDifficulty;
        }

        /// <summary>
        /// The JSON keys read here match the parameter names of the explicit-value constructor
        /// below.
        /// </summary>
        internal MiniGame(int id, Storage storage, Dictionary<string, object> hash)
            : base(id)
        {
            Storage = storage;

            var values = new JsonUtils.GetValues(null, hash);
            values.Get(out Title, "title", string.Empty);
            ColorsCount_countable_helper__.Val = JsonUtils.JsonGetInt("colorsCount", hash);
            Timeout_countable_helper__.Val = JsonUtils.JsonGetInt("timeout", hash);
            values.Get(out _Drop, "drop", 0);
            values.Get(out Image, "image", string.Empty);
            values.Get(out SwfName, "swfName", string.Empty);
            ChainLength_countable_helper__.Val = JsonUtils.JsonGetInt("chainLength", hash);
            ChainShowElementTime_countable_helper__.Val = JsonUtils.JsonGetInt("chainShowElementTime", hash);
            values.Get(out IsDominatorHackType, "isDominatorHackType", false);
            values.Get(out Detonate, "detonate", false);
            values.Get(out Monster, "monster", false);
            values.Get(out Organic, "organic", false);
            // Enum.ToObject does not check that the integer is a named member. A value of 0, for
            // example, becomes an unnamed PairGameDifficultyE value that is not None.
            PairGameDifficulty = (PairGameDifficultyE)Enum.ToObject(typeof(PairGameDifficultyE), values.GetInt("pairGameDifficulty", 0));
        }

        /// <summary>
        /// ColorsCount, Timeout, ChainLength and ChainShowElementTime are set through private
        /// setters that write into the IntEx helpers.
        /// </summary>
        internal MiniGame(Storage storage, int id,
            // Parameters taken from json
            string Title_,
            int ColorsCount_,
            int Timeout_,
            int Drop_,
            string Image_,
            string SwfName_,
            int ChainLength_,
            int ChainShowElementTime_,
            bool IsDominatorHackType_,
            bool Detonate_,
            bool Monster_,
            bool Organic_,
            PairGameDifficultyE PairGameDifficulty_
            )
            :
            base(id)
        {
            Storage = storage;

            // Init parameters taken from json
            Title = Title_;
            ColorsCount = ColorsCount_;
            Timeout = Timeout_;
            _Drop = Drop_;
            Image = Image_;
            SwfName = SwfName_;
            ChainLength = ChainLength_;
            ChainShowElementTime = ChainShowElementTime_;
            IsDominatorHackType = IsDominatorHackType_;
            Detonate = Detonate_;
            Monster = Monster_;
            Organic = Organic_;
            PairGameDifficulty = PairGameDifficulty_;
        }

        /// <summary>
        /// The checks run in this order: ColorsCount first, then ChainLength, then
        /// PairGameDifficulty. For example, ColorsCount = 3 with ChainLength = 5 gives Colors,
        /// while ColorsCount = 0 with ChainLength = 5 gives Chain.
        /// </summary>
        public GameTypeE Type
        {
            get
            {
                if (ColorsCount > 0) return GameTypeE.Colors;
                if (ChainLength > 0) return GameTypeE.Chain;
                // Any difficulty other than Int32.MaxValue counts as a pair game, including
                // unnamed values such as 0.
                if (PairGameDifficulty != PairGameDifficultyE.None) return GameTypeE.Pair;
                // When no setting marks a game kind, Invs.Inv is called with the message and Id,
                // and the getter still returns Chain.
                Invs.Inv(false, "Unknown game type", Id);
                return GameTypeE.Chain;
            }
        }

        readonly Assets.Plugins.Common.IntEx ChainLength_countable_helper__ = Assets.Plugins.Common.IntEx.Create();
        internal int ChainLength { get { return ChainLength_countable_helper__.Val; } private set { ChainLength_countable_helper__.Val = value; } }
        readonly Assets.Plugins.Common.IntEx ChainShowElementTime_countable_helper__ = Assets.Plugins.Common.IntEx.Create();
        internal int ChainShowElementTime { get { return ChainShowElementTime_countable_helper__.Val; } private set { ChainShowElementTime_countable_helper__.Val = value; } }
        readonly Assets.Plugins.Common.IntEx ColorsCount_countable_helper__ = Assets.Plugins.Common.IntEx.Create();
        internal int ColorsCount { get { return ColorsCount_countable_helper__.Val; } private set { ColorsCount_countable_helper__.Val = value; } }

        /// <summary>
        /// The lookup in Storage.Bonus happens on every read and is not cached. The "Drop" string
        /// is passed to GetFrom together with the id.
        /// </summary>
        internal Bonus Drop { get { return (this as ServerDataEntry).GetFrom(Storage.Bonus, _Drop, "Drop"); } }

        readonly Assets.Plugins.Common.IntEx Timeout_countable_helper__ = Assets.Plugins.Common.IntEx.Create();
        internal int Timeout { get { return Timeout_countable_helper__.Val; } private set { Timeout_countable_helper__.Val = value; } }

        /// <summary>
        /// Drop is printed as the stored id, so calling ToString never triggers a Bonus lookup.
        /// </summary>
        public override string ToString()
        {
            return string.Format("Title={0}, ColorsCount={1}, Timeout={2}, Drop={3}, Image={4}, SwfName={5}, ChainLength={6}, ChainShowElementTime={7}, IsDominatorHackType={8}, Detonate={9}, Monster={10}, Organic={11}, PairGameDifficulty={12}",
                Utils.ToString(Title),
                Utils.ToString(ColorsCount),
                Utils.ToString(Timeout),
                Utils.ToString(_Drop),
                Utils.ToString(Image),
                Utils.ToString(SwfName),
                Utils.ToString(ChainLength),
                Utils.ToString(ChainShowElementTime),
                Utils.ToString(IsDominatorHackType),
                Utils.ToString(Detonate),
                Utils.ToString(Monster),
                Utils.ToString(Organic),
                Utils.ToString((object)PairGameDifficulty)
            );
        }

        /// <summary>
        /// Drop is the only link checked, so the result is simply whether _Drop resolves in
        /// Storage.Bonus.
        /// </summary>
        internal bool IsAllLinksValid()
        {
            if (!Utils.IsGetFromValid(Storage.Bonus, _Drop, "Drop")) return false;

            return true;
        }
    }
}
