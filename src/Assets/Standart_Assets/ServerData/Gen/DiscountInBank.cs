/*
 * Holds one bank discount entry of the server settings, set once in a constructor and read-only
 * afterwards. The JSON constructor gives each absent key a value of 0 and turns "discountTime"
 * from minutes into a TimeSpan; for example, 90 becomes 1:30:00. ToString lists the four values.
 */
namespace ServerData
{
    using Assets.Plugins.Common;
    using System;
    using System.Collections.Generic;

    // A bank discount of the settings: from a player level, for players under a VIP level, a bonus percent
    // on purchases for a time (minutes in the data).
    public class DiscountInBank
    {
        internal readonly global::ServerData.Storage Storage;
        internal readonly int Level;
        internal readonly int VipLevel;
        internal readonly int BonusPercent;
        internal readonly TimeSpan DiscountTime;

        internal DiscountInBank(global::ServerData.Storage storage, Dictionary<string, object> hash)
        {
            this.Storage = storage;
            JsonUtils.GetValues values = new JsonUtils.GetValues(null, hash);
            values.Get<int>(out this.Level, "level", 0);
            values.Get<int>(out this.VipLevel, "vipLevel", 0);
            values.Get<int>(out this.BonusPercent, "bonusPercent", 0);
            this.DiscountTime = TimeSpan.FromMinutes(values.GetInt("discountTime", 0));
        }

        /// <summary>
        /// This constructor takes the discount time already as a TimeSpan, so no minutes conversion
        /// happens.
        /// </summary>
        internal DiscountInBank(global::ServerData.Storage storage, int Level_, int VipLevel_, int BonusPercent_, TimeSpan DiscountTime_)
        {
            this.Storage = storage;
            this.Level = Level_;
            this.VipLevel = VipLevel_;
            this.BonusPercent = BonusPercent_;
            this.DiscountTime = DiscountTime_;
        }

        public override string ToString() =>
            $"Level={Utils.ToString(this.Level)}, VipLevel={Utils.ToString(this.VipLevel)}, BonusPercent={Utils.ToString(this.BonusPercent)}, DiscountTime={this.DiscountTime}";
    }
}
