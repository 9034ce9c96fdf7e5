/*
 * Drives scene flow and reacts to game-wide messages as a single Unity component. A passive state
 * machine built in InitStateMachine turns events such as GotoLocation or GotoBattle into states.
 * Each state's entry action records the state and calls ChangeState, which either runs the start
 * sequence, reuses the loaded scene, or starts an asynchronous scene load. LevelWasLoaded then
 * builds the GUI stack for whichever scene is active. Handlers subscribed in OnEnable on
 * CommandsStreams.Main store pending camera targets in fields, which the RealMoveTo methods use
 * once the Location GUI is present. The class also shows resource-shortage and building-complete
 * windows and resolves sprites against several atlases.
 */
using System.Collections;
using System.Collections.Generic;
using Appccelerate.StateMachine;
using Evolution.Battle.LocalServer;
using Evolution.GameModel;
using Evolution.GameModel.Assaults;
using Evolution.GameModel.Quests;
using Evolution.GameModel.Technologies;
using Evolution.Protocols;
using Evolution.Protocols.Battle;
using Evolution.Protocols.Game;
using Evolution.Protocols.Locations;
using ServerData;
using UnityEngine;
using Yarx;
using System;
using Yarx.Subjects;
using Assets.Scripts.GUI;
using Application = UnityEngine.Application;
using AtlasManager = Assets.Plugins.UI.AtlasManager;
using ExitFromRunner = Assets.Plugins.Evolution.Protocols.ExitFromRunner;
using GameSaveContextE = Assets.Plugins.GameModel.GameSaveContextE;
using GUIExitFromBattle = Assets.Plugins.Evolution.Protocols.GUICommands.GUIExitFromBattle;
using GUIGoToSearchLocation = Assets.Plugins.Evolution.Protocols.GUICommands.GUIGoToSearchLocation;
using MaskData = Assets.Plugins.TiledLocation.MaskData;
using Mine = Assets.Plugins.GameModel.Mine;
using Path = System.IO.Path;
using Random = UnityEngine.Random;
using UnityApi = Assets.Plugins.Common.UnityApi;


/// <summary>
/// The last instance to run Awake is published through I, so all static and external access goes
/// through that one component.
/// </summary>
internal class GameController : MonoBehaviour
{
    public const string StateNameLocation = "Location";
    public const string StateNameMap = "MainMap";
    public const string StateNameGlobe = "Globe";

    /// <summary>
    /// Scene loaded for the MainMap, Location and Globe states. Switching among these states keeps
    /// the same scene, and LevelWasLoaded picks the GUI from the state machine's current state.
    /// </summary>
    public const string LevelNameFarm = "farm";
    /// <summary>
    /// Scene loaded when the PlayerInfoViewer state is entered. LevelWasLoaded starts the viewer
    /// when this scene name is active.
    /// </summary>
    private const string LevelNamePlayeView = "player_info";
    /// <summary>
    /// Scene loaded when the Runner state is entered. LevelWasLoaded calls StartRunner when this
    /// scene name is active.
    /// </summary>
    private const string LevelNameRunner = "runner";

    /// <summary>
    /// Count passed to FsmResourcesCache.Precache when the game_startup scene finishes loading.
    /// </summary>
    private const int PRECACHE_COUNT = 6;
    /// <summary>
    /// Created and filled in OnEnable and disposed and set to null in OnDisable, so the component
    /// is subscribed only while it is enabled.
    /// </summary>
    private CompositeDisposable _subscriptions;

    /// <summary>
    /// Set in Awake and cleared in OnDestroy. Static callers such as SetItemSprite read it and
    /// would fail with a null reference when no instance exists.
    /// </summary>
    public static GameController I { get; private set; }

    /// <summary>
    /// Checks the GUI stack, not the state machine. The exit handlers use it to choose between
    /// returning to the location or to the globe.
    /// </summary>
    public bool IsOnLocation { get { return GUIController.I.Contains(GUIType.Location); } }

    public ButtonSplashAnimator ButtonSplashPrefab;

    /// <summary>
    /// SetItemSprite searches BuildingAtlas first, then ItemsAtlas, then BotsAtlas. ItemsAtlas is
    /// also the fallback that holds the NotFound sprite.
    /// </summary>
    public UIAtlas ItemsAtlas;
    public UIAtlas BuildingAtlas;
    public UIAtlas BotsAtlas;

    /// <summary>
    /// Stored by OnFinishBattle and handed once to the finish-battle dialog check in
    /// OnBotDeadScenarioEnd. It is cleared whenever a battle scene loads, so an old result cannot
    /// carry into a new battle.
    /// </summary>
    private FinishBattle _finishBattleMsg;


    /// <summary>
    /// Pending search point id, with -1 meaning none. RealMoveToSearchPoint consumes it, and
    /// OnGUIAfterSwitch retries only for values above zero.
    /// </summary>
    private int _moveCameraToSearchPoint = -1;
    /// <summary>
    /// Pending building for the camera. It is kept when the Location GUI is not yet on the stack
    /// and is taken and cleared by RealMoveToBuilding.
    /// </summary>
    private ModelBuilding _moveCameraToBuilding;
    /// <summary>
    /// Pending tile for GoToUnitGroup. OnGUIBeforeSwitch retries it while it is set, and
    /// RealMoveToUnitGroup clears it when it moves the camera.
    /// </summary>
    private Tuple<int, int> _moveCameraToUnitGroup;
    /// <summary>
    /// Instant-or-smooth flag for the next pending camera move. Both RealMoveToSearchPoint and
    /// RealMoveToBuilding reset it to false after moving, so it applies to one move only.
    /// </summary>
    private bool _instantMoveCamera;
    private LocationBuildingEvent _LocationBuildingEvent;
    /// <summary>
    /// Shared with the state machine's entry actions, which write _currentState. The IsInState
    /// properties and IsInPlayerInfoViewer read it.
    /// </summary>
    internal StateMachineData _stateMachineData;
    private PassiveStateMachine<StateMachineStateE, StateMachineEventE> _stateMachine;
    /// <summary>
    /// Every atlas pinned by LoadAtlas, in call order, so UnloadAtlases can unpin each one. An
    /// atlas found twice appears twice.
    /// </summary>
    private readonly List<UIAtlas> _pinnedAtlases = new List<UIAtlas>();
    /// <summary>
    /// Candidate atlases that LoadAtlas scans in array order. The first atlas that contains the
    /// requested sprite wins.
    /// </summary>
    public UIAtlas[] Atlases;

    /// <summary>
    /// Holds the state machine together with the owning controller. Entry lambdas reach ChangeState
    /// through Context, and the base class is given the Null event and an empty string as initial
    /// values.
    /// </summary>
    internal class StateMachineData : Assets.Plugins.Common.StateMachineDataBase<StateMachineStateE, StateMachineEventE>
    {
        internal readonly GameController Context;

        internal StateMachineData(GameController gameController,
            PassiveStateMachine<StateMachineStateE, StateMachineEventE> stateMachine)
            : base(stateMachine, StateMachineEventE.Null, string.Empty)
        {
            Context = gameController;
        }
    }

    /// <summary>
    /// Triggers for the passive state machine. Null is used only as the initial value passed to
    /// StateMachineData's base. Events that a state does not declare cause no transition.
    /// </summary>
    internal enum StateMachineEventE
    {
        Null,
        UpdateServerData,
        ServerDataReady,
        GotoLocation,
        GotoMainMap,
        GotoStartMenu,
        GotoGlobe,
        GotoBattle,
        GotoPlayerInfoView,
        GotoRunner,
    }

    /// <summary>
    /// States of the scene flow. Start and GameLoadDone wait for server data, and AfterStart starts
    /// the game. The rest map to scenes: MainMap, Location and Globe to the farm scene, Battle to
    /// an arena, and PlayerInfoViewer and Runner to their own scenes.
    /// </summary>
    internal enum StateMachineStateE
    {
        Start,
        GameLoadDone,
        AfterStart,
        MainMap,
        Location,
        Globe,
        Battle,
        PlayerInfoViewer,
        Runner,
    }

    /// <summary>
    /// Observable bomb-mode flag that starts as false in Awake. SwitchToLocation pushes false into
    /// it each time the location is entered.
    /// </summary>
    public UnityBehavior<bool> BombMode { get; private set; }

    /// <summary>
    /// Publishes the singleton and builds the state machine only if Fire has not already built it.
    /// Building it here means Fire calls made after Awake find it ready.
    /// </summary>
    private void Awake()
    {
        I = this;
        if (_stateMachine == null)
        {
            InitStateMachine();
        }

        BombMode = new UnityBehavior<bool>(false);

        // Caps rendering at 60 frames per second. A masterTextureLimit of 0 keeps textures at full
        // resolution.
        Application.targetFrameRate = 60;
        QualitySettings.masterTextureLimit = 0;

        PlayMakerGUI.EnableStateLabels = false;
    }

    /// <summary>
    /// Drops the singleton and the state machine references when the component is destroyed. A
    /// later Fire on a new instance would rebuild the machine lazily.
    /// </summary>
    private void OnDestroy()
    {
        I = null;
        _stateMachine = null;
        _stateMachineData = null;
    }

    /// <summary>
    /// The null check prevents a second set of subscriptions if OnEnable runs again without
    /// OnDisable. OnDisable nulls the field, so re-enabling subscribes afresh.
    /// </summary>
    private void OnEnable()
    {
        if (_subscriptions == null)
        {
            _subscriptions = new CompositeDisposable();
            _subscriptions.Add(CommandsStreams.Main.Subscribe<LocationSearchFinish>(OnLocationSearchFinish));
            _subscriptions.Add(CommandsStreams.Main.Subscribe<PlayerLevelChanged>(OnPlayerLevelChanged));
            _subscriptions.Add(CommandsStreams.Main.Subscribe<GUIExitFromBattle>(OnGUIExitFromBattle));
            _subscriptions.Add(CommandsStreams.Main.Subscribe<Evolution.Protocols.NotEnoughResource>
                                   (OnResourceShortage));
            _subscriptions.Add(CommandsStreams.Main.Subscribe<Evolution.Protocols.ResourceTransactionSuccess>
                                   (OnResourceTransactionSuccess));
            _subscriptions.Add(CommandsStreams.Main.Subscribe<GUIBeforeSwitch>(OnGUIBeforeSwitch));
            _subscriptions.Add(CommandsStreams.Main.Subscribe<GUIAfterSwitch>(OnGUIAfterSwitch));
            _subscriptions.Add(CommandsStreams.Main.Subscribe<GUIFinishSwitch>(OnGUIFinishSwitch));
            _subscriptions.Add(CommandsStreams.Main.Subscribe<LocationBuildingEvent>(OnLocationBuildingEvent));
            _subscriptions.Add(CommandsStreams.Main.Subscribe<GUIGoToSearchLocation>(OnGUIGoToSearchLocation));
            _subscriptions.Add(CommandsStreams.Main.Subscribe<FinishBattle>(OnFinishBattle));
            _subscriptions.Add(CommandsStreams.Main.Subscribe<BotDeadScenarioEnd>(OnBotDeadScenarioEnd));
            _subscriptions.Add(CommandsStreams.Main.Subscribe<CurrentPlaceChanged>(OnCurrentPlaceChanged));
            _subscriptions.Add(CommandsStreams.Main.Subscribe<UniqueItemEvent>(OnUniqueItemEvent));
        }
    }

    /// <summary>
    /// Reacts only to technologies added while no save is being loaded, so items restored from a
    /// save do not announce themselves. The work is deferred through StartDelayedCoroutine with an
    /// argument of 1 on the GUI controller. Only the owner of the first tech-tree condition is
    /// queued, and the level-up item box is shown only when at least one condition exists.
    /// </summary>
    private void OnUniqueItemEvent(UniqueItemEvent msg)
    {
        bool notFirst = !ModelGame.I.IsInLoadGame;
        if (msg.EventType == UniqueItemEvent.EventTypeE.Added && notFirst && msg.Item.Item.Type == ServerData.Item.TypeE.Technology)
        {
            Utils.StartDelayedCoroutine(GUIController.I, 1, () =>
                                                                {
                                                                    List<ConditionItem> conditions =
                                                                        ModelGame.I.TechTree.GetItemConditionList(
                                                                            msg.Item.Item, SelectionType.All, false);
                                                                    if (conditions.Count > 0)
                                                                    {
                                                                        NewLevelItemController.PlayerLevelTechChangedQueue.
                                                                            Enqueue(
                                                                                new Evolution.Protocols.
                                                                                    PlayerLevelTechChanged(conditions[0].Owner));

                                                                        Debug.LogWarning("Technology taked: " + msg.Item.Item.Title);
                                                                        this.StartCoroutine(GUIController.I.ShowLevelUpItemBox());
                                                                    }
                                                                });
        }
    }

    private void OnDisable()
    {
        Utils.DisposeAndSetNull(ref _subscriptions);
    }

    /// <summary>
    /// Waits one frame before looking up the actor, then locks input while the camera travels and
    /// the actor pings. A smooth move waits 0.75 s and an instant one 0.25 s before the ping, then
    /// 0.75 s more, giving 1.5 s or 1.0 s of locked input. With no actor, the camera goes to the
    /// zone mask centre, and no input is locked.
    /// </summary>
    private IEnumerator DoBotMove(string zoneName, bool instantMoveCamera)
    {
        yield return null;
        ILocationActor swfBot = LocationMapController.I.GetActor(zoneName);
        if (swfBot != null)
        {
            UICamera.LockInput();
            LocationMapController.I.MoveCamera(swfBot.GetTransform().localPosition,  instantMoveCamera);
            if (instantMoveCamera == false)
            {
                yield return new WaitForSeconds(0.75f);
            }
            else
            {
                yield return new WaitForSeconds(0.25f);
            }
            swfBot.StartPingAnim();
            yield return new WaitForSeconds(0.75f);
            UICamera.UnlockInput();
        }
        else
        {
            MaskData zoneMask = LocationMapController.I.Location.GetZoneMaskByName(zoneName);
            if (zoneMask != null)
            {
                LocationMapController.I.MoveCamera(zoneMask.GetCenter(), instantMoveCamera);
            }
        }
    }

    /// <summary>
    /// Picks one camera target, in priority order: a non-empty mine, a building, explicit
    /// coordinates, the ASSAULT_UNIT zone, and any other zone name. Mine and building targets go
    /// through the pending fields, because SwitchToLocation may not yet have put the Location GUI
    /// on the stack.
    /// </summary>
    private void OnCurrentPlaceChanged(CurrentPlaceChanged msg)
    {
        Utils.Log(">>> MAP", msg.NewMap, "\nLOC", msg.NewLocation, "\nMINE", msg.NewMine, "\nBUILDING",
            msg.NewBuilding);
        bool wasOnLocation = IsOnLocation;

        bool instantMoveCamera = false;
        // new location forced
        if (msg.NewLocation != null || msg.NewBuilding != null || msg.NewMine != null ||  msg.SwitchOnLocation)
        {
            // The move is instant when arriving from outside the location or when a new location
            // is given. For example, a building picked from the globe gives wasOnLocation false,
            // so the jump is instant; a building picked while already on the same location is
            // scrolled smoothly.
            instantMoveCamera = !wasOnLocation || (msg.NewLocation != null);
            SwitchToLocation();
        }

        if (msg.NewMine != null && !msg.NewMine.IsEmpty)
        {
            // The flag must be stored before RealMoveToSearchPoint runs, because that method reads
            // and then resets it. If the GUI is not ready, the flag stays set for the deferred
            // move in OnGUIAfterSwitch.
            _instantMoveCamera = instantMoveCamera;
            _moveCameraToSearchPoint = msg.NewMine.Point.Id;
            ModelGame.I.CurrentShownMine = msg.NewMine;
            RealMoveToSearchPoint();
        }
        else if (msg.NewBuilding != null)
        {
            _instantMoveCamera = instantMoveCamera;
            _moveCameraToBuilding = msg.NewBuilding;
            ModelGame.I.CurrentShownBuilding = msg.NewBuilding;
            RealMoveToBuilding();
        }
        else if (msg.Coord != null)
        {
            LocationMapController.I.MoveCamera(msg.Coord, instantMoveCamera);
        }
        else if (msg.ZoneName == "ASSAULT_UNIT")
        {
            // Aims at the first live assault unit, or else at the centre of the first path's spawn
            // mask. When there are no units and no usable mask, the camera does not move.
            LocationAssault assault = ModelGame.I.CurrentLocation.Assault;
            if (assault.Units.Count > 0)
            {
                LocationMapController.I.MoveCamera(assault.Units[0].CurrentCoord2, instantMoveCamera);
            }
            else
            {
                if (assault.Pathes.Count > 0)
                {
                    MaskData maskData = ModelGame.I.CurrentLocation.GetZoneMaskByName(assault.Pathes[0].SpawnMaskName);
                    if (maskData != null && !maskData.Empty())
                    {
                        LocationMapController.I.MoveCamera(maskData.GetCenter(), instantMoveCamera);
                    }
                }
            }
        }
        else if (msg.ZoneName != null)
        {
            StartCoroutine(DoBotMove(msg.ZoneName, instantMoveCamera));
        }
    }

    /// <summary>
    /// Passes the stored finish message to the dialog check and clears it, so a second bot-dead end
    /// for the same battle passes null instead of repeating the result.
    /// </summary>
    private void OnBotDeadScenarioEnd(BotDeadScenarioEnd msg)
    {
        if (_finishBattleMsg != null)
        {
            ModelGame.I.Dialogs.CheckFinishBattleDialogs(Utils.TakeAndSetNull(ref _finishBattleMsg), true);
        }
        else
        {
            ModelGame.I.Dialogs.CheckFinishBattleDialogs(null, true);
        }
    }

    /// <summary>
    /// Marks the battle as over immediately. The message is kept until OnBotDeadScenarioEnd,
    /// because the finish dialogs are checked only after that scenario ends.
    /// </summary>
    private void OnFinishBattle(FinishBattle msg)
    {
        ModelGame.IsInBattle = false;
        _finishBattleMsg = msg;
    }

    /// <summary>
    /// Saves the game whenever the GUI is leaving the Profile or OptionsMenu screens. It also
    /// retries a pending unit-group move, which succeeds only if the Location GUI is on the stack
    /// and no battle is running.
    /// </summary>
    void OnGUIBeforeSwitch(GUIBeforeSwitch msg)
    {
        if (msg.Current == GUIType.Profile || msg.Current == GUIType.OptionsMenu)
        {
            ModelGame.I.SaveGame(true, GameSaveContextE.Default);
        }

        if (_moveCameraToUnitGroup != null)
        {
            RealMoveToUnitGroup();
        }
    }

    /// <summary>
    /// Consumes a queued GoTo request only after a switch lands on Location or MainMap. The field
    /// is cleared before GoTo runs, so a switch that finishes during GoTo finds nothing to replay.
    /// A building takes precedence over a mine.
    /// </summary>
    private void OnGUIFinishSwitch(GUIFinishSwitch msg)
    {
        GUIType current = GUIController.I.CurrentGUI;
        if (current == GUIType.Location
            ||
            current == GUIType.MainMap)
        {
            var goTo = ModelGame.I._gotoLazy;
            if (goTo != null)
            {
                ModelGame.I._gotoLazy = null;
                if (goTo.Building != null)
                {
                    ModelGame.I.GoTo(goTo.Building);
                }
                else if (goTo.Mine != null)
                {

                    ModelGame.I.GoTo(goTo.Mine);
                }
            }
        }
    }

    /// <summary>
    /// Leaving the PVPUserInfo screen also leaves the player-info scene. When the next GUI is
    /// Location, a pending building move is done before a pending search point, and only one of
    /// them runs per switch.
    /// </summary>
    private void OnGUIAfterSwitch(GUIAfterSwitch msg)
    {
        if (msg.Current == GUIType.PVPUserInfo)
        {
            ExitFromPlayerInfoViewer();
        }

        if (msg.Next == GUIType.Location)
        {
            if (_moveCameraToBuilding != null)
            {
                RealMoveToBuilding();
            }
            else if (_moveCameraToSearchPoint > 0)
            {
                RealMoveToSearchPoint();
            }
        }
    }

    /// <summary>
    /// Moves only while the Location GUI is on the stack; otherwise the id stays pending for
    /// OnGUIAfterSwitch. The id is reset to -1 before the lookup, so an id the location does not
    /// know is dropped rather than retried.
    /// </summary>
    private void RealMoveToSearchPoint()
    {
        if (GUIController.I.Contains(GUIType.Location))
        {
            int searchPointId = _moveCameraToSearchPoint;
            _moveCameraToSearchPoint = -1;

            Mine search = ModelGame.I.CurrentLocation.GetSearchPointById(searchPointId);
            if (search == null)
            {
                return;
            }
            LocationMapController.I.MoveCamera(LocationMapController.I.GetMinePos(search), _instantMoveCamera);
            _instantMoveCamera = false;
        }
    }

    /// <summary>
    /// Same deferral rule as RealMoveToSearchPoint. The building is taken and its field nulled in
    /// one step, so each request moves the camera at most once.
    /// </summary>
    private void RealMoveToBuilding()
    {
        if (GUIController.I.Contains(GUIType.Location))
        {
            ModelBuilding building = Utils.TakeAndSetNull(ref _moveCameraToBuilding);
            if (building != null)
            {
                LocationMapController.I.MoveCamera(LocationMapController.I.GetBuildingPos(building),
                                                   _instantMoveCamera);
                _instantMoveCamera = false;
            }
        }
    }

    /// <summary>
    /// Besides the Location GUI, this requires that no battle is running and that a map controller
    /// exists. The move is always instant, whatever _instantMoveCamera holds.
    /// </summary>
    private void RealMoveToUnitGroup()
    {
        if (GUIController.I.Contains(GUIType.Location) && ModelGame.I.State != ModelGame.StateE.InBattle &&
            LocationMapController.I != null)
        {
            if (_moveCameraToUnitGroup == null)
            {
                return;
            }
            var tile = _moveCameraToUnitGroup;
            _moveCameraToUnitGroup = null;
            LocationMapController.I.MoveCamera(tile, true);
        }
    }

    /// <summary>
    /// Builds a message box for the first entry of the shortage list only. Gold or diamond
    /// shortages skip the dialog and open the Bank at once. Other resources target the Shop, and
    /// when a store good exists, the dialog offers a diamond purchase of exactly the missing
    /// amount. With an empty list, the generic InsufficientFunds text and the Bank action remain.
    /// </summary>
    private void OnResourceShortage(Evolution.Protocols.NotEnoughResource msg)
    {
        GUIType goTo = GUIType.Bank;
        string msgText = ModelGame.I.ServerData.GetPhrase("InsufficientFunds");
        string okBtnText = ModelGame.I.ServerData.GetPhrase("GoToBank ");
        ServerData.StoreGood sg = null;
        ServerData.Item itemToShow = null;
        int shortageCount = 0;
        int costInDiamonds = 0;

        SoundController.I.PlayButtonSound(SoundController.ButtonSound.ResourceNotEnough);

        if (msg.Shortage.Count > 0)
        {
            Tuple<ServerData.Item.TypeE, int> item = msg.Shortage[0];
            switch (item.Item1)
            {
                case ServerData.Item.TypeE.Gold:
                case ServerData.Item.TypeE.Diamond:
                    goTo = GUIType.Bank;
                    GUIController.I.Push(goTo, false);
                    return;
            }
            goTo = GUIType.Shop;
            itemToShow = ServerDataExtensions.GetItemByType(ModelGame.I.ServerData, item.Item1);
            sg = ServerDataExtensions.StoreGoodByType(ModelGame.I.ServerData, item.Item1);
            if (sg != null)
            {
                // The shortage amount is carried as a negative number and is negated here. For
                // example, an Item2 of -30 gives shortageCount 30, which is priced through
                // PriceInDiamondsForPartial.
                shortageCount = -item.Item2;
                costInDiamonds = sg.PriceInDiamondsForPartial(shortageCount);
                // A zero or negative price falls back to opening the shop. Otherwise the OK label
                // is the BuyNow phrase, then the diamond icon, then the price.
                if (costInDiamonds <= 0)
                    okBtnText = ModelGame.I.ServerData.GetPhrase("GoToShop");
                else
                    okBtnText = ModelGame.I.ServerData.GetPhrase("BuyNow") + Assets.Plugins.GameModel.Constants.IconDiamond + costInDiamonds;
            }

            // The phrase key is Insufficient followed by the icon stem for the type. The shortage
            // count is inserted only when the phrase has a {0} placeholder; otherwise the generic
            // InsufficientFunds text stays.
            var n = "Insufficient" + ServerDataExtensions.IconNameStem(item.Item1);
            var t = ModelGame.I.ServerData.GetPhrase(n);
            if (t.Contains("{0}"))
            {
                msgText = string.Format(t, shortageCount);
            }
        }


        // Runs when the OK button is pressed. It opens the shop on the item, buys the missing
        // amount, or pushes the Bank. The button's transform is passed to BuyGoodPartial when a
        // button exists, and null otherwise.
        ActionD okAction = () =>
        {
            switch (goTo)
            {
                case GUIType.Shop:
                    if (costInDiamonds <= 0)
                    {
                        ShopController.Show(itemToShow);
                    }
                    else
                    {
                        ModelGame.I.Shop.BuyGoodPartial(sg, shortageCount, msg.Button ? msg.Button.transform : null);

                    }
                    break;
                default:
                    GUIController.I.Push(goTo, false);
                    break;
            }
        };
        // A cancelled dialog sends PartialBuyCancelled only when a paid partial purchase was
        // offered. A cancelled Bank or free shop dialog does nothing.
        ActionD cancelAction = () =>
        {
            switch (goTo)
            {
                case GUIType.Shop:
                    if (costInDiamonds > 0)
                    {
                        CommandsStreams.Main.OnNext(new PartialBuyCancelled());
                    }
                    break;
                default:
                    // NOP
                    break;
            }
        };

        // Three dialog layouts are used. It is anchored at the button's screen point when there is
        // a button and no price, uses red and green buttons when a price exists (even if there is
        // a button), and is plain otherwise.
        if (msg.Button && (costInDiamonds <= 0))
        {

            GUIController.I.ShowMessageBoxText(
                msgText,
                ModelGame.I.ServerData.GetPhrase("Cancel"),
                okBtnText,
                cancelAction,
                okAction,
                false,
                true,
                GUIController.CalculateScreenPoint(msg.Button.gameObject));
        }
        else if (costInDiamonds > 0)
        {
            GUIController.I.ShowMessageBoxText(
                msgText,
                ModelGame.I.ServerData.GetPhrase("Cancel"),
                okBtnText,
                cancelAction,
                okAction,
                GUIController.ButtonColor.Red,
                GUIController.ButtonColor.Green);
        }
        else
        {
            GUIController.I.ShowMessageBoxText(
                msgText,
                ModelGame.I.ServerData.GetPhrase("Cancel"),
                okBtnText,
                cancelAction,
                okAction,
                false,
                true);
        }
    }

    /// <summary>
    /// Chooses a sound from the transaction reason. A null reason and reasonTerraform play nothing.
    /// Production, building and dontWait play the production sound. Any other reason plays
    /// ResourceSpent only if something was actually spent.
    /// </summary>
    private void OnResourceTransactionSuccess(Evolution.Protocols.ResourceTransactionSuccess msg)
    {
        if (msg.Reason != null)
        {
            switch (msg.Reason)
            {
                case "production":
                case "building":
                case "dontWait":
                    SoundController.I.PlayButtonSound(SoundController.ButtonSound.Production);
                    break;

                case "reasonTerraform":
                    break;

                default:
                    if (!msg.IsNothingSpended)
                    {
                        SoundController.I.PlayButtonSound(SoundController.ButtonSound.ResourceSpent);
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// Does nothing unless the model says a runner is active. Otherwise it returns to the location
    /// when the GUI stack holds Location, and to the globe when it does not.
    /// </summary>
    internal void ExitFromRunner()
    {
        if (!ModelGame.I.IsInRunner)
        {
            // Sometimes arives here with IsInRunner == false
            return;
        }

        if (IsOnLocation)
        {
            SwitchToLocation();
        }
        else
        {
            SwitchToGlobe();
        }
    }

    /// <summary>
    /// Same return rule as ExitFromRunner, but without the runner check. It is called when the
    /// PVPUserInfo screen is left.
    /// </summary>
    private void ExitFromPlayerInfoViewer()
    {
        if (IsOnLocation)
        {
            SwitchToLocation();
        }
        else
        {
            SwitchToGlobe();
        }
    }

    /// <summary>
    /// Resets the model state to Normal before switching, so later code that tests for InBattle
    /// sees the battle as finished.
    /// </summary>
    private void OnGUIExitFromBattle(GUIExitFromBattle msg)
    {
        ModelGame.I.State = ModelGame.StateE.Normal;
        if (IsOnLocation)
        {
            SwitchToLocation();
        }
        else
        {
            SwitchToGlobe();
        }
    }

    /// <summary>
    /// Only a finished (Done) search opens a window. It is queued until the next GUI is Location,
    /// QuestsList or QuestsInfo and no dialog is visible. The mine is added to the model's list
    /// only when the window is actually shown.
    /// </summary>
    void OnLocationSearchFinish(LocationSearchFinish msg)
    {
        if (msg.Search.State == Mine.StateE.Done)
        {
            GUIController.I.Enqueue(
                GUIType.SearchWindow, 
                () =>
                    {
                        Utils.Log("OOO", GUIController.I.NextGUI);
                      return ((GUIController.I.NextGUI == GUIType.Location)
                                ||
                                (GUIController.I.NextGUI == GUIType.QuestsList)
                                ||
                                (GUIController.I.NextGUI == GUIType.QuestsInfo))
                               &&
                               (!GUIController.I.IsDialogVisible);
                   },
                   () => {
                             ModelGame.I.CurrentShownMine = msg.Search;
                             ModelGame.I.Mines.Add(msg.Search);
                        });
        }
    }

    /// <summary>
    /// Queues the level-up modal, announces shop items unlocked by the new level, queues the first
    /// tech unlocked at that level, saves, and shows the level-up box.
    /// </summary>
    private void OnPlayerLevelChanged(PlayerLevelChanged obj)
    {
        var matchedItems = new List<ServerData.Item>();

        NewLevelModalController.PlayerLevelChangedQueue.Enqueue(obj);

        // Player.Level is read as the old level, so an item passes only when its MinLevel is above
        // it and equal to the new level. For example, going from 4 to 5 picks MinLevel 5 items,
        // while MinLevel 4 items that are already open are skipped.
        int playerLevel = (int) ModelGame.I.Player.Level.CurrentValue;
        int playerLevelNew = obj.NewLevel;

        foreach (KeyValuePair<int, ServerData.StoreInv> pair in ModelGame.I.ServerData.StoreInvs)
        {
            if (pair.Value.MinLevel > playerLevel && (pair.Value.MinLevel == playerLevelNew))
            {
                NewLevelItemController.PlayerLevelItemChangedQueue.Enqueue(
                    new PlayerLevelItemChanged(pair.Value.Item));

                matchedItems.Add(pair.Value.Item);
                ModelGame.I.SetProfileNews(ModelGame.I.GetInvUniqueItem(pair.Value.Item), ProfileTab.None);
            }
        }

        // Only the owner of the first matching condition is queued, even when several techs unlock
        // at this level.
        List<ConditionPlayerLevel> conditionList = ModelGame.I.TechTree.GetPlayerLevelConditionList(playerLevelNew,
            false, SelectionType.All, false);

        if (conditionList.Count > 0)
        {
            NewLevelItemController.PlayerLevelTechChangedQueue.Enqueue(
                new Evolution.Protocols.PlayerLevelTechChanged(conditionList[0].Owner));
        }

        if (ModelGame.I.ShowProfileButton.CurrentValue)
        {
            if (matchedItems.Count > 0)
            {
                ModelGame.I.SetProfileNews(ModelGame.I.GetInvUniqueItem(matchedItems[0]), ProfileTab.None);
            }
        }

        ModelGame.I.SaveGame(false, GameSaveContextE.Default);

        StartCoroutine(GUIController.I.ShowLevelUpBox());
    }

    /// <summary>
    /// Non-forced variant: if the target scene is already loaded, it is reused, not reloaded.
    /// </summary>
    public void ChangeState(string stateName)
    {
        ChangeState(stateName, false);
    }

    /// <summary>
    /// Battle scenes are identified only by the arena_ prefix, which is why ArenaName must return
    /// names of that form for the Battle state.
    /// </summary>
    internal bool IsBattleState(string stateName)
    {
        return stateName.StartsWith("arena_");
    }

    /// <summary>
    /// Battle data is disposed whenever the target is not an arena. start_game does not name a
    /// scene: it runs StartGame. A scene that is already loaded is reused unless forced; for
    /// example, Location to Globe both map to farm, so only LevelWasLoaded(0, false) runs.
    /// Otherwise the GUI is notified, music is chosen, and the scene loads asynchronously, so
    /// Unity's OnLevelWasLoaded later calls LevelWasLoaded with firstEnter true.
    /// </summary>
    public void ChangeState(string stateName, bool force)
    {
        if ( ! IsBattleState(stateName) && ModelGame.I.BattleData != null)
        {
            ModelGame.I.DisposeAndSetNullBattleData();
        }

        if (stateName == "start_game")
        {
            // The showMenu argument depends on whether the game was opened through an external
            // notification.
            if (ModelGame.I.IsHasGoToByExternalNotification())
            {
                StartGame(false);
            }
            else
            {
                StartGame(true);
            }
        }
        else if (Application.loadedLevelName == stateName && force == false)
        {
            LevelWasLoaded(0, false);
        }
        else
        {
            if (GUIController.I != null)
            {
                GUIController.I.OnLoadLevel();
            }

            if (IsBattleState(stateName))
            {
                MusicController.I.PlayFightTrack();
            }
            else
            {
                MusicController.I.PlayGameplayTrack();
            }
           
            Utils.LogNoFrameInfo("LOAD LEVEL", stateName);
            Application.LoadLevelAsync(stateName);
        }
    }

    /// <summary>
    /// Starts a fresh game when no save exists: notifications are requested, settings reset, and
    /// the start location set. Otherwise the save is loaded. In both cases the bank is readied and
    /// a snapshot of the player actions log is taken.
    /// </summary>
    public void StartGame(bool showMenu)
    {
        showMenu = true; // КОСТЫль!!! для 1го обучения

        if (!ModelGame.I.ExistsSaveGame())
        {
            UnityApi.GetNotificationList();
            ModelGame.I.ResetSettings();
            ModelGame.I.State = ModelGame.StateE.Normal;

            ModelGame.I.SetStartGameLocation(true);
        }
        else
        {
            ModelGame.I.LoadGame();
        }

        ModelGame.I.State = (showMenu || GUIController.I.CurrentGUI == GUIType.OptionsMenu)
                                ? ModelGame.StateE.StartMenu
                                : ModelGame.StateE.Normal;

        UnityApi.BankReady();

        ModelGame.I.PlayerActionsLog.Snapshot();
    }

    /// <summary>
    /// Bomb mode is turned off before the transition. Location declares a transition to itself, so
    /// firing this while already on the location runs the entry action again and, through
    /// ChangeState, reuses the loaded farm scene.
    /// </summary>
    public void SwitchToLocation()
    {
        BombMode.OnNext(false);
        FireGotoLocation();
    }

    /// <summary>
    /// Only shows the scene loader with the battle or test-battle texture. The state machine is not
    /// fired here; FireGotoBattle does that.
    /// </summary>
    public void GotoBattle(bool isTestBattle = false)
    {
        SceneLoaderTexturePack.TextureType textureType = isTestBattle
                                                             ? SceneLoaderTexturePack.TextureType.TestBattle
                                                             : SceneLoaderTexturePack.TextureType.Default;
        GUIController.I.SceneLoaderShow(textureType);
    }

    /// <summary>
    /// Resets settings and precaches the gameplay music. It then either replaces the current GUI
    /// with the main menu or pushes the menu on top of it.
    /// </summary>
    public void GotoStartMenu(bool switchMenu = false)
    {
        ModelGame.I.State = ModelGame.StateE.StartMenu;
        ModelGame.I.ResetSettings();
        MusicController.I.PrecacheTrack(MusicController.MusicTheme.GamePlay);
        if (switchMenu)
        {
            GUIController.I.Switch(GUIType.MainMenu, false);
        }
        else
        {
            GUIController.I.Push(GUIType.MainMenu, false);
        }
    }

    /// <summary>
    /// The MainMap state handles this event only from AfterStart, Location, Battle,
    /// PlayerInfoViewer and Runner. Fired from Globe or MainMap, it causes no transition.
    /// </summary>
    public void SwitchToMainMap()
    {
        Fire(StateMachineEventE.GotoMainMap, "GotoMainMap");
    }

    /// <summary>
    /// Globe accepts no GotoGlobe and MainMap has no Globe transition, so from those states this
    /// call causes no transition.
    /// </summary>
    public void SwitchToGlobe()
    {
        Fire(StateMachineEventE.GotoGlobe, "GotoGlobe");
    }

    /// <summary>
    /// The battle's own ArenaName overrides the PvP settings name. A fight quest's arena overrides
    /// either, but only once one of them gave a name. With no name at all, a random entry of the
    /// location's arena list is used; Random.Range with int bounds excludes the upper bound, so the
    /// index stays within 0 to Count-1.
    /// </summary>
    string ArenaName
    {
        get
        {
            BattleData battle = ModelGame.I.StartBattleData;
            string arenaName = null;
            if (battle.IsPvP && !string.IsNullOrEmpty(ModelGame.I.ServerData.SettingsPvP.ArenaName))
            {
                arenaName = ModelGame.I.ServerData.SettingsPvP.ArenaName;
            }

            if (!string.IsNullOrEmpty(battle.ArenaName))
            {
                arenaName = battle.ArenaName;
            }
            if (arenaName != null)
            {
               var pvpQuest = battle.Quest as ModelQuestFightBase;
                if (pvpQuest != null && !string.IsNullOrEmpty(pvpQuest.ArenaName))
                {
                    arenaName = pvpQuest.ArenaName;
                }
            }
            if (arenaName == null)
            {
                var names = ModelGame.I.CurrentLocation.ArenasNameList;
                arenaName = names[Random.Range(0, names.Count)];
            }

            return arenaName;
        }
    }

    /// <summary>
    /// Loads the battle2 scene additively on top of the arena scene just loaded. When every battle
    /// tutorial is done, the dialog and tutorial subscriptions for battle tutorials are disposed.
    /// </summary>
    private void LoadArena()
    {
        Application.LoadLevelAdditive("battle2");


        if (ModelGame.I != null && TutorialsController.I != null &&
            TutorialsController.I.AllBattleTutorialsFinished())
        {
            DialogsController dialogs = ModelGame.I.Dialogs;
            if (dialogs != null)
            {
                Utils.Log("DISPOSE BATTLE TUTORIALS");
                dialogs.DisposeBattleTutSubs();
                TutorialsController.I.DisposeBattleTutSubs();
            }
        }
    }

    /// <summary>
    /// In the start menu, or when goMainMenu is set, the stack is cleared and rebuilt as Globe or
    /// Location with MainMenu on top. Otherwise, the opposite screen is replaced with the target
    /// screen. need_pu is true only when a top GUI will be pushed afterwards.
    /// </summary>
    private void SetLocationGUI(bool toGlobe, bool goMainMenu, GUIType topGUI)
    {
        GUIController.I.HideStartupScreen();

        bool need_pu = topGUI != GUIType.None;

        GUIController guic = GUIController.I;
        if (ModelGame.I.State == ModelGame.StateE.StartMenu || goMainMenu)
        {
            guic.Clear();
            guic.Push(toGlobe ? GUIType.Globe : GUIType.Location, true);
            guic.Push(GUIType.MainMenu, need_pu);
        }
        else
        {
            if (toGlobe)
                guic.ReplaceGUI(GUIType.Globe, GUIType.Location, need_pu);
            else
                guic.ReplaceGUI(GUIType.Location, GUIType.Globe, need_pu);
        }

        if (topGUI != GUIType.None)
        {
            guic.Push(topGUI, false);
        }
    }

    /// <summary>
    /// Read from _stateMachineData, so LevelWasLoaded decides between location and globe by the
    /// state that triggered the load, not by the GUI stack.
    /// </summary>
    private bool IsInStateLocation { get { return _stateMachineData.CurrentState == StateMachineStateE.Location; } }
    private bool IsInStateMainMap { get { return _stateMachineData.CurrentState == StateMachineStateE.MainMap; } }
    private bool IsInStateGlobe { get { return _stateMachineData.CurrentState == StateMachineStateE.Globe; } }

    /// <summary>
    /// Dispatches on the active scene name. Runner and player-info scenes start their modes,
    /// game_startup precaches resources, arena scenes set up the battle, and farm rebuilds the
    /// location or globe GUI. firstEnter is true only when Unity reports a real load; the reuse
    /// path in ChangeState passes false, and WorldController.SetState receives the inverse.
    /// </summary>
    private void LevelWasLoaded(int levelId, bool firstEnter)
    {
        Utils.LogWarning("OnLevelWasLoaded finish", Application.loadedLevelName, GetHashCode());
       
        if (Application.loadedLevelName == LevelNameRunner)
        {
            ModelGame.I.StartRunner();
        }
        else if (Application.loadedLevelName == LevelNamePlayeView)
        {
            ModelGame.I.StartPlayerInfoViewer();
        }
        else if (Application.loadedLevelName == "game_startup")
        {
            ModelGame.I.InfoViewerData = null;
            ModelGame.I.FsmResourcesCache.Precache(PRECACHE_COUNT);
        }
        else if (IsBattleState(Application.loadedLevelName))
        {
            // Clears any stale finish message at the start of every battle. The save is skipped
            // while an offer window is current, and the GUI name is passed as the save context
            // text.
            _finishBattleMsg = null;
            ModelGame.I.BattleSceneLoaded();
            if (GUIController.I.CurrentGUI != GUIType.OfferWindow)
            {
                ModelGame.I.DoSaveGameImpl(GameSaveContextE.LevelWasLoaded,
                    "IsBattleState" + (GUIController.I.CurrentGUI));
            }
            LoadArena();
            GUIController.I.Push(GUIType.Battle, false);
        }
        else if (Application.loadedLevelName == LevelNameFarm)
        {
            ModelGame.I.InfoViewerData = null;

            GUIType toGo = GUIType.None;
            GUIType exitedGUI = GUIController.I.CurrentGUI;

            // A runner exit is detected from the GUI still on screen when the farm scene reloads.
            // The base-assault track plays only when the runner ends while the assault channel's
            // current value is true.
            bool isExitFromRunner = exitedGUI == GUIType.RunnerWin || exitedGUI == GUIType.RunnerLose;
            if (isExitFromRunner && MusicController.I != null && CommandsStreams.MainBaseAssaultChan.CurrentValue)
            {
                MusicController.I.PlayBaseAssaultTrack();
            }
            // The same GUI cases run for Location and Globe states, differing only in the world
            // state and the toGlobe argument. A state that is neither, such as MainMap, sets no
            // GUI here but still saves below.
            if (IsInStateLocation)
            {
                WorldController.I.SetState(WorldController.StateE.Location, !firstEnter);
                if (isExitFromRunner)
                {
                    ModelGame.I.RunnerQuestIsWin = exitedGUI == GUIType.RunnerWin;
                    LevelWasLoadedExitFromRunner();
                }
                else if (exitedGUI == GUIType.OptionsMenu)
                {
                    SetLocationGUI(false, true, toGo);
                }
                else if (exitedGUI == GUIType.WindowPVP)
                {
                    GUIController.I.StartSwitchGui();
                    GUIController.I.HideWaitScreen();
                }
                else SetLocationGUI(false, false, toGo);
            }
            else if (IsInStateGlobe)
            {
                WorldController.I.SetState(WorldController.StateE.Globe, !firstEnter);
                if (isExitFromRunner)
                {
                    ModelGame.I.RunnerQuestIsWin = exitedGUI == GUIType.RunnerWin;
                    LevelWasLoadedExitFromRunner();
                }
                else if (exitedGUI == GUIType.OptionsMenu)
                {
                    SetLocationGUI(true, true, toGo);
                }
                else if (exitedGUI == GUIType.WindowPVP)
                {
                    GUIController.I.StartSwitchGui();
                    GUIController.I.HideWaitScreen();
                }
                else SetLocationGUI(true, false, toGo);
            }

            ModelGame.I.SaveGame(true, GameSaveContextE.Default);
        }
    }

    /// <summary>
    /// Removes the runner result screen with Back, publishes ExitFromRunner, and then jumps the
    /// camera to a random tile of the zone stored by FireGotoRunner. Each lookup step stops
    /// silently on null.
    /// </summary>
    private void LevelWasLoadedExitFromRunner()
    {
        GUIController.I.HideWaitScreen();
        GUIController.I.Back(false);
        CommandsStreams.Main.OnNext(new ExitFromRunner());

        ModelLocation runnerLocation = ModelGame.I.RunnerQuestLocation;
        if (runnerLocation != null)
        {
            MaskData maskData = runnerLocation.GetZoneMaskByName(ModelGame.I.RunnerQuestZoneName);
            if (maskData != null)
            {
                Tuple<int, int> tile = maskData.GetRandomTile();
                if (tile != null)
                {
                    LocationMapController.I.MoveCamera(tile, true);
                }
            }
        }
    }

    /// <summary>
    /// Unity calls this after each non-additive scene load; it forwards with firstEnter true.
    /// </summary>
    private void OnLevelWasLoaded(int levelId)
    {
        LevelWasLoaded(levelId, true);
    }

    /// <summary>
    /// Stores the tile first so that, if the Location GUI is not ready now, OnGUIBeforeSwitch can
    /// retry the move on a later switch.
    /// </summary>
    internal void GoToUnitGroup(Tuple<int, int> coord)
    {
        _moveCameraToUnitGroup = coord;
        RealMoveToUnitGroup();
    }

    /// <summary>
    /// Walks maps, then available locations, then opened search points in list order, and goes to
    /// the first one whose drops include the item id. If none matches, nothing happens.
    /// </summary>
    private void OnGUIGoToSearchLocation(GUIGoToSearchLocation msg)
    {
        foreach (var map in ModelGame.I.Maps)
        {
            foreach (var location in map.Locations)
            {
                if (!location.IsAvailable)
                {
                    continue;
                }

                foreach (var mine in location.SearchPoints)
                {
                    if (!mine.IsOpened)
                    {
                        continue;
                    }

                    if ( mine.DropItems.Find(x => x.Item.Id == msg.Item.Id) != null)
                    {
                        ModelGame.I.GoTo(mine);
                        return;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Waits four frames and then until the wait screen is hidden before queuing the completion
    /// window. The queued display predicate blocks the window during battles, dialogs and
    /// tutorials, and when both the current and next GUI are in X. For example, current MiniGame
    /// and next Location is allowed, while current MiniGame and next None is blocked, since None is
    /// in X.
    /// </summary>
    IEnumerator DoLocationBuildingEvent(LocationBuildingEvent msg)
    {
        yield return null;
        yield return null;
        yield return null;
        yield return null;
        while (GUIController.I.IsWaitScreenVisible())
        {
            yield return null;
        }
        
            if (ModelGame.I.State != ModelGame.StateE.InBattle)
            {
                // A first-level building uses the switch variant when the BuildBase screen is
                // current, and the push variant otherwise. Only the push variant also waits for
                // the runner to end.
                if (msg.Building.Level == 1)
                {
                    if (GUIController.I.CurrentGUI == GUIType.BuildBase)
                    {
                        GUIController.I.Enqueue(GUIType.BuildingCompleteSwitch,
                            () =>
                                                    {
                                                        bool isCurGUIInX = X.IndexOf(GUIController.I.CurrentGUI) >= 0;
                                                        bool isNextGUIInX = X.IndexOf(GUIController.I.NextGUI) >= 0;
                                                        return ModelGame.I.State != ModelGame.StateE.InBattle
                                                               && (!GUIController.I.IsDialogVisible)
                                                               && (!TutorialsController.I.IsTutorNow)
                                                               && (!isCurGUIInX || (!isNextGUIInX));
                                                    },
                            () => { ModelGame.I.CurrentShownBuilding = msg.Building; });
                    }
                    else
                    {
                        GUIController.I.Enqueue(GUIType.BuildingCompletePush,
                            () =>
                                                    {
                                                        bool isCurGUIInX = X.IndexOf(GUIController.I.CurrentGUI) >= 0;
                                                        bool isNextGUIInX = X.IndexOf(GUIController.I.NextGUI) >= 0;
                                                        bool x =
                                                            (ModelGame.I.State != ModelGame.StateE.InBattle)
                                                            && (!GUIController.I.IsInRunner)
                                                            && (!GUIController.I.IsDialogVisible)
                                                            && (!TutorialsController.I.IsTutorNow)
                                                            && ( ! isCurGUIInX || ! isNextGUIInX);
                                                        return x;
                                                    },
                            () => { ModelGame.I.CurrentShownBuilding = msg.Building; });
                    }
                }
                else
                {
                    // For upgrades, the window is suppressed when the matching building screen is
                    // already open. For example, a Barraks upgrade while BuildingBarraks is
                    // current shows nothing, and any of the three mine types is suppressed on
                    // BuildingMine.
                    bool showWindow = true;
                    switch (GUIController.I.CurrentGUI)
                    {
                        case GUIType.BuildingBarraks:
                            showWindow = msg.Building.BuildingType != BuildingType.Barraks;
                            break;
                        case GUIType.BuildingMine:
                            showWindow = msg.Building.BuildingType != BuildingType.Mine
                                && msg.Building.BuildingType != BuildingType.MineMagmatit
                                && msg.Building.BuildingType != BuildingType.MineKristalit;
                            break;
                        case GUIType.BuildingWorkshop:
                            showWindow = msg.Building.BuildingType != BuildingType.Workshop;
                            break;
                        case GUIType.BuildingBase:
                            showWindow = msg.Building.BuildingType != BuildingType.Main;
                            break;
                        case GUIType.BuildingResourceStorage:
                            showWindow = msg.Building.BuildingType != BuildingType.ResourceStorage;
                            break;
           
                    }
                    if (showWindow)
                    {
                        GUIController.I.Enqueue(GUIType.BuildingCompletePush,
                            () =>
                                {
                                    bool isCurGUIInX = X.IndexOf(GUIController.I.CurrentGUI) >= 0;
                                    bool isNextGUIInX = X.IndexOf(GUIController.I.NextGUI) >= 0;
                                    bool x =
                                        (ModelGame.I.State != ModelGame.StateE.InBattle)
                                        && (!GUIController.I.IsInRunner)
                                        && (!GUIController.I.IsDialogVisible)
                                        && (!TutorialsController.I.IsTutorNow)
                                        && (!isCurGUIInX || (!isNextGUIInX));
                                    return x;
                                },
                            () => { ModelGame.I.CurrentShownBuilding = msg.Building; });
                    }
                }
            }
            else
            {
                // During a battle the push window is still queued, but its predicate rejects
                // InBattle, so it waits until the battle ends.
                GUIController.I.Enqueue(GUIType.BuildingCompletePush,
                    () =>
                        {
                                    bool isCurGUIInX = X.IndexOf(GUIController.I.CurrentGUI) >= 0;
                                    bool isNextGUIInX = X.IndexOf(GUIController.I.NextGUI) >= 0;
                                    bool x =
                                        (ModelGame.I.State != ModelGame.StateE.InBattle)
                                        && (!GUIController.I.IsInRunner)
                                        && (!GUIController.I.IsDialogVisible)
                                        && (!TutorialsController.I.IsTutorNow)
                                        && (!isCurGUIInX || (!isNextGUIInX));
                            return x;
                        },
                    () => { ModelGame.I.CurrentShownBuilding = msg.Building; });
            }
    }



    /// <summary>
    /// GUI types used by the building-complete predicates: a window is held back when both the
    /// current and next GUI appear here. None is included, so an empty next GUI counts as a match.
    /// </summary>
    public static readonly GUIType[] X = {GUIType.MiniGame2, GUIType.MiniGame, GUIType.PuzzleGame, GUIType.BreakingGame,  GUIType.PairGame, GUIType.Match3Game, GUIType.GameMenu, GUIType.MainMenu, GUIType.None};

    /// <summary>
    /// Only Constructed events start the delayed completion window; other building events are
    /// ignored.
    /// </summary>
    private void OnLocationBuildingEvent(LocationBuildingEvent msg)
    {
        if (msg.EventType == LocationBuildingEvent.EventE.Constructed)
        {
            StartCoroutine(DoLocationBuildingEvent(msg));
        }
    }

    /// <summary>
    /// Null-safe, so it returns false before the state machine exists or after OnDestroy.
    /// </summary>
    internal bool IsInPlayerInfoViewer
    {
        get { return _stateMachineData != null && _stateMachineData._currentState == StateMachineStateE.PlayerInfoViewer; }
    }

    /// <summary>
    /// Declares every state's transitions and entry actions, then initializes and starts the
    /// machine in Start. Each entry action first records its state in _stateMachineData and then
    /// calls ChangeState with the scene for that state, so IsInStateLocation and similar checks are
    /// already correct when the scene finishes loading.
    /// </summary>
    private void InitStateMachine()
    {
        _stateMachine = new PassiveStateMachine<StateMachineStateE, StateMachineEventE>("__game_controller");
        _stateMachineData = new StateMachineData(this, _stateMachine);

        // From Start, ServerDataReady may arrive with or without UpdateServerData first; both
        // paths end in AfterStart.
        _stateMachine.In(StateMachineStateE.Start)
            .On(StateMachineEventE.UpdateServerData).Goto(StateMachineStateE.GameLoadDone)
                .On(StateMachineEventE.ServerDataReady).Goto(StateMachineStateE.AfterStart)
            ;

        _stateMachine.In(StateMachineStateE.GameLoadDone)
            .On(StateMachineEventE.ServerDataReady).Goto(StateMachineStateE.AfterStart)
            ;

        _stateMachine.In(StateMachineStateE.AfterStart)
            .ExecuteOnEntry(() =>
                                {
                                    _stateMachineData._currentState = StateMachineStateE.AfterStart;
                                    // start_game makes ChangeState run StartGame instead of
                                    // loading a scene.
                                    _stateMachineData.Context.ChangeState("start_game");
                                })
            .On(StateMachineEventE.GotoLocation).Goto(StateMachineStateE.Location)
            .On(StateMachineEventE.GotoMainMap).Goto(StateMachineStateE.MainMap)
            .On(StateMachineEventE.GotoGlobe).Goto(StateMachineStateE.Globe)
            ;

        _stateMachine.In(StateMachineStateE.MainMap)
            .ExecuteOnEntry(() =>
                                {
                                    _stateMachineData._currentState = StateMachineStateE.MainMap;
                                    _stateMachineData.Context.ChangeState(LevelNameFarm);
                                })
            .On(StateMachineEventE.GotoLocation).Goto(StateMachineStateE.Location)
            .On(StateMachineEventE.GotoBattle).Goto(StateMachineStateE.Battle)
            .On(StateMachineEventE.GotoPlayerInfoView).Goto(StateMachineStateE.PlayerInfoViewer)
            .On(StateMachineEventE.GotoRunner).Goto(StateMachineStateE.Runner)
            ;

        // Location declares GotoLocation to itself, so re-entering runs the entry action again.
        // ServerDataReady from Location or Globe goes back to AfterStart and reruns StartGame.
        _stateMachine.In(StateMachineStateE.Location)
            .ExecuteOnEntry(() =>
                                {
                                    _stateMachineData._currentState = StateMachineStateE.Location;
                                    _stateMachineData.Context.ChangeState(LevelNameFarm);
                                })
            .On(StateMachineEventE.GotoMainMap).Goto(StateMachineStateE.MainMap)
            .On(StateMachineEventE.GotoBattle).Goto(StateMachineStateE.Battle)
            .On(StateMachineEventE.GotoLocation).Goto(StateMachineStateE.Location)
            .On(StateMachineEventE.GotoGlobe).Goto(StateMachineStateE.Globe)
            .On(StateMachineEventE.ServerDataReady).Goto(StateMachineStateE.AfterStart)
            .On(StateMachineEventE.GotoPlayerInfoView).Goto(StateMachineStateE.PlayerInfoViewer)
            .On(StateMachineEventE.GotoRunner).Goto(StateMachineStateE.Runner)
            ;

        _stateMachine.In(StateMachineStateE.Globe)
            .ExecuteOnEntry(() =>
                                {
                                    _stateMachineData._currentState = StateMachineStateE.Globe;
                                    _stateMachineData.Context.ChangeState(LevelNameFarm);
                                })
            .On(StateMachineEventE.GotoLocation).Goto(StateMachineStateE.Location)
            .On(StateMachineEventE.GotoBattle).Goto(StateMachineStateE.Battle)
            .On(StateMachineEventE.ServerDataReady).Goto(StateMachineStateE.AfterStart)
            .On(StateMachineEventE.GotoPlayerInfoView).Goto(StateMachineStateE.PlayerInfoViewer)
            .On(StateMachineEventE.GotoRunner).Goto(StateMachineStateE.Runner)
            ;

        // Battle has no GotoBattle and no PlayerInfoViewer or Runner transitions. Leaving is
        // possible only to Location, MainMap or Globe.
        _stateMachine.In(StateMachineStateE.Battle)
            .ExecuteOnEntry(() =>
                                {
                                    _stateMachineData._currentState = StateMachineStateE.Battle;
                                    _stateMachineData.Context.ChangeState(ArenaName);
                                })
            .On(StateMachineEventE.GotoLocation).Goto(StateMachineStateE.Location)
            .On(StateMachineEventE.GotoMainMap).Goto(StateMachineStateE.MainMap)
            .On(StateMachineEventE.GotoGlobe).Goto(StateMachineStateE.Globe)
            ;
    
        _stateMachine.In(StateMachineStateE.PlayerInfoViewer)
            .ExecuteOnEntry(() =>
                                {
                                    _stateMachineData._currentState = StateMachineStateE.PlayerInfoViewer;
                                    _stateMachineData.Context.ChangeState(LevelNamePlayeView);
                                })
            .On(StateMachineEventE.GotoLocation).Goto(StateMachineStateE.Location)
            .On(StateMachineEventE.GotoMainMap).Goto(StateMachineStateE.MainMap)
            .On(StateMachineEventE.GotoGlobe).Goto(StateMachineStateE.Globe)
            ;

        _stateMachine.In(StateMachineStateE.Runner)
            .ExecuteOnEntry(() =>
            {
                _stateMachineData._currentState = StateMachineStateE.Runner;
                _stateMachineData.Context.ChangeState(LevelNameRunner);
            })
            .On(StateMachineEventE.GotoLocation).Goto(StateMachineStateE.Location)
            .On(StateMachineEventE.GotoMainMap).Goto(StateMachineStateE.MainMap)
            .On(StateMachineEventE.GotoGlobe).Goto(StateMachineStateE.Globe)
            ;

        // A passive machine runs transitions and entry actions on the calling thread inside Fire.
        // Once started, the first UpdateServerData or ServerDataReady moves it forward.
        _stateMachine.Initialize(StateMachineStateE.Start);
        _stateMachine.Start();
    }

    /// <summary>
    /// Builds the machine lazily if Fire is called before Awake or after OnDestroy cleared it. Only
    /// event1 is passed to the state machine.
    /// </summary>
    private void Fire(StateMachineEventE event1, string event2)
    {
        if (_stateMachine == null)
        {
            InitStateMachine();
        }
        _stateMachine.Fire(event1);
    }

    internal void FireUpdateServerData()
    {
        Fire(StateMachineEventE.UpdateServerData, "UpdateServerData");
    }

    internal void FireGotoBattle()
    {
        Fire(StateMachineEventE.GotoBattle, "GotoBattle");
    }

    /// <summary>
    /// The loader is shown first, and the event is fired one frame later through DoFrameLater, so
    /// the loader appears before the scene load starts.
    /// </summary>
    internal void FireGotoPlayerInfoView()
    {
        GUIController.I.SceneLoaderShow(SceneLoaderTexturePack.TextureType.PvpInfo);
        StartCoroutine(Utils.DoFrameLater(this, () =>
                                                    {
                                                        Fire(StateMachineEventE.GotoPlayerInfoView, "GotoPlayerInfoView");
                                                    }));
    }

    /// <summary>
    /// Stores the quest, location and zone name in the model before the transition.
    /// LevelWasLoadedExitFromRunner later reads the location and zone name to place the camera.
    /// </summary>
    internal void FireGotoRunner(ModelQuestRunner quest, ModelLocation location, string zonenName)
    {
        ModelGame.I.RunnerQuest = quest;
        ModelGame.I.RunnerQuestLocation = location;
        ModelGame.I.RunnerQuestZoneName = zonenName;

        GUIController.I.SceneLoaderShow(SceneLoaderTexturePack.TextureType.Runner);
        StartCoroutine(Utils.DoFrameLater(this, () =>
        {
            Fire(StateMachineEventE.GotoRunner, "GotoRunner");
        }));
    }

    private void FireGotoLocation()
    {
        Fire(StateMachineEventE.GotoLocation, "GotoLocation");
    }

    internal void FireServerDataReady()
    {
        Fire(StateMachineEventE.ServerDataReady, "ServerDataReady");
    }

    /// <summary>
    /// Returns the first atlas in Atlases that has the sprite, pinning it through AtlasManager and
    /// recording it for UnloadAtlases. Each call pins again, even for an atlas found before. It
    /// returns null, pinning nothing, when no atlas has the sprite.
    /// </summary>
    public UIAtlas LoadAtlas(string sprite)
    {
        for (int i = 0; i < Atlases.Length; i++)
        {
            var atlas = Atlases[i];
            if (atlas.GetSprite(sprite) != null)
            {
                AtlasManager.Instance.PinAtlas(atlas);
                _pinnedAtlases.Add(atlas);
                return atlas;
            }
        }
        return null;
    }

    /// <summary>
    /// Unpins every recorded entry, once per earlier successful LoadAtlas call, and then empties
    /// the list.
    /// </summary>
    public void UnloadAtlases()
    {
        foreach (var atlas in _pinnedAtlases)
        {
            AtlasManager.Instance.UnpinAtlas(atlas);
        }
        _pinnedAtlases.Clear();
    }

    /// <summary>
    /// Assigns the first of BuildingAtlas, ItemsAtlas and BotsAtlas that contains the name. If none
    /// does, the sprite uses ItemsAtlas with the NotFound sprite name. Uses the static instance, so
    /// an instance must exist.
    /// </summary>
    public static void SetItemSprite(UISprite sprite, string spriteName)
    {
        UIAtlas.Sprite atlassprite = I.BuildingAtlas.GetSprite(spriteName);

        if (atlassprite != null)
        {
            sprite.atlas = I.BuildingAtlas;
        }

        if (atlassprite == null)
        {
            atlassprite = I.ItemsAtlas.GetSprite(spriteName);
            if (atlassprite != null)
            {
                sprite.atlas = I.ItemsAtlas;
            }
        }

        if (atlassprite == null)
        {
            atlassprite = I.BotsAtlas.GetSprite(spriteName);
            if (atlassprite != null)
            {
                sprite.atlas = I.BotsAtlas;
            }
        }

        if (atlassprite == null)
        {
            sprite.atlas = I.ItemsAtlas;
            spriteName = "NotFound";
        }

        Utils.SetSprite(sprite, spriteName, true);
    }
}
