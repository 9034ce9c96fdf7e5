using System;
using Assets.Plugins.TiledLocation;

namespace Evolution.GameModel
{
	/// <summary>An anomaly of a location (a firefly to collect) standing on a tile of one of the location's anomaly zones.</summary>
	public class ModelAnomaly
	{
		internal ModelAnomaly(AnomalyGenerator owner, string zone)
		{
			Owner = owner;
			Zone = zone;
			ZoneMask = owner.Location.GetZoneMaskByName(zone, -1);
			Coord = ZoneMask == null ? null : ZoneMask.GetRandomTile();
		}

		public AnomalyGenerator Owner { get; private set; }

		/// <summary>The name of the zone (kept in the save).</summary>
		public string Zone { get; private set; }

		public MaskData ZoneMask { get; private set; }

		public Tuple<int, int> Coord { get; private set; }
	}
}
