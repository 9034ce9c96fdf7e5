using System;
using System.Collections.Generic;
using Assets.Plugins.Common;

namespace ServerData
{
    /// <summary>
    /// Item of the inventory store and the player level from which it is offered.
    /// </summary>
    public class StoreInv : ServerDataEntry
    {
        /// <summary>
        /// Shared reference used to look up the item; the copy constructor hands the same Storage
        /// to the copy.
        /// </summary>
        internal readonly Storage Storage;
        /// <summary>
        /// Holds only the item id, which is looked up in Storage.Items by the Item property.
        /// </summary>
        private readonly int _Item;
        /// <summary>
        /// Backing holder for MinLevel; each instance creates its own, and the MinLevel property
        /// reads and writes its Val.
        /// </summary>
        private readonly IntEx MinLevel_countable_helper__ = IntEx.Create();

        internal StoreInv(StoreInv other)
            : base(other.Id)
        {
            Storage = other.Storage;
            _Item = other._Item;
            // Copies the level value into this instance's own holder, so the copy and the source
            // do not share it.
            MinLevel_countable_helper__.Val = other.MinLevel_countable_helper__.Val;
        }

        internal StoreInv(int id, Storage storage, Dictionary<string, object> hash)
            : base(id)
        {
            Storage = storage;
            // Reads the "item" and "minLevel" entries from the hash, passing 0 as the fallback
            // argument.
            var getValues = new JsonUtils.GetValues(null, hash);
            getValues.Get(out _Item, "item", 0);
            MinLevel_countable_helper__.Val = JsonUtils.JsonGetInt("minLevel", hash, 0);
        }

        internal StoreInv(
            Storage storage,
            int id,
            int Item_,
            int MinLevel_)
            : base(id)
        {
            Storage = storage;
            _Item = Item_;
            MinLevel = MinLevel_;
        }

        internal Item Item
        {
            // The item is fetched from Storage on each access rather than being stored on this
            // object.
            get { return Utils.GetFrom(this, Storage.Items, _Item, "Item"); }
        }

        internal int MinLevel
        {
            get { return MinLevel_countable_helper__.Val; }
            private set { MinLevel_countable_helper__.Val = value; }
        }

        public override string ToString()
        {
            return string.Format("Item={0}, MinLevel={1}"
                , Utils.ToString(_Item)
                , Utils.ToString(MinLevel)
                );
        }

        internal bool IsAllLinksValid()
        {
            // Uses the same Items table and id as the Item property, so a true result means that
            // lookup has a matching entry.
            if (!Utils.IsGetFromValid(Storage.Items, _Item, "Item")) return false;
            return true;
        }
    }
}
