using System;
using System.Collections.Generic;
using Evolution.Protocols.Locations;

namespace Evolution.GameModel
{
	/// <summary>
	/// Spawns the anomalies of a location: every AnomalyPeriodSeconds of the location's data, with AnomalyProb percent,
	/// a new anomaly in a random zone of AnomalyZones (comma separated), up to AnomalyCount at once; collecting one
	/// gives the location's AnomalyDrop.
	/// </summary>
	public class AnomalyGenerator
	{
		private readonly List<ModelAnomaly> _anomalyList = new List<ModelAnomaly>();
		private float _time;

		internal readonly ModelLocation Location;

		internal AnomalyGenerator(ModelLocation location)
		{
			Location = location;
		}

		public List<ModelAnomaly> AnomalyList { get { return _anomalyList; } }

		public ServerData.Bonus AnomalyDrop { get { return Location.Data.AnomalyDrop; } }

		private string[] Zones
		{
			get
			{
				var zones = Location.Data.AnomalyZones;
				return string.IsNullOrEmpty(zones) ? new string[0] : zones.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
			}
		}

		public void Update(float deltaTime)
		{
			var period = Location.Data.AnomalyPeriodSeconds;
			if (period <= 0)
				return;

			_time += deltaTime;
			while (_time >= period)
			{
				_time -= period;
				TrySpawn();
			}
		}

		private void TrySpawn()
		{
			var zones = Zones;
			if (zones.Length == 0 || _anomalyList.Count >= Location.Data.AnomalyCount)
				return;
			if (UnityEngine.Random.value*100f >= Location.Data.AnomalyProb)
				return;

			NewAnomaly(zones[UnityEngine.Random.Range(0, zones.Length)].Trim());
		}

		/// <summary>A new anomaly in the zone (none when the location has no such zone).</summary>
		public ModelAnomaly NewAnomaly(string zone)
		{
			var anomaly = new ModelAnomaly(this, zone);
			if (anomaly.ZoneMask == null || anomaly.Coord == null)
				return null;

			_anomalyList.Add(anomaly);
			CommandsStreams.Main.OnNext(new LocationAnomalyEvent(this, new[] { anomaly }, LocationAnomalyEvent.EventTypeE.Added));
			return anomaly;
		}

		/// <summary>The player took the anomaly: it goes and its drop falls (the map view spawns AnomalyDrop).</summary>
		public void CollectAnomaly(ModelAnomaly anomaly)
		{
			if (!_anomalyList.Remove(anomaly))
				return;

			CommandsStreams.Main.OnNext(new LocationAnomalyEvent(this, new[] { anomaly }, LocationAnomalyEvent.EventTypeE.Collected));
		}

		public void Restart()
		{
			_time = 0f;
			if (_anomalyList.Count == 0)
				return;

			var removed = _anomalyList.ToArray();
			_anomalyList.Clear();
			CommandsStreams.Main.OnNext(new LocationAnomalyEvent(this, removed, LocationAnomalyEvent.EventTypeE.Removed));
		}
	}
}
