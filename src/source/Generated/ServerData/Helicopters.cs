/*
 * Holds one helicopter entry from server data: text fields, four integer stats kept in IntEx
 * holders, and links to a player rank, a technology and a price table keyed by item id. The hash
 * constructor reads every field from a parsed JSON object, giving empty strings and zeros for
 * missing keys. Links stay as ids and are resolved through Storage only when their properties are
 * read.
 */
namespace ServerData
{
    using System;
    using System.Collections.Generic;
    using Assets.Plugins.Common;

    public class Helicopters : ServerDataEntry
    {
        internal readonly string Flash;
        internal readonly string Model;
        internal readonly Storage Storage;
        internal readonly string Title;
        private readonly IntEx Capacity_countable_helper__ = IntEx.Create();
        private readonly IntEx Order_countable_helper__ = IntEx.Create();
        private readonly IntEx ReqValour_countable_helper__ = IntEx.Create();
        private readonly IntEx Speed_countable_helper__ = IntEx.Create();
        private readonly int _NeedTech;
        private readonly int _PlayerRank;
        /// <summary>
        /// Maps item id to amount. The copy constructor and the explicit-value constructor replace
        /// this initializer's dictionary with the one they are given.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<int, int> _Price = new System.Collections.Generic.Dictionary<int,int>();

        internal Helicopters(Helicopters other)
        : base(other.Id)
        {
            Storage = other.Storage;
            Title = other.Title;
            Order_countable_helper__.Val = other.Order_countable_helper__.Val;
            Flash = other.Flash;
            Model = other.Model;
            Capacity_countable_helper__.Val = other.Capacity_countable_helper__.Val;
            Speed_countable_helper__.Val = other.Speed_countable_helper__.Val;
            _PlayerRank = other._PlayerRank;
            // The same dictionary reference is assigned, so both helicopters see any change to it.
            // The IntEx stats are copied by value instead.
            _Price = other._Price;
            ReqValour_countable_helper__.Val = other.ReqValour_countable_helper__.Val;
            _NeedTech = other._NeedTech;
        }

        internal Helicopters(int id, Storage storage, Dictionary<string, object> hash)
        : base(id)
        {
            Storage = storage;
            JsonUtils.GetValues getValues = new JsonUtils.GetValues(null, hash);
            getValues.Get(out Title, "title", System.String.Empty);
            Order_countable_helper__.Val = JsonUtils.JsonGetInt("order", hash, default(int));
            getValues.Get(out Flash, "flash", System.String.Empty);
            getValues.Get(out Model, "model", System.String.Empty);
            Capacity_countable_helper__.Val = JsonUtils.JsonGetInt("capacity", hash, default(int));
            Speed_countable_helper__.Val = JsonUtils.JsonGetInt("speed", hash, default(int));
            getValues.Get(out _PlayerRank, "playerRank", default(int));
            // The initializer's dictionary is passed in directly rather than through out, so
            // _Price keeps that instance.
            getValues.Get(_Price, "price");
            ReqValour_countable_helper__.Val = JsonUtils.JsonGetInt("reqValour", hash, default(int));
            getValues.Get(out _NeedTech, "needTech", default(int));
        }

        internal Helicopters(Storage storage, int id, string Title_, int Order_, string Flash_, string Model_, int Capacity_, int Speed_, int PlayerRank_, System.Collections.Generic.Dictionary<int, int> Price_, int ReqValour_, int NeedTech_)
        : base(id)
        {
            Storage = storage;
            Title = Title_;
            Order = Order_;
            Flash = Flash_;
            Model = Model_;
            Capacity = Capacity_;
            Speed = Speed_;
            _PlayerRank = PlayerRank_;
            // The caller's dictionary is stored as is, so this helicopter and the caller share it.
            _Price = Price_;
            ReqValour = ReqValour_;
            _NeedTech = NeedTech_;
        }

        public override bool IsHasMinMaxVersions
        {
            get
            {
                return true;
            }
        }

        internal int Capacity
        {
            get { return Capacity_countable_helper__.Val; }
            private set { Capacity_countable_helper__.Val = value; }
        }
        internal Technology NeedTech
        {
            get
            {
                return Utils.GetFrom<Technology>(this, Storage.Technologys, _NeedTech, "NeedTech");
            }
        }
        internal int Order
        {
            get { return Order_countable_helper__.Val; }
            private set { Order_countable_helper__.Val = value; }
        }
        internal PlayerRank PlayerRank
        {
            get
            {
                return Utils.GetFrom<PlayerRank>(this, Storage.PlayerRanks, _PlayerRank, "PlayerRank");
            }
        }
        /// <summary>
        /// Rebuilt on each enumeration: every entry looks up its item id in Storage.Items. For
        /// example, _Price {12: 300} yields (Storage.Items[12], 300) in the dictionary's
        /// enumeration order.
        /// </summary>
        internal IEnumerable<System.Tuple<Item, int>> Price
        {
            get
            {
                foreach (KeyValuePair<int, int> kv in _Price)
                    yield return System.Tuple.Create(Storage.Items[kv.Key], kv.Value);
            }
        }
        internal int ReqValour
        {
            get { return ReqValour_countable_helper__.Val; }
            private set { ReqValour_countable_helper__.Val = value; }
        }
        internal int Speed
        {
            get { return Speed_countable_helper__.Val; }
            private set { Speed_countable_helper__.Val = value; }
        }

        public override string ToString()
        {
            // PlayerRank, Price and NeedTech are printed from their raw id fields, so formatting
            // performs no Storage lookup.
            return String.Format("Title={0}, Order={1}, Flash={2}, Model={3}, Capacity={4}, Speed={5}, PlayerRank={6}, Price={7}, ReqValour={8}, NeedTech={9}", Utils.ToString(Title), Utils.ToString(Order), Utils.ToString(Flash), Utils.ToString(Model), Utils.ToString(Capacity), Utils.ToString(Speed), Utils.ToString(_PlayerRank), Utils.ToString(_Price), Utils.ToString(ReqValour), Utils.ToString(_NeedTech));
        }

        /// <summary>
        /// Checks the rank id first, then the technology id, and returns false at the first
        /// failure.
        /// </summary>
        internal bool IsAllLinksValid()
        {
            if (!Utils.IsGetFromValid<PlayerRank>(Storage.PlayerRanks, _PlayerRank, "PlayerRank"))
                return false;
            if (!Utils.IsGetFromValid<Technology>(Storage.Technologys, _NeedTech, "NeedTech"))
                return false;
            return true;
        }
    }
}
