/*
 * Holds a titled, ordered group of LocationOnMap entries, built either from a parsed dictionary or
 * by copying another Maps.
 */
using System.Collections.Generic;

namespace ServerData
{
	public class Maps : ServerDataEntry
	{
		internal readonly int Order;
		internal readonly string Title;
		internal readonly Storage Storage;
		internal Maps(Maps other) : base(other.Id)
		{
			Storage = other.Storage;
			Title = other.Title;
			Order = other.Order;
			// Assigns the same List instance, so adding to or removing from one Maps's Locations
			// changes the other's as well.
			_Locations = other._Locations;
		}
		internal Maps(
			int id,
			Storage storage,
			Dictionary<string, object> hash)
		: base(id)
		{
			Storage = storage;
			var g = new JsonUtils.GetValues(null, hash);
			g.Get(out Title, "title", string.Empty);
			g.Get(out Order, "order", 0);
			// Hands the readonly list created at field initialization to g.Get, with a factory
			// that builds each LocationOnMap using this storage.
			g.Get(
				_Locations,
				"locations",
				(objHash) => new LocationOnMap(storage, objHash));
		}
		internal List<LocationOnMap> Locations {
			get {
				return _Locations;
			}
		}
		private readonly List<LocationOnMap> _Locations = new List<LocationOnMap>();
		
		public override string ToString()
		{
			return string.Format("Title={0}, Order={1}, Locations={2}", Utils.ToString(Title), Utils.ToString(Order), Utils.ToString(_Locations));
		}
		
	}
	
}
