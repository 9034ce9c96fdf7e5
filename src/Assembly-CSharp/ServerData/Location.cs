/*
 * Holds one location's server configuration, read either from a JSON-style dictionary or by
 * copying another instance or taking explicit values. Scalar settings are stored directly, and
 * arrays of nested records are built during parsing, each element getting the same Storage. Links
 * to other locations, a bonus and a dialog are kept as integer ids and resolved through Storage
 * each time their property is read. The open condition is parsed into one of two nested types by a
 * "choice" key. IsAllLinksValid checks that the stored ids resolve, so it should run once the
 * Storage collections it reads are filled.
 */
using Assets.Plugins.Common;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
namespace ServerData
{
	public class Location : ServerDataEntry
	{
		/// <summary>
		/// Plain readonly fields are set only in the constructors; missing JSON keys leave strings
		/// empty and flags false.
		/// </summary>
		internal readonly string AnomalyZones;
		internal readonly string ArenaNames;
		internal readonly bool BlackLegionUpdate;
		internal readonly string CaptureZoneName;
		internal readonly bool DominionEnabled;
		internal readonly string DominionZone;
		internal readonly bool DontObjectsToTerraformed;
		internal readonly bool EnableAssault;
		internal readonly string EngagementId;
		internal readonly bool IsCapturesAllowed;
		internal readonly bool IsSuperboss;
		internal readonly string MapImage;
		internal readonly object OpenCondition;
		internal readonly string StartPoint;
		internal readonly string StartZoneName;
		/// <summary>
		/// Shared lookup source for every id-based link; it is handed on to each nested element
		/// built during parsing.
		/// </summary>
		internal readonly Storage Storage;
		internal readonly string Title;
		internal readonly string ZoneAssaultQuest;
		internal readonly string ZoneOverlord;
		internal readonly string ZoneTrader;
		/// <summary>
		/// These four ints are ids into Storage collections, not objects; 0 is what the parser
		/// stores when the key is absent.
		/// </summary>
		private readonly int _AnomalyDrop;
		private readonly int _CleanLocation;
		private readonly int _DialogBlocker;
		private readonly int _OpenAfter;
		/// <summary>
		/// Not readonly, but the shown code assigns these arrays only in the constructors.
		/// </summary>
		private UnitGroupLocation[] _Bots;
		private BuildingOnLocation[] _Buildings;
		private BagElement[] _CleanPrice;
		private ExplorationPoint[] _ExplorationPoints;
		private ItemCount[] _ItemsReward;
		private MinigamePoint[] _MinigamePoints;
		private NpcLoc[] _NpcList;
		private PuzzlePoint[] _PuzzlePoints;
		private ResourceGenPoint[] _ResourceGenerators;
		private SearchPointOnLocation[] _SearchPoints;
		private TrashPointsLink[] _TrashPoints;
		private ItemCount[] _WinsReward;
		/// <summary>
		/// Each counted int lives in its own IntEx instance created per Location, read and written
		/// only through its Val.
		/// </summary>
		private readonly IntEx AnomalyCount_countable_helper__ = IntEx.Create();
		private readonly IntEx AnomalyPeriodSeconds_countable_helper__ = IntEx.Create();
		private readonly IntEx AnomalyProb_countable_helper__ = IntEx.Create();
		private readonly IntEx Difficulty_countable_helper__ = IntEx.Create();
		private readonly IntEx StartPointRadius_countable_helper__ = IntEx.Create();
		internal int AnomalyCount
		{
			get
			{
				return AnomalyCount_countable_helper__.Val;
			}
			private set
			{
				AnomalyCount_countable_helper__.Val = value;
			}
		}
		/// <summary>
		/// Resolves the stored id on every read, so nothing is cached and the result reflects
		/// Storage.Bonus at call time.
		/// </summary>
		internal Bonus AnomalyDrop
		{
			get
			{
				return Utils.GetFrom<Bonus>(this, Storage.Bonus, _AnomalyDrop, "AnomalyDrop");
			}
		}
		internal int AnomalyPeriodSeconds
		{
			get
			{
				return AnomalyPeriodSeconds_countable_helper__.Val;
			}
			private set
			{
				AnomalyPeriodSeconds_countable_helper__.Val = value;
			}
		}
		internal int AnomalyProb
		{
			get
			{
				return AnomalyProb_countable_helper__.Val;
			}
			private set
			{
				AnomalyProb_countable_helper__.Val = value;
			}
		}
		internal UnitGroupLocation[] Bots
		{
			get
			{
				return _Bots;
			}
		}
		internal BuildingOnLocation[] Buildings
		{
			get
			{
				return _Buildings;
			}
		}
		/// <summary>
		/// Looks up another Location by id in Storage.Locations on every read; the id comes from
		/// "cleanLocation".
		/// </summary>
		internal Location CleanLocation
		{
			get
			{
				return Utils.GetFrom<Location>(this, Storage.Locations, _CleanLocation, "CleanLocation");
			}
		}
		internal BagElement[] CleanPrice
		{
			get
			{
				return _CleanPrice;
			}
		}
		/// <summary>
		/// Resolved from Storage.Dialogs each call, using the id read from "dialogBlocker".
		/// </summary>
		internal Dialog DialogBlocker
		{
			get
			{
				return Utils.GetFrom<Dialog>(this, Storage.Dialogs, _DialogBlocker, "DialogBlocker");
			}
		}
		internal int Difficulty
		{
			get
			{
				return Difficulty_countable_helper__.Val;
			}
			private set
			{
				Difficulty_countable_helper__.Val = value;
			}
		}
		internal ExplorationPoint[] ExplorationPoints
		{
			get
			{
				return _ExplorationPoints;
			}
		}
		internal ItemCount[] ItemsReward
		{
			get
			{
				return _ItemsReward;
			}
		}
		internal MinigamePoint[] MinigamePoints
		{
			get
			{
				return _MinigamePoints;
			}
		}
		internal NpcLoc[] NpcList
		{
			get
			{
				return _NpcList;
			}
		}
		/// <summary>
		/// Same lazy lookup as CleanLocation, using the id read from "openAfter".
		/// </summary>
		internal Location OpenAfter
		{
			get
			{
				return Utils.GetFrom<Location>(this, Storage.Locations, _OpenAfter, "OpenAfter");
			}
		}
		internal PuzzlePoint[] PuzzlePoints
		{
			get
			{
				return _PuzzlePoints;
			}
		}
		internal ResourceGenPoint[] ResourceGenerators
		{
			get
			{
				return _ResourceGenerators;
			}
		}
		internal SearchPointOnLocation[] SearchPoints
		{
			get
			{
				return _SearchPoints;
			}
		}
		internal int StartPointRadius
		{
			get
			{
				return StartPointRadius_countable_helper__.Val;
			}
			private set
			{
				StartPointRadius_countable_helper__.Val = value;
			}
		}
		internal TrashPointsLink[] TrashPoints
		{
			get
			{
				return _TrashPoints;
			}
		}
		internal ItemCount[] WinsReward
		{
			get
			{
				return _WinsReward;
			}
		}
		/// <summary>
		/// Returns true unconditionally for this type.
		/// </summary>
		public override bool IsHasMinMaxVersions
		{
			get
			{
				return true;
			}
		}
		/// <summary>
		/// Copies another instance field by field: arrays and OpenCondition are shared by
		/// reference, while counted ints are copied into this object's own IntEx helpers, not
		/// shared with the source.
		/// </summary>
		internal Location(Location other)
			: base(other.Id)
		{
			Storage = other.Storage;
			Title = other.Title;
			MapImage = other.MapImage;
			IsSuperboss = other.IsSuperboss;
			_Bots = other._Bots;
			_CleanLocation = other._CleanLocation;
			ArenaNames = other.ArenaNames;
			Difficulty_countable_helper__.Val = other.Difficulty_countable_helper__.Val;
			_OpenAfter = other._OpenAfter;
			_CleanPrice = other._CleanPrice;
			IsCapturesAllowed = other.IsCapturesAllowed;
			CaptureZoneName = other.CaptureZoneName;
			_SearchPoints = other._SearchPoints;
			_Buildings = other._Buildings;
			OpenCondition = other.OpenCondition;
			_ResourceGenerators = other._ResourceGenerators;
			AnomalyCount_countable_helper__.Val = other.AnomalyCount_countable_helper__.Val;
			AnomalyPeriodSeconds_countable_helper__.Val = other.AnomalyPeriodSeconds_countable_helper__.Val;
			_AnomalyDrop = other._AnomalyDrop;
			AnomalyZones = other.AnomalyZones;
			AnomalyProb_countable_helper__.Val = other.AnomalyProb_countable_helper__.Val;
			StartZoneName = other.StartZoneName;
			StartPoint = other.StartPoint;
			StartPointRadius_countable_helper__.Val = other.StartPointRadius_countable_helper__.Val;
			_ExplorationPoints = other._ExplorationPoints;
			_MinigamePoints = other._MinigamePoints;
			_TrashPoints = other._TrashPoints;
			_NpcList = other._NpcList;
			DominionEnabled = other.DominionEnabled;
			DominionZone = other.DominionZone;
			_PuzzlePoints = other._PuzzlePoints;
			EnableAssault = other.EnableAssault;
			_DialogBlocker = other._DialogBlocker;
			ZoneTrader = other.ZoneTrader;
			ZoneAssaultQuest = other.ZoneAssaultQuest;
			ZoneOverlord = other.ZoneOverlord;
			BlackLegionUpdate = other.BlackLegionUpdate;
			EngagementId = other.EngagementId;
			_WinsReward = other._WinsReward;
			_ItemsReward = other._ItemsReward;
			DontObjectsToTerraformed = other.DontObjectsToTerraformed;
		}
		/// <summary>
		/// Parses one entry; each missing key falls back to its given default (empty string, false
		/// or 0). The id must come from the caller because the hash itself is not asked for one.
		/// </summary>
		internal Location(int id, Storage storage, Dictionary<string, object> hash)
			: base(id)
		{
			Storage = storage;
			// The counted ints below bypass getValues and read the raw hash with
			// JsonUtils.JsonGetInt, defaulting to 0.
			JsonUtils.GetValues getValues = new JsonUtils.GetValues(null, hash);
			getValues.Get(out Title, "title", string.Empty);
			getValues.Get(out MapImage, "mapImage", string.Empty);
			getValues.Get(out IsSuperboss, "isSuperboss", false);
			// Each array is read with StorageBase.IsValidVersionFilter and a factory that builds
			// one element from each object hash, passing the shared storage.
			_Bots = getValues.GetArray("bots", StorageBase.IsValidVersionFilter, (Dictionary<string, object> objHash) => new UnitGroupLocation(storage, objHash));
			getValues.Get(out _CleanLocation, "cleanLocation", 0);
			getValues.Get(out ArenaNames, "arenaNames", string.Empty);
			Difficulty_countable_helper__.Val = JsonUtils.JsonGetInt("difficulty", hash, 0);
			getValues.Get(out _OpenAfter, "openAfter", 0);
			_CleanPrice = getValues.GetArray("cleanPrice", StorageBase.IsValidVersionFilter, (Dictionary<string, object> objHash) => new BagElement(storage, objHash));
			getValues.Get(out IsCapturesAllowed, "isCapturesAllowed", false);
			getValues.Get(out CaptureZoneName, "captureZoneName", string.Empty);
			_SearchPoints = getValues.GetArray("searchPoints", StorageBase.IsValidVersionFilter, (Dictionary<string, object> objHash) => new SearchPointOnLocation(storage, objHash));
			_Buildings = getValues.GetArray("buildings", StorageBase.IsValidVersionFilter, (Dictionary<string, object> objHash) => new BuildingOnLocation(storage, objHash));
			Dictionary<string, object> data;
			// The openCondition sub-dictionary is handed to CreateOpenCondition, which picks the
			// concrete type from its "choice" key.
			getValues.Get(out data, "openCondition");
			OpenCondition = CreateOpenCondition(data);
			_ResourceGenerators = getValues.GetArray("resourceGenerators", StorageBase.IsValidVersionFilter, (Dictionary<string, object> objHash) => new ResourceGenPoint(storage, objHash));
			AnomalyCount_countable_helper__.Val = JsonUtils.JsonGetInt("anomalyCount", hash, 0);
			AnomalyPeriodSeconds_countable_helper__.Val = JsonUtils.JsonGetInt("anomalyPeriodSeconds", hash, 0);
			getValues.Get(out _AnomalyDrop, "anomalyDrop", 0);
			getValues.Get(out AnomalyZones, "anomalyZones", string.Empty);
			AnomalyProb_countable_helper__.Val = JsonUtils.JsonGetInt("anomalyProb", hash, 0);
			getValues.Get(out StartZoneName, "startZoneName", string.Empty);
			getValues.Get(out StartPoint, "startPoint", string.Empty);
			StartPointRadius_countable_helper__.Val = JsonUtils.JsonGetInt("startPointRadius", hash, 0);
			_ExplorationPoints = getValues.GetArray("explorationPoints", StorageBase.IsValidVersionFilter, (Dictionary<string, object> objHash) => new ExplorationPoint(storage, objHash));
			_MinigamePoints = getValues.GetArray("minigamePoints", StorageBase.IsValidVersionFilter, (Dictionary<string, object> objHash) => new MinigamePoint(storage, objHash));
			_TrashPoints = getValues.GetArray("trashPoints", StorageBase.IsValidVersionFilter, (Dictionary<string, object> objHash) => new TrashPointsLink(storage, objHash));
			_NpcList = getValues.GetArray("npcList", StorageBase.IsValidVersionFilter, (Dictionary<string, object> objHash) => new NpcLoc(storage, objHash));
			getValues.Get(out DominionEnabled, "dominionEnabled", false);
			getValues.Get(out DominionZone, "dominionZone", string.Empty);
			_PuzzlePoints = getValues.GetArray("puzzlePoints", StorageBase.IsValidVersionFilter, (Dictionary<string, object> objHash) => new PuzzlePoint(storage, objHash));
			getValues.Get(out EnableAssault, "enableAssault", false);
			getValues.Get(out _DialogBlocker, "dialogBlocker", 0);
			getValues.Get(out ZoneTrader, "zoneTrader", string.Empty);
			getValues.Get(out ZoneAssaultQuest, "zoneAssaultQuest", string.Empty);
			getValues.Get(out ZoneOverlord, "zoneOverlord", string.Empty);
			getValues.Get(out BlackLegionUpdate, "blackLegionUpdate", false);
			getValues.Get(out EngagementId, "engagementId", string.Empty);
			_WinsReward = getValues.GetArray("winsReward", StorageBase.IsValidVersionFilter, (Dictionary<string, object> objHash) => new ItemCount(storage, objHash));
			_ItemsReward = getValues.GetArray("itemsReward", StorageBase.IsValidVersionFilter, (Dictionary<string, object> objHash) => new ItemCount(storage, objHash));
			getValues.Get(out DontObjectsToTerraformed, "dontObjectsToTerraformed", false);
		}
		/// <summary>
		/// Builds an instance from explicit values; the counted ints go through their private
		/// setters, which write the same IntEx helpers the other constructors fill directly.
		/// </summary>
		internal Location(Storage storage, int id, string Title_, string MapImage_, bool IsSuperboss_, UnitGroupLocation[] Bots_, int CleanLocation_, string ArenaNames_, int Difficulty_, int OpenAfter_, BagElement[] CleanPrice_, bool IsCapturesAllowed_, string CaptureZoneName_, SearchPointOnLocation[] SearchPoints_, BuildingOnLocation[] Buildings_, object OpenCondition_, ResourceGenPoint[] ResourceGenerators_, int AnomalyCount_, int AnomalyPeriodSeconds_, int AnomalyDrop_, string AnomalyZones_, int AnomalyProb_, string StartZoneName_, string StartPoint_, int StartPointRadius_, ExplorationPoint[] ExplorationPoints_, MinigamePoint[] MinigamePoints_, TrashPointsLink[] TrashPoints_, NpcLoc[] NpcList_, bool DominionEnabled_, string DominionZone_, PuzzlePoint[] PuzzlePoints_, bool EnableAssault_, int DialogBlocker_, string ZoneTrader_, string ZoneAssaultQuest_, string ZoneOverlord_, bool BlackLegionUpdate_, string EngagementId_, ItemCount[] WinsReward_, ItemCount[] ItemsReward_, bool DontObjectsToTerraformed_)
			: base(id)
		{
			Storage = storage;
			Title = Title_;
			MapImage = MapImage_;
			IsSuperboss = IsSuperboss_;
			_Bots = Bots_;
			_CleanLocation = CleanLocation_;
			ArenaNames = ArenaNames_;
			Difficulty = Difficulty_;
			_OpenAfter = OpenAfter_;
			_CleanPrice = CleanPrice_;
			IsCapturesAllowed = IsCapturesAllowed_;
			CaptureZoneName = CaptureZoneName_;
			_SearchPoints = SearchPoints_;
			_Buildings = Buildings_;
			OpenCondition = OpenCondition_;
			_ResourceGenerators = ResourceGenerators_;
			AnomalyCount = AnomalyCount_;
			AnomalyPeriodSeconds = AnomalyPeriodSeconds_;
			_AnomalyDrop = AnomalyDrop_;
			AnomalyZones = AnomalyZones_;
			AnomalyProb = AnomalyProb_;
			StartZoneName = StartZoneName_;
			StartPoint = StartPoint_;
			StartPointRadius = StartPointRadius_;
			_ExplorationPoints = ExplorationPoints_;
			_MinigamePoints = MinigamePoints_;
			_TrashPoints = TrashPoints_;
			_NpcList = NpcList_;
			DominionEnabled = DominionEnabled_;
			DominionZone = DominionZone_;
			_PuzzlePoints = PuzzlePoints_;
			EnableAssault = EnableAssault_;
			_DialogBlocker = DialogBlocker_;
			ZoneTrader = ZoneTrader_;
			ZoneAssaultQuest = ZoneAssaultQuest_;
			ZoneOverlord = ZoneOverlord_;
			BlackLegionUpdate = BlackLegionUpdate_;
			EngagementId = EngagementId_;
			_WinsReward = WinsReward_;
			_ItemsReward = ItemsReward_;
			DontObjectsToTerraformed = DontObjectsToTerraformed_;
		}
		/// <summary>
		/// Prints link fields as raw ids rather than resolving them; the casts to
		/// IEnumerable&lt;T&gt; make the arrays use that Utils.ToString overload. The 40
		/// placeholders must stay aligned with the order of the argument array.
		/// </summary>
		public override string ToString()
		{
			return string.Format("Title={0}, MapImage={1}, IsSuperboss={2}, Bots={3}, CleanLocation={4}, ArenaNames={5}, Difficulty={6}, OpenAfter={7}, CleanPrice={8}, IsCapturesAllowed={9}, CaptureZoneName={10}, SearchPoints={11}, Buildings={12}, OpenCondition={13}, ResourceGenerators={14}, AnomalyCount={15}, AnomalyPeriodSeconds={16}, AnomalyDrop={17}, AnomalyZones={18}, AnomalyProb={19}, StartZoneName={20}, StartPoint={21}, StartPointRadius={22}, ExplorationPoints={23}, MinigamePoints={24}, TrashPoints={25}, NpcList={26}, DominionEnabled={27}, DominionZone={28}, PuzzlePoints={29}, EnableAssault={30}, DialogBlocker={31}, ZoneTrader={32}, ZoneAssaultQuest={33}, ZoneOverlord={34}, BlackLegionUpdate={35}, EngagementId={36}, WinsReward={37}, ItemsReward={38}, DontObjectsToTerraformed={39}", new object[]
			{
				Utils.ToString(Title),
				Utils.ToString(MapImage),
				Utils.ToString(IsSuperboss),
				Utils.ToString((IEnumerable<UnitGroupLocation>)_Bots),
				Utils.ToString(_CleanLocation),
				Utils.ToString(ArenaNames),
				Utils.ToString(Difficulty),
				Utils.ToString(_OpenAfter),
				Utils.ToString((IEnumerable<BagElement>)_CleanPrice),
				Utils.ToString(IsCapturesAllowed),
				Utils.ToString(CaptureZoneName),
				Utils.ToString((IEnumerable<SearchPointOnLocation>)_SearchPoints),
				Utils.ToString((IEnumerable<BuildingOnLocation>)_Buildings),
				Utils.ToString(OpenCondition),
				Utils.ToString((IEnumerable<ResourceGenPoint>)_ResourceGenerators),
				Utils.ToString(AnomalyCount),
				Utils.ToString(AnomalyPeriodSeconds),
				Utils.ToString(_AnomalyDrop),
				Utils.ToString(AnomalyZones),
				Utils.ToString(AnomalyProb),
				Utils.ToString(StartZoneName),
				Utils.ToString(StartPoint),
				Utils.ToString(StartPointRadius),
				Utils.ToString((IEnumerable<ExplorationPoint>)_ExplorationPoints),
				Utils.ToString((IEnumerable<MinigamePoint>)_MinigamePoints),
				Utils.ToString((IEnumerable<TrashPointsLink>)_TrashPoints),
				Utils.ToString((IEnumerable<NpcLoc>)_NpcList),
				Utils.ToString(DominionEnabled),
				Utils.ToString(DominionZone),
				Utils.ToString((IEnumerable<PuzzlePoint>)_PuzzlePoints),
				Utils.ToString(EnableAssault),
				Utils.ToString(_DialogBlocker),
				Utils.ToString(ZoneTrader),
				Utils.ToString(ZoneAssaultQuest),
				Utils.ToString(ZoneOverlord),
				Utils.ToString(BlackLegionUpdate),
				Utils.ToString(EngagementId),
				Utils.ToString((IEnumerable<ItemCount>)_WinsReward),
				Utils.ToString((IEnumerable<ItemCount>)_ItemsReward),
				Utils.ToString(DontObjectsToTerraformed)
			});
		}
		/// <summary>
		/// Stops at the first link that fails: the two location ids, then the open condition, then
		/// the bonus and dialog ids. Nested array elements are not checked here.
		/// </summary>
		internal bool IsAllLinksValid()
		{
			if (!Utils.IsGetFromValid<Location>(Storage.Locations, _CleanLocation, "CleanLocation"))
			{
				return false;
			}
			if (!Utils.IsGetFromValid<Location>(Storage.Locations, _OpenAfter, "OpenAfter"))
			{
				return false;
			}
			// OpenCondition may be null, None or NeedPlayerLevel; GeneratorUtils decides how each
			// is validated.
			if (!GeneratorUtils.IsAllLinksValid(OpenCondition))
			{
				return false;
			}
			if (!Utils.IsGetFromValid<Bonus>(Storage.Bonus, _AnomalyDrop, "AnomalyDrop"))
			{
				return false;
			}
			if (!Utils.IsGetFromValid<Dialog>(Storage.Dialogs, _DialogBlocker, "DialogBlocker"))
			{
				return false;
			}
			return true;
		}
		/// <summary>
		/// Returns null when there is no "choice" key or its value is unknown, the second case also
		/// logged, so callers must expect a null OpenCondition and type-test the object. Example:
		/// {"choice":"needPlayerLevel","level":10} yields a NeedPlayerLevel with Level 10.
		/// </summary>
		private object CreateOpenCondition(Dictionary<string, object> data)
		{
			if (!data.ContainsKey("choice"))
			{
				return null;
			}
			string a = JsonUtils.JsonGet<string>("choice", data);
			if (a == "none")
			{
				return new None(Storage, data);
			}
			if (a == "needPlayerLevel")
			{
				return new NeedPlayerLevel(Storage, data);
			}
			Utils.Log(new object[]
			{
				"CreateOpenCondition failed " + a
			});
			return null;
		}
		/// <summary>
		/// Open condition that carries one minimum level value, stored in an IntEx helper like the
		/// outer counted ints.
		/// </summary>
		internal class NeedPlayerLevel
		{
			internal readonly Storage Storage;
			private readonly IntEx Level_countable_helper__ = IntEx.Create();
			internal int Level
			{
				get
				{
					return Level_countable_helper__.Val;
				}
				private set
				{
					Level_countable_helper__.Val = value;
				}
			}
			internal NeedPlayerLevel(Storage storage, Dictionary<string, object> data)
			{
				Storage = storage;
				// A missing "level" key gives Level 0.
				Level_countable_helper__.Val = JsonUtils.JsonGetInt("level", data, 0);
			}
			internal NeedPlayerLevel(Storage storage, int level)
			{
				Storage = storage;
				Level_countable_helper__.Val = level;
			}
		}
		/// <summary>
		/// Open condition with no parameters; the parsing constructor takes data only to match the
		/// factory call and ignores it.
		/// </summary>
		internal class None
		{
			internal readonly Storage Storage;
			internal None(Storage storage, Dictionary<string, object> data)
			{
				Storage = storage;
			}
			internal None(Storage storage)
			{
				Storage = storage;
			}
		}
	}
}
