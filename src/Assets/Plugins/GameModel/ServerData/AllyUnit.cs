/*
 * Links an ally to a Player by id. The id comes from the unit key of a JSON dictionary, from an
 * argument, or from another AllyUnit, and it is resolved through Storage.Players only when Unit is
 * read. IsAllLinksValid reports whether that id passes Storage.Players.IsGetFromValid.
 */
using System.Collections.Generic;

namespace ServerData {
	public class AllyUnit {
		internal readonly Storage Storage;
		private readonly int _Unit;
		internal AllyUnit(AllyUnit other) {
			this.Storage = other.Storage;
			this._Unit = other._Unit;
		}
		
		internal AllyUnit(Storage storage, Dictionary<string,object> hash) {
			this.Storage = storage;
			var hashget = new JsonUtils.GetValues(null, hash);
			hashget.Get(out this._Unit, "unit", 0);
		}
		
		internal AllyUnit(Storage storage, int Unit_) {
			this.Storage = storage;
			this._Unit = Unit_;
		}
		
		internal Player Unit { get { return this.Storage.Players.GetFrom(_Unit, "Unit"); } }
		
		public override string ToString() {
			return string.Format("Unit={0}", Utils.ToString(_Unit));
		}
		
		internal bool IsAllLinksValid() {
			if( !this.Storage.Players.IsGetFromValid(_Unit, "Unit") ) return false;
			return true;
		}
	}
}
