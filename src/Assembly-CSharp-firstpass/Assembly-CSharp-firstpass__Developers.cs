/*
 * Holds an order number, a role and a text as a ServerDataEntry that carries an id. Instances are
 * built from a dictionary with the keys order, role and text, from explicit values, or as a copy
 * that keeps the other entry's Id.
 */
using System.Collections.Generic;
using Assets.Plugins.Common;
using Assets;

namespace ServerData {
	public class Developers : ServerDataEntry {
		readonly IntEx Order_countable_helper__ = IntEx.Create();
		internal readonly string Role;
		internal readonly Storage Storage;
		internal readonly string Text;

		internal Developers(Developers other) : base(other.Id) {
			Storage = other.Storage;
			// Order is copied by value into this instance's own IntEx helper.
			Order_countable_helper__.Val = other.Order_countable_helper__.Val;
			Role = other.Role;
			Text = other.Text;
		}

		/// <summary>
		/// As in CurrencyInfo, the dictionary constructor takes id first while the value
		/// constructor takes storage first.
		/// </summary>
		internal Developers(int id, Storage storage, Dictionary<string, object> hash) : base(id) {
			Storage = storage;
			var values = new JsonUtils.GetValues(null, hash);
			Order_countable_helper__.Val = JsonUtils.JsonGetInt("order", hash, 0);
			values.Get(out Role, "role", string.Empty);
			values.Get(out Text, "text", string.Empty);
		}

		internal Developers(Storage storage, int id, int Order_, string Role_, string Text_) : base(id) {
			Storage = storage;
			Order = Order_;
			Role = Role_;
			Text = Text_;
		}

		internal int Order { get { return Order_countable_helper__.Val; } private set { Order_countable_helper__.Val = value; } }

		public override string ToString() {
			return string.Format("Order={0}, Role={1}, Text={2}", Utils.ToString(Order), Utils.ToString(Role), Utils.ToString(Text));
		}
	}
}
