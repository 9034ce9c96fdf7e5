/*
 * Holds one map's settings read from server data: display strings, PVP and instance distance
 * limits, an order value, arrays of LocationOnMap and InstancePoint, and a bonus kept as an
 * integer id. A map is built from a parsed dictionary, from explicit values, or by copying another
 * Map, and each path fills the same set of fields. Integer settings live in IntEx helpers and are
 * exposed as int properties with private setters. The bonus id is resolved against the shared
 * Storage on every read, and IsAllLinksValid checks that this lookup is valid.
 */
using System.Collections.Generic;

namespace ServerData
{
	public class Map : ServerDataEntry
	{
		public override bool IsHasMinMaxVersions {
			get {
				return true;
			}
		}
		internal readonly string ForceOutPVPZoneName;
		internal readonly string Picture;
		internal readonly string PlayerZone;
		internal readonly string PrefabName;
		/// <summary>
		/// DistanceToTarget and the other int settings below are each held in an IntEx helper
		/// created per instance and read or written only through its Val; the helper field is
		/// readonly, so the helper object itself is never replaced.
		/// </summary>
		private readonly Assets.Plugins.Common.IntEx DistanceToTarget_countable_helper__ = Assets.Plugins.Common.IntEx.Create();
		internal int DistanceToTarget
		{
			get {
				return DistanceToTarget_countable_helper__.Val;
			}
			
			private set {
				DistanceToTarget_countable_helper__.Val = value;
			}
		}
		
		/// <summary>
		/// Returns the stored array itself, so callers can change its elements even though the
		/// property has no setter.
		/// </summary>
		internal InstancePoint[] Instances {
			get {
				return _Instances;
			}
		}
		private InstancePoint[] _Instances;
		private readonly Assets.Plugins.Common.IntEx InstMaxDist_countable_helper__ = Assets.Plugins.Common.IntEx.Create();
		internal int InstMaxDist
		{
			get {
				return InstMaxDist_countable_helper__.Val;
			}
			
			private set {
				InstMaxDist_countable_helper__.Val = value;
			}
		}
		private readonly Assets.Plugins.Common.IntEx InstMinDist_countable_helper__ = Assets.Plugins.Common.IntEx.Create();
		internal int InstMinDist
		{
			get {
				return InstMinDist_countable_helper__.Val;
			}
			
			private set {
				InstMinDist_countable_helper__.Val = value;
			}
		}
		
		internal LocationOnMap[] Locations {
			get {
				return _Locations;
			}
		}
		private LocationOnMap[] _Locations;
		private readonly Assets.Plugins.Common.IntEx MaxPVPPlayersDistance_countable_helper__ = Assets.Plugins.Common.IntEx.Create();
		internal int MaxPVPPlayersDistance
		{
			get {
				return MaxPVPPlayersDistance_countable_helper__.Val;
			}
			
			private set {
				MaxPVPPlayersDistance_countable_helper__.Val = value;
			}
		}
		private readonly Assets.Plugins.Common.IntEx MinPVPPlayersDistance_countable_helper__ = Assets.Plugins.Common.IntEx.Create();
		internal int MinPVPPlayersDistance
		{
			get {
				return MinPVPPlayersDistance_countable_helper__.Val;
			}
			
			private set {
				MinPVPPlayersDistance_countable_helper__.Val = value;
			}
		}
		private readonly Assets.Plugins.Common.IntEx Order_countable_helper__ = Assets.Plugins.Common.IntEx.Create();
		internal int Order
		{
			get {
				return Order_countable_helper__.Val;
			}
			
			private set {
				Order_countable_helper__.Val = value;
			}
		}
		
		/// <summary>
		/// Resolves the stored id against Storage.Bonus on every read instead of caching the Bonus,
		/// so Storage must be set before this is read; each constructor assigns Storage first.
		/// </summary>
		internal Bonus TerramorfBonus {
			get {
				return Utils.GetFrom<Bonus>(this, this.Storage.Bonus, _TerramorfBonus, "TerramorfBonus");
			}
		}
		private readonly int _TerramorfBonus;
		internal readonly string Title;
		internal readonly string ZonePVP;
		internal readonly string ZonesForPVPPlayers;
		internal readonly Storage Storage;
		/// <summary>
		/// Copies every field from other; the Locations and Instances arrays are assigned by
		/// reference, so both maps share the same arrays, while each IntEx value is copied into
		/// this map's own helper.
		/// </summary>
		internal Map(Map other) : base(other.Id)
		{
			Storage = other.Storage;
			Picture = other.Picture;
			Title = other.Title;
			PrefabName = other.PrefabName;
			Order_countable_helper__.Val = other.Order_countable_helper__.Val;
			_TerramorfBonus = other._TerramorfBonus;
			_Locations = other._Locations;
			ZonePVP = other.ZonePVP;
			ForceOutPVPZoneName = other.ForceOutPVPZoneName;
			MinPVPPlayersDistance_countable_helper__.Val = other.MinPVPPlayersDistance_countable_helper__.Val;
			MaxPVPPlayersDistance_countable_helper__.Val = other.MaxPVPPlayersDistance_countable_helper__.Val;
			ZonesForPVPPlayers = other.ZonesForPVPPlayers;
			PlayerZone = other.PlayerZone;
			DistanceToTarget_countable_helper__.Val = other.DistanceToTarget_countable_helper__.Val;
			InstMinDist_countable_helper__.Val = other.InstMinDist_countable_helper__.Val;
			InstMaxDist_countable_helper__.Val = other.InstMaxDist_countable_helper__.Val;
			_Instances = other._Instances;
		}
		internal Map(
			int id,
			Storage storage,
			Dictionary<string, object> hash)
		: base(id)
		{
			Storage = storage;
			// Strings and readonly ints are read through g.Get with out, passing string.Empty or 0
			// as the default; IntEx-backed values go through JsonUtils.JsonGetInt instead, because
			// out can only bind a variable, not the Val property.
			var g = new JsonUtils.GetValues(null, hash);
			g.Get(out Picture, "picture", string.Empty);
			g.Get(out Title, "title", string.Empty);
			g.Get(out PrefabName, "prefabName", string.Empty);
			Order_countable_helper__.Val = JsonUtils.JsonGetInt("order", hash, 0);
			g.Get(out _TerramorfBonus, "terramorfBonus", 0);
			// Builds LocationOnMap entries from "locations" with StorageBase.IsValidVersionFilter
			// as the filter, passing this map's storage into each element; Instances below is read
			// the same way from "instances".
			_Locations = g.GetArray<LocationOnMap, Dictionary<string, object>>(
				"locations",
				StorageBase.IsValidVersionFilter,
				(objHash) => new LocationOnMap(storage, objHash));
			g.Get(out ZonePVP, "zonePVP", string.Empty);
			g.Get(out ForceOutPVPZoneName, "forceOutPVPZoneName", string.Empty);
			MinPVPPlayersDistance_countable_helper__.Val = JsonUtils.JsonGetInt("minPVPPlayersDistance", hash, 0);
			MaxPVPPlayersDistance_countable_helper__.Val = JsonUtils.JsonGetInt("maxPVPPlayersDistance", hash, 0);
			g.Get(out ZonesForPVPPlayers, "zonesForPVPPlayers", string.Empty);
			g.Get(out PlayerZone, "playerZone", string.Empty);
			DistanceToTarget_countable_helper__.Val = JsonUtils.JsonGetInt("distanceToTarget", hash, 0);
			InstMinDist_countable_helper__.Val = JsonUtils.JsonGetInt("instMinDist", hash, 0);
			InstMaxDist_countable_helper__.Val = JsonUtils.JsonGetInt("instMaxDist", hash, 0);
			_Instances = g.GetArray<InstancePoint, Dictionary<string, object>>(
				"instances",
				StorageBase.IsValidVersionFilter,
				(objHash) => new InstancePoint(storage, objHash));
		}
		/// <summary>
		/// Takes every value directly, in the same order as the fields ToString prints; the arrays
		/// are stored as given, with no copy or null check.
		/// </summary>
		internal Map(
			Storage storage,
			int id,
			string Picture_,
			string Title_,
			string PrefabName_,
			int Order_,
			int TerramorfBonus_,
			LocationOnMap[] Locations_,
			string ZonePVP_,
			string ForceOutPVPZoneName_,
			int MinPVPPlayersDistance_,
			int MaxPVPPlayersDistance_,
			string ZonesForPVPPlayers_,
			string PlayerZone_,
			int DistanceToTarget_,
			int InstMinDist_,
			int InstMaxDist_,
			InstancePoint[] Instances_)
		: base(id)
		{
			Storage = storage;
			Picture = Picture_;
			Title = Title_;
			PrefabName = PrefabName_;
			// Goes through the private setters, which write the same IntEx Val that the other two
			// constructors set directly.
			Order = Order_;
			_TerramorfBonus = TerramorfBonus_;
			_Locations = Locations_;
			ZonePVP = ZonePVP_;
			ForceOutPVPZoneName = ForceOutPVPZoneName_;
			MinPVPPlayersDistance = MinPVPPlayersDistance_;
			MaxPVPPlayersDistance = MaxPVPPlayersDistance_;
			ZonesForPVPPlayers = ZonesForPVPPlayers_;
			PlayerZone = PlayerZone_;
			DistanceToTarget = DistanceToTarget_;
			InstMinDist = InstMinDist_;
			InstMaxDist = InstMaxDist_;
			_Instances = Instances_;
		}
		
		public override string ToString()
		{
			// Prints the raw _TerramorfBonus id, not the resolved Bonus, so formatting does no
			// Storage lookup.
			return string.Format("Picture={0}, Title={1}, PrefabName={2}, Order={3}, TerramorfBonus={4}, Locations={5}, ZonePVP={6}, ForceOutPVPZoneName={7}, MinPVPPlayersDistance={8}, MaxPVPPlayersDistance={9}, ZonesForPVPPlayers={10}, PlayerZone={11}, DistanceToTarget={12}, InstMinDist={13}, InstMaxDist={14}, Instances={15}", Utils.ToString(Picture), Utils.ToString(Title), Utils.ToString(PrefabName), Utils.ToString(Order), Utils.ToString(_TerramorfBonus), Utils.ToString(_Locations), Utils.ToString(ZonePVP), Utils.ToString(ForceOutPVPZoneName), Utils.ToString(MinPVPPlayersDistance), Utils.ToString(MaxPVPPlayersDistance), Utils.ToString(ZonesForPVPPlayers), Utils.ToString(PlayerZone), Utils.ToString(DistanceToTarget), Utils.ToString(InstMinDist), Utils.ToString(InstMaxDist), Utils.ToString(_Instances));
		}
		
		/// <summary>
		/// Only the bonus link is checked; Locations and Instances are not inspected here, and
		/// false is returned as soon as Utils.IsGetFromValid rejects the id.
		/// </summary>
		internal bool IsAllLinksValid()
		{
			if (!Utils.IsGetFromValid<Bonus>(this.Storage.Bonus, _TerramorfBonus, "TerramorfBonus")) {
				return false;
			}
			return true;
		}
		
	}
	
}
