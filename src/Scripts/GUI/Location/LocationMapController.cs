/*
 * Builds and maintains the Unity scene for the current location map from the game model. It covers
 * the map sprite, the fog-of-war vertex grid, animated unit bots, anomalies, the player squad,
 * search points, bonuses, explorer and trash points, assault units and buildings. Start calls
 * ZoomClient.Init and then Init, which sizes the fog grid, rebuilds everything through Invalidate
 * and subscribes to CommandsStreams.Main events; OnDisable disposes those subscriptions and
 * OnEnable subscribes again. Most Update* methods reuse existing scene objects by list position
 * and destroy the surplus tail. Kills, bombings and completions run as coroutines that lock input,
 * play an explosion and route the drop to its model owner.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Assets.Plugins.Evolution.Logging;
using Assets.Plugins.GameModel;
using Assets.Plugins.TiledLocation;
using Evolution;
using Evolution.GameModel;
using Evolution.GameModel.Assaults;
using Evolution.GameModel.LocationExplorer;
using Evolution.GameModel.Quests;
using Evolution.GameModel.Technologies;
using Evolution.Protocols;
using Evolution.Protocols.Game;
using Evolution.Protocols.Locations;
using Yarx;
using Yarx.Collections;

public class LocationMapController : MonoBehaviour
{
    /// <summary>
    /// Set in Start. Unity calls OnEnable before Start, so this flag makes the first OnEnable skip
    /// Init; Start then runs Init exactly once at startup.
    /// </summary>
    private bool _started;
    public UISprite LocationSprite;
    public UIVertexGrid LocationFog;
    /// <summary>
    /// Backing field for the Location property, whose setter moves the Focused flag from the old
    /// model to the new one.
    /// </summary>
    private ModelLocation _location;
    /// <summary>
    /// Target fog colour per grid vertex, sized in Init to LocationFog.NumVert. An alpha of exactly
    /// 1 means the vertex is covered. IsPointVisible reads it, and fog-touch fades return to it.
    /// </summary>
    private Color[] _fogColor;

    public UIAnchor RootAnchor;
    public MapZoomClient ZoomClient;

    /// <summary>
    /// Set by AddUnit when it builds a boss bot, and cleared at the start of UpdateUnits.
    /// </summary>
    private GameObject _bossGameObject;

    public Transform MobsTransform;
    /// <summary>
    /// Loaded lazily by the CharSwfPrefab property and shared by every bot that CreateBot
    /// instantiates.
    /// </summary>
    private GameObject _CharSwfPrefab;

    public UnitInfoController UnitInfo;
    /// <summary>
    /// The bot or trash point picked by the first click. Update makes the UnitInfo panel follow its
    /// transform, and UpdateBotState and UpdateTrashGamePointState use it for the highlight.
    /// </summary>
    private ILocationActor _selectedActor;

    /// <summary>
    /// Seconds a touched fog vertex takes to reach its touch colour; cFogTouchHideTime is the time
    /// it takes to fade back to _fogColor.
    /// </summary>
    private const float cFogTouchShowTime = 0.25f;
    private const float cFogTouchHideTime = 0.25f;

    /// <summary>
    /// Recent taps on hidden map areas. A repeat tap inside a live touch's radius enlarges that
    /// touch instead of adding a new one; entries expire after their maxTime in UpdateFogTouches.
    /// </summary>
    private List<FogTouch> _fogTouches = new List<FogTouch>();
    /// <summary>
    /// Running per-vertex colour animations, advanced and pruned every frame by UpdateFogTouches.
    /// </summary>
    private List<FogPoint> _fogPoints = new List<FogPoint>();

    /// <summary>
    /// Bots of many kinds share this list: location groups, the dead battle unit, sabotage,
    /// dominion, trader, overlord, NPCs and quest units. UpdateUnits fills it by position, so the
    /// order of categories there decides which bot objects get reused.
    /// </summary>
    private List<SwfBot> _units = new List<SwfBot>();
    /// <summary>
    /// Anomaly bots, kept apart from _units, so bomb-mode refreshes and GetActor do not touch them.
    /// </summary>
    private List<SwfBot> _anomalyList = new List<SwfBot>();
    /// <summary>
    /// At most two entries are built by UpdatePlayers: the squad ally and the unique-armor figure.
    /// </summary>
    private List<SwfBot> _players = new List<SwfBot>();

    private List<LocationSearchButton> _searchPoints = new List<LocationSearchButton>();
    private GameObject _SearchPointPrefab;

    private const string LocationAtlasesPath = "Locations/";
    private const string GUIPath = "GUI/Location/";
    private const string ButtonNamePrefix = "button-units-group-on-location";

    /// <summary>
    /// Prefabs loaded from GUIPath, cached by name by GetLocationIcon so each name hits Resources
    /// once.
    /// </summary>
    private Dictionary<string, GameObject> _locationIcons = new Dictionary<string, GameObject>();

    private List<BonusController> _bonuses = new List<BonusController>();


    private List<LocationExpPointController> _expPoints = new List<LocationExpPointController>();
    private GameObject _expPointPrefab;

    private List<LocationGamePointController> _gamePoints = new List<LocationGamePointController>();
    private GameObject _gamePointPrefab;

    private List<LocationTrashGamePointController> _trashGamePoints = new List<LocationTrashGamePointController>();
    private GameObject _trashGamePointPrefab;


    private List<AssaultUnit> _assaultUnits = new List<AssaultUnit>();
    private GameObject _assaultUnit;
    public Transform BuildingsNode;
    public Transform BonusesNode;
    public Transform BuildingMarkersNode;
    public Transform ExplorerNode;
    public Transform PoolNode;
    /// <summary>
    /// Created in Init and disposed in OnDisable, so enable and disable cycles never leave
    /// duplicate event handlers.
    /// </summary>
    private Yarx.CompositeDisposable _subscriptions;
    private List<BuildingFx> _buildingFxes = new List<BuildingFx>();
    private List<BuildingIconController> _buildingMarkers = new List<BuildingIconController>();

    /// <summary>
    /// Dead anim is playing now?
    /// </summary>
    public static bool IsDeadAnimPlaying()
    {
        // True while a UnitDead bot still exists or the model still holds a dead battle unit. It
        // reads the static I, so it needs a live controller.
        return I.GetUnit(SwfBot.TypeE.UnitDead) || (I.Location.BattleUnitData != null && I.Location.BattleUnitData.IsDead);
    }

    public static bool IsFocused()
    {
        // All four conditions must hold, so a pending screen switch, a modal or a dialog counts as
        // not focused. UnitDeadScenario waits on this before playing a kill.
        return GUIController.I.CurrentGUI == GUIType.Location
        && GUIController.I.NextGUI == GUIType.Location
        && !GUIController.I.IsModalVisible
        && !GUIController.I.IsDialogVisible;
    }

    private void Awake()
    {
        // Publishes the singleton that static helpers such as ShowBuildingScreen and
        // IsDeadAnimPlaying read through I.
        I = this;

        // Goes through the property setter, so the current location is marked Focused before Start
        // runs.
        Location = ModelGame.I.CurrentLocation;

        RootAnchor.depthOffset = 1f;

        // The sprite and the fog grid get the same scale, so fog vertices line up with the map
        // image they cover.
        var scale = MaskSpaceModel.Location.ViewportSize;

        LocationSprite.transform.localScale = new Vector3(scale, scale, scale);
        LocationFog.transform.localScale = LocationSprite.transform.localScale;
    }

    private void Start()
    {
        _started = true;

        // ZoomClient is initialised before Init, because Init can already reach camera moves
        // through event handlers.
        ZoomClient.Init(this);
        Init();
    }

    private void OnDestroy()
    {
        // Clears the singleton so static callers do not reach a destroyed controller.
        I = null;
    }

    private void Init()
    {
        // The fog is a 30 by 30 vertex grid. WorldToFog scales by these counts minus one, and
        // _fogColor below gets one entry per vertex.
        LocationFog.NumVertX = 30;
        LocationFog.NumVertY = 30;
        LocationFog.Mode = UIVertexGrid.ModeE.Decart;
        LocationFog.SmothK = 1;
        _fogColor = new Color[LocationFog.NumVert];

        // The scene is rebuilt before the subscriptions exist, so events that arrive during the
        // rebuild are not handled twice.
        Invalidate(ModelGame.I.CurrentLocation);

        // A fresh container on each Init; OnDisable disposes it, and OnEnable calls Init again to
        // resubscribe.
        _subscriptions = new CompositeDisposable();
        _subscriptions.Add(CommandsStreams.Main.Subscribe<LocationModelChanged>(OnLocationModelChanged));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<GUISwitch>(OnGuiSwitch));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<LocationSearchChanged>(OnLocationSearchChanged));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<LocationBonusEvent>(OnLocationBonusEvent));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<LocationUnitBattleResponse>(OnLocationUnitBattleResponse));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<LocationSabotageEvent>(OnLocationSabotageEvent));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<CurrentPlaceChanged>(OnCurrentPlaceChanged));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<LocationExplorerEvent>(OnLocationExplorerEvent));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<LocationAssaultEvent>(OnLocationAssaultEvent));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<LocationNpcEvent>(OnLocationNpcEvent));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<LocationAnomalyEvent>(OnLocationAnomalyEvent));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<DominionEvent>(OnDominionEvent));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<BreakingGameWin>(OnBreakingGameWin));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<UnitInSquadStatusChanged>(OnUnitInSquadStatusChanged));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<ModelTechTreeEvent>(OnModelTechTreeEvent));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<TraderEvent>(OnTraderEvent));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<OverlordEvent>(OnOverlordEvent));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<QuestManagerEvent>(OnQuestManagerEvent));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<ItemPutOn>(OnItemPutOn));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<UniqueItemEvent>(OnUniqueItemEvent));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<LocationBuildingEvent>(OnLocationBuildingEvent));
        // Bomb-mode toggles arrive from GameController rather than the command stream; each toggle
        // re-evaluates the state of every bot in _units.
        _subscriptions.Add(GameController.I.BombMode.Subscribe(OnBombMode));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<GoalsChange>(OnGoalsChange));
    }

    void OnGoalsChange(GoalsChange obj)
    {
        // Pans to the first explorer point only for the goal with this id, and only when at least
        // one explorer point marker exists.
        if ((obj.Id == 2013) && (_expPoints.Count > 0))
        {
            MoveCamera(_expPoints[0].transform.localPosition, false);
        }
    }

    private void OnEnable()
    {
        // Skips the OnEnable that comes before Start; Start already runs Init.
        if (!_started)
            return;
        Init();
    }

    private void OnDisable()
    {
        if (!_started)
            return;
        // Stops every running scenario coroutine (kills, explosions, drop text) together with the
        // subscriptions.
        StopAllCoroutines();

        Utils.DisposeAndSetNull(ref _subscriptions);
    }

    private void Update()
    {
        // Advances fog-touch and fog-reveal animations every frame.
        UpdateFogTouches();

        if (UnitInfo.gameObject.activeSelf)
        {
            // A destroyed Unity transform compares as false, so a removed actor hides the panel
            // instead of leaving it floating.
            var actor = _selectedActor == null ? null : _selectedActor.GetTransform();
            if (actor)
            {
                UnitInfo.transform.localPosition = actor.localPosition;
            }
            else
            {
                UnitInfo.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Locations
    /// </summary>
    #region Location Refresh

    private void UpdateMap()
    {
        // The atlas prefab lives at "Locations/" plus MapImage, and the sprite inside it has the
        // same MapImage name.
        var scene = Location.MapImage;
        var path = LocationAtlasesPath + scene;

        var go = (GameObject)Resources.Load(path, typeof(GameObject));
        var atlas = go.GetComponent<UIAtlas>();

        LocationSprite.atlas = atlas;
        Utils.SetSprite(LocationSprite, scene, false);
    }

    /// <summary>
    /// Full rebuild of the scene from Location. UpdateExplorer runs before UpdateGroups for two
    /// reasons: it rebuilds the fog, which bot and marker visibility read, and it fills
    /// _gamePoints, which UpdateUnits searches for the dead battle unit.
    /// </summary>
    private void Invalidate()
    {
        if (Location == null)
            return;

        // Coroutines still running would act on bot objects that are about to be reused for other
        // data.
        StopAllCoroutines();

        // Clears the selection first, so UnitInfo does not keep showing units of a bot that is
        // being reused.
        SelectActor(null);

        UpdateMap();

        UpdateExplorer();

        UpdateGroups();

        UpdateSearchPoints();

        UpdateBonuses();

        UpdateBuildings();

        UpdateAssault();
    }

    /// <summary>
    /// Ignores null, so a change to no location leaves the current scene in place.
    /// </summary>
    private void Invalidate(ModelLocation location)
    {
        if (location == null)
            return;

        Location = location;

        Invalidate();
    }

    private void OnCurrentPlaceChanged(CurrentPlaceChanged msg)
    {
        // Rebuilds only when the place really changed; the same location arriving again is
        // ignored.
        if (Location != msg.NewLocation)
            Invalidate(msg.NewLocation);
    }

    private void OnLocationModelChanged(LocationModelChanged msg)
    {
        // Changes to other locations are ignored.
        if (Location != msg.Location)
            return;

        switch (msg.Change)
        {
            // Only the bots of the killed groups are removed, not the whole scene; explorer, game
            // and trash points are then re-synced by position, because kills can change them.
            case LocationModelChanged.ChangeE.UnitsKilled:
                if (msg.Units != null)
                {
                    foreach (var i in msg.Units)
                    {
                        var bot = GetUnit(i);
                        if (bot)
                        {
                            DeleteUnit(bot);
                        }
                    }
                }

                UpdateExpPoints();
                UpdateGamePoints();
                UpdateTrashGamePoints();
                break;
            // Terraforming rebuilds everything and then pans to the main base's building object if
            // one is on the map.
            case LocationModelChanged.ChangeE.Terraform:
                {
                    Invalidate();
                    // The main building may be missing, so both the lookup and the pan are
                    // guarded.
                    var mainBuilding = Location.Builder.GetBase(true);
                    var building = mainBuilding == null ? null : GetBuildingFxByBuildingId(mainBuilding.PersistId);
                    if (building)
                    {
                        MoveCamera(building.transform.localPosition, false);
                    }
                    break;
                }
            default:
                Invalidate();
                break;
        }
    }

    /// <summary>
    /// Touches that land on an object in another layer are ignored. A click on a visible spot does
    /// nothing here; a click on a hidden spot plays a fog touch at the hit point, converted to
    /// fog-grid units.
    /// </summary>
    public void OnWorldClick()
    {
        var currentTouch = UICamera.currentTouch;
        if (currentTouch != null && currentTouch.current != null && currentTouch.current.layer != gameObject.layer)
            return;

        // TestLastHitPoint is true when the hit point is visible, so only clicks on fogged areas
        // animate the fog.
        if (!TestLastHitPoint())
            ExploreFogTouch(WorldToFog(UICamera.lastHit.point));
    }

    private void OnLocationClick(GameObject sender)
    {
        // Clicking empty map space drops the current selection.
        SelectActor(null);
    }

    #endregion

    /// <summary>
    /// Hunt textures are unloaded when leaving for the globe and loaded again when coming back.
    /// Wins recorded while another screen was showing are replayed only when the next screen is the
    /// location map.
    /// </summary>
    private void OnGuiSwitch(GUISwitch obj)
    {
        if (obj.Current == GUIType.Location && obj.Next == GUIType.Globe)
        {
            HuntObjectGraphics.UnloadTextures();
        }
        else if (obj.Current == GUIType.Globe && obj.Next == GUIType.Location)
        {
            HuntObjectGraphics.LoadTextures();
        }

        if (obj.Next != GUIType.Location)
            return;

        // Each recorded minigame win either kills its quest unit or completes its game point,
        // which plays the same scenario that live events would.
        foreach (var context in LocationExplorer.MiniGamesWin)
        {
            if (context.QuestUnit != null)
            {
                KillQuestUnit(context.QuestUnit.Owner, context.QuestUnit);
            }
            else if (context.GamePoint != null)
            {
                CompleteGamePoint(context.GamePoint);
            }
        }
        ModelGame.I.TryShowRunnerReward();
        // Cleared after processing, so each recorded win is replayed only once.
        LocationExplorer.MiniGamesWin.Clear();
    }

    /// <summary>
    /// Setter moves the Focused flag: the previous model gets false and the new one gets true, so
    /// through this controller only one location is focused at a time.
    /// </summary>
    internal ModelLocation Location
    {
        get { return _location; }
        set
        {
            if (_location != null)
                _location.Focused = false;

            _location = value;

            if (_location != null)
                _location.Focused = true;
        }
    }

    /// <summary>
    /// Singleton set in Awake and cleared in OnDestroy.
    /// </summary>
    public static LocationMapController I { get; private set; }
    private const string FxAirStrikePath = "Effects/UI/fx_air_strike_trail";

    #region Bots

    /// <summary>
    /// Instantiates the shared bot prefab under MobsTransform with a name such as "npc_12_3" (name,
    /// location PersistId, index) and wires both click events to this controller.
    /// </summary>
    private SwfBot CreateBot(string nameB, int indexOnLocation)
    {
        var go = Utils.MakeGameObj(CharSwfPrefab, MobsTransform, Utils.F("{0}_{1}_{2}", nameB, Location.PersistId, indexOnLocation));

        var bot = go.GetComponent<SwfBot>();
        bot.ButtonClickEvent += OnActorButtonClicked;
        bot.FrameClickEvent += OnBotFrameButtonClicked;
        return bot;
    }

    /// <summary>
    /// Clears the selection when it points at this bot, so Update does not chase a destroyed
    /// transform. Callers must remove the bot from their own list.
    /// </summary>
    private void DestroyBot(SwfBot bot)
    {
        if (_selectedActor != null && _selectedActor.GetBot() == bot)
            SelectActor(null);

        Destroy(bot.gameObject);
    }

    /// <summary>
    /// A dead bot, or one under fog, is unselected and shown Unfocused. A Hided bot is left alone.
    /// Any other bot takes its data state, except that in bomb mode an Attack bot that allows
    /// bombing becomes Bomb. Bomb bots are highlighted regardless of selection.
    /// </summary>
    private void UpdateBotState(SwfBot bot)
    {
        if (bot.Dead || (!IsPointVisible(bot.Data.Coord)))
        {
            bot.Select(false);
            bot.State = bot.Data.State;
            bot.State = SwfBot.StateE.Unfocused;
        }
        else if (bot.State != SwfBot.StateE.Hided)
        {
            var bomb = GameController.I.BombMode.CurrentValue;
            var selected = _selectedActor != null && _selectedActor.GetBot() == bot;
            bot.State = (bomb && (bot.Data.State == SwfBot.StateE.Attack) && bot.IsBombAllowed) ? SwfBot.StateE.Bomb : bot.Data.State;
            bot.Select(bot.State == SwfBot.StateE.Bomb ? true : selected);
        }
    }

    /// <summary>
    /// Index -1 never matches a slot, so this overload always creates a new bot and appends it to
    /// _units.
    /// </summary>
    private SwfBot AddUnit(ModelLocation.UnitGroupData unit, SwfBot.TypeE swfBotType, SwfBot.StateE state, bool enableIdle = true, float crossScale = 1f)
    {
        return AddUnit(unit, swfBotType, 0, -1, state, enableIdle, crossScale);
    }

    /// <summary>
    /// Reuses the bot at index in _units when there is one; IndexOnLocation is fixed at 0.
    /// </summary>
    private SwfBot AddUnit(ModelLocation.UnitGroupData unit, SwfBot.TypeE swfBotType, int index, SwfBot.StateE state, bool enableIdle = true, float crossScale = 1f)
    {
        return AddUnit(unit, swfBotType, 0, index, state, enableIdle, crossScale);
    }

    /// <summary>
    /// Builds the bot description from the group's data. The zone check comes before any bot is
    /// created or reused, so a null return leaves the caller's index where it was.
    /// </summary>
    private SwfBot AddUnit(ModelLocation.UnitGroupData unit, SwfBot.TypeE swfBotType, int indexOnLocation, int index, SwfBot.StateE state, bool enableIdle = true, float crossScale = 1f)
    {
        var desc = new SwfBot.Desc(swfBotType, indexOnLocation);
        desc.AnimSpeed = unit.UnitsGroup.GroupId.LocAnimSpeed;
        desc.SwfPath = unit.UnitsGroup.GroupId.LocAnimName;
        var isLarge = unit.IsBoss || unit.UnitsGroup.GroupId.IsSwfLarge;
        // Bosses and large sprites get a 1.5x crosshair, multiplied by crossScale. For example,
        // the overlord passes 1.5, giving 2.25 for a large one.
        desc.CrossHairScale = (isLarge ? Vector3.one * 1.5f : Vector3.one) * crossScale;
        desc.IcoName = string.Empty;
        desc.Mask = unit.Zone;
        desc.Data = unit;
        desc.State = state;
        desc.Coord = unit.Coord;
        desc.EnableIdle = enableIdle;
        if (desc.Mask == null || desc.Mask.Empty())
            return null;

        // Boss groups show an icon instead of an animation. The icon comes from the first
        // Boss-type entry, and the state is forced to BotIco whatever state was passed in.
        if (unit.IsBoss)
        {
            // find the first boss
            foreach (var botHolder in unit.UnitsGroup.GroupId.Bots)
            {
                if (botHolder.Type == ServerData.UnitInGroup.TypeE.Boss)
                {
                    desc.IcoName = botHolder.Bot.Preview.GetIconNameFromGarbage();
                    break;
                }
            }
            desc.State = SwfBot.StateE.BotIco;
        }

        var direction = UnitsGroupDirectionToDirection(unit.UnitsGroup.GroupId.Direction);

        // Reuses the bot at that list position when it exists; otherwise a new one is appended.
        var bot = index < 0 || index >= _units.Count ? null : _units[index];
        if (bot == null)
        {
            bot = CreateBot(unit.UnitsGroup.GroupId.LocAnimName, indexOnLocation);
            _units.Add(bot);
        }

        bot.DefaultDirection = direction;
        // Collapses repeated bot entries into counts by reference, in order of first appearance.
        // For example, bots [A, A, B] become (A, 2), (B, 1) for the UnitInfo panel.
        desc.Units = new List<MutableTuple<ServerData.Unit, int>>();
        foreach (var botHolder in unit.UnitsGroup.GroupId.Bots)
        {
            var uiUnitExists = false;
            foreach (var i in desc.Units)
            {
                if (i.Item1 == botHolder.Bot)
                {
                    i.Item2++;
                    uiUnitExists = true;
                    break;
                }
            }
            if (!uiUnitExists)
            {
                desc.Units.Add(MutableTuple.Create(botHolder.Bot, 1));
            }
        }
        bot.Init(desc);

        if (unit.IsBoss)
        {
            // Remembers the boss bot's object; UpdateUnits resets it before each rebuild.
            _bossGameObject = bot.gameObject;
        }

        return bot;
    }

    /// <summary>
    /// Maps the server direction onto the graphics enum. None and any unlisted value fall back to
    /// NW.
    /// </summary>
    private static HuntObjectGraphics.Direction UnitsGroupDirectionToDirection(ServerData.UnitsGroup.DirectionE direction)
    {
        switch (direction)
        {
            case ServerData.UnitsGroup.DirectionE.NW:
                return HuntObjectGraphics.Direction.NW;
            case ServerData.UnitsGroup.DirectionE.NE:
                return HuntObjectGraphics.Direction.NE;
            case ServerData.UnitsGroup.DirectionE.SW:
                return HuntObjectGraphics.Direction.SW;
            case ServerData.UnitsGroup.DirectionE.SE:
                return HuntObjectGraphics.Direction.SE;
            case ServerData.UnitsGroup.DirectionE.None:
                return HuntObjectGraphics.Direction.NW;
        }
        return HuntObjectGraphics.Direction.NW;
    }

    #endregion

    #region Npc

    /// <summary>
    /// NPC bots are refused without a coordinate. Their state is chosen in priority order: hidden,
    /// then recruitable, then speaking (dialog or npc present), otherwise unfocused.
    /// </summary>
    private SwfBot AddNpc(LocationNpc.NpcBot npc, int index)
    {
        if (npc.Coord == null)
        {
            Utils.LogWarning("npc.Coord == null");
            return null;
        }

        var desc = new SwfBot.Desc(SwfBot.TypeE.NpcUnit);
        desc.AnimSpeed = 0;
        desc.SwfPath = npc.SwfName;
        desc.CrossHairScale = Vector3.one;
        desc.IcoName = string.Empty;
        desc.Mask = npc.Zone;
        desc.Data = npc;
        desc.Coord = npc.Coord;

        if (npc.IsHide)
        {
            desc.State = SwfBot.StateE.Hided;
        }
        else if (npc.IsShowRecruit)
        {
            desc.State = SwfBot.StateE.Recruit;
        }
        else if ((npc.Dialog != null) || (npc.Npc != null))
        {
            desc.State = SwfBot.StateE.Speak;
        }
        else
        {
            desc.State = SwfBot.StateE.Unfocused;
        }

        // NPCs share _units and the same reuse-by-position rule as the unit groups.
        var bot = index < 0 || index >= _units.Count ? null : _units[index];
        if (bot == null)
        {
            bot = CreateBot("npc", index);
            _units.Add(bot);
        }

        bot.IsRamadan = false;

        bot.Init(desc);
        
        // NPCs tied to a player stay highlighted, so a single click acts on them instead of
        // selecting them first.
        bot.SetAlwaysSelected(npc.Player != null);

        return bot;
    }

    private SwfBot GetNpc(LocationNpc.NpcBot bot)
    {
        // Matches by the model reference stored in the bot description.
        return _units.Find(item => item.Data.Data == bot);
    }

    private void OnLocationNpcEvent(LocationNpcEvent msg)
    {
        switch (msg.EventType)
        {
            // Only recruitment is handled; the recruited NPC's bot is destroyed and removed from
            // _units.
            case LocationNpcEvent.EventTypeE.Recruited:
                {
                    var bot = GetNpc(msg.Bot);
                    if (bot)
                    {
                        DeleteUnit(bot);
                    }
                    break;
                }
            default:
                break;
        }
    }

    #endregion

    #region Sabotage

    /// <summary>
    /// The sabotage bot is built from a one-off, single-unit group description placed in the
    /// location's capture zone. It uses the quest's group id when the sabotage quest is a fight
    /// quest, and the sabotage NPC unit id otherwise.
    /// </summary>
    private SwfBot AddSabotageUnit(ModelSabotage sabotage, int index = -1)
    {
        if (sabotage.NpcUnit == null)
        {
            Utils.LogWarning("sabotage.NpcUnit == null");
            return null;
        }
        var quest = sabotage.GetModelQuest() as ModelQuestFightBase;
        var desc = new ServerData.UnitGroupLocation(ModelGame.I.ServerData, quest == null ? sabotage.NpcUnit.Id : quest.Group.Id, 1, Location.CaptureZoneName, false, string.Empty, string.Empty, string.Empty);
        var unit = new ModelLocation.UnitGroupData(Location, desc);
        // AddUnit would also reject an empty zone, but this path logs the reason first.
        if (unit.Zone == null || unit.Zone.Empty())
        {
            Utils.LogWarning("sabotage.Zone == null");
            return null;
        }
        var bot = AddUnit(unit, SwfBot.TypeE.SabotageUnit, index, SwfBot.StateE.Attack);
        if (bot != null)
        {
            // Applies fog visibility and bomb mode right after creation.
            UpdateBotState(bot);
        }
        return bot;
    }

    private void OnLocationSabotageEvent(LocationSabotageEvent msg)
    {
        // The event's location is taken from the building, and events for other locations are
        // ignored.
        var l = msg.Building.Location;
        if (l != Location)
            return;

        switch (msg.EventType)
        {
            case LocationSabotageEvent.EventE.Captured:
                AddSabotageUnit(msg.Sabotage);
                break;
            case LocationSabotageEvent.EventE.Released:
                // GetUnit returns the first bot of the type, so one Released event removes at most
                // one sabotage bot.
                var bot = GetUnit(SwfBot.TypeE.SabotageUnit);
                if (bot)
                {
                    DeleteUnit(bot);
                }
                break;
        }
    }

    #endregion

    #region Dominion

    /// <summary>
    /// A dominion needs both a coordinate and a swf name. Its bot animates at speed 100 with idle
    /// disabled and starts in Attack state, so bomb mode can turn it into a target.
    /// </summary>
    private SwfBot AddDominion(ModelDominion dominion, int index = -1)
    {
        if (dominion.Coord == null)
        {
            Utils.LogWarning("dominion.Coord == null");
            return null;
        }
        if (dominion.SwfName == string.Empty)
        {
            Utils.LogWarning("dominion.SwfName == ''");
            return null;
        }

        var desc = new SwfBot.Desc(SwfBot.TypeE.DominionUnit);
        desc.AnimSpeed = 100;
        desc.SwfPath = dominion.SwfName;
        desc.CrossHairScale = Vector3.one;
        desc.IcoName = string.Empty;
        desc.Mask = dominion.Zone;
        desc.Data = dominion;
        desc.State = SwfBot.StateE.Attack;
        desc.Coord = dominion.Coord;
        desc.EnableIdle = false;

        var bot = index < 0 || index >= _units.Count ? null : _units[index];
        if (bot == null)
        {
            bot = CreateBot("dominion", index);
            _units.Add(bot);
        }

        bot.Init(desc);
        UpdateBotState(bot);

        return bot;
    }

    private void OnDominionEvent(DominionEvent msg)
    {
        if (msg.Model.Location != Location)
            return;

        switch (msg.EventType)
        {
            case DominionEvent.EventTypeE.Captured:
                AddDominion(msg.Model);
                break;
            case DominionEvent.EventTypeE.ReleasedBomb:
            case DominionEvent.EventTypeE.ReleasedTime:
                // The same removal handles a release by bomb and a release by timeout.
                var bot = GetUnit(SwfBot.TypeE.DominionUnit);
                if (bot)
                {
                    DeleteUnit(bot);
                }
                break;
        }
    }

    /// <summary>
    /// Played after a won breaking game: input is locked for one second while the bot dies on
    /// camera. The explosion context carries only the dominion, so BotExplosionDrop takes the
    /// dominion's drop as the bonus without calling a zrk. The bot is deleted when the explosion
    /// sequence ends.
    /// </summary>
    private IEnumerator DominionHackScenario(SwfBot bot, ModelDominion dominion)
    {
        UICamera.LockInput();

        bot.SetEnabled(false);
        bot.SetDead(true);
        bot.StartDeadAnim();
        MoveCamera(bot.transform.localPosition, false);

        yield return new WaitForSeconds(1f);

        UICamera.UnlockInput();

        var ctx = new ExplosionContext();
        ctx.dominion = dominion;
        // The explosion converts the bot's viewport position back to tiles, so it lands where the
        // bot stands now.
        StartBotExplosionDrop("explosive_vacuum_bomb", "BossExplosive", MaskSpaceModel.Location.ViewportToTile(bot.transform.localPosition), ctx, () =>
        {
            // The bot may already have been destroyed by a rebuild during the waits.
            if (bot)
            {
                DeleteUnit(bot);
            }
        });
    }

    private void StartDominionHackScenario(SwfBot bot, ModelDominion dominion)
    {
        StartCoroutine(DominionHackScenario(bot, dominion));
    }

    private void OnBreakingGameWin(BreakingGameWin obj)
    {
        // Does nothing when no dominion bot is on the map.
        if (obj.Dominion.Location == Location)
        {
            var bot = GetUnit(SwfBot.TypeE.DominionUnit);
            if (bot == null)
                return;
            StartDominionHackScenario(bot, obj.Dominion);
        }
    }

    #endregion

    #region Trader

    /// <summary>
    /// Trader bots start in Recruit state and are always selected, so OnActorButtonClicked opens
    /// them on the first click.
    /// </summary>
    private SwfBot AddTrader(ModelTrader trader, int index = -1)
    {
        if (trader.UnitsGroup == null)
        {
            Utils.LogWarning("trader.UnitsGroup == null");
            return null;
        }
        var desc = new ServerData.UnitGroupLocation(ModelGame.I.ServerData, trader.UnitsGroup.Id, 1, trader.ZoneName, false, string.Empty, string.Empty, string.Empty);
        var unit = new ModelLocation.UnitGroupData(Location, desc);
        var bot = AddUnit(unit, SwfBot.TypeE.TraderUnit, index, SwfBot.StateE.Recruit);
        if (bot != null)
        {
            bot.SetAlwaysSelected(true);
            UpdateBotState(bot);
        }
        return bot;
    }

    private void OnTraderEvent(TraderEvent msg)
    {
        if (msg.Model.Location != Location)
            return;
        switch (msg.EventType)
        {
            case TraderEvent.EventTypeE.StartMission:
                AddTrader(msg.Model);
                break;
            case TraderEvent.EventTypeE.EndMission:
                var bot = GetUnit(SwfBot.TypeE.TraderUnit);
                if (bot)
                {
                    DeleteUnit(bot);
                }
                break;
        }
    }

    #endregion

    #region Overlord

    /// <summary>
    /// Overlord bots have idle disabled and a 1.5x crosshair multiplier.
    /// </summary>
    private SwfBot AddOverlord(ModelOverlord overlord, int index = -1)
    {
        if (overlord.UnitsGroup == null)
        {
            Utils.LogWarning("overlord.UnitsGroup == null");
            return null;
        }
        var desc = new ServerData.UnitGroupLocation(ModelGame.I.ServerData, overlord.UnitsGroup.Id, 1, overlord.ZoneName, false, string.Empty, string.Empty, string.Empty);
        var unit = new ModelLocation.UnitGroupData(Location, desc);
        var bot = AddUnit(unit, SwfBot.TypeE.OverlordUnit, index, SwfBot.StateE.Attack, false, 1.5f);
        if (bot != null)
        {
            UpdateBotState(bot);
        }
        return bot;
    }

    private void OnOverlordEvent(OverlordEvent msg)
    {
        if (msg.Model.Location != Location)
            return;
        switch (msg.EventType)
        {
            case OverlordEvent.EventTypeE.StartMission:
                AddOverlord(msg.Model);
                break;
            case OverlordEvent.EventTypeE.EndMission:
                var bot = GetUnit(SwfBot.TypeE.OverlordUnit);
                if (bot)
                {
                    DeleteUnit(bot);
                }
                break;
        }
    }

    #endregion

    #region QuestUnit

    /// <summary>
    /// The quest unit is passed into UnitGroupData, so later code can reach the quest through
    /// unit.QuestUnit.
    /// </summary>
    private SwfBot AddQuestUnit(AssaultQuest quest, QuestAssaultUnit questUnit, int index)
    {
        var desc = new ServerData.UnitGroupLocation(ModelGame.I.ServerData, questUnit.Group.Id, 1, questUnit.ZoneName, false, string.Empty, string.Empty, string.Empty);
        var unit = new ModelLocation.UnitGroupData(Location, desc, questUnit);
        var bot = AddUnit(unit, SwfBot.TypeE.QuestUnit, index, SwfBot.StateE.Attack);
        if (bot != null)
        {
            UpdateBotState(bot);
        }
        return bot;
    }

    /// <summary>
    /// Adds bots and/or trash points for every unit of an assault quest and returns how many
    /// objects were made, so the caller can advance its shared index. Index -1 means append. The
    /// index refers to _units when bots are added and to _trashGamePoints when trash points are
    /// added.
    /// </summary>
    private int AddQuestUnits(AssaultQuest quest, int index, bool bots, bool trashpoints)
    {
        var j = 0;
        for (var i = 0; i < quest.Units.Count; ++i)
        {
            // Fixed per unit before any add. For example, with index 5, if the first unit yields
            // one object (j = 1), the next unit uses slot 6.
            var index2 = index == -1 ? -1 : index + j;
            if (quest.Units[i].Group != null)
            {
                if (bots)
                {
                    var bot = AddQuestUnit(quest, quest.Units[i], index2);
                    if (bot != null)
                    {
                        UpdateBotState(bot);
                        ++j;
                    }
                }
            }

            if (trashpoints)
            {
                // The quest type decides the point style: collect-trash quests detonate, minigame
                // quests break, runner quests use the runner style. Each point carries the quest
                // unit as its data.
                var fightQuest = quest.Quest as ModelQuestCollectTrashPoints;
                var miniQuest = quest.Quest as Evolution.GameModel.Quests.ModelQuestMinigame;
                var runnerQuest = quest.Quest as Evolution.GameModel.Quests.ModelQuestRunner;

                if (fightQuest != null)
                    if (AddTrashGamePoint(TrashPointTypeE.PointQuest, fightQuest.TrashPoint, null, null, quest.Units[i].ZoneName, quest.Units[i].Coord, ServerData.TrashPointsLink.RotateE.None, true, LocationTrashGamePointController.StyleE.Detonate, quest.Units[i], index2) != null)
                        j++;
                if (miniQuest != null)
                    if (AddTrashGamePoint(TrashPointTypeE.PointQuest, null, miniQuest.MinigamePoint, null, quest.Units[i].ZoneName, quest.Units[i].Coord, ServerData.TrashPointsLink.RotateE.None, true, LocationTrashGamePointController.StyleE.Break, quest.Units[i], index2) != null)
                        j++;
                if (runnerQuest != null)
                    if (AddTrashGamePoint(TrashPointTypeE.PointQuest, null, null, runnerQuest, quest.Units[i].ZoneName, quest.Units[i].Coord, ServerData.TrashPointsLink.RotateE.None, true, LocationTrashGamePointController.StyleE.Runner, quest.Units[i], index2) != null)
                        j++;
            }
        }
        return j;
    }

    /// <summary>
    /// Walks this quest's bots, then its PointQuest trash points. Each one the filter accepts is
    /// deleted, completed or removed as the flags say. With ret set, it returns at the first match
    /// and skips the won-quest check at the end.
    /// </summary>
    private void IterateQuestUnits(AssaultQuest quest, bool kill, bool delete, bool ret, Func<QuestAssaultUnit, bool> func)
    {
        // Works on a copy, because DeleteUnit modifies _units during the loop.
        var units = new List<SwfBot>(_units);
        foreach (var unit in units)
        {
            var unitGroupData = unit.Data.Data as ModelLocation.UnitGroupData;
            if (unitGroupData != null && unitGroupData.QuestUnit != null && unitGroupData.QuestUnit.Owner == quest)
            {
                if (func(unitGroupData.QuestUnit))
                {
                    if (kill || delete)
                        DeleteUnit(unit);
                    if (ret)
                        return;
                }
            }
        }

        var trashGamePoints = new List<LocationTrashGamePointController>(_trashGamePoints);
        foreach (var trash in trashGamePoints)
        {
            if (trash.Type == TrashPointTypeE.PointQuest)
            {
                var unit = trash.Data as QuestAssaultUnit;
                if (unit != null && unit.Owner == quest)
                {
                    if (func(unit))
                    {
                        // delete removes the point at once; kill plays the completion scenario,
                        // which spawns the drop.
                        if (delete)
                            RemoveTrashGamePoint(trash);
                        else
                        if (kill)
                            CompleteTrashGamePoint(trash, quest.Units.Count == 0);
                        if (ret)
                            return;
                    }
                }
            }
        }

        // IsWon is cleared before Complete, so the completion and its modal happen once per win.
        if (quest.IsWon)
        {
            quest.IsWon = false;
            quest.Complete();
            GUIController.I.ShowQuestCompleteModalBox(quest, null);
        }
    }

    /// <summary>
    /// Kills only the first bot or point whose quest unit is this one.
    /// </summary>
    private void KillQuestUnit(AssaultQuest quest, QuestAssaultUnit unit)
    {
        IterateQuestUnits(quest, true, false, true, a => a == unit);
    }

    /// <summary>
    /// Removes every bot and trash point of the quest, with no kill effects.
    /// </summary>
    private void DeleteQuestUnits(AssaultQuest quest)
    {
        IterateQuestUnits(quest, false, true, false, a => true);
    }

    private void OnQuestManagerEvent(QuestManagerEvent msg)
    {
        // Quest events are matched to this map through the quest location's GeoPoint.
        if (msg.Location == null || Location != msg.Location.GeoPoint.Location)
            return;

        switch (msg.EventType)
        {
            case QuestManagerEvent.EventTypeE.StartAssaultQuest:
                // Index -1 with both flags appends all bots and trash points.
                AddQuestUnits(msg.AssaultQuest, -1, true, true);
                break;
            case QuestManagerEvent.EventTypeE.EndAssaultQuest:
                // A completed quest's objects are cleared only while the map screen is showing; a
                // quest that ended without completion is cleared in any case.
                if (!msg.Completed || GUIController.I.CurrentGUI == GUIType.Location)
                    DeleteQuestUnits(msg.AssaultQuest);
                break;
            case QuestManagerEvent.EventTypeE.KillUnit:
                // Kills that happen off the map screen are not animated here.
                if (GUIController.I.CurrentGUI == GUIType.Location)
                    KillQuestUnit(msg.AssaultQuest, msg.Unit);
                break;
        }
    }

    #endregion

    #region LocationUnit

    /// <summary>
    /// Removes the bot before destroying it, so later bots shift down one position in _units.
    /// </summary>
    private void DeleteUnit(SwfBot unit)
    {
        _units.Remove(unit);
        DestroyBot(unit);
    }

    internal SwfBot GetUnit(ModelLocation.UnitGroupData unit)
    {
        // Matches by the group model reference held in the bot description.
        return _units.Find(x => x.Data.Data == unit);
    }

    /// <summary>
    /// Finds the bot built from the location group at that model index.
    /// </summary>
    public SwfBot GetUnitByIndexOnLocation(int index)
    {
        return _units.Find(item => item.Data.IndexOnLocation == index);
    }

    public SwfBot GetUnit(SwfBot.TypeE type)
    {
        return _units.Find(item => item.Data.Type == type);
    }

    /// <summary>
    /// Exposes the live list, not a copy.
    /// </summary>
    public List<SwfBot> Units { get { return _units; } }

    /// <summary>
    /// Fills _units in a fixed order with one shared slot counter j: live location groups, the dead
    /// battle unit, sabotage, dominion, trader, overlord, NPCs, then quest units. Bots left past j
    /// are destroyed.
    /// </summary>
    private void UpdateUnits()
    {
        _bossGameObject = null;

        var j = 0;

        for (int i = 0; i < Location.UnitGroups.Count; ++i)
        {
            var unit = Location.UnitGroups[i];
            // Dead groups and groups with no group id get no bot. The model index i is still
            // passed as IndexOnLocation, so for groups [alive, dead, alive] the bots in slots 0
            // and 1 carry indices 0 and 2.
            if (unit.IsDead || unit.UnitsGroup.GroupId == null)
                continue;

            var bot = AddUnit(unit, SwfBot.TypeE.LocationUnit, i, j, SwfBot.StateE.Attack);
            if (bot != null)
            {
                UpdateBotState(bot);
                ++j;
            }
        }

        // A battle unit that came back dead gets a disabled UnitDead bot placed on its coordinate,
        // and the kill scenario starts on it. The battle unit is reset afterwards whether it died
        // or not.
        if (Location.BattleUnitData != null)
        {
            if (Location.BattleUnitData.IsDead)
            {
                var bot = AddUnit(Location.BattleUnitData, SwfBot.TypeE.UnitDead, j, SwfBot.StateE.Attack);
                if (bot)
                {
                    bot.transform.localPosition = MaskSpaceModel.Location.TileToViewport(Location.BattleUnitData.Coord);
                    UpdateBotState(bot);
                    bot.SetEnabled(false);
                    bot.SetDead(true);
                    // Hides the game point tied to this unit until the explosion reveals it; the
                    // lookup needs the _gamePoints list that UpdateExplorer builds earlier in
                    // Invalidate.
                    var gamePoint = GetGamePoint(Location.Explorer.GetGamePoint(Location.BattleUnitData, true));
                    if (gamePoint)
                    {
                        gamePoint.ShowAnim(false);
                    }
                    var drop = ModelGame.I.Warehouse.Drop;
                    // Takes an array snapshot of the warehouse drop for the scenario; a null drop
                    // is passed on as null.
                    StartUnitDeadScenario(bot, Location.BattleUnitData, drop == null ? null : drop.ToArray());
                    ++j;
                }
            }

            Location.ResetBattleUnit();
        }

        var sabotage = Location.Builder.GetSabotageModel();
        if ((sabotage != null) && sabotage.Captured)
        {
            var bot = AddSabotageUnit(sabotage, j);
            if (bot != null)
            {
                ++j;
            }
        }

        var dominion = Location.Dominion;
        if ((dominion != null) && dominion.IsCaptured)
        {
            var bot = AddDominion(dominion, j);
            if (bot != null)
            {
                ++j;
            }
        }

        var trader = Location.Trader;
        if ((trader != null) && trader.IsStartMission)
        {
            var bot = AddTrader(trader, j);
            if (bot != null)
            {
                ++j;
            }
        }

        var overlord = Location.Overlord;
        if ((overlord != null) && overlord.IsStartMission)
        {
            var bot = AddOverlord(overlord, j);
            if (bot != null)
            {
                ++j;
            }
        }

        var npc = Location.Npc;
        for (int i = 0; i < npc.NpcBots.Count; ++i)
        {
            var npcBot = npc.NpcBots[i];
            if (npcBot.WasRecruited)
                continue;

            var bot = AddNpc(npcBot, j);
            if (bot != null)
            {
                npcBot.SwfBot = bot;
                UpdateBotState(bot);
                ++j;
            }
        }

        for (var i = 0; i < ModelGame.I.QuestManager.AssaultQuests.Count; ++i)
        {
            var quest = ModelGame.I.QuestManager.AssaultQuests[i];
            if ((quest.Location == null) || (Location != quest.Location.GeoPoint.Location) || !quest.IsStarted)
                continue;

            j += AddQuestUnits(quest, j, true, false);
        }

        // Destroys bots from slot j on and trims the list, so the list ends up matching the model.
        if (j < _units.Count)
        {
            for (int i = j; i < _units.Count; ++i)
            {
                DestroyBot(_units[i]);
            }
            _units.RemoveRange(j, _units.Count - j);
        }
    }

    #endregion
    #region Anomaly

    /// <summary>
    /// Anomalies need a zone mask. Every anomaly bot uses the same firefly animation in Collect
    /// state, which OnBotFrameButtonClicked treats as a collection click.
    /// </summary>
    private SwfBot AddAnomaly(ModelAnomaly anomaly, int index)
    {
        if (anomaly.ZoneMask == null)
        {
            Utils.LogWarning("anomaly.ZoneMask == null");
            return null;
        }
        var desc = new SwfBot.Desc(SwfBot.TypeE.Anomaly);
        desc.AnimSpeed = 0;
        desc.SwfPath = "firefly_blue";
        desc.CrossHairScale = Vector3.one;
        desc.IcoName = string.Empty;
        desc.Mask = anomaly.ZoneMask;
        desc.Data = anomaly;
        desc.State = SwfBot.StateE.Collect;
        desc.Coord = anomaly.Coord;

        // Reuse by position works on _anomalyList, separately from _units.
        var bot = index < 0 || index >= _anomalyList.Count ? null : _anomalyList[index];
        if (bot == null)
        {
            bot = CreateBot("anomaly", index);
            _anomalyList.Add(bot);
        }

        bot.Init(desc);

        return bot;
    }

    private void RemoveAnomaly(ModelAnomaly anomaly)
    {
        var bot = GetAnomaly(anomaly);
        if (bot == null)
            return;

        _anomalyList.Remove(bot);

        DestroyBot(bot);
    }

    /// <summary>
    /// The tile coordinate is read before the bot is destroyed; the explosion then drops the
    /// owner's anomaly drop as a bonus without locking input.
    /// </summary>
    private void CollectAnomaly(ModelAnomaly anomaly)
    {
        var bot = GetAnomaly(anomaly);
        if (bot == null)
            return;

        var coord = MaskSpaceModel.Location.ViewportToTile(bot.transform.localPosition);

        _anomalyList.Remove(bot);

        DestroyBot(bot);

        var ctx = new ExplosionContext();
        ctx.bonus = anomaly.Owner.AnomalyDrop;
        ctx.disableInput = false;
        StartBotExplosionDrop("explosive_firefly", "AnomalyExplosive", coord, ctx, null);
    }

    private SwfBot GetAnomaly(ModelAnomaly anomaly)
    {
        return _anomalyList.Find(item => item.Data.Data == anomaly);
    }

    /// <summary>
    /// Same reuse-and-trim pattern as UpdateUnits, over the anomaly generator's list.
    /// </summary>
    private void UpdateAnomaly()
    {
        var j = 0;

        for (int i = 0; i < Location.AnomalyGenerator.AnomalyList.Count; ++i)
        {
            var anomaly = Location.AnomalyGenerator.AnomalyList[i];

            var bot = AddAnomaly(anomaly, j);
            if (bot)
            {
                ++j;
            }
        }

        if (j < _anomalyList.Count)
        {
            for (int i = j; i < _anomalyList.Count; ++i)
            {
                DestroyBot(_anomalyList[i]);
            }
            _anomalyList.RemoveRange(j, _anomalyList.Count - j);
        }
    }

    private void OnLocationAnomalyEvent(LocationAnomalyEvent msg)
    {
        if (msg.Location != Location)
            return;

        // One event can carry several anomalies, all of the same event type.
        foreach (var anomaly in msg.ModelList)
        {
            switch (msg.EventType)
            {
                case LocationAnomalyEvent.EventTypeE.Added:
                    AddAnomaly(anomaly, -1);
                    break;
                case LocationAnomalyEvent.EventTypeE.Collected:
                    CollectAnomaly(anomaly);
                    break;
                case LocationAnomalyEvent.EventTypeE.Removed:
                    RemoveAnomaly(anomaly);
                    break;
            }
        }
    }

    #endregion

    #region Players

    public List<SwfBot> AnomalyList { get { return _anomalyList; } }

    /// <summary>
    /// Builds a squad figure on the player's current explorer coordinate. Returns null for a null
    /// coordinate or an empty swf name. Its mask is a square of the given radius cut by the start
    /// and end offsets.
    /// </summary>
    private SwfBot AddPlayer(string swfName, Tuple<int, int> coord, int radius, int sOffset, int eOffset, bool ally, object data, int index = -1)
    {
        if (coord == null)
        {
            return null;
        }
        if (swfName == string.Empty)
        {
            return null;
        }

        var desc = new SwfBot.Desc(SwfBot.TypeE.PlayerUnit);
        desc.AnimSpeed = 0;
        desc.SwfPath = swfName;
        desc.CrossHairScale = Vector3.one;
        desc.IcoName = string.Empty;
        // The mask takes its tile dimensions from the first zone mask of the location, so the
        // location needs at least one.
        desc.Mask = MaskData.Make("playerMask", Location.ZonesMasks[0].SizeInTiles, coord, radius, sOffset, eOffset);
        desc.Data = data;
        desc.State = ally ? SwfBot.StateE.Ally : SwfBot.StateE.Player;
        desc.Coord = coord;
        var alwaysSelected = false;
        var hasIntelFlag = ModelGame.I.Values.Get<bool>("HAS_INTEL_FLAG", false);
        // Without the intel flag, the ally asks for supplies: Medpack when no heal potion is held
        // (checked first), otherwise Grenade when no grenade is held. Either one makes the ally
        // always selected.
        if (ally)
        {
            var emptyPackCount = ModelGame.I.Warehouse.GetUniqueCountByType(ServerData.Item.TypeE.Grenade);
            var healPotionCount = ModelGame.I.Warehouse.GetUniqueCountByType(ServerData.Item.TypeE.HealPotion);
            if (!hasIntelFlag)
            {
                if (healPotionCount == 0)
                {
                    desc.State = SwfBot.StateE.Medpack;
                    alwaysSelected = true;
                }
                else if (emptyPackCount == 0)
                {
                    desc.State = SwfBot.StateE.Grenade;
                    alwaysSelected = true;
                }
            }
        }

        var bot2 = index < 0 || index >= _players.Count ? null : _players[index];
        if (bot2 == null)
        {
            bot2 = CreateBot("player", index);
            _players.Add(bot2);
        }

        bot2.Init(desc);
        // With the flag set, SetAlwaysSelected is not called, so a reused bot keeps its earlier
        // setting.
        if (!hasIntelFlag)
        {
            bot2.SetAlwaysSelected(alwaysSelected);
        }
        UpdateBotState(bot2);
        return bot2;
    }

    /// <summary>
    /// Rebuilds the ally and unique-armor figures around the player's explorer position, reusing
    /// _players slots by position.
    /// </summary>
    private void UpdatePlayers()
    {
        var j = 0;

        var radius = Location.Explorer.CurrentExpPoint == null ? Location.Explorer.StartRadius : Location.Explorer.CurrentExpPoint.SquadRadius;
        // The squad area is a (2r+1)^2 tile square; its half (integer division) splits it between
        // the two figures. For example, r = 2 gives 25 tiles and a split of 12.
        int fullSquadSize = (radius * 2 + 1) * (radius * 2 + 1);
        int squadParitySize = fullSquadSize / 2;

        var squadAlive = ModelGame.I.Allies.GetInSquadUnit();
        if (squadAlive != null)
        {
            // The ally passes 0 and the split as start and end offsets; the armor figure below
            // passes them the other way round.
            var bot = AddPlayer(squadAlive.SwfName, Location.Explorer.CurrentExpCoord, radius, 0, squadParitySize, true, squadAlive, j);
            if (bot != null)
            {
                ++j;
            }
        }

        var uniqueArmor = ModelGame.I.Warehouse.GetUniqueItemByType(ServerData.Item.TypeE.Armor, true);
        if (uniqueArmor != null)
        {
            var bot = AddPlayer(uniqueArmor.Item.NpcSwfName, Location.Explorer.CurrentExpCoord, radius, squadParitySize, 0, false, uniqueArmor, j);
            if (bot != null)
            {
                ++j;
            }
        }

        if (j < _players.Count)
        {
            for (int i = j; i < _players.Count; ++i)
            {
                DestroyBot(_players[i]);
            }
            _players.RemoveRange(j, _players.Count - j);
        }
    }

    private void OnUnitInSquadStatusChanged(UnitInSquadStatusChanged msg)
    {
        UpdatePlayers();
    }

    private void OnItemPutOn(ItemPutOn msg)
    {
        if (msg.Item.Item.Type == ServerData.Item.TypeE.Armor)
        {
            UpdatePlayers();
        }
    }

    /// <summary>
    /// New grenades or heal potions can change the ally's request state; a new technology item can
    /// change which buildings are shown.
    /// </summary>
    private void OnUniqueItemEvent(UniqueItemEvent msg)
    {
        if (msg.EventType == UniqueItemEvent.EventTypeE.Added)
        {
            if (msg.Item.Item.Type == ServerData.Item.TypeE.Grenade || msg.Item.Item.Type == ServerData.Item.TypeE.HealPotion)
            {
                UpdatePlayers();
            }
            if (msg.Item.Item.Type == ServerData.Item.TypeE.Technology)
            {
                UpdateBuildings();
            }
        }
    }

    #endregion

    #region Units

    /// <summary>
    /// Units first, then anomalies, then players; each keeps its own list and reuse counter.
    /// </summary>
    private void UpdateGroups()
    {
        UpdateUnits();

        UpdateAnomaly();

        UpdatePlayers();
    }

    #endregion

    #region Explosion

    private void BotExplosion(string swfName, string soundName, Vector3 pos)
    {
        // Loads the effect from a path that repeats the name, such as
        // "_Z/_swf/explosive_hunt/explosive_hunt.swf", and plays it once under this controller.
        var mc = WorldController.I.SwfManager.NewSwf(Utils.F("_Z/_swf/{0}/{0}.swf", swfName, swfName), "main", new SwfParams(2, true), transform);
        mc.loop = false;
        ((pumpkin.swf.MovieClipPlayer)mc.movieClip).looping = false;
        // Pulls the effect to z -10 so it sits apart from the map content at z 0.
        pos.z = -10;
        mc.transform.localPosition = pos;

        SoundController.I.PlayGUISound(soundName, false);
    }

    /// <summary>
    /// Plays the explosion, applies the kill to the model, spawns the drop and reveals what the
    /// unit was hiding. The context decides which model objects are affected.
    /// </summary>
    private IEnumerator BotExplosionDrop(string swfName, string soundName, Tuple<int, int> coord, ExplosionContext ctx, Action onEnd)
    {
        if (ctx.disableInput)
            UICamera.LockInput();

        // Tile coordinates are converted to viewport space once; the same coord is used for the
        // drop and for the moved points.
        var pos = (Vector3)MaskSpaceModel.Location.TileToViewport(coord);
        BotExplosion(swfName, soundName, pos);

        yield return new WaitForSeconds(0.5f);

        // A zrk in the context means the kill came from a bomb: the missile is spent and each
        // target in the context is killed or released. Without a zrk, only a dominion contributes
        // its drop.
        if (ctx.zrk != null)
        {
            ctx.zrk.UseBomb(ctx.unit, ctx.dominion);
            if (ctx.unit != null)
            {
                // For sabotage, the group's own drop is skipped, because the sabotage drop below
                // replaces it.
                if (ctx.sabotage == null)
                    ctx.drop = ctx.unit.GetDrop(true).ToArray();

                Location.UnitKilled(ctx.unit, ModelLocation.UnitGroupData.DieReasonE.ByBomb);
                if (ctx.unit.QuestUnit != null)
                {
                    ctx.unit.QuestUnit.Kill();
                    PlayerActionsLog.AddMetricOid(350, ctx.unit.QuestUnit.Group.Id);
                }
            }
            if (ctx.dominion != null)
            {
                ctx.bonus = ctx.dominion.Drop;
                ctx.dominion.ReleaseBomb();
            }
            if (ctx.overlord != null)
            {
                ctx.drop = ctx.overlord.Drop;
                ctx.overlord.KillBomb();
            }
            if (ctx.sabotage != null)
            {
                ctx.drop = ctx.sabotage.Drop;
                ctx.sabotage.Release(ModelSabotage.ReleaseReasonE.Bomb);
            }
        }
        else
        if (ctx.dominion != null)
            ctx.bonus = ctx.dominion.Drop;

        // A bonus takes precedence over an item drop; when both are null, nothing is spawned.
        if (ctx.bonus != null)
            SpawnDrop(ctx.bonus, coord, ctx.dropType, ctx);
        else
        if (ctx.drop != null)
            SpawnDrop(ctx.drop, coord, ctx.dropType, ctx);

        // Search and game points hidden under the unit move to the explosion tile and appear after
        // 0.75 s each, so this stage can add up to 1.5 s.
        if (ctx.unit != null)
        {
            var search = Location.GetSearchPointByUnit(ctx.unit, true);
            if (search != null)
            {
                search.ZoneCoord = coord;
            }
            var button = search == null ? null : GetSearchPoint(search);
            if (button)
            {
                yield return new WaitForSeconds(0.75f);
                button.transform.localPosition = MaskSpaceModel.Location.TileToViewport(search.ZoneCoord);
                button.gameObject.SetActive(true);
                button.ShowAnim();
            }
            var gamePoint = Location.Explorer.GetGamePoint(ctx.unit, true);
            if (gamePoint != null)
            {
    			gamePoint.NewCoord = coord;
            }

            var buttonPoint = gamePoint == null ? null : GetGamePoint(gamePoint);
            if (buttonPoint)
            {
				yield return new WaitForSeconds(0.75f);
				buttonPoint.transform.localPosition = MaskSpaceModel.Location.TileToViewport(gamePoint.Coord);
				buttonPoint.gameObject.SetActive(true);
				buttonPoint.ShowAnim(true);
            }
        }

        // Input is released only after the reveals, and onEnd runs last.
        if (ctx.disableInput)
            UICamera.UnlockInput();

        if (onEnd != null)
            onEnd();
    }

    private void StartBotExplosionDrop(string swfName, string soundName, Tuple<int, int> coord, ExplosionContext ctx, Action onEnd)
    {
        StartCoroutine(BotExplosionDrop(swfName, soundName, coord, ctx, onEnd));
    }

    #endregion

    #region Scenarios

    /// <summary>
    /// Picks the explosion effect and sound in priority order: organic, dominator, monster, boss,
    /// then the default hunt explosion.
    /// </summary>
    private void GetDeadSwf(bool isMonster, bool isDominator, bool isBoss, bool organic, out string swfName, out string soundName)
    {
        if (organic)
        {
            swfName = "explosive_egg";
            soundName = "Cocoon_explode1";
            return;
        }

        if (isDominator)
        {
            swfName = "explosive_dominator";
            soundName = "DominatorExplosion";
            return;
        }

        if (isMonster)
        {
            swfName = "explosive_spider";
            soundName = "SpiderExplosive";
            return;
        }

        if (isBoss)
        {
            swfName = "explosive_boss_hunt";
            soundName = "BossExplosive";
            return;
        }

        swfName = "explosive_hunt";
        soundName = "BotExplosive";
    }

    /// <summary>
    /// Waits until the map is focused and stays focused after a 0.25 s pause. Then it plays the
    /// death animation with input locked for one second, deletes the bot and runs the explosion and
    /// drop. BotDeadScenarioEnd is published when the explosion sequence ends.
    /// </summary>
    private IEnumerator UnitDeadScenario(SwfBot bot, ModelLocation.UnitGroupData unitGroup, Tuple<ServerData.Item, int>[] drop)
    {
        do
        {
            // Yields one frame at a time while another screen or a modal is showing.
            while (!IsFocused())
            {
                yield return true;
            }
            yield return new WaitForSeconds(0.25f);
        } while (!IsFocused());

        UICamera.LockInput();
        bot.StartDeadAnim();
        yield return new WaitForSeconds(1f);
        UICamera.UnlockInput();

        // The bot may have been destroyed during the wait.
        if (bot)
        {
            DeleteUnit(bot);
        }

        string swfName;
        string soundName;
        GetDeadSwf(unitGroup.IsMonster, unitGroup.IsDominator, unitGroup.IsBoss, false, out swfName, out soundName);

        var ctx = new ExplosionContext();
        ctx.drop = drop;
        ctx.unit = unitGroup;
        StartBotExplosionDrop(swfName, soundName, unitGroup.Coord, ctx, () =>
        {
            CommandsStreams.Main.OnNext(new BotDeadScenarioEnd());
        });

        // The group's post-death check runs only when the group and its group id are present.
        if (unitGroup != null && unitGroup.UnitsGroup != null && unitGroup.UnitsGroup.GroupId != null)
            unitGroup.CheckFacebookPostToWallAfterDeath();
    }

    private void StartUnitDeadScenario(SwfBot bot, ModelLocation.UnitGroupData unitGroup, Tuple<ServerData.Item, int>[] drop)
    {
        StartCoroutine(UnitDeadScenario(bot, unitGroup, drop));
    }

    /// <summary>
    /// The assault unit's object is removed at once. Only turret and tap kills give a drop, a tap
    /// kill marks the bonus conversion as a tap, and the drop is life-limited. Input stays
    /// unlocked.
    /// </summary>
    private void StartAssaultUnitDeadScenario(AssaultUnit unit, Assaulter.KillReasonE killReason)
    {
        RemoveAssaultUnit(unit);

        string swfName;
        string soundName;
        GetDeadSwf(unit.Unit.Bot.IsMonster, unit.Unit.Bot.IsDominator, unit.Unit.Bot.IsBoss, false, out swfName, out soundName);

        var ctx = new ExplosionContext();
        ctx.bonus = killReason == Assaulter.KillReasonE.Turret || killReason == Assaulter.KillReasonE.Tap ? unit.Unit.Bot.Drop : null;
        ctx.IsAssaulterKilledByTap = killReason == Assaulter.KillReasonE.Tap;
        ctx.dropType = ctx.dropType = BonusGenerator.DropTypeE.LifeLimited;
        ctx.disableInput = false;
        StartBotExplosionDrop(swfName, soundName, unit.Unit.GetCoordPos2(), ctx, null);
    }

    /// <summary>
    /// Bombing sequence: bomb mode is switched off, the bot is disabled and marked dead, an
    /// air-strike trail flies to it, and after 0.9 s the vacuum explosion runs with the zrk
    /// context, which applies the kill in BotExplosionDrop.
    /// </summary>
    private IEnumerator UnitBombScenario(SwfBot bot, Tuple<int, int> coord, ExplosionContext ctx)
    {
        UICamera.LockInput();

        // Turning bomb mode off makes OnBombMode reset every other bot out of the Bomb state.
        GameController.I.BombMode.OnNext(false);
        bot.SetEnabled(false);
        bot.SetDead(true);
        if (bot == _selectedActor)
        {
            SelectActor(null);
        }
        // The world position is captured for the trail's target before the death animation starts.
        var worldPos = WorldController.I.LocalToWorld(bot.transform.localPosition);
        bot.StartDeadAnim();

        // Show the air strike trail
        GameObject gameObj = WorldController.I.FxManager.NewFx(FxAirStrikePath, new FxParams(1, true, true));
        // If the trail effect cannot be created, input is released and the scenario ends without
        // the explosion or the kill.
        if (gameObj == null) { UICamera.UnlockInput(); yield break; }

        // The trail starts two world units left of and above the target and tweens onto it over
        // one second.
        gameObj.transform.position = worldPos + new Vector3(-1, 1)*2;
        Go.to(gameObj.transform, 1, new TweenConfig().position(worldPos, false));

        yield return new WaitForSeconds(0.9f);

        UICamera.UnlockInput();

        StartBotExplosionDrop("explosive_vacuum_bomb", "BossExplosive", coord, ctx, () =>
        {
            CommandsStreams.Main.OnNext(new BotDeadScenarioEnd());
        });
    }

    private void StartUnitBombScenario(SwfBot bot, Tuple<int, int> coord, ExplosionContext ctx)
    {
        StartCoroutine(UnitBombScenario(bot, coord, ctx));
    }

    /// <summary>
    /// Holds everything one explosion affects. BotExplosionDrop and SpawnDrop branch on which
    /// fields are set. disableInput defaults to true, so explosions lock input unless a caller
    /// clears it.
    /// </summary>
    private class ExplosionContext
    {
        public Tuple<ServerData.Item, int>[] drop;
        public ServerData.Bonus bonus;
        public BonusGenerator.DropTypeE dropType;
        public ModelLocation.UnitGroupData unit;
        public ModelDominion dominion;
        public ModelOverlord overlord;
        public ModelBuildingZrk zrk;
        public ModelSabotage sabotage;
        public QuestAssaultUnit questUnit;
        public TrashGamePoint trashGamePoint;
        public GamePoint gamePoint;
        public bool IsAssaulterKilledByTap = false;
        public bool disableInput = true;
    }

    #endregion

    #region Input

    /// <summary>
    /// Clicks on fogged spots are ignored. The first click selects an actor and a second click on
    /// the selected actor acts on it; always-selected and IsRamadan bots act on the first click.
    /// </summary>
    private void OnActorButtonClicked(ILocationActor sender)
    {
        if (!TestLastHitPoint())
            return;

        var bot = sender.GetBot();
        if ((bot != null && (bot.AlwaysSelected || bot.IsRamadan)) || _selectedActor == sender)
        {
            OnBotFrameButtonClicked(sender);
        }
        else
        {
            SelectActor(sender);
        }
    }

    /// <summary>
    /// Runs the action for a clicked bot or trash point. The bot's viewport position is converted
    /// to tiles for battles and explosions.
    /// </summary>
    private void OnBotFrameButtonClicked(ILocationActor sender)
    {
        var bot = sender.GetBot();
        var trashPoint = sender.GetTrashGamePoint();
        var coord = MaskSpaceModel.Location.ViewportToTile(sender.GetTransform().localPosition);
        if (bot != null)
        {
            if (bot.Data.Type == SwfBot.TypeE.PlayerUnit)
            {
                // The player's own figure opens the profile; an ally opens its dialog, told
                // whether it is asking for a grenade or a medpack.
                if (bot.State == SwfBot.StateE.Player)
                {
                    ProfileController2.Show();
                }
                else
                {
                    var player = bot.Data.Data as ModelUnit;
                    player.ShowDialog(bot.State == SwfBot.StateE.Grenade, bot.State == SwfBot.StateE.Medpack);
                }
            }

            if (bot.Data.Type == SwfBot.TypeE.NpcUnit)
            {
                var npc = bot.Data.Data as LocationNpc.NpcBot;
                npc.ShowDialog(bot.transform);
            }
            else
            if (bot.State == SwfBot.StateE.Bomb)
            {
                var group = bot.Data == null ? null : bot.Data.Data as ModelLocation.UnitGroupData;

                var ctx = new ExplosionContext();
                ctx.zrk = ModelGame.I.GetZrk(true);
                ctx.unit = group;

                if (bot.Data.Type == SwfBot.TypeE.OverlordUnit)
                {
                    ctx.overlord = Location.Overlord;
                    StartUnitBombScenario(bot, coord, ctx);
                }
                else
                    if (bot.Data.Type == SwfBot.TypeE.DominionUnit)
                {
                    ctx.dominion = Location.Dominion;
                    StartUnitBombScenario(bot, coord, ctx);
                }
                else
                        if (bot.Data.Type == SwfBot.TypeE.SabotageUnit)
                {
                    ctx.sabotage = Location.Builder.GetSabotageModel();
                    StartUnitBombScenario(bot, coord, ctx);
                }
                else
                    if (group.IsBoss)
                {
                    GUIController.I.ShowMessageBox("BossBombNotAllowed", "OK", () => { }, false, false, false);
                }
                else
                {
                    StartUnitBombScenario(bot, coord, ctx);
                }
            }
            else
            if (bot.State == SwfBot.StateE.Collect)
            {
                var anomaly = bot.Data.Data as ModelAnomaly;
                anomaly.Owner.CollectAnomaly(anomaly);
            }
            else
            {
                // Battle clicks stop here when this check fails.
                if (!ModelGame.I.IsAllowBattleIfNotCheater())
                {
                    return;
                }
                var group = bot.Data.Data as ModelLocation.UnitGroupData;
                // The battle unit and its tile are recorded before any window opens, so the result
                // can later be placed on the map.
                Location.SetBattleUnit(group, coord);

                if (bot.Data.Type == SwfBot.TypeE.SabotageUnit)
                {
                    CaptureWindow.Show(Location.Builder.GetSabotageModel());
                }
                else
                    if (bot.Data.Type == SwfBot.TypeE.DominionUnit)
                {
                    CaptureWindow.Show(Location.Dominion, bot.transform);
                }
                else
                    if (bot.Data.Type == SwfBot.TypeE.TraderUnit)
                {
                    CaptureWindow.Show(Location.Trader, bot.transform);
                }
                else
                    if (bot.Data.Type == SwfBot.TypeE.OverlordUnit)
                {
                    CaptureWindow.Show(Location.Overlord, bot.transform);
                }
                else
                    if (bot.Data.Type == SwfBot.TypeE.QuestUnit)
                {
                    // Quest units start their fight through the owning quest, addressed by the
                    // zone name.
                    group.QuestUnit.Owner.AttackUnit(group.ZoneName);
                }
                else
                        if (bot.Data.Type == SwfBot.TypeE.LocationUnit)
                {
                    // Plain location units send a battle request with the group's model index;
                    // OnLocationUnitBattleResponse answers the reply with a confirmation.
                    CommandsStreams.Main.OnNext(new LocationUnitBattleRequest(Location.PersistId, bot.Data.IndexOnLocation));
                }
            }
        }
        else
        if (trashPoint != null)
        {
            // Explorer trash points complete straight away. Quest trash points run their minigame
            // (flagged as the last game when only one unit is left), start their runner, or else
            // kill the quest unit.
            if (trashPoint.Type == TrashPointTypeE.Explorer)
            {
                var point = trashPoint.Data as TrashGamePoint;
                point.Complete();
            }
            else
            if (trashPoint.Type == TrashPointTypeE.PointQuest)
            {
                var unit = (QuestAssaultUnit)trashPoint.Data;

                if (trashPoint.Minigame != null)
                {
                    var miniGameContext = new MinigameContext(unit);
                    var units = unit.Owner.Units;
                    miniGameContext.LastGame = units.Count == 1;
                    LocationExplorer.RunGame(trashPoint.Minigame, miniGameContext);
                }
                else
                if (trashPoint.Runner != null)
                {
                    trashPoint.Runner.Start(Location, trashPoint);
                }
                else
                    unit.Kill();
            }
        }
    }

    private void OnLocationUnitBattleResponse(LocationUnitBattleResponse obj)
    {
        // Echoes the response back as a confirmation with the same location and group index.
        CommandsStreams.Main.OnNext(new LocationUnitBattleConfirm(obj.Location, obj.UnitsGroupIndex));
    }

    private void OnBombMode(bool value)
    {
        // Only _units are refreshed; anomaly and player bots are not affected by bomb mode.
        foreach (var bot in _units)
        {
            UpdateBotState(bot);
        }
    }

    #endregion

    #region Players

    private GameObject CharSwfPrefab
    {
        get
        {
            if (_CharSwfPrefab == null)
            {
                _CharSwfPrefab = Resources.Load("uniSWF/SwfBot") as GameObject;
            }
            return _CharSwfPrefab;
        }
    }

    /// <summary>
    /// Refreshes the highlight of a bot unless it is hidden, and the selection flag of a trash
    /// point.
    /// </summary>
    private void UpdateActor(ILocationActor actor)
    {
        var bot = actor.GetBot();
        if (bot && bot.State != SwfBot.StateE.Hided)
        {
            UpdateBotState(bot);
        }

        var trashPoint = actor.GetTrashGamePoint();
        if (trashPoint)
        {
            UpdateTrashGamePointState(trashPoint);
        }
    }

    /// <summary>
    /// When the selection changes, the old and the new actor are refreshed and UnitInfo is shown
    /// only for a bot with a unit list that is not a boss icon. Selecting null again just hides the
    /// panel. A hidden panel is parked at (100, -300, 0).
    /// </summary>
    public void SelectActor(ILocationActor actor)
    {
        if (_selectedActor != actor)
        {
            var prev = _selectedActor;

            _selectedActor = actor;

            if (prev != null)
                UpdateActor(prev);

            if (actor != null)
                UpdateActor(actor);

            var bot = actor == null ? null : actor.GetBot();
            if (bot && bot.Data.Units != null && bot.State != SwfBot.StateE.BotIco)
            {
                UnitInfo.gameObject.SetActive(true);
                UnitInfo.Init(bot.Data.Units);
            }
            else
            {
                UnitInfo.gameObject.SetActive(false);
            }
        }
        else
        if (actor == null)
        {
            UnitInfo.gameObject.SetActive(false);
        }

        if (!UnitInfo.gameObject.activeSelf)
        {
            UnitInfo.transform.localPosition = new Vector3(100, -300, 0);
        }
    }

    #endregion

    #region Search

    /// <summary>
    /// Search point buttons are destroyed and recreated on every call instead of being reused.
    /// Empty mines are skipped, and a mine without a zone coordinate sits at the origin and stays
    /// hidden.
    /// </summary>
    private void UpdateSearchPoints()
    {
        foreach (var i in _searchPoints)
        {
            Destroy(i.gameObject);
        }
        _searchPoints.Clear();

        if (Location.SearchPointsCount == 0)
            return;

        foreach (var i in Location.SearchPoints)
        {
            if (i.IsEmpty)
                continue;

            var go = Utils.MakeGameObj(SearchPointPrefab, MobsTransform);
            var coord = i.ZoneCoord == null ? Vector2.zero : MaskSpaceModel.Location.TileToViewport(i.ZoneCoord);
            go.transform.localPosition = new Vector3(coord.x, coord.y, 0);
            var locationSearchButton = go.GetComponent<LocationSearchButton>();
            locationSearchButton.Controller = this;
            locationSearchButton.Init(i);
            _searchPoints.Add(locationSearchButton);
            // A button is visible only when its mine has a coordinate and meets its unit
            // condition.
            locationSearchButton.gameObject.SetActive(i.ZoneCoord != null && i.CheckUnitsCondition());
        }
    }

    private void ShowSearch(Mine point)
    {
        // Queues the search window to open once the map is the next screen and no dialog is up;
        // the mine becomes the shown mine when the window opens.
        GUIController.I.Enqueue(GUIType.SearchWindow, () => GUIController.I.NextGUI == GUIType.Location && !GUIController.I.IsDialogVisible, () => ModelGame.I.CurrentShownMine = point);
    }

    private void OnLocationSearchChanged(LocationSearchChanged msg)
    {
        LocationSearchButton bot = null;
        // Searches inactive buttons too, and updates the first button whose mine has the changed
        // zone name.
        foreach (var i in GetComponentsInChildren<LocationSearchButton>(true))
        {
            if (i.Point != null && i.Point.ZoneName == msg.Search.ZoneName)
            {
                bot = i;
                break;
            }
        }
        if (bot != null)
        {
            bot.UpdateState();
        }
    }

    internal void ClickedOnSearchPoint(GameObject go, Mine point)
    {
        // A mine in progress that is not opened yet shows its progress window; every other case
        // opens the search window.
        if (point.State != Mine.StateE.InProgress)
        {
            ShowSearch(point);
        }
        else
        {
            if (!point.IsOpened)
            {
				point.ShowProgressWindow();
            }
            else
            {
                ShowSearch(point);
            }
        }
    }

    private GameObject SearchPointPrefab
    {
        get
        {
            if (_SearchPointPrefab == null)
            {
                _SearchPointPrefab = Resources.Load(GUIPath + "search_point_button") as GameObject;
            }
            return _SearchPointPrefab;
        }
    }

    private LocationSearchButton GetSearchPoint(Mine mine)
    {
        return _searchPoints.Find(x => x.Point == mine);
    }

    #endregion

    #region Bonus

    private GameObject GetLocationIcon(string name)
    {
        GameObject res;
        // Whatever the first load returns for a name is cached and reused.
        if (_locationIcons.TryGetValue(name, out res))
            return res;

        res = (GameObject)Resources.Load(GUIPath + name);

        _locationIcons.Add(name, res);
        return res;
    }

    private GameObject GetBonusIcon()
    {
        return GetLocationIcon("LocationDrop");
    }

    /// <summary>
    /// Places a bonus marker on its tile, reusing the slot at index or appending when the index is
    /// out of range.
    /// </summary>
    private BonusController AddBonus(ModelBonus bonus, int index)
    {
        var bot = index < 0 || index >= _bonuses.Count ? null : _bonuses[index];
        if (bot == null)
        {
            bot = Utils.MakeGameObj(GetBonusIcon(), BonusesNode).GetComponent<BonusController>();
            _bonuses.Add(bot);
        }
        var coord = MaskSpaceModel.Location.TileToViewport(bonus.Coord);
        bot.transform.localPosition = coord;

        bot.Init(bonus);

        return bot;
    }

    private void RemoveBonus(ModelBonus bonus)
    {
        var bot = GetBonus(bonus);
        if (bot)
        {
            _bonuses.Remove(bot);
            // Leaves the marker's own removal to its controller.
            bot.Remove(false);
        }
    }

    private void CollectBonus(ModelBonus bonus)
    {
        var bot = GetBonus(bonus);
        if (bot)
        {
            // Collect plays before the marker leaves the list.
            bot.Collect();
            _bonuses.Remove(bot);
        }
    }

    private BonusController GetBonus(ModelBonus model)
    {
        return _bonuses.Find(item => item.Bonus == model);
    }

    private void UpdateBonuses()
    {
        var j = 0;

        // Every bonus gets a slot, so j ends equal to the bonus count and only extra markers are
        // destroyed.
        for (int i = 0; i < Location.BonusGenerator.Bonuses.Count; ++i)
        {
            var bonus = Location.BonusGenerator.Bonuses[i];

            AddBonus(bonus, j);

            ++j;
        }

        if (j < _bonuses.Count)
        {
            for (int i = j; i < _bonuses.Count; ++i)
            {
                Destroy(_bonuses[i].gameObject);
            }
            _bonuses.RemoveRange(j, _bonuses.Count - j);
        }
    }

    /// <summary>
    /// Shows one floating upper-case line every 1.2 s at the drop tile.
    /// </summary>
    private IEnumerator SpawnDropText(Tuple<int, int> coord, List<Tuple<string, Color>> lines)
    {
        foreach (var line in lines)
        {
            LocationDropAnim.Make(BonusesNode, MaskSpaceModel.Location.TileToViewport(coord), line.Item1.ToUpper(), string.Empty, string.Empty, line.Item2, 0.5f);
            yield return new WaitForSeconds(1.2f);
        }
    }

    /// <summary>
    /// First hands the drop to its owner. The context is checked in order: quest, trash point, game
    /// point, dominion, overlord, unit; with no owner, or no context, the drop goes to the
    /// location. It then queues the floating text lines.
    /// </summary>
    private void SpawnDrop(Tuple<ServerData.Item, int>[] drop, Tuple<int, int> coord, BonusGenerator.DropTypeE dropType, ExplosionContext ctx = null)
    {
        AssaultQuest quest = null;
        QuestAssaultUnit questUnit = null;
        
        if (ctx != null)
        {
            // The quest unit comes from the context, or failing that from the killed group.
            questUnit = ctx.questUnit ?? (ctx.unit != null ? ctx.unit.QuestUnit : null);
            quest = questUnit == null ? null : questUnit.Owner;

            if (quest != null)
            {
                // In the quest branch the item drop is not spawned here; the quest spawns its own
                // drop only when it is marked as received.
                if (quest.IsDropReceived)
                {
                    quest.SpawnDrop(false);
                }
            }
            else
            if (ctx.trashGamePoint != null)
            {
                ctx.trashGamePoint.SpawnDrop(coord, drop);
            }
            else
            if (ctx.gamePoint != null)
            {
                ctx.gamePoint.SpawnDrop(coord, drop);
            }
            else
            if (ctx.dominion != null)
            {
                ctx.dominion.SpawnDrop(coord, drop);
            }
            else
            if (ctx.overlord != null)
            {
                ctx.overlord.SpawnDrop(coord, drop);
            }
            else
            if (ctx.unit != null)
            {
                ctx.unit.SpawnDrop(coord, drop);
            }
            else
            if (drop != null)
            {
                Location.SpawnDrop(drop, coord, dropType);
            }
        }
        else
        if (drop != null)
        {
            Location.SpawnDrop(drop, coord, dropType);
        }

        var lines = new List<Tuple<string, Color>>();
        // Each tech condition counter adds Value lines naming its owner; a formatting error is
        // logged and skips only that counter.
        foreach (var i in ModelGame.I.TechTree.ConditionsIterCounter)
        {
            try
            {
                var itemCount = i.Value;
                for (var j = 0; j < itemCount; ++j)
                {
                    var infoLine = Utils.F(ModelGame.I.ServerData.GetPhrase("TechDropLabel"), i.Key.Owner.Title, 1);
                    lines.Add(Tuple.Create(infoLine, new Color(0, 204, 255)));
                }
            }
            catch(Exception exception)
            {
                Utils.LogWarning(exception.Message);
            }
        }
        // Counters are reset so the next drop does not repeat these lines.
        ModelGame.I.TechTree.ResetConditionsIterCounter();

        if (drop != null)
        {
            foreach (var itemC in drop)
            {
                // Reputation items add a line with their amount.
                if (itemC.Item1.Type == ServerData.Item.TypeE.Reputation)
                {
                    try
                    {
						var infoLine = Utils.F(ModelGame.I.ServerData.GetPhrase("ReputationDropLabel"), itemC.Item2);
						lines.Add(Tuple.Create(infoLine, Color.red));
                    }
                    catch (Exception exception)
                    {
                        Utils.LogWarning(exception.Message);
                    }
                }
            }
        }

        if (quest != null)
        {
            if (quest.IsStarted || quest.IsDropReceived)
            {
				// Shows quest progress as killed and total. For example, 5 units with 2 left gives
				// 3 and 5.
				var infoLine = Utils.F(ModelGame.I.ServerData.GetPhrase("QuestDropLabel"), quest.UnitsCount - quest.Units.Count, quest.UnitsCount);
				lines.Add(Tuple.Create(infoLine, Color.white));
            }
        }
        
        // The text coroutine is stopped along with the others by Invalidate and OnDisable.
        StartCoroutine(SpawnDropText(coord, lines));
    }

    private void SpawnDrop(ServerData.Bonus drop, Tuple<int, int> coord, BonusGenerator.DropTypeE dropType, ExplosionContext ctx = null)
    {
        // Converts the bonus into an item list for this location, telling it whether the kill was
        // a tap; a null bonus becomes a null drop.
        SpawnDrop(drop == null ? null : Location.GetBonusDrop(drop, ctx != null && ctx.IsAssaulterKilledByTap), coord, dropType, ctx);
    }

    private void OnLocationBonusEvent(LocationBonusEvent msg)
    {
        if (msg.Location != null && msg.Location == Location)
        {
            // Invalidate bonuses
            switch (msg.EventType)
            {
                case LocationBonusEvent.EventTypeE.Added:
                    foreach (var i in msg.Bonuses)
                    {
                        // New bonuses are appended. Those with a drop centre animate flying from
                        // it; the rest fade in over 0.25 s.
                        var bot = AddBonus(i, -1);
                        if (i.ZonePoint.DropCenter != null)
                        {
                            bot.DropAnim(i.ZonePoint);
                        }
                        else
                        {
                            bot.ShowAnim(0.25f);
                        }
                    }
                    break;
                case LocationBonusEvent.EventTypeE.Removed:
                    foreach (var i in msg.Bonuses)
                    {
                        RemoveBonus(i);
                    }
                    break;
                case LocationBonusEvent.EventTypeE.Collected:
                    foreach (var i in msg.Bonuses)
                    {
                        CollectBonus(i);
                    }
                    // Collection saves the game right after the markers are handled.
                    ModelGame.I.SaveGame(true, GameSaveContextE.Default);
                    break;
            }
        }
    }

    #endregion

    #region Explorer

    /// <summary>
    /// Open points and points without a coordinate get no marker. Visibility follows the fog, and
    /// the marker is enabled when the model point is visible or the explorer has unlocked all
    /// points.
    /// </summary>
    private LocationExpPointController AddExpPoint(ExpPoint expPoint, int index)
    {
        if (expPoint.IsOpen || expPoint.Coord == null)
            return null;

        if (_expPointPrefab == null)
        {
            _expPointPrefab = Resources.Load("GUI/Location/LocationExpPoint") as GameObject;
        }

        var bot = index < 0 || index >= _expPoints.Count ? null : _expPoints[index];
        if (bot == null)
        {
            bot = Utils.MakeGameObj(_expPointPrefab, ExplorerNode).GetComponent<LocationExpPointController>();
            _expPoints.Add(bot);
        }
        var coord = MaskSpaceModel.Location.TileToViewport(expPoint.Coord);
        bot.transform.localPosition = coord;

        bot.Init(expPoint);
        bot.Show(IsPointVisible(expPoint.Coord));

        bot.State = expPoint.IsVisible || Location.Explorer.UnlockedExpPoints ? LocationExpPointController.StateE.Enabled : LocationExpPointController.StateE.Disabled;

        return bot;
    }

    private LocationExpPointController UpdateExpPoint(ExpPoint expPoint) 
    { 
        // FindIndex returns -1 for a point with no marker, so AddExpPoint appends a new one.
        return AddExpPoint(expPoint, GetExpPointIndex(expPoint)); 
    }

    private void RemoveExpPoints(LocationExpPointController expPoint)
    {
        _expPoints.Remove(expPoint);
        Destroy(expPoint.gameObject);
    }

    private void RemoveExpPoints(ExpPoint expPoint)
    {
        var bot = GetExpPoint(expPoint);
        if (bot)
        {
            RemoveExpPoints(bot);
        }
    }

    private int GetExpPointIndex(ExpPoint expPoint)
    {
        return _expPoints.FindIndex(item => item.ExpPoint == expPoint);
    }

    private LocationExpPointController GetExpPoint(ExpPoint expPoint)
    {
        return _expPoints.Find(item => item.ExpPoint == expPoint);
    }

    /// <summary>
    /// Same reuse-and-trim pattern over the explorer's points; skipped points do not use a slot.
    /// </summary>
    private void UpdateExpPoints()
    {
        var j = 0;

        for (int i = 0; i < Location.Explorer.ExpPoints.Count; ++i)
        {
            var expPoint = Location.Explorer.ExpPoints[i];

            var bot = AddExpPoint(expPoint, j);
            if (bot != null)
            {
                ++j;
            }
        }

        if (j < _expPoints.Count)
        {
            for (int i = j; i < _expPoints.Count; ++i)
            {
                Destroy(_expPoints[i].gameObject);
            }
            _expPoints.RemoveRange(j, _expPoints.Count - j);
        }
    }

    private LocationGamePointController AddGamePoint(GamePoint gamePoint, int index)
    {
        // Completed points and points without a coordinate get no marker; a marker is active only
        // when its tile is uncovered and the model point is visible.
        if (gamePoint.IsCompleted || gamePoint.Coord == null)
            return null;

        if (_gamePointPrefab == null)
        {
            _gamePointPrefab = Resources.Load("GUI/Location/LocationGamePoint") as GameObject;
        }

        var bot = index < 0 || index >= _gamePoints.Count ? null : _gamePoints[index];
        if (bot == null)
        {
            bot = Utils.MakeGameObj(_gamePointPrefab, ExplorerNode).GetComponent<LocationGamePointController>();
            _gamePoints.Add(bot);
        }
        var coord = MaskSpaceModel.Location.TileToViewport(gamePoint.Coord);
        bot.transform.localPosition = coord;

        bot.Init(gamePoint);
        bot.gameObject.SetActive(IsPointVisible(gamePoint.Coord) && gamePoint.IsVisible);

        return bot;
    }

    private void RemoveGamePoint(LocationGamePointController gamePoint)
    {
        _gamePoints.Remove(gamePoint);
        Destroy(gamePoint.gameObject);
    }

    private void RemoveGamePoint(GamePoint gamePoint)
    {
        var bot = GetGamePoint(gamePoint);
        if (bot)
        {
            RemoveGamePoint(bot);
        }
    }

    /// <summary>
    /// Does nothing for a point without a marker.
    /// </summary>
    private void CompleteGamePoint(GamePoint gamePoint)
    {
        var bot = GetGamePoint(gamePoint);
        if (bot)
        {
            StartGamePointCompleteScenario(bot);
        }
    }

    private LocationGamePointController GetGamePoint(GamePoint gamePoint)
    {
        if (gamePoint == null)
            return null;

        return _gamePoints.Find(item => item.GamePoint == gamePoint);
    }

    private void UpdateGamePoints()
    {
        var j = 0;

        for (int i = 0; i < Location.Explorer.GamePoints.Count; ++i)
        {
            var gamePoint = Location.Explorer.GamePoints[i];

            var bot = AddGamePoint(gamePoint, j);
            if (bot != null)
            {
                ++j;
            }
        }

        if (j < _gamePoints.Count)
        {
            for (int i = j; i < _gamePoints.Count; ++i)
            {
                Destroy(_gamePoints[i].gameObject);
            }
            _gamePoints.RemoveRange(j, _gamePoints.Count - j);
        }
    }

    /// <summary>
    /// Locks input, plays the two-stage hide while the camera pans to the point, then spawns the
    /// point's drop as auto-take with the game point as owner, unlocks input and removes the
    /// marker.
    /// </summary>
    private IEnumerator GamePointCompleteScenario(LocationGamePointController gamePoint)
    {
        UICamera.LockInput();

        gamePoint.HideAnim(false);
        MoveCamera(gamePoint.transform.localPosition, false);

        yield return new WaitForSeconds(.75f);

        gamePoint.HideAnim(true);

        yield return new WaitForSeconds(.5f);

        if (gamePoint.GamePoint.Drop != null)
        {
            var ctx = new ExplosionContext();
            ctx.gamePoint = gamePoint.GamePoint;
            SpawnDrop(gamePoint.GamePoint.Drop, gamePoint.GamePoint.Coord, BonusGenerator.DropTypeE.AutoTake, ctx);
        }
        else
        {
            Utils.Log("GamePoint.Drop is not set for id=" + gamePoint.GamePoint.Id);
        }

        UICamera.UnlockInput();

        RemoveGamePoint(gamePoint);
    }

    private void StartGamePointCompleteScenario(LocationGamePointController gamePoint)
    {
        StartCoroutine(GamePointCompleteScenario(gamePoint));
    }

    /// <summary>
    /// Places an explorer or quest trash point; returns null for a null coordinate. Focus follows
    /// the fog, and the state follows the availability flag.
    /// </summary>
    private LocationTrashGamePointController AddTrashGamePoint(TrashPointTypeE trashPointType, ServerData.TrashPoint trashPoint, ServerData.MiniGame minigame, ModelQuestRunner runner, string zoneName, Tuple<int, int> coord, ServerData.TrashPointsLink.RotateE rotate, bool available, LocationTrashGamePointController.StyleE style, object data, int index)
    {
        if (coord == null)
        {
            Utils.LogWarning("Coord == null");
            return null;
        }

        if (_trashGamePointPrefab == null)
        {
            _trashGamePointPrefab = Resources.Load("GUI/Location/LocationTrashGamePoint") as GameObject;
        }

        var bot = index < 0 || index >= _trashGamePoints.Count ? null : _trashGamePoints[index];
        if (bot == null)
        {
            bot = Utils.MakeGameObj(_trashGamePointPrefab, ExplorerNode).GetComponent<LocationTrashGamePointController>();
            // Click handlers are attached only when the object is created, so reused objects are
            // not subscribed twice.
            bot.ButtonClickEvent += OnActorButtonClicked;
            bot.FrameClickEvent += OnBotFrameButtonClicked;
            _trashGamePoints.Add(bot);
        }
        var pos = MaskSpaceModel.Location.TileToViewport(coord);
        bot.transform.localPosition = pos;

        bot.Init(trashPointType, trashPoint, minigame, runner, rotate, zoneName, data);
        bot.Focused = IsPointVisible(coord);
        bot.State = available ? LocationTrashGamePointController.StateE.Enabled : LocationTrashGamePointController.StateE.Disabled;

        bot.Style = style;

        return bot;
    }

    private void RemoveTrashGamePoint(LocationTrashGamePointController gamePoint)
    {
        _trashGamePoints.Remove(gamePoint);
        Destroy(gamePoint.gameObject);
    }

    private void RemoveTrashGamePoint(TrashGamePoint gamePoint)
    {
        var bot = GetTrashGamePoint(gamePoint);
        if (bot)
        {
            RemoveTrashGamePoint(bot);
        }
    }

    /// <summary>
    /// Marks the point dead, then detonates it (death animation, explosion, 0.5 s each) or collects
    /// it (0.25 s). It then spawns the drop at the point's tile and removes the point.
    /// </summary>
    private IEnumerator CompleteTrashGamePointScenario(LocationTrashGamePointController point, bool disableInput)
    {
        if (disableInput)
            UICamera.disableInput = true;

        // Data is captured before ResetData is called, and the saved copy builds the drop context
        // below.
        var data = point.Data;

        point.ResetData();
        point.Selected = false;
        point.State = LocationTrashGamePointController.StateE.Dead;

        if (point.Detonate)
        {
            point.StartDeadAnim();

            yield return new WaitForSeconds(0.5f);

            string swfName;
            string soundName;
            GetDeadSwf(point.Monster, false, false, point.Organic, out swfName, out soundName);
            BotExplosion(swfName, soundName, point.transform.localPosition);

            yield return new WaitForSeconds(0.5f);
        }
        else
        {
            point.Collect();

            yield return new WaitForSeconds(0.25f);
        }

        if (disableInput)
            UICamera.disableInput = false;

        var ctx = new ExplosionContext();
        // Quest points route the drop through their quest unit and explorer points through their
        // trash point model.
        ctx.questUnit = point.Type != TrashPointTypeE.PointQuest ? null : data as QuestAssaultUnit;
        ctx.trashGamePoint = point.Type != TrashPointTypeE.Explorer ? null : data as TrashGamePoint;
        SpawnDrop(point.Drop, MaskSpaceModel.Location.ViewportToTile(point.transform.localPosition), BonusGenerator.DropTypeE.AutoTake, ctx);

        RemoveTrashGamePoint(point);
    }

    private void CompleteTrashGamePoint(LocationTrashGamePointController gamePoint, bool disableInput = false)
    {
        StartCoroutine(CompleteTrashGamePointScenario(gamePoint, disableInput));
    }

    private void CompleteTrashGamePoint(TrashGamePoint gamePoint, bool disableInput = false)
    {
        var bot = GetTrashGamePoint(gamePoint);
        if (bot)
        {
            CompleteTrashGamePoint(bot, disableInput);
        }
    }

    private LocationTrashGamePointController GetTrashGamePoint(TrashGamePoint gamePoint)
    {
        // Matches by the model object stored as the point's data.
        return _trashGamePoints.Find(item => item.Data == gamePoint);
    }

    private void UpdateTrashGamePointState(LocationTrashGamePointController gamePoint)
    {
        var selected = _selectedActor != null && _selectedActor.GetTrashGamePoint() == gamePoint;
        gamePoint.Selected = selected;
    }

    /// <summary>
    /// Explorer points take the first slots and quest trash points continue from the same counter,
    /// so both kinds share reuse by position in _trashGamePoints.
    /// </summary>
    private void UpdateTrashGamePoints()
    {
        var j = 0;

        foreach (var i in Location.Explorer.TrashPoints)
        {
            if (i.IsCompleted)
            {
                continue;
            }
            else
            {
                // The returned controller is tested with Unity's implicit bool; a null return does
                // not use a slot.
                if (AddTrashGamePoint(TrashPointTypeE.Explorer, i.Data, null, null, i.ZoneName, i.Coord, i.Rotate, i.Available, LocationTrashGamePointController.StyleE.Collect, i, j))
                    j++;
            }
        }

        foreach (var quest in ModelGame.I.QuestManager.AssaultQuests)
        {
            if ((quest.Location == null) || (Location != quest.Location.GeoPoint.Location) || !quest.IsStarted)
                    continue;
            j += AddQuestUnits(quest, j, false, true);
        }
        
        if (j < _trashGamePoints.Count)
        {
            for (var i = j; i < _trashGamePoints.Count; ++i)
            {
                if (_trashGamePoints[i].gameObject != null)
                    Destroy(_trashGamePoints[i].gameObject);
            }
            _trashGamePoints.RemoveRange(j, _trashGamePoints.Count - j);
        }
    }

    #endregion

    #region Fog

    /// <summary>
    /// A recent tap: its centre in fog-grid units, its current reveal radius, and how long it has
    /// been alive.
    /// </summary>
    private class FogTouch
    {
        public Vector2 coord;
        public float radius;
        public float time;
        public float maxTime;
    }

    /// <summary>
    /// One vertex animation: the colour goes from col1 to col2 over maxTime after delayTime; with
    /// timeOutFade set, a second pass then returns it to _fogColor.
    /// </summary>
    private class FogPoint
    {
        public int index;
        public Color col1;
        public Color col2;
        public float time;
        public float delayTime;
        public float maxTime;
        public bool timeOutFade;
    }

    /// <summary>
    /// Keeps one animation per vertex: a new request restarts the existing entry from the vertex's
    /// current colour, so overlapping animations blend without jumping.
    /// </summary>
    private void ExploreFogPoint(int index, Color color, float delayTime, float showTime, bool timeOutFade)
    {
        var item = _fogPoints.Find(item2 => item2.index == index);
        if (item == null)
        {
            item = new FogPoint();
            _fogPoints.Add(item);
        }

        item.index = index;
        item.col1 = LocationFog.GetColor(index);
        item.col2 = color;
        item.time = 0;
        item.delayTime = delayTime;
        item.maxTime = showTime;
        item.timeOutFade = timeOutFade;
    }

    private void ExploreFogTouch(Vector2 coord)
    {
        // A tap inside a live touch reuses it.
        var item = _fogTouches.Find(item2 =>
        {
            return (item2.coord - coord).magnitude < item2.radius;
        });
        if (item == null)
        {
            item = new FogTouch();
            item.radius = 0.5f;
            _fogTouches.Add(item);
        }
        else
        {
            // The reused radius is the touch's shrinking radius plus 0.5. For example, radius 1.0
            // at time 0.25 of 0.5 gives lerp(1, 0, 0.5) + 0.5 = 1.0; a new touch starts at 0.5.
            item.radius = Mathf.Lerp(item.radius, 0, Mathf.Clamp(item.time / item.maxTime, 0, 1)) + 0.5f;
        }

        item.coord = coord;
        item.time = 0;
        item.maxTime = 0.5f;

        int xMin;
        int yMin;
        int xMax;
        int yMax;
        Color[] colors;
        // Colours a ring from the radius outwards by 0.5, from transparent to opaque white, and
        // returns the vertex bounding box and its colours.
        LocationFog.SetRadiusColor(item.coord, item.radius, item.radius + 0.5f, new Color(1f, 1f, 1f, 0f), new Color(1f, 1f, 1f, 1f), true, out xMin, out yMin, out xMax, out yMax, out colors);
        var i = 0;
        // The loops run x outer and y inner to walk the returned colour array with one counter;
        // each vertex fades to its ring colour and back.
        for (var x = xMin; x <= xMax; x++)
        {
            for (var y = yMin; y <= yMax; y++)
            {
                var index = LocationFog.GetVertexIndex(x, y);
                ExploreFogPoint(index, colors[i], 0, cFogTouchShowTime, true);
                i++;
            }
        }
    }

    /// <summary>
    /// Advances every vertex animation and drops finished ones, then expires touches after their
    /// maxTime.
    /// </summary>
    private void UpdateFogTouches()
    {
        if (_fogPoints.Count > 0)
            LocationFog.MarkAsChanged();

        _fogPoints.RemoveAll(item =>
        {
            item.time += Time.deltaTime;

            // Negative values during the delay clamp to 0, so the vertex holds col1 until the
            // delay has passed.
            var t = Mathf.Clamp((item.time - item.delayTime) / item.maxTime, 0, 1);

            var col = Color.Lerp(item.col1, item.col2, t);
            LocationFog.SetColor(item.index, col);

            // The clamp makes an exact comparison with 1 reachable. A timeOutFade entry turns into
            // its fade-back pass instead of being removed.
            if (t == 1f)
            {
                if (item.timeOutFade)
                {
                    item.col1 = item.col2;
                    item.col2 = _fogColor[item.index];
                    item.time = 0;
                    item.maxTime = cFogTouchHideTime;
                    item.timeOutFade = false;
                    return false;
                }
                return true;
            }

            return false;
        });

        _fogTouches.RemoveAll(item =>
        {
            item.time += Time.deltaTime;
            if (item.time >= item.maxTime)
                return true;
            else
                return false;
        });
    }

    /// <summary>
    /// Uncovers the 2x2 fog vertices around each target tile of the mask. With anim, each vertex
    /// waits 0.5 s times its normalised distance from the pivot. For example, with nearest 2,
    /// farthest 6 and distance 4, fInd is 0.5 and the delay 0.25 s.
    /// </summary>
    private void ExploreFog(MaskData mask, bool anim, Tuple<int, int> animPivot)
    {
        var color = new Color(1f, 1f, 1f, 0f);
        var animBase = Vector2.zero;
        var max = 0f;
        var min = float.MaxValue;
        if (anim && animPivot != null)
        {
            animBase = MaskSpaceModel.Location.TileToViewport(animPivot);

            for (var i = 0; i < mask.targets.Count; ++i)
            {
                var targ = MaskSpaceModel.Location.TileToViewport(mask.targets[i]);
                // Only targets that are still hidden set the distance range, so already open tiles
                // do not stretch the reveal.
                if (IsPointVisible(targ))
                    continue;
                var dist = Vector2.Distance(targ, animBase);
                if (min > dist)
                    min = dist;
                if (max < dist)
                    max = dist;
            }
        }
        for (var i = 0; i < mask.targets.Count; ++i)
        {
            var targ = MaskSpaceModel.Location.TileToViewport(mask.targets[i]);
            var fInd = 1f;
            if (anim && animPivot != null)
            {
                var dist = Vector2.Distance(targ, animBase);
                // When max does not exceed min (one or no hidden targets), every vertex uses the
                // full delay.
                fInd = max <= min ? 1f : (dist - min) / (max - min);
            }
            // Clamps to non-negative values and flips y, because viewport y runs negative
            // downwards while fog tiles count upwards.
            targ = new Vector2(Mathf.Max(targ.x, 0), Mathf.Max(-targ.y, 0));
            var fCoord = LocationFog.PointToTile(targ);
            var x = Mathf.FloorToInt(fCoord.x);
            var y = Mathf.FloorToInt(fCoord.y);
            for (var dy = 0; dy < 2; ++dy)
            {
                for (var dx = 0; dx < 2; ++dx)
                {
                    var index = LocationFog.GetVertexIndex(x + dx, y + dy);
                    // Skips vertices outside the grid at the map edges.
                    if (index < 0 || index >= _fogColor.Length)
                        continue;
                    if (anim)
                    {
                        ExploreFogPoint(index, color, 0.5f * fInd, 0.25f, false);
                    }
                    else
                    {
                        LocationFog.SetColor(index, color);
                    }
                    // The target colour is stored at once even when the reveal animates, so
                    // IsPointVisible treats the area as open straight away.
                    _fogColor[index] = color;
                }
            }
        }
    }

    private void ExploreFog(ExpPoint expPoint, bool anim)
    {
        foreach (var i in expPoint.ZonesMasks)
        {
            ExploreFog(i, anim, expPoint.Coord);
        }
    }

    /// <summary>
    /// With a changed point, reveals only that point's zones and re-checks the visibility of every
    /// marker and bot. Without one, clears all fog animations and rebuilds the fog from the start
    /// zone and every open explorer point.
    /// </summary>
    private void UpdateExplorerFog(ExpPoint changedPoint = null)
    {
        if (changedPoint != null)
        {
            ExploreFog(changedPoint, true);
            foreach (var i in _expPoints)
            {
                i.Show(IsPointVisible(i.transform.localPosition));
            }
            foreach (var i in _gamePoints)
            {
                i.gameObject.SetActive(IsPointVisible(i.transform.localPosition) && i.GamePoint.IsVisible);
            }
            foreach (var i in _trashGamePoints)
            {
                i.Focused = IsPointVisible(i.transform.localPosition);
            }
            foreach (var i in _buildingMarkers)
            {
                i.gameObject.SetActive(IsPointVisible(i.transform.localPosition));
            }
            foreach (var i in _units)
            {
                UpdateBotState(i);
            }

            LocationFog.MarkAsChanged();
            return;
        }

        _fogTouches.Clear();
        _fogPoints.Clear();

        // A location without a start zone has no fog, so IsPointVisible treats every point as
        // visible.
        if (Location.Explorer.StartZone == null)
        {
            LocationFog.enabled = false;
            return;
        }

        LocationFog.Reset(Color.white);

        for (var i = 0; i < _fogColor.Length; ++i)
        {
            _fogColor[i] = Color.white;
        }
        LocationFog.enabled = true;

        ExploreFog(Location.Explorer.StartZone, false, null);

        foreach (var i in Location.Explorer.ExpPoints)
        {
            if (!i.IsOpen)
            {
                continue;
            }

            ExploreFog(i, false);
        }

        LocationFog.MarkAsChanged();
    }

    /// <summary>
    /// Samples the vertex at the floored fog-tile position: outside the grid counts as hidden, and
    /// inside it is visible unless its alpha is exactly 1.
    /// </summary>
    private bool IsPointVisible(Vector2 pos)
    {
        if (!LocationFog.enabled)
            return true;
        var fCoord = LocationFog.PointToTile(pos);
        var index = LocationFog.GetVertexIndex(Mathf.FloorToInt(fCoord.x), Mathf.FloorToInt(fCoord.y));
        return index >= 0 && index < _fogColor.Length && _fogColor[index].a != 1f;
    }

    private bool IsPointVisible(Tuple<int, int> coord)
    {
        var pos = MaskSpaceModel.Location.TileToViewport(coord);
        return IsPointVisible(pos);
    }

    #endregion
    #region Explorer

    /// <summary>
    /// Fog first, because the marker updates below read visibility.
    /// </summary>
    private void UpdateExplorer()
    {
        UpdateExplorerFog();

        UpdateExpPoints();
        UpdateGamePoints();
        UpdateTrashGamePoints();
    }

    /// <summary>
    /// Plays the video when the current location's id and the opened point's zone name match the
    /// configured pair; the fog reveal, player update and sound then wait for the video callback.
    /// </summary>
    private bool OnLocationExplorerEventCheckPlayVideo(string videoName, ServerData.Location location, string zoneName, LocationExplorerEvent msg)
    {
        if (location != null && ModelGame.I.CurrentLocation.PersistId == location.Id && msg.ExpPoint.CoordName == zoneName)
        {
            ModelGame.I.PlayVideo(videoName, () =>
            {
                UpdateExplorerFog(msg.ExpPoint);
                UpdatePlayers();
                SoundController.I.PlayGUISound("fogofwar");
            });
            return true;
        }
        return false;
    }

    private void OnLocationExplorerEvent(LocationExplorerEvent msg)
    {
        if (msg.Explorer.Location != Location)
            return;

        switch (msg.EventType)
        {
            case LocationExplorerEvent.EventTypeE.ExpPointOpen:
                // The opened point's marker goes first. At most one of the three videos plays;
                // without a match the reveal happens at once.
                RemoveExpPoints(msg.ExpPoint);
                var settings = ModelGame.I.ServerData.Settings;                
                if (OnLocationExplorerEventCheckPlayVideo("outro", settings.MeetingLocation, settings.MeetingLocationZoneName, msg))
                {
                    // nothing
                }
                else if (OnLocationExplorerEventCheckPlayVideo("ambal", settings.AmbalLocation, settings.AmbalZone, msg))
                {
                    // nothing
                }
				else if (OnLocationExplorerEventCheckPlayVideo("dominion", settings.DominionLocation, settings.DominionLocationZoneName, msg))
				{
					// nothing
				}
                else 
                {
					UpdateExplorerFog(msg.ExpPoint);
					UpdatePlayers();
					SoundController.I.PlayGUISound("fogofwar");
                }
                break;
            case LocationExplorerEvent.EventTypeE.ExpPointVisible:
                UpdateExpPoint(msg.ExpPoint);
                break;
            case LocationExplorerEvent.EventTypeE.GamePointComplete:
                // Game and trash point completions are animated only while the map screen is
                // showing.
                if (GUIController.I.CurrentGUI == GUIType.Location)
                    CompleteGamePoint(msg.GamePoint);
                break;
            case LocationExplorerEvent.EventTypeE.TrashPointComplete:
                if (GUIController.I.CurrentGUI == GUIType.Location)
                    CompleteTrashGamePoint(msg.TrashGamePoint);
                break;
        }
    }

    #endregion

    #region Assault

    /// <summary>
    /// Reuses the assault unit at index or appends a new one; Init receives the pool node.
    /// </summary>
    private AssaultUnit AddAssaultUnit(Assaulter unit, int index)
    {
        if (_assaultUnit == null)
        {
            _assaultUnit = Resources.Load("GUI/Location/AssaultUnit") as GameObject;
        }

        var bot = index < 0 || index >= _assaultUnits.Count ? null : _assaultUnits[index];
        if (bot == null)
        {
            bot = Utils.MakeGameObj(_assaultUnit, MobsTransform).GetComponent<AssaultUnit>();
            _assaultUnits.Add(bot);
        }

        bot.Init(unit, PoolNode);

        return bot;
    }

    private void AddAssaultUnits(List<Assaulter> units)
    {
        foreach (var unit in units)
        {
            // Passing the current count never matches a slot, so every spawned unit gets a new
            // object.
            AddAssaultUnit(unit, _assaultUnits.Count);
        }
    }

    private void RemoveAssaultUnit(AssaultUnit unit)
    {
        _assaultUnits.Remove(unit);
        Destroy(unit.gameObject);
    }

    private void KillAssaultUnit(Assaulter unit, Assaulter.KillReasonE killReason)
    {
        var bot = GetAssaultUnit(unit);
        if (bot)
        {
            StartAssaultUnitDeadScenario(bot, killReason);
        }
    }

    private void KillAssaultUnits(List<Assaulter> units, Assaulter.KillReasonE killReason)
    {
        foreach (var unit in units)
        {
            KillAssaultUnit(unit, killReason);
        }
    }

    private void RemoveAssaultUnit(Assaulter unit)
    {
        var bot = GetAssaultUnit(unit);
        if (bot)
        {
            RemoveAssaultUnit(bot);
        }
    }

    public AssaultUnit GetAssaultUnit(Assaulter unit)
    {
        return _assaultUnits.Find(item => item.Unit == unit);
    }

    private void UpdateAssault()
    {
        var j = 0;
        // Without an assault, j stays 0 and every assault unit object is destroyed.
        if (Location.Assault != null)
        {
            for (int i = 0; i < Location.Assault.Units.Count; ++i)
            {
                var unit = Location.Assault.Units[i];

                var bot = AddAssaultUnit(unit, j);
                if (bot)
                {
                    ++j;
                }
            }
        }
        if (j < _assaultUnits.Count)
        {
            for (int i = j; i < _assaultUnits.Count; ++i)
            {
                Destroy(_assaultUnits[i].gameObject);
            }
            _assaultUnits.RemoveRange(j, _assaultUnits.Count - j);
        }
    }

    private void OnLocationAssaultEvent(LocationAssaultEvent msg)
    {
        if (Location != msg.Model.Location)
            return;

        switch (msg.EventType)
        {
            case LocationAssaultEvent.EventTypeE.SpawnUnits: AddAssaultUnits(msg.Units); break;
            // The kill reason decides the drop: turret and tap kills drop the unit's bonus, while
            // deaths drop nothing.
            case LocationAssaultEvent.EventTypeE.KillUnits: KillAssaultUnits(msg.Units, Assaulter.KillReasonE.Turret); break;
            case LocationAssaultEvent.EventTypeE.KillUnitsTap: KillAssaultUnits(msg.Units, Assaulter.KillReasonE.Tap); break;
            case LocationAssaultEvent.EventTypeE.DeadUnits: KillAssaultUnits(msg.Units, Assaulter.KillReasonE.Death); break;
        }
    }

    #endregion

    #region Utils

    /// <summary>
    /// Converts a world point into the sprite's viewport space: sprite-local coordinates scaled by
    /// the sprite's scale, with y flipped. IsPointVisible takes this form.
    /// </summary>
    private Vector2 WorldToLocal(Vector3 point)
    {
        point = LocationSprite.transform.worldToLocalMatrix.MultiplyPoint(point);
        var res = Vector2.Scale(point, new Vector2(LocationSprite.transform.localScale.x, LocationSprite.transform.localScale.y));
        res.y = -res.y;
        return res;
    }

    private Vector2 WorldToFog(Vector3 point)
    {
        point = LocationSprite.transform.worldToLocalMatrix.MultiplyPoint(point);
        // Scales sprite-local coordinates by the vertex count minus one per axis. With 30
        // vertices, local (0.5, -0.5) becomes (14.5, 14.5) after the y flip.
        var res = Vector2.Scale(point, new Vector2(LocationFog.NumVertX - 1, LocationFog.NumVertY - 1));
        res.y = -res.y;
        return res;
    }

    #endregion


    private GameObject GetBuildingIcon(string name)
    {
        // Loaded on each call, with no cache.
        var res = (GameObject)Resources.Load("GUI/Building/" + name);
        return res;
    }

    /// <summary>
    /// The building from the most recent PushBuildingScreen call.
    /// </summary>
    internal static ModelBuilding LastBuilding { get; private set; }

    internal static void PushBuildingScreen(ModelBuilding model, bool switchUI)
    {
        LastBuilding = model;

        // Building types with no entry here leave guiT at None, so only LastBuilding is recorded.
        var guiT = GUIType.None;
        switch (model.BuildingType)
        {
            case BuildingType.Main:
                guiT = GUIType.BuildingBase;
                break;
            case BuildingType.Barraks:
                guiT = GUIType.BuildingBarraks;
                break;
            case BuildingType.Polygon:
                guiT = GUIType.BuildingPolygon;
                break;
            case BuildingType.Embassy:
                guiT = GUIType.BuildingEmbassy;
                break;
            case BuildingType.Turel:
                guiT = GUIType.BuildingTurel;
                break;
            case BuildingType.Mine:
            case BuildingType.MineMagmatit:
            case BuildingType.MineKristalit:
                guiT = GUIType.BuildingMine;
                break;
            case BuildingType.Airport:
                guiT = GUIType.BuildingAirport;
                break;
            case BuildingType.Workshop:
                guiT = GUIType.BuildingWorkshop;
                break;
            case BuildingType.Zrk:
                guiT = GUIType.BuildingZrk;
                break;
            case BuildingType.ResourceStorage:
                guiT = GUIType.BuildingResourceStorage;
                break;
            case BuildingType.Laboratory:
                guiT = GUIType.BuildingLaboratory;
                break;
            case BuildingType.Factory:
                guiT = GUIType.BuildingFactory;
                break;
            case BuildingType.Supply:
                guiT = GUIType.BuildingProvision;
                break;
            case BuildingType.Radar:
                guiT = GUIType.BuildingRadar;
                break;
            case BuildingType.AnalyticalCenter:
                guiT = GUIType.BuildingAnalyticalCenter;
                break;
        }

        if (guiT != GUIType.None)
        {
            // switchUI replaces the current screen; otherwise the building screen is pushed on
            // top.
            if (switchUI)
            {
                GUIController.I.Switch(guiT, false);
            }
            else
            {
                GUIController.I.Push(guiT, false);
            }
        }
    }

    /// <summary>
    /// Runs checks in order and stops at the first that applies: broken, captured sabotage, ready
    /// resources, offline clock, embassy entry, pending discoveries or unbuilt, a per-type ready
    /// product or progress popup. Otherwise it opens the building screen.
    /// </summary>
    internal static void ShowBuildingScreen(ModelBuilding model, GameObject go)
    {
        if (model.IsBroken)
        {
            GUIController.I.ShowRepairPopup(model, GUIController.CalculateScreenPoint(go));
            return;
        }

        SwfBot unit;

        if ((model.Sabotage != null) && model.Sabotage.Captured)
        {
            // The method is static, so the scene is reached through the singleton.
            unit = I.GetUnit(SwfBot.TypeE.SabotageUnit);
            if (unit)
            {
                I.Location.SetBattleUnit(unit.Data.Data as ModelLocation.UnitGroupData, MaskSpaceModel.Location.ViewportToTile(unit.transform.localPosition));
            }
            CaptureWindow.Show(I.Location.Builder.GetSabotageModel());
            return;
        }

        // Needs at least one whole unit of resource; collection is refused with a message when the
        // warehouse limit is reached.
        if (model.ResMining != null)
            if (model.ResMining.ResAmount >= 1)
            {
                if (!ModelGame.I.Warehouse.LimitReached(model.ResMining.ResItem))
                {
                    model.ResMining.CollectResources(go == null ? null : go.transform);
                }
                else
                {
                    GUIController.I.ShowMessageBox("CannotCollectResourcesBecauseLimit", "Continue", () => { }, false, GUIController.CalculateScreenPoint(go));
                }
                return;
            }

        // Without a valid internet time, the zrk and mining buildings show a network message
        // instead of opening.
        if ((ModelGame.I.InternetTime == null) || !ModelGame.I.InternetTime.IsValidDate)
        {
            if ((model.BuildingType == BuildingType.Zrk) || (model.ResMining != null))
            {
                var text = "BuildingInNetStateOff";
                if (model.BuildingType == BuildingType.Zrk)
                    text = "ZrkInNetStateOff";
                GUIController.I.ShowMessageBox(text, "Continue", () => { }, false, GUIController.CalculateScreenPoint(go));
                return;
            }
        }

        if ((model.BuildingType == BuildingType.Embassy) && (model.State == ModelBuilding.StateE.Normal))
        {
            var embassy = model as ModelBuildingEmbassy;
            if (!embassy.TryEnterInBuilding())
                return;
        }

        // Set before any build or building screen opens, so those screens can read it.
        ModelGame.I.CurrentShownBuilding = model;

        // Incomplete discoveries for this building send the player to the build screen.
        var discovery = ModelGame.I.TechTree.GetBuildingDiscoveryList(model.PersistId, SelectionType.OnlyIncompleted);
        if (discovery.Count > 0)
        {
            GUIController.I.Push(GUIType.BuildBase, false);
            return;
        }

        if (model.IsNone || model.IsFirstLevelBuild)
        {
            if (model.BuildingType != BuildingType.InDevelopment)
            {
                GUIController.I.Push(GUIType.BuildBase, false);
                return;
            }
        }
        // Without a caller object, the building's map object is used as the anchor for the take
        // animations.
        if (go == null)
        {
            var fx = I.GetBuildingFx(model);
            go = fx ? fx.gameObject : null;
        }

        switch (model.BuildingType)
        {
            case BuildingType.Polygon:
                var polygon = model as ModelBuildingPolygon;
                if ((polygon.TrainUnit != null) && polygon.TrainDone)
                {
                    polygon.TakeUnit(go.transform);
                    return;
                }
                else
                        if (polygon.TrainUnit != null)
                {
                    GUIController.I.ShowPolygonUnitPopup(polygon, GUIController.CalculateScreenPoint(go));
                    return;
                }
                break;
            case BuildingType.Workshop:
                var workshop = model as ModelBuildingWorkshop;
                if ((workshop.CurProduct != null) && workshop.ProduceDone)
                {
                    workshop.TakeProduct(go.transform);
                    return;
                }
                else
                    if (workshop.CurProduct != null)
                {
                    GUIController.I.ShowWorkshopItemPopup(workshop, GUIController.CalculateScreenPoint(go));
                    return;
                }
                break;
            case BuildingType.Laboratory:
                var lab = model as ModelBuildingLaboratory;
                if ((lab.CurTech != null) && lab.TechDone)
                {
                    var tech = lab.CurTech;
                    lab.TakeTech(go.transform);
                    // A finished technology that unlocks a building pans the camera to that
                    // building, when it is on the map, and plays the matching voice event.
                    var toBuilding = tech.GetDiscoveryList<DiscoveryBuilding>(DiscoveryType.Building);
                    if ((toBuilding.Count > 0) && toBuilding[0].Building != null)
                    {
                        var building = I.GetBuildingFxByBuildingId(toBuilding[0].Building.Id);
                        if (building)
                        {
                            I.MoveCamera(building.transform.localPosition, false);
                            VoiceController.I.ProcessComputerEvent(ServerData.SoundProfileEntry.EventE.BuildingNowAvailable);
                        }
                    }
                    return;
                }
                else
                        if (lab.CurTech != null)
                {
                    GUIController.I.ShowTechPopup(lab, GUIController.CalculateScreenPoint(go));
                    return;
                }
                break;
            case BuildingType.AnalyticalCenter:
                {
                    var lab2 = model as ModelBuildingAnalyticalCenter;
                    if ((lab2.CurTech != null) && lab2.TechDone)
                    {
                        var tech = lab2.CurTech;
                        lab2.TakeTech(go.transform);
                        var toBuilding = tech.GetDiscoveryList<DiscoveryBuilding>(DiscoveryType.Building);
                        if ((toBuilding.Count > 0) && toBuilding[0].Building != null)
                        {
                            var building = I.GetBuildingFxByBuildingId(toBuilding[0].Building.Id);
                            if (building)
                            {
                                I.MoveCamera(building.transform.localPosition, false);
                                VoiceController.I.ProcessComputerEvent(ServerData.SoundProfileEntry.EventE.BuildingNowAvailable);
                            }
                        }
                        return;
                    }
                    else
                            if (lab2.CurTech != null)
                    {
                        GUIController.I.ShowTechPopup(lab2, GUIController.CalculateScreenPoint(go));
                        return;
                    }
                    break;
                }
            case BuildingType.Factory:
                var factory = model as ModelBuildingFactory;
                if ((factory.CurProduct != null) && factory.ProductDone)
                {
                    factory.TakeProduct(go.transform);
                    return;
                }
                else
                            if (factory.CurProduct != null)
                {
                    GUIController.I.ShowProductPopup(factory, GUIController.CalculateScreenPoint(go));
                    return;
                }
                break;
            case BuildingType.Supply:
                var provision = model as ModelBuildingSupply;
                if ((provision.CurProduct != null) && provision.ProductDone)
                {
                    provision.TakeProduct(go.transform);
                    return;
                }
                else
                                if (provision.CurProduct != null)
                {
                    GUIController.I.ShowSupplyPopup(provision, GUIController.CalculateScreenPoint(go));
                    return;
                }
                break;
            case BuildingType.Zrk:
                var zrk = model as ModelBuildingZrk;
                if ((zrk.State == ModelBuildingZrk.StateE.ProduceMissle) && zrk.ProductDone)
                {
                    zrk.TakeProduct(go.transform);
                    return;
                }
                else
                                    if (zrk.State == ModelBuildingZrk.StateE.ProduceMissle)
                {
                    GUIController.I.ShowRocketPopup(zrk, GUIController.CalculateScreenPoint(go));
                    return;
                }
                break;
            case BuildingType.InDevelopment:
                GUIController.I.ShowMessageBox("BuildingInDevelopment", "Continue", () => { }, false, GUIController.CalculateScreenPoint(go));
                return;
        }

        PushBuildingScreen(model, false);
    }

    /// <summary>
    /// Buildings without a zone coordinate get no object; otherwise the slot at index is reused or
    /// a new object is appended.
    /// </summary>
    private BuildingFx AddBuilding(MaskSpaceModel maskModel, ModelBuilding building, int index)
    {
        if (building.ZoneCoord == null)
        {
            return null;
        }
        BuildingFx bot = index < 0 || index >= _buildingFxes.Count ? null : _buildingFxes[index];
        if (bot == null)
        {
            bot = Utils.MakeGameObj(GetBuildingIcon("BuildingFx"), BuildingsNode).GetComponent<BuildingFx>();
            _buildingFxes.Add(bot);
        }

        bot.Init(this, building);

        return bot;
    }

    internal BuildingFx GetBuildingFx(ModelBuilding building)
    {
        return _buildingFxes.Find(item => item.Model == building);
    }

    internal BuildingFx GetBuildingFxByBuildingId(int id)
    {
        return _buildingFxes.Find(item => item.Model.PersistId == id);
    }

    /// <summary>
    /// The building type is added to the object's name only when it is created; a reused marker
    /// keeps its first name.
    /// </summary>
    private BuildingIconController AddBuildingMarker(ModelBuilding building, int index)
    {
        if (building.ZoneCoord == null)
        {
            Utils.Log("building.ZoneCoord == null");
            return null;
        }

        var bot = index < 0 || index >= _buildingMarkers.Count ? null : _buildingMarkers[index];
        if (bot == null)
        {
            bot = Utils.MakeGameObj(GetBuildingIcon("BuildingIcon"), BuildingMarkersNode).GetComponent<BuildingIconController>();
            bot.name += " " + building.BuildingType.ToString();
            _buildingMarkers.Add(bot);
        }

        bot.Init(building);

        // Markers under fog are deactivated; UpdateExplorerFog re-checks them when fog opens.
        bot.gameObject.SetActive(IsPointVisible(building.ZoneCoord));

        return bot;
    }

    /// <summary>
    /// Keeps building objects and markers in step with the builder, each with its own counter,
    /// because either add can fail on its own.
    /// </summary>
    private void UpdateBuildings()
    {
        var maskModel = MaskSpaceModel.Location;

        var j = 0;
        var k = 0;

        foreach (var building in Location.Builder.Buildings)
        {
            var productions = ModelGame.I.TechTree.GetBuildingDiscoveryList(building.PersistId, SelectionType.OnlyIncompleted);
            // A building is hidden while any of its incomplete discoveries has an owner that is
            // not available yet.
            if (productions.Count > 0)
            {
                var isSome = false;
                foreach (var production in productions)
                {
                    if (production.Owner.CheckAvailable(true))
                        continue;
                    isSome = true;
                    break;
                }
                if (isSome)
                    continue;
            }

            var bot = AddBuilding(maskModel, building, j);
            if (bot != null)
                ++j;
            var bot2 = AddBuildingMarker(building, k);
            if (bot2 != null)
                ++k;
        }

        if (j < _buildingFxes.Count)
        {
            for (int i = j; i < _buildingFxes.Count; ++i)
            {
                Destroy(_buildingFxes[i].gameObject);
            }
            _buildingFxes.RemoveRange(j, _buildingFxes.Count - j);
        }

        if (k < _buildingMarkers.Count)
        {
            for (int i = k; i < _buildingMarkers.Count; ++i)
            {
                Destroy(_buildingMarkers[i].gameObject);
            }
            _buildingMarkers.RemoveRange(k, _buildingMarkers.Count - k);
        }
    }

    private void OnModelTechTreeEvent(ModelTechTreeEvent msg)
    {
        switch (msg.EventType)
        {
            // Completing a technology can make hidden buildings available.
            case ModelTechTreeEvent.EventTypeE.TechCompleted: UpdateBuildings(); break;
        }
    }

    private void OnLocationBuildingEvent(LocationBuildingEvent msg)
    {
        if (msg.Building.Location != Location)
            return;
        // Only a constructed laboratory triggers a rebuild; other building events are ignored
        // here.
        if ((msg.Building.BuildingType == BuildingType.Laboratory) && (msg.EventType == LocationBuildingEvent.EventE.Constructed))
        {
            UpdateBuildings();
            return;
        }
    }

    public bool TestLastHitPoint()
    {
        // Visibility of the last UI raycast hit, in sprite viewport space.
        return IsPointVisible(WorldToLocal(UICamera.lastHit.point));
    }

    internal Vector2 GetBuildingPos(MaskSpaceModel maskModel, ModelBuilding building)
    {
        return maskModel.TileToViewport(building.ZoneCoord);
    }

    internal Vector3 GetBuildingPos(ModelBuilding building)
    {
        return GetBuildingPos(MaskSpaceModel.Location, building);
    }

    internal Vector3 GetMinePos(Mine mine)
    {
        return GetMinePos(MaskSpaceModel.Location, mine);
    }

    internal Vector2 GetMinePos(MaskSpaceModel maskModel, Mine mine)
    {
        return maskModel.TileToViewport(mine.ZoneCoord);
    }

    /// <summary>
    /// Finds the first unit bot whose mask name matches, then the first trash point with that zone
    /// name. Anomalies and players are not searched, and null means no match.
    /// </summary>
    public ILocationActor GetActor(string zoneName)
    {
        var unit = _units.Find(item => item.Data.Mask != null && item.Data.Mask.Name == zoneName);
        if (unit != null)
            return unit;

        var trashGamePoint = _trashGamePoints.Find(item => item.ZoneName == zoneName);
        if (trashGamePoint != null)
            return trashGamePoint;

        return null;
    }

    public Vector2 GetCamPos()
    {
		return ZoomClient.GetCamPos();
    }
    
    /// <summary>
    /// Instant moves jump the camera; otherwise ZoomClient animates the move.
    /// </summary>
    public void MoveCamera(Vector2 pos, bool instant = false)
    {
        if (instant)
        {
            ZoomClient.InstantMoveTo(pos, false);
        }
        else
        {
            ZoomClient.MoveTo(pos, 8, false);
        }
    }

    public void MoveCamera(Tuple<int, int> coord, bool instant)
    {
        // Converts the tile to viewport space before moving.
        MoveCamera(MaskSpaceModel.Location.TileToViewport(coord), instant);
    }
}
