/*
 * Places a location on a map: it keeps a location id plus two zone name strings, and resolves the
 * id through Storage.Locations whenever Location is read. Instances come from a JSON-style
 * dictionary, a copy of another instance, or explicit values.
 */
using System.Collections.Generic;
namespace ServerData
{
	public class LocationOnMap
	{
		internal readonly string IconZone;
		internal readonly string MaskZone;
		internal readonly Storage Storage;
		/// <summary>
		/// Location id from "location"; 0 when the key is missing.
		/// </summary>
		private readonly int _Location;
		internal Location Location
		{
			get
			{
				// Unlike the lookups in Location, this call passes no owning object, only the
				// collection, id and field name.
				return Utils.GetFrom<Location>(Storage.Locations, _Location, "Location");
			}
		}
		internal LocationOnMap(LocationOnMap other)
		{
			Storage = other.Storage;
			_Location = other._Location;
			IconZone = other.IconZone;
			MaskZone = other.MaskZone;
		}
		internal LocationOnMap(Storage storage, Dictionary<string, object> hash)
		{
			Storage = storage;
			JsonUtils.GetValues getValues = new JsonUtils.GetValues(null, hash);
			getValues.Get(out _Location, "location", 0);
			getValues.Get(out IconZone, "iconZone", string.Empty);
			getValues.Get(out MaskZone, "maskZone", string.Empty);
		}
		internal LocationOnMap(Storage storage, int Location_, string IconZone_, string MaskZone_)
		{
			Storage = storage;
			_Location = Location_;
			IconZone = IconZone_;
			MaskZone = MaskZone_;
		}
		public override string ToString()
		{
			return string.Format("Location={0}, IconZone={1}, MaskZone={2}", new object[]
			{
				Utils.ToString(_Location),
				Utils.ToString(IconZone),
				Utils.ToString(MaskZone)
			});
		}
		/// <summary>
		/// Checks only that the location id resolves in Storage.Locations.
		/// </summary>
		internal bool IsAllLinksValid()
		{
			if (!Utils.IsGetFromValid<Location>(Storage.Locations, _Location, "Location"))
			{
				return false;
			}
			return true;
		}
	}
}
