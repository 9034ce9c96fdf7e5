/*
 * Models the globe view of one server map. Invalidate builds a geo point for each map location and
 * links the points into a tree through their OpenAfter ids. It places PVP opponent slots and
 * instance markers on random tiles of named mask zones, and gives each a distance rescaled into a
 * configured range. One repeating timer per EventTimerE value either starts a trader or dominator
 * directly or publishes a timer event. Domain events that arrive on CommandsStreams.Main stop or
 * re-arm these timers. The constructor already starts every timer, so a later Read overwrites the
 * timer and point flags, and HackCooldownsFromLoad can then re-arm cooldowns that were left
 * stopped.
 */
using Assets.Plugins.TiledLocation;
using Assets.Plugins.Common;
using Assets.Plugins.TimeEvents;
using Evolution.GameModel.Instances;
using Evolution.GameModel.Ordeals;
using Evolution.Protocols;
using Evolution.Protocols.Game;
using Evolution.Protocols.Locations;
using ServerData;
using System;
using System.Collections.Generic;
using UnityEngine;
using Yarx;
using Yarx.Collections;

namespace Evolution.GameModel {
	public class ModelGlobe : LogBase, IDisposable {
		/// <summary>
		/// End is not an event; it is the count used to size the timer array, so indices 0..End-1
		/// map one-to-one to GlobeEventData slots.
		/// </summary>
		public enum EventTimerE {
			Dominator = 0, Trader, MineCaptures, Overlord, End
		}

		/// <summary>
		/// Wraps one event timer that alternates between a cooldown phase and a repeating period
		/// phase. Only the end of a Period phase triggers the event; the end of a Cooldown phase
		/// just starts the next Period.
		/// </summary>
		private class GlobeEventData : LogBase {
			public enum TimerModeE { Period, Cooldown }
			public readonly ModelGlobe Globe;
			public readonly EventTimerE Type;
			public readonly ITimeEvent Timer;
			public TimerModeE TimerMode;
			private bool _stopped;
			public bool Stopped {
				get { return _stopped; }
				set { if (_stopped != value) { _stopped = value; } }
			}

			public GlobeEventData(EventTimerE type, ModelGlobe globe) {
				Type = type;
				Globe = globe;
				Timer = Main.CreateNonInternetTimeEvent();
			}

			/// <summary>
			/// Clearing Stopped is what lets Update restart the timer again after it finishes;
			/// StopTimer sets it to block that.
			/// </summary>
			public void StartTimer(TimerModeE timerMode) {
				TimerMode = timerMode;
				Stopped = false;

				var dt = GetTimerPeriodForMode(timerMode);
				Log("StartTimer", dt, timerMode);
				Timer.Start(dt);
			}

			/// <summary>
			/// Settings hold minutes, so for example a capture period of 30 becomes 00:30:00.
			/// Period mode reads the period setting and Cooldown mode reads the Coldown setting. A
			/// type without a case keeps TimeSpan.Zero.
			/// </summary>
			private TimeSpan GetTimerPeriodForMode(TimerModeE timerMode) {
				var dt = TimeSpan.Zero;
				var data = ModelGame.I.ServerData;
				switch (Type) {
				case EventTimerE.Dominator:
					dt = (timerMode != GlobeEventData.TimerModeE.Cooldown)
						? new TimeSpan(0, data.SettingsDominion.CapturePeriod, 0)
						: new TimeSpan(0, data.SettingsDominion.Coldown, 0);
					break;

				case EventTimerE.MineCaptures:
					dt = (timerMode != GlobeEventData.TimerModeE.Cooldown)
						? new TimeSpan(0, data.SettingsCapture.CapturePeriod, 0)
						: new TimeSpan(0, data.SettingsCapture.Coldown, 0);
					break;

				case EventTimerE.Trader:
					dt = (timerMode != GlobeEventData.TimerModeE.Cooldown)
						? new TimeSpan(0, data.SettingsTrader.Period, 0)
						: new TimeSpan(0, data.SettingsTrader.Coldown, 0);
					break;

				case EventTimerE.Overlord:
					dt = (timerMode != GlobeEventData.TimerModeE.Cooldown)
						? new TimeSpan(0, data.SettingsOverlord.PeriodTime, 0)
						: new TimeSpan(0, data.SettingsOverlord.Coldown, 0);
					break;
				}

				return dt;
			}

			/// <summary>
			/// ForceDone marks the timer finished, but because Stopped is now true, Update does not
			/// restart it. The timer stays idle until StartTimer is called again, for example with
			/// Cooldown when a mission ends.
			/// </summary>
			public void StopTimer() {
				Log("StopTimer");
				TimerMode = TimerModeE.Cooldown;
				Stopped = true;
				Timer.ForceDone();
			}

			/// <summary>
			/// The added time is cut to whole seconds, so 90.7 s advances the timer by 90 s. When
			/// EatTime reports that the timer ended, the same end handling as a normal poll runs.
			/// </summary>
			public void OnIncreaseGameTime(IncreaseGameTime msg) {
				Log("OnIncreaseGameTime before", Stopped, TimerMode, Timer.ToString());
				if (Timer.EatTime(new TimeSpan(0, 0, (int)msg.AddTime.TotalSeconds), true)) {
					Log("OnIncreaseGameTime after", Stopped, TimerMode, Timer.ToString());
					Update(true);
				}
			}

			public void Update() {
				Update(Timer.Update());
			}

			/// <summary>
			/// Mode and Stopped are captured first because StartTimer below overwrites TimerMode.
			/// The trigger check must see the mode that just ended. For example, an ended Cooldown
			/// restarts as Period without firing, while an ended Period restarts as Period and
			/// fires.
			/// </summary>
			private void Update(bool timerEnded) {
				var prevTimerMode = TimerMode;
				var wasStopped = Stopped;

				if (Timer.Done && !wasStopped) {
					Log("_____________", timerEnded, prevTimerMode, Timer.TimeGoneFromLastDone, Timer.Period);
					StartTimer(TimerModeE.Period);
				}

				// Trader and Dominator are started here directly and only when the map model
				// exists. Other types are only announced through a ModelGlobeTimerEvent for
				// subscribers to handle.
				if (timerEnded && prevTimerMode == GlobeEventData.TimerModeE.Period) {
					Log("Try");
					if (Type == EventTimerE.Trader) {
						if (Globe.Map != null) {
							ModelTrader.TryStartTrader(Globe.Map);
						}
					} else if (Type == EventTimerE.Dominator) {
						if (Globe.Map != null) {
							ModelDominion.TryStartDominator(Globe.Map);
						}
					} else {
						CommandsStreams.Main.OnNext(new ModelGlobeTimerEvent(Globe,
							ModelGlobeTimerEvent.EventTypeE.TimerEnded, Type));
					}
				}
			}

			/// <summary>
			/// Keys get the numeric timer type appended, for example eventTimer2 for MineCaptures,
			/// so all timers share one flat save object without collisions.
			/// </summary>
			private const string _jsonKeyEventTimer = "eventTimer";
			private const string _jsonKeyEventCooldown = "eventColdown";
			private const string _jsonKeyEventStopped = "eventStopped";

			/// <summary>
			/// A missing or empty timer string leaves the timer as it was started by Invalidate. A
			/// missing cooldown flag means Period mode.
			/// </summary>
			public void Load(Dictionary<string, object> json) {
				var index = (int)Type;
				var timerData = JsonUtils.JsonTryGet(_jsonKeyEventTimer + index, json, string.Empty);
				if (timerData != string.Empty) {
					Timer.StartFromSerializationString(timerData, false);
				}

				TimerMode = JsonUtils.JsonGetBool(_jsonKeyEventCooldown + index, json) ? TimerModeE.Cooldown : TimerModeE.Period;
				Stopped = JsonUtils.JsonGetBool(_jsonKeyEventStopped + index, json); 
			}

			public void Save(JsonSaver save) {
				var index = (int)Type;
				save.Add(_jsonKeyEventTimer + index, Timer.GetSerializationString());
				save.Add(_jsonKeyEventCooldown + index, TimerMode == TimerModeE.Cooldown);
				save.Add(_jsonKeyEventStopped + index, Stopped);
			}
		}

		/// <summary>
		/// An opponent slot on the globe. GeoDist is the raw globe distance from the player tile,
		/// and Dist is that distance rescaled by Invalidate into the PVP min/max range.
		/// </summary>
		public class OpponentCoord {
			public string Zone = string.Empty;
			public Tuple<int, int> Tile;
			public Vector2 GeoCoord;
			public float GeoDist;
			public int Dist; 
			public readonly ModelGlobe Globe;

			public OpponentCoord(ModelGlobe globe) {
				Globe = globe;
			}

			/// <summary>
			/// Compares the rescaled Dist, not GeoDist, with the PVP model's limit.
			/// </summary>
			public bool IsReachable {
				get {
					return Dist <= Globe.PVP.MaxDistance;
				}
			}
		}

		public class GeoPoint {
			/// <summary>
			/// Ordered loosely from done to unseen. Terraformed and Clean are finished locations,
			/// Available is the current frontier, NotAvailable is visible but locked, and Hidden is
			/// not shown.
			/// </summary>
			public enum StateE { 
				Terraformed, 
					
				Clean, 
					
				Available, 
					
				NotAvailable, 
					
				Hidden,
				
				End 
			}

			private readonly ServerData.LocationOnMap _data;
			private bool _isOpened;

			public readonly ModelGlobe Owner;
			internal readonly ModelLocation Location;

			/// <summary>
			/// Coord stays null when the zone has no mask. GeoCoord then keeps its default and is
			/// not computed from a tile.
			/// </summary>
			internal GeoPoint(ModelGlobe owner, ModelLocation location, ServerData.LocationOnMap data) {
				Owner = owner;
				_data = data;
				Children = new List<GeoPoint>();
				Visited = false;
				_isOpened = false;
				CoordName = _data.IconZone;
				var mask = Owner.GetZoneMaskByName(_data.IconZone);
				if (mask != null) {
					Coord = mask.GetRandomTile();
				}
				if (Coord != null) {
					GeoCoord = owner.ComputeGeoCoord(Coord);
				}
				Location = location;
			}

			/// <summary>
			/// Detaches from the previous parent's Children before attaching, so each point appears
			/// in at most one Children list.
			/// </summary>
			internal void SetParent(GeoPoint parent) {
				if (Parent != null) {
					Parent.Children.Remove(this);
				}

				Parent = parent;

				if (Parent != null) {
					Parent.Children.Add(this);
				}
			}

			/// <summary>
			/// -1 marks a root location with no OpenAfter predecessor. GetGeoPoint maps -1 to null.
			/// </summary>
			public int ParentId {
				get {
					return (_data.Location.OpenAfter == null) ? -1 : _data.Location.OpenAfter.Id;
				}
			}
			public GeoPoint Parent { get; private set; }
			public List<GeoPoint> Children { get; private set; }
			public string CoordName { get; private set; }
			public Tuple<int, int> Coord {get; private set;}
			public Vector2 GeoCoord { get; private set; }

			/// <summary>
			/// Publishes GeoPointVisit only on the first visit; later calls do nothing.
			/// </summary>
			public void Visit() {
				if (Visited) {
					return;
				}
				Visited = true;
				CommandsStreams.Main.OnNext(new ModelGlobeEvent(this, ModelGlobeEvent.EventTypeE.GeoPointVisit));
			}

			public bool Visited { get; private set; }

			public Ordeal GetOrdeal() {
				return ModelGame.I.Ordeals.GetOrdealByLocation(Location);
			}

			/// <summary>
			/// Checks run in priority order: an unshown blocker dialog hides the point, then
			/// terraformed, then all dead, then an incomplete ordeal locks it. An opened point
			/// skips both the dialog check and the ancestor walk. Ancestors are evaluated with
			/// ignoreParent true, so each ancestor is judged on its own state and the walk does not
			/// recurse through them.
			/// </summary>
			public StateE GetLocalState(bool ignoreParent, bool ignoreOrdeals) {
				if (!_isOpened && Location.Data.DialogBlocker != null && !ModelGame.I.Dialogs.WasDialogShown(Location.Data.DialogBlocker)) {
					return StateE.Hidden;
				}
				if (Location.IsTerraformed) {
					return StateE.Terraformed;
				}
				if (Location.IsAllDead) {
					return StateE.Clean;
				}
				if (!ignoreOrdeals) {
					var ordeal = GetOrdeal();
					if (ordeal != null && !ordeal.IsCompleted) {
						return StateE.NotAvailable;
					}
				}
				// Ancestor walk: any Hidden or NotAvailable ancestor hides this point. One
				// Available ancestor makes it NotAvailable, and two make it Hidden. For example,
				// with root Terraformed, A Available and B under A, B is NotAvailable. A point C
				// under B then sees B and A Available and is Hidden, so only one step beyond the
				// frontier is shown.
				if (!_isOpened && !ignoreParent) {
					var parent = Parent;
					var openCounter = 0;
					while (parent != null) {
						var parentState = parent.GetLocalState(true, false);
						if (parentState == StateE.Hidden || parentState == StateE.NotAvailable) {
							return StateE.Hidden;
						}
						if (parentState == StateE.Available) {
							++openCounter;
						}
						if (openCounter >= 2) {
							return StateE.Hidden;
						}
						parent = parent.Parent;
					}
					if (openCounter >= 1) {
						return StateE.NotAvailable;
					}
				}
				return StateE.Available;
			}

			/// <summary>
			/// Reading the state has a side effect: any finished or Available result opens the
			/// point permanently, so later calls skip the ancestor and dialog checks.
			/// </summary>
			public StateE GetState() {
				var state = GetLocalState(false, false);
				if (state == StateE.Terraformed || state == StateE.Clean || state == StateE.Available) {
					Open();
				}
				return state;
			}

			/// <summary>
			/// Evaluates the state on demand, which may open the point as a side effect of this
			/// read.
			/// </summary>
			public bool IsOpened {
				get {
					if (!_isOpened) {
						GetState();
					}
					return _isOpened;
				}
			}

			public void Open() {
				if (_isOpened) {
					return;
				}
				_isOpened = true;
			}

			public bool IsMeetingLocation {
				get {
					return (ModelGame.I.ServerData.Settings.MeetingLocation != null) && Location.CompareId(ModelGame.I.ServerData.Settings.MeetingLocation.Id);
				}
			}

			public bool BlackLegionUpdate {
				get {
					return Location.Data.BlackLegionUpdate;
				}
			}

			/// <summary>
			/// Only the visit and opened flags persist; the state is recomputed from the location,
			/// ordeals and dialogs.
			/// </summary>
			public static void Write(JsonSaver save, GeoPoint model) {
				save.Add("visited", model.Visited);
				save.Add("isOpened", model._isOpened);
			}

			public static void Read(Dictionary<string, object> json, GeoPoint model) {
				model.Visited = JsonUtils.JsonTryGet("visited", json, false);
				model._isOpened = JsonUtils.JsonTryGet("isOpened", json, false);
			}

			public override string ToString() {
				return Utils.ParamsToString("Location=[", Location, "] ParentId=", ParentId, " CoordName=", CoordName, "Coord=", Coord);
			}
		}

		/// <summary>
		/// An instance marker placed on a random tile of its zone. Dist is filled in by Invalidate
		/// after the distances of all instances are known.
		/// </summary>
		public class GeoInstance {
			public readonly ModelGlobe Globe;
			public readonly Instance Instance;
			public readonly string ZoneName;
			public readonly Tuple<int, int> Tile;
			public readonly Vector2 GeoCoord;
			public readonly float GeoDist;

			public GeoInstance(ModelGlobe globe, Instance instance, string zoneName, Tuple<int, int> tile, Vector2 geoCoord, float geoDist) {
				Globe = globe;
				Instance = instance;
				ZoneName = zoneName;
				Tile = tile;
				GeoCoord = geoCoord;
				GeoDist = geoDist;
			}

			public bool IsReachable {
				get {
					return Dist <= Globe.PVP.MaxDistance;
				}
			}

			public int Dist {
				get;
				set;
			}
		}

		/// <summary>
		/// One entry per EventTimerE value, created in InitGlobeEvents and indexed by the enum
		/// value.
		/// </summary>
		private readonly GlobeEventData[] _globeEventData = new GlobeEventData[(int)EventTimerE.End];
		private readonly ServerData.Map _data;
		private List<MaskData> _masks;
		private CompositeDisposable _subscriptions;

		public readonly List<GeoPoint> GeoPoints = new List<GeoPoint>();
		public readonly List<OpponentCoord> OpponentCoords = new List<OpponentCoord>();
		public readonly List<GeoInstance> GeoInstances = new List<GeoInstance>();

		/// <summary>
		/// Timers must exist before Invalidate, because Invalidate ends by starting them.
		/// </summary>
		public ModelGlobe(ServerData.Map data) {
			_data = data;
			InitGlobeEvents();
			Invalidate();

			_subscriptions = new CompositeDisposable();
			_subscriptions.Add(CommandsStreams.Main.Subscribe<IncreaseGameTime>(OnIncreaseGameTime));
			_subscriptions.Add(CommandsStreams.Main.Subscribe<DominionEvent>(OnDominionEvent));
			_subscriptions.Add(CommandsStreams.Main.Subscribe<LocationSabotageEvent>(OnLocationSabotageEvent));
			_subscriptions.Add(CommandsStreams.Main.Subscribe<TraderEvent>(OnTraderEvent));
			_subscriptions.Add(CommandsStreams.Main.Subscribe<OverlordEvent>(OnOverlordEvent));
		}

		private void InitGlobeEvents() {
			for (int i = 0; i < _globeEventData.Length; ++i) {
				_globeEventData[i] = new GlobeEventData((EventTimerE)i, this);
			}
		}

		private GlobeEventData GetEventData(EventTimerE eventType) {
			return _globeEventData[(int)eventType];
		}

		private void StartEventTimers() {
			for (int i = 0; i < _globeEventData.Length; ++i) {
				_globeEventData[i].StartTimer(GlobeEventData.TimerModeE.Period);
			}
		}

		private void UpdateEventTimers() {
			for (int i = 0; i < _globeEventData.Length; ++i) {
				_globeEventData[i].Update();
			}
		}

		/// <summary>
		/// A capture stops the timer with no follow-up. A release of any kind stops it and then
		/// starts a fresh cooldown, after which a new period begins.
		/// </summary>
		private void OnDominionEvent(DominionEvent msg) {
			switch (msg.EventType) {
			case DominionEvent.EventTypeE.Captured:
				GetEventData(EventTimerE.Dominator).StopTimer();
				break;

			case DominionEvent.EventTypeE.ReleasedBomb:
			case DominionEvent.EventTypeE.ReleasedHack:
			case DominionEvent.EventTypeE.ReleasedTime:
				GetEventData(EventTimerE.Dominator).StopTimer();
				GetEventData(EventTimerE.Dominator).StartTimer(GlobeEventData.TimerModeE.Cooldown);
				break;
			}
		}

		private void OnLocationSabotageEvent(LocationSabotageEvent msg) {
			switch (msg.EventType) {
			case LocationSabotageEvent.EventE.Captured:
				GetEventData(EventTimerE.MineCaptures).StopTimer();
				break;

			case LocationSabotageEvent.EventE.Released:
				GetEventData(EventTimerE.MineCaptures).StopTimer();
				GetEventData(EventTimerE.MineCaptures).StartTimer(GlobeEventData.TimerModeE.Cooldown);
				break;
			}
		}

		private void OnTraderEvent(TraderEvent msg) {
			switch (msg.EventType) {
			case TraderEvent.EventTypeE.StartMission:
				GetEventData(EventTimerE.Trader).StopTimer();
				break;

			case TraderEvent.EventTypeE.EndMission:
				GetEventData(EventTimerE.Trader).StopTimer();
				GetEventData(EventTimerE.Trader).StartTimer(GlobeEventData.TimerModeE.Cooldown);
				break;
			}
		}

		private void OnOverlordEvent(OverlordEvent msg) {
			switch (msg.EventType) {
			case OverlordEvent.EventTypeE.StartMission:
				GetEventData(EventTimerE.Overlord).StopTimer();
				break;

			case OverlordEvent.EventTypeE.EndMission:
				GetEventData(EventTimerE.Overlord).StopTimer();
				GetEventData(EventTimerE.Overlord).StartTimer(GlobeEventData.TimerModeE.Cooldown);
				break;
			}
		}

		/// <summary>
		/// Applies to restored trader, dominator and overlord timers that are stopped in Cooldown
		/// mode. If at least one terraformed location exists and no terraformed location has the
		/// matching mission or capture running, the timer is restarted as a full cooldown so it is
		/// not left stopped for good.
		/// </summary>
		internal void HackCooldownsFromLoad() {
			var gdTrader = GetEventData(EventTimerE.Trader);
			var gdDominator = GetEventData(EventTimerE.Dominator);
			var gdOverlord = GetEventData(EventTimerE.Overlord);
			var isTraderCooldown = gdTrader != null && gdTrader.Stopped && gdTrader.TimerMode == GlobeEventData.TimerModeE.Cooldown;
			var isDominatorCooldown = gdDominator != null && gdDominator.Stopped && gdDominator.TimerMode == GlobeEventData.TimerModeE.Cooldown;
			var isOverlordCooldown = gdOverlord != null && gdOverlord.Stopped && gdOverlord.TimerMode == GlobeEventData.TimerModeE.Cooldown;
			if (! isTraderCooldown && ! isDominatorCooldown && ! isOverlordCooldown)
				return;
			var tileExists = ModelGame.I.FindLocation( x => x.IsTerraformed) != null;
			if (! tileExists)
				return;
			if (isTraderCooldown) {
				var traderExists = ModelGame.I.FindLocation(x => x.Trader != null && x.IsTerraformed && x.Trader.IsStartMission) != null;
				if (! traderExists) {
					Utils.LogWarning("RESTORE tarders timer as cooldown");
					gdTrader.StartTimer(GlobeEventData.TimerModeE.Cooldown);
				}
			}
			if (isDominatorCooldown) {
				var dominatorExists = ModelGame.I.FindLocation(x => x.Dominion != null && x.IsTerraformed && x.Dominion.IsCaptured) != null;
				if (! dominatorExists) {
					Utils.LogWarning("RESTORE dominators timer as cooldown");
					gdDominator.StartTimer(GlobeEventData.TimerModeE.Cooldown);
				}
			}
			if (isOverlordCooldown) {
				var overlordExists = ModelGame.I.FindLocation(x => x.Overlord != null && x.IsTerraformed && x.Overlord.IsStartMission) != null;
				if (! overlordExists) {
					Utils.LogWarning("RESTORE overlords timer as cooldown");
					gdOverlord.StartTimer(GlobeEventData.TimerModeE.Cooldown);
				}
			}
		}

		public void Dispose() {
			Utils.DisposeAndSetNull(ref _subscriptions);
		}

		private Vector2 ComputeGeoCoord(Tuple<int, int> coord) {
			return MaskSpaceModel.Globe.TileToGeo(coord);
		}

		private float ComputeGeoDist(Vector2 geoCoord1, Vector2 geoCoord2) {
			return MaskSpaceModel.Globe.ComputeGeoDist(geoCoord1, geoCoord2, 1f);
		}

		/// <summary>
		/// Order matters: the masks must be loaded before any zone lookup. All geo points must
		/// exist before SetParent runs, because a parent may appear later in the location list.
		/// </summary>
		private void Invalidate() {
			GeoPoints.Clear(); 
			GeoPointSuperBoss = null;
			PVPPlayerGeoPoint = null;
			OpenedAllGeoPoints = false;
			HasNews = false;
			ModelGame.I.MapMasks.TryGetValue(_data.Id, out _masks);
			Map = ModelGame.I.GetMapById(_data.Id);

			var mask = GetZoneMaskByName(_data.ZonePVP);
			PVPCoord = (mask == null) ? null : mask.GetRandomTile();
			mask = GetZoneMaskByName(_data.ForceOutPVPZoneName);
			ForceOutPVPCoord = (mask == null) ? null : mask.GetRandomTile();
			mask = GetZoneMaskByName(_data.PlayerZone);
			// When the player zone has no mask, (0,0) is used, so myGeo below is always
			// computable.
			PVPPlayerCoord = (mask == null) ? Tuple.Create(0, 0) : mask.GetRandomTile();

			foreach (var location in Map.Locations) {
				GeoPoints.Add(new GeoPoint(this, location, location.OnMapData));
			}
			foreach (var point in GeoPoints) {
				point.SetParent(GetGeoPoint(point.ParentId));
				if (point.Location.IsSuperboss) {
					GeoPointSuperBoss = point;
				}
				if (point.CoordName == _data.PlayerZone) {
					PVPPlayerGeoPoint = point;
				}
			}

			// Zone names are comma separated and trimmed for lookup. The untrimmed name is stored
			// in OpponentCoord.Zone, which GetOpponentCoord then matches against.
			var zonesForOpponents = _data.ZonesForPVPPlayers.Split(new []{','}, StringSplitOptions.RemoveEmptyEntries);
			var minDist = float.MaxValue;
			var maxDist = 0f;
			var myGeo = ComputeGeoCoord(PVPPlayerCoord);
			OpponentCoords.Clear();
			foreach (var zone in zonesForOpponents) {
				var mask1 = GetZoneMaskByName(zone.Trim());
				if (mask1 == null) continue;

				var tile = mask1.GetRandomTile();
				var oc = new OpponentCoord(this);
				oc.Zone = zone;
				oc.Tile = tile;
				oc.GeoCoord = ComputeGeoCoord(oc.Tile);
				oc.GeoDist = ComputeGeoDist(myGeo, oc.GeoCoord);
				
				if (minDist > oc.GeoDist) {
					minDist = oc.GeoDist;
				}
				if (maxDist < oc.GeoDist) {
					maxDist = oc.GeoDist;
				}

				OpponentCoords.Add(oc);
			}
			// Linear rescale of the raw distance. With raw distances 10, 20 and 30 and PVP range
			// 1..5, the point at 20 gets deltaPos 0.5 and Dist 1 + 4 * 0.5 = 3. With a single
			// zone, or equal distances, every slot gets the minimum.
			foreach (var oc in OpponentCoords) {
				var deltaDist = maxDist - minDist;
				var deltaPos = (deltaDist > 0) ? (oc.GeoDist - minDist) / deltaDist : 0f;
				oc.Dist = Mathf.RoundToInt(PVPMinDistance + (PVPMaxDistance - PVPMinDistance) * deltaPos);
			}

			GeoInstances.Clear();
			minDist = float.MaxValue;
			maxDist = 0f;
			// Instances whose zone mask is missing or empty, or whose instance id is not known to
			// the game model, are skipped without a marker.
			foreach (var instancePoint in _data.Instances) {
				var mask1 = GetZoneMaskByName(instancePoint.Zone.Trim());
				if (mask1 == null || mask1.Empty()) continue;

				var instance = instancePoint.Instance == null ? null : ModelGame.I.Instances.GetInstance(instancePoint.Instance.Id);
				if (instance == null) continue;

				var tile = mask1.GetRandomTile();
				var geoCoord = ComputeGeoCoord(tile);
				var geoDist = ComputeGeoDist(myGeo, geoCoord);
				var gi = new GeoInstance(this, instance, instancePoint.Zone, tile, geoCoord, geoDist);
				if (minDist > gi.GeoDist) {
					minDist = gi.GeoDist;
				}
				if (maxDist < gi.GeoDist) {
					maxDist = gi.GeoDist;
				}

				GeoInstances.Add(gi);
			}
			// Same rescale as for opponents, but into the map's InstMinDist..InstMaxDist range.
			foreach (var gi in GeoInstances) {
				var deltaDist = maxDist - minDist;
				var deltaPos = (deltaDist > 0) ? (gi.GeoDist - minDist) / deltaDist : 0f;
				gi.Dist = Mathf.RoundToInt(_data.InstMinDist + (_data.InstMaxDist - _data.InstMinDist) * deltaPos);
			}

			// Every Invalidate, including one from Restart, resets all timers to a fresh Period
			// phase.
			StartEventTimers();
		}
		private void OnIncreaseGameTime(IncreaseGameTime msg) {
			foreach(var gd in _globeEventData) {
				gd.OnIncreaseGameTime(msg);
			}
		}
		/// <summary>
		/// Matches names exactly, so callers trim zone names before looking them up.
		/// </summary>
		public MaskData GetZoneMaskByName(string zoneName) {
			return _masks.Find((mask) => mask.Name == zoneName);
		}

		internal GeoPoint GetGeoPoint(int modelId) {
			if (modelId == -1) {
				return null;
			}
			return GeoPoints.Find(item => item.Location.CompareId(modelId));
		}

		internal GeoPoint GetGeoPoint(ModelLocation model) {
			return GetGeoPoint((model == null) ? -1 : model.Data.Id);
		}

		/// <summary>
		/// Finds the point whose location is blocked by this dialog, so the point can be located
		/// once that dialog is shown.
		/// </summary>
		internal GeoPoint GetGeoPoint(ServerData.Dialog dlg) {
			if (dlg == null) {
				return null;
			}
			return GeoPoints.Find(item => {
				var d = item.Location.Data.DialogBlocker;
				return d != null && d.Id == dlg.Id;
			});
		}

		public void Restart() {
			Invalidate();
		}

		/// <summary>
		/// deltaTime is not used; the timers are polled without it.
		/// </summary>
		public void Update(float deltaTime) {
			UpdateEventTimers();
		}

		internal ModelMap Map { get; private set; }
		public GeoPoint GeoPointSuperBoss { get; private set; }
		public int GeoPointSuperBossTotalDist { get { return _data.DistanceToTarget; } }
		/// <summary>
		/// Distance still left to the superboss. The path from the boss up to the root is measured
		/// by globe distance, and a segment counts as covered when its upper end is Clean or
		/// Terraformed. For example, with a total of 100 and segments of 30 (covered) and 70, the
		/// result is round(100 * (1 - 30/100)) = 70. Calling GetState here may open points.
		/// </summary>
		public int GeoPointSuperBossDist { 
			get {
				if (GeoPointSuperBoss == null) {
					return GeoPointSuperBossTotalDist;
				}
				var totDist = 0f;
				var ownDist = 0f;
				for (var point = GeoPointSuperBoss; point != null; point = point.Parent) {
					var prev = point.Parent;
					if (prev == null) break;

					var dist = ComputeGeoDist(point.GeoCoord, prev.GeoCoord);
					totDist += dist;
					var prevState = prev.GetState();
					if (prevState == GeoPoint.StateE.Clean || prevState == GeoPoint.StateE.Terraformed) {
						ownDist += dist;
					}

				}
				return (totDist > 0) ? Mathf.RoundToInt(GeoPointSuperBossTotalDist * (1 - (ownDist / totDist))) : GeoPointSuperBossTotalDist;
			}
		}

		public Tuple<int, int> ForceOutPVPCoord { get; private set; }
		public Tuple<int, int> PVPCoord { get; private set; }
		public Tuple<int, int> PVPPlayerCoord { get; private set; }
		public GeoPoint PVPPlayerGeoPoint { get; private set; }
		/// <summary>
		/// Each near opponent takes a random reachable slot, and each far opponent takes a random
		/// unreachable slot. A near opponent with no reachable slot left takes the closest
		/// unreachable one, since that list is sorted by Dist. Slots are removed once used, and an
		/// opponent gets null when none fit.
		/// </summary>
		public void SelectOpponents(List<Evolution.Client.OpponentPVP> opponents) {
			var nearOpponents = new List<OpponentCoord>();
			var farOpponents = new List<OpponentCoord>();
			foreach (var opp in OpponentCoords) {
				if (opp.IsReachable) {
					nearOpponents.Add(opp);
				} else {
					farOpponents.Add(opp);
				}
			}
			farOpponents.Sort( (item1, item2) => {
				return item1.Dist.CompareTo(item2.Dist);
			});

			foreach (var opponent in opponents) {
				OpponentCoord pt = null;
				if (opponent.Near && nearOpponents.Count > 0) {
					var idx = UnityEngine.Random.Range(0, nearOpponents.Count);
					pt = nearOpponents[idx];
					nearOpponents.RemoveAt(idx);
				} else if (farOpponents.Count > 0) {
					var idx = opponent.Near ? 0 : UnityEngine.Random.Range(0, farOpponents.Count);
					pt = farOpponents[idx];
					farOpponents.RemoveAt(idx);
				}
				opponent.Coord = pt;
			}
		}

		/// <summary>
		/// Follows single-child chains iteratively and recurses only at branches. The result runs
		/// from start to end inclusive, or is null when end is not in start's subtree.
		/// </summary>
		public List<GeoPoint> EvaluatePath(GeoPoint start, GeoPoint end) {
			var path = new List<GeoPoint>();
			for (var point = start; point != null; ) {
				path.Add(point);
				if (point == end) {
					return path;
				}
				if (point.Children.Count > 1) {
					for (int i = 0; i < point.Children.Count; ++i) {
						var result = EvaluatePath(point.Children[i], end);
						if (result != null) {
							path.InsertRange(path.Count, result);
							return path;
						}
					}
					return null;
				} else if (point.Children.Count > 0 ) {
					point = point.Children[0];
				} else {
					point = null;
				}
			}
			return null;
		}

		/// <summary>
		/// Walks from the boss up through the parents and prepends each point, so the list runs
		/// from root to boss. It is empty when there is no superboss.
		/// </summary>
		public List<GeoPoint> EvaluateBossPath() {
			var result = new List<GeoPoint>();
			for (var point = GeoPointSuperBoss ; point != null ; point = point.Parent) {
				result.Insert(0, point);
			}
			return result;
		}

		public bool BossPathVisible {
			get {
				return TutorialsController.I.IsTutorialFinished("TutorialGlobusTrackShow");
			}
		}


		public GeoPoint LastGeoPoint { get; private set; }

		public OpponentCoord GetOpponentCoord(string zone) {
			return OpponentCoords.Find((OpponentCoord a) => {
				return a.Zone == zone;
			});
		}

		public int PVPMinDistance { get { return _data.MinPVPPlayersDistance; } }
		public int PVPMaxDistance { get { return _data.MaxPVPPlayersDistance; } }
		public Evolution.Client.ModelPVP PVP { get { return ModelGame.I.Client.PVP; } }

		/// <summary>
		/// Only stores the flag and asks views to refresh; it does not change any point's open
		/// state.
		/// </summary>
		public void OpenAllGeoPoints(bool value) {
			OpenedAllGeoPoints = value;
			CommandsStreams.Main.OnNext(new ModelGlobeEvent(this, ModelGlobeEvent.EventTypeE.Invalidate));
		}

		public bool OpenedAllGeoPoints { get; private set;  }

		/// <summary>
		/// Publishes only on a false-to-true change, so repeated updates raise one News event until
		/// NewsAccepted clears the flag.
		/// </summary>
		public void NewsUpdated() {
			if (HasNews) {
				return;
			}
			HasNews = true;
			CommandsStreams.Main.OnNext(new ModelGlobeEvent(this, ModelGlobeEvent.EventTypeE.News));
		}

		public void NewsAccepted() {
			if (!HasNews) {
				return;
			}
			HasNews = false;
			CommandsStreams.Main.OnNext(new ModelGlobeEvent(this, ModelGlobeEvent.EventTypeE.NewsAccepted));
		}

		public bool HasNews { get; private set; }

		public void NotifyChanged() {
			CommandsStreams.Main.OnNext(new ModelGlobeEvent(this, ModelGlobeEvent.EventTypeE.Invalidate));
		}

		/// <summary>
		/// Point flags are saved per location id, and the timer fields are written into the same
		/// object as hasNews under their indexed keys.
		/// </summary>
		public static void Write(JsonSaver save, ModelGlobe model) {
			save.Add("hasNews", model.HasNews);
			var geoPointsList = save.AddList("geoPoints");
			foreach (var point in model.GeoPoints) {
				var pointSave = geoPointsList.AddListElement();
				pointSave.Add("id", point.Location.PersistId);
				GeoPoint.Write(pointSave, point);
			}
			foreach(var gd in model._globeEventData) {
				gd.Save(save);
			}
		}

		/// <summary>
		/// Saved ids with no matching point are skipped. Timer loading comes last and overrides the
		/// timers that Invalidate started in the constructor.
		/// </summary>
		public static void Read(Dictionary<string, object> json, ModelGlobe model) {
			if (model == null) {
				return;
			}
			var hasNews = JsonUtils.JsonGetBool("hasNews", json, false);
			model.HasNews = hasNews;
			var geoPointJsonList = JsonUtils.GetList(json, "geoPoints");
			if (geoPointJsonList != null) {
				foreach (Dictionary<string, object> pointJson in geoPointJsonList) {
					var id = JsonUtils.JsonGetInt("id", pointJson);
					var point = model.GetGeoPoint(id);
					if (point != null) {
						GeoPoint.Read(pointJson, point);
					}
				}
			}
			foreach(var gd in model._globeEventData) {
				gd.Load(json);
			}
		}
	}
}
