/*
 * Pairs an item id with a count for a price list, and reads both from a hash with 0 for missing
 * keys. The count sits in an IntEx helper behind the Count property. The item id is resolved
 * against Storage.Items only when Item is read, and IsAllLinksValid checks that id ahead of use.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Assets.Plugins.Common;

namespace ServerData
{
    /// <summary>
    /// Pair item and count for price field.
    /// </summary>
    public class PriceCount
    {
        internal readonly Storage Storage;
        private readonly int _Item;
        private readonly IntEx Count_countable_helper__ = IntEx.Create();

        internal PriceCount(PriceCount other)
        {
            Storage = other.Storage;
            this._Item = other._Item;
            // A new helper from the initializer receives the value, so the copy does not share the
            // helper with its source.
            Count_countable_helper__.Val = other.Count_countable_helper__.Val;
        }

        internal PriceCount(Storage storage, Dictionary<string, object> hash)
        {
            Storage = storage;
            var tmp = new JsonUtils.GetValues(null, hash);
            tmp.Get(out _Item, "item", 0);

            Count_countable_helper__.Val = JsonUtils.JsonGetInt("count", hash, 0);
        }

        internal PriceCount(
            Storage storage,
            int Item_,
            int Count_)
        {
            Storage = storage;
            this._Item = Item_;
            // Goes through the private setter into the helper, which already exists because field
            // initializers run before this body.
            Count = Count_;
        }

        internal int Count
        {
            get { return Count_countable_helper__.Val; }
            private set { Count_countable_helper__.Val = value; }
        }

        internal Item Item
        {
            get { return Utils.GetFrom(Storage.Items, _Item, "Item"); }
        }

        public override string ToString()
        {
            // The item is shown by its raw id.
            return string.Format("Item={0}, Count={1}", Utils.ToString(_Item), Utils.ToString(Count));
        }

        /// <summary>
        /// Convert all ids to pointers in a fields of an object.
        /// </summary>
        /// <returns>True - all ok. False - some error was occurred. <see cref="StorageBase.ProcessErrors(RestrictedStack{ServerException})"/><see cref="ServerDataException"/></returns>
        internal bool IsAllLinksValid()
        {
            if (!(Utils.IsGetFromValid(Storage.Items, _Item, "Item"))) return false;

            return true;
        }
    }
}
