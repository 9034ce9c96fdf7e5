/*
 * Holds one rule that may apply to a force-out PvP fight as a ServerDataEntry keyed by id: a
 * title, a probability and the rule type. The probability lives in an IntEx helper and is reached
 * through Probability, whose setter is private. Rules are built by copying another entry with the
 * same id, from a JSON hash, or from explicit values.
 */
using System;
using System.Collections.Generic;
using Assets.Plugins.Common;

namespace ServerData
{
    /// <summary>
    /// Rule of the next force-out PvP fight (what may not or must be used) and its probability.
    /// </summary>
    public class ForceOutPVPBonus : ServerDataEntry
    {
        internal readonly Storage Storage;
        internal readonly string Title;
        private readonly IntEx Probability_countable_helper__ = IntEx.Create();
        internal readonly BonusTypeE BonusType;

        internal ForceOutPVPBonus(ForceOutPVPBonus other)
            : base(other.Id)
        {
            Storage = other.Storage;
            Title = other.Title;
            Probability_countable_helper__.Val = other.Probability_countable_helper__.Val;
            BonusType = other.BonusType;
        }

        internal ForceOutPVPBonus(int id, Storage storage, Dictionary<string, object> hash)
            : base(id)
        {
            Storage = storage;
            var getValues = new JsonUtils.GetValues(null, hash);
            getValues.Get(out Title, "title", string.Empty);
            // Read with JsonUtils.JsonGetInt straight from the hash, defaulting to 0 when the key
            // is absent; no range is enforced.
            Probability_countable_helper__.Val = JsonUtils.JsonGetInt("probability", hash, 0);
            // A missing "bonusType" key gives 0, which matches no named rule, not even None.
            BonusType = (BonusTypeE)Enum.ToObject(typeof(BonusTypeE), getValues.GetInt("bonusType", 0));
        }

        internal ForceOutPVPBonus(
            Storage storage,
            int id,
            string Title_,
            int Probability_,
            BonusTypeE BonusType_)
            : base(id)
        {
            Storage = storage;
            Title = Title_;
            Probability = Probability_;
            BonusType = BonusType_;
        }

        internal int Probability
        {
            get { return Probability_countable_helper__.Val; }
            private set { Probability_countable_helper__.Val = value; }
        }

        public override string ToString()
        {
            return string.Format("Title={0}, Probability={1}, BonusType={2}"
                , Utils.ToString(Title)
                , Utils.ToString(Probability)
                , Utils.ToString((object)BonusType)
                );
        }

        public enum BonusTypeE
        {
            DontUseAlly = 1,
            DontUseGrenades = 2,
            /// <summary>
            /// Its value 3 equals DontUseAlly (1) plus DontUseGrenades (2), though the enum carries
            /// no Flags attribute.
            /// </summary>
            DontUseGrenadesAndAlly = 3,
            DontUseMedpacks = 4,
            UseMachinegun = 5,
            UseShotgun = 6,
            UseHeavygun = 7,
            None = int.MaxValue
        }
    }
}
