/*
 * Pairs a search point key with a zone name, built from a JSON hash, from explicit values or by
 * copying another instance. The point is kept only as a key and looked up in the shared Storage
 * when read, and IsAllLinksValid reports whether that key resolves.
 */
using System.Collections.Generic;


namespace ServerData
{
	public class SearchPointOnLocation
	{
		internal readonly Storage           Storage;
		internal readonly string            Zone;
		
		/// <summary>
		/// Key into Storage.SearchPoints; the SearchPoint object itself is not held here.
		/// </summary>
		readonly int    _Point;
		
		// copy constructor
		internal
		SearchPointOnLocation (SearchPointOnLocation other)
		{
			Storage     = other.Storage;
			
			this._Point = other._Point;
			this.Zone   = other.Zone;
		}
		
		internal
		SearchPointOnLocation (Storage storage, Dictionary<string,object> hash)
		{
			this.Storage = storage;
			
			var values = new JsonUtils.GetValues (null, hash);
			
			// Passes 0 for point and an empty zone as the fallback values.
			values.Get (out this._Point, "point", 0);
			values.Get (out this.Zone,   "zone",  string.Empty);
		}
		
		internal
		SearchPointOnLocation (Storage storage, int Point_, string Zone_)
		{
			this.Storage = storage;
			
			this._Point = Point_;
			this.Zone   = Zone_;
		}
		
		
		
		internal SearchPoint
		Point
		{
			// Looked up again on every read, so it reflects Storage's current contents.
			get { return Utils.GetFrom<SearchPoint> (this.Storage.SearchPoints, this._Point, "Point"); }
		}
		
		public
		override
		string
		ToString ()
		{
			return string.Format (
				"Point={0}, Zone={1}",
				Utils.ToString (this._Point),
				Utils.ToString (this.Zone));
		}
		
		
		internal
		bool
		IsAllLinksValid ()
		{
			if (!Utils.IsGetFromValid<SearchPoint> (this.Storage.SearchPoints, this._Point, "Point")) return false;
			
			return true;
		}
	}
}
