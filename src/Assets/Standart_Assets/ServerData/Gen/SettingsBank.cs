/*
 * Holds bank settings read from a server data hash: an array of discount entries and a
 * one-time-offers flag, both tied to the Storage they came from. The hash constructor parses them,
 * the copy constructor clones another instance, and the third constructor takes ready values.
 */
namespace ServerData
{
    using Assets.Plugins.Common;
    using System;
    using System.Collections.Generic;

    public class SettingsBank
    {
        private DiscountInBank[] _Discounts;
        internal readonly bool OneTimeOffersOn;
        internal readonly global::ServerData.Storage Storage;

        /// <summary>
        /// Copies field by field. The discount array is shared by reference with other, not
        /// duplicated.
        /// </summary>
        internal SettingsBank(SettingsBank other)
        {
            this.Storage = other.Storage;
            this._Discounts = other._Discounts;
            this.OneTimeOffersOn = other.OneTimeOffersOn;
        }

        internal SettingsBank(global::ServerData.Storage storage, Dictionary<string, object> hash)
        {
            this.Storage = storage;
            JsonUtils.GetValues values = new JsonUtils.GetValues(null, hash);
            FuncD<Dictionary<string, object>, DiscountInBank> discountFactory = new FuncD<Dictionary<string, object>, DiscountInBank>(objHash => new DiscountInBank(storage, objHash));
            // Each element of the "discounts" list goes through StorageBase.IsValidVersionFilter.
            // The factory then turns each element into a DiscountInBank and hands it the same
            // storage.
            this._Discounts = values.GetArray<DiscountInBank, Dictionary<string, object>>("discounts", new Predicate<Dictionary<string, object>>(StorageBase.IsValidVersionFilter), discountFactory);
            values.Get<bool>(out this.OneTimeOffersOn, "oneTimeOffersOn", false);
        }

        internal SettingsBank(global::ServerData.Storage storage, DiscountInBank[] Discounts_, bool OneTimeOffersOn_)
        {
            this.Storage = storage;
            this._Discounts = Discounts_;
            this.OneTimeOffersOn = OneTimeOffersOn_;
        }

        internal DiscountInBank[] Discounts =>
            this._Discounts;

        public override string ToString() => 
            $"Discounts={Utils.ToString<DiscountInBank>(this._Discounts)}, OneTimeOffersOn={Utils.ToString(this.OneTimeOffersOn)}";
    }
}
