/*
 * Drives screen navigation, modals and dialogs for the game's NGUI interface through two PlayMaker
 * state machines, as a singleton that lives across scene loads. Navigation keeps a stack of
 * GUIType values: Push adds on top, Switch replaces the top (or pops when the entry below
 * matches), Back pops, and each then sends a "Go" plus type-name event to the screen FSM, buffered
 * until a UI camera exists. FSM actions call back into EndFrameTransitionOut and
 * EndFrameTransitionIn, which park the old parts under an off-screen object, swap the current and
 * next anchor lists, announce the switch and run deferred queue entries. Modals and dialogs go
 * through the second FSM and reuse one cached instance per resource path, while coroutines hold
 * level-up, VIP, quest and Facebook modals until nothing else is showing. The hardware back key is
 * routed through ProcessBack, which closes, pauses or exits depending on the current screen.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Plugins.Evolution.Protocols.GUICommands;
using static Assets.Plugins.GameModel.ModelWarehouse;
using Evolution.GameModel;
using Evolution.GameModel.Technologies;
using Evolution.Protocols;
using Evolution.Protocols.Game;
using Evolution.Protocols.Locations;
using HutongGames.PlayMaker;
using UnityEngine;
using Yarx;
using Yarx.Collections;
using Assets.Scripts.GUI;




public class GUIController : MonoBehaviour
{
    #region Fields

    /// <summary>
    /// Kept alive across scene loads by Start; searched for the UICamera after each load and for
    /// every UIPanel by EmergencyRelease.
    /// </summary>
    public UIRoot _uiRoot;
    /// <summary>
    /// Assigned in OnLevelWasLoaded and set to null in OnLoadLevel; while null, FSM events go to
    /// _lazyTransitions instead of the screen FSM.
    /// </summary>
    private UICamera _uiCamera;
    /// <summary>
    /// Survives scene loads and is skipped when OnLoadLevel destroys the camera's children.
    /// </summary>
    public GameObject SceneLoaderRoot;

    /// <summary>
    /// Toggled by ShowStartup; after every level load HideStartupScreen turns it off a frame later.
    /// </summary>
    public Transform StartupRoot;
    public UISprite StartupRootImage;
    /// <summary>
    /// Spared by OnLoadLevel, like the scene loader and wait screen, so it stays under the camera
    /// across loads.
    /// </summary>
    public Transform FpsCounter;

    /// <summary>
    /// Its visibility is tracked separately in _waitScreen, which blocks the back key while set.
    /// </summary>
    public WaitScreen WaitScreenRoot;

    /// <summary>
    /// Instantiated once in Start; it must carry two FSMs named "FSMStates" and "FSMModalStates",
    /// which every navigation and modal call relies on.
    /// </summary>
    public GameObject FSMPrefab;
    /// <summary>
    /// Instantiated on first ShowLoader call and kept in _guiLoader afterwards.
    /// </summary>
    public GameObject GUILoaderPrefab;
    private GameObject _guiLoader;

    /// <summary>
    /// Recreated after each level load at x = 10000 under the UI camera; HideGUIPart reparents
    /// parts here so they sit off screen without being destroyed.
    /// </summary>
    private GameObject _hideObj;
    /// <summary>
    /// The modal currently being shown; PrepareModal overwrites both this and _modal each time a
    /// modal is requested.
    /// </summary>
    private GameObject _modalGO;
    private ModalControllerBase _modal;
    private GameObject _fullScreenBlocker;
    /// <summary>
    /// The dialog bubble picked by the last ShowDialogText or ShowQuestions call, with its
    /// controller in _dialog.
    /// </summary>
    private GameObject _dialogGO;
    private DialogController _dialog;

    /// <summary>
    /// Types accepted by Push; PushUI throws for anything else when called with isPushable true.
    /// Dequeue also checks whether the stack top is in this set to choose between pushing and
    /// switching.
    /// </summary>
    private readonly HashSet<GUIType> _pushableGUI = new HashSet<GUIType>
                                  {
                                      GUIType.FlagShop,
                                      GUIType.DebugAdmin,
                                      GUIType.DebugConsole,
                                      GUIType.GameMenu,
                                      GUIType.MainMenu,
                                      GUIType.Location,
                                      GUIType.MainMap,
                                      GUIType.Globe,
                                      GUIType.Profile,
                                      GUIType.Battle,
                                      GUIType.SearchWindow,
                                      GUIType.SearchBuildingInfo,
                                      GUIType.QuestsList,
                                      GUIType.QuestsInfo,
                                      GUIType.EnergyRestore,
                                      GUIType.BuildBase,
                                      GUIType.BuildingBase,
                                      GUIType.BuildingBarraks,
                                      GUIType.BuildingMine,
                                      GUIType.Shop,
                                      GUIType.ShopTrader,
                                      GUIType.ShopInstance,
                                      GUIType.BuildingWorkshop,
                                      GUIType.BuildingCompletePush,
                                      GUIType.Bank,
                                      GUIType.RankList,
                                      GUIType.OptionsMenu,
                                      GUIType.WholeSectorTerraformed,
                                      GUIType.BuildingAirport,
                                      GUIType.CaptureWindow,
                                      GUIType.WindowPVP,
                                      GUIType.BuildingResourceStorage,
                                      GUIType.BuildingZrk,
                                      GUIType.BuildingPolygon,
                                      GUIType.MiniGame,
                                      GUIType.MiniGame2,
                                      GUIType.StoryWindow,
                                      GUIType.PuzzleGame,
                                      GUIType.OrdealList,
                                      GUIType.OrdealWindow,
                                      GUIType.BuildingEmbassy,
                                      GUIType.BuildingTurel,
                                      GUIType.BreakingGame,
                                      GUIType.UsernameScreen,
                                      GUIType.BuildingLaboratory,
                                      GUIType.BuildingFactory,
                                      GUIType.TechWindow,
                                      GUIType.iCloudWindow,
                                      GUIType.LocationProgress,
                                      GUIType.OfferWindow,
                                      GUIType.OfferList,
                                      GUIType.InstanceWindow,
                                      GUIType.LaunchBonus,
                                      GUIType.BattleWinInst,
                                      GUIType.PVPUserInfo,
                                      GUIType.BuildingProvision,
                                      GUIType.PairGame,
                                      GUIType.BuildingRadar,
                                      GUIType.Runner,
                                      GUIType.FAQ,
                                      GUIType.Match3Game,
                                      GUIType.Developers,
                                      GUIType.BuildingAnalyticalCenter,
                                      GUIType.AnalyticalCenterTechWindow,
                                      GUIType.WindowForceOutPVP,
                                      GUIType.StorageWindow,
                                      GUIType.AdvertisingWindow
                                  };

    /// <summary>
    /// Types accepted by Switch; SwitchGUI throws for others when isSwitchable is true. Dequeue
    /// uses it to decide that a queued screen replaces the top instead of stacking on it.
    /// </summary>
    private readonly HashSet<GUIType> _switchableGUI = new HashSet<GUIType>
                                  {
                                      GUIType.None,
                                      GUIType.Shop,
                                      GUIType.ShopTrader,
                                      GUIType.ShopInstance,
                                      GUIType.BattleWin,
                                      GUIType.BattleLose,
                                      GUIType.BattleWinPVP,
                                      GUIType.BattleLosePVP,
                                      GUIType.Location,
                                      GUIType.MainMap,
                                      GUIType.Globe,
                                      GUIType.BuildingBase,
                                      GUIType.BuildingBarraks,
                                      GUIType.BuildingMine,
                                      GUIType.BuildBase,
                                      GUIType.BuildingWorkshop,
                                      GUIType.BuildingCompleteSwitch,
                                      GUIType.BuildingAirport,
                                      GUIType.BuildingResourceStorage,
                                      GUIType.SearchWindow,
                                      GUIType.Profile,
                                      GUIType.CaptureWindow,
                                      GUIType.BuildingZrk,
                                      GUIType.MiniGame,
                                      GUIType.MiniGame2,
                                      GUIType.StoryWindow,
                                      GUIType.OptionsMenu,
                                      GUIType.MainMenu,
                                      GUIType.GameMenu,
                                      GUIType.PuzzleGame,
                                      GUIType.OrdealList,
                                      GUIType.OrdealWindow,
                                      GUIType.BreakingGame,
                                      GUIType.UsernameScreen,
                                      GUIType.TechWindow,
                                      GUIType.BuildingLaboratory,
                                      GUIType.BuildingFactory,
                                      GUIType.QuestsInfo,
                                      GUIType.QuestsList,
                                      GUIType.iCloudWindow,
                                      GUIType.OfferWindow,
                                      GUIType.OfferList,
                                      GUIType.InstanceWindow,
                                      GUIType.LaunchBonus,
                                      GUIType.BattleWinInst,
                                      GUIType.PairGame,
                                      GUIType.BuildingRadar,
                                      GUIType.Runner,
                                      GUIType.RunnerWin, 
                                      GUIType.RunnerLose,
                                      GUIType.Match3Game,
                                      GUIType.BuildingAnalyticalCenter,
                                      GUIType.AnalyticalCenterTechWindow,
                                  };

    /// <summary>
    /// The only types Enqueue accepts; any other type throws an ArgumentException.
    /// </summary>
    private readonly HashSet<GUIType> _queueGUI = new HashSet<GUIType>
                                  {
                                      GUIType.NewLevel,
                                      GUIType.SearchWindow,
                                      GUIType.ExtraSearch,
                                      GUIType.ExtraSearchOpened,
                                      GUIType.BuildingCompletePush,
                                      GUIType.BuildingCompleteSwitch,
                                      GUIType.WholeSectorTerraformed,
                                      GUIType.NewRank
                                  };


    /// <summary>
    /// Set while a Facebook modal is open and cleared by that modal's close callback; the level-up
    /// coroutines wait on it and ProcessBack closes the ally window when it is set.
    /// </summary>
    internal bool _isFacebookModalVisible;
    /// <summary>
    /// Popup prefab cache filled lazily by PreparePopup through a ref parameter, one field per
    /// popup kind.
    /// </summary>
    private GameObject _popupItemPrefab;
    private GameObject _popupUnitPrefab;
    private GameObject _popupTechPrefab;
    private GameObject _popupRepaPrefab;
    private GameObject _popupUpgradePrefab;
    private GameObject _bombPrefab;

    /// <summary>
    /// Maps a Resources path to the loaded prefab and its single live instance; cleared by
    /// OnLoadLevel because those instances are destroyed with the camera's children.
    /// </summary>
    private readonly Dictionary<string, Tuple<GameObject, GameObject>> _guiInstaces
        = new Dictionary<string, Tuple<GameObject, GameObject>>();
    /// <summary>
    /// FSM event names raised while no UI camera exists; Update replays them one per frame once the
    /// camera is found.
    /// </summary>
    private readonly Queue<string> _lazyTransitions = new Queue<string>();
    /// <summary>
    /// Anchors of the parts belonging to the shown screen; SwitchState swaps this list with
    /// _nextGUIState so both lists are reused.
    /// </summary>
    private List<UIAnchor> _currentGUIState = new List<UIAnchor>();
    /// <summary>
    /// Filled by RegistrateOnNextGui with the anchors of the screen being prepared, and emptied
    /// when SwitchState swaps it out.
    /// </summary>
    private List<UIAnchor> _nextGUIState = new List<UIAnchor>();

    private GUIType _CurrentGUI;
    /// <summary>
    /// Target of the running or pending transition; equals CurrentGUI once the screen FSM has
    /// finished.
    /// </summary>
    private GUIType _nextGUI;

    /// <summary>
    /// Screen navigation FSM; its idle state is named "Wait" and states starting with "Go" are
    /// pending transitions.
    /// </summary>
    private PlayMakerFSM _fsmStates;
    /// <summary>
    /// Modal and dialog FSM; restarted on every level load and queried by state name for
    /// IsModalVisible and IsDialogVisible.
    /// </summary>
    private PlayMakerFSM _fsmModalStates;
    /// <summary>
    /// Real time when the scene loader was shown; with MinLoadSceneTimeShow it keeps the loader up
    /// for at least 3 seconds.
    /// </summary>
    private float _startLoadTime;
    private float MinLoadSceneTimeShow = 3f;
    /// <summary>
    /// Navigation history with the visible screen at the end; Back refuses to pop the last
    /// remaining entry.
    /// </summary>
    private readonly List<GUIType> _stack = new List<GUIType>();
    private bool _restore = false;
    /// <summary>
    /// Prevents a second close of the PVP user info screen while its three-frame delayed exit is
    /// still pending.
    /// </summary>
    private bool _switchingOffPVPUserInfo;

    public bool ShowGUIStack = true;

    /// <summary>
    /// True from SceneLoaderShow until SceneLoaderHideCoroutine finishes; ProcessBack ignores the
    /// back key meanwhile.
    /// </summary>
    private bool _showSceneLoader;
    private bool _waitScreen;

    /// <summary>
    /// Replaced in every OnEnable because OnDisable disposes the previous one, so subscriptions are
    /// not duplicated across enable cycles.
    /// </summary>
    private CompositeDisposable _subscriptions = new CompositeDisposable();

    /// <summary>
    /// Each flag is set when its modal opens and cleared by the modal's close callback; the show
    /// coroutines read them to avoid stacking one modal over another.
    /// </summary>
    private bool _vipModalVisible = false;
    private bool _isLevelUpModalVisible = false;
    private bool _isLevelUpItemModalVisible = false;
    private bool _isQuestModalVisible = false;

    /// <summary>
    /// NPC portraits for the current dialog; index 0 is the speaking NPC and ShowQuestions adds a
    /// second one at index 1.
    /// </summary>
    private List<GameObject> _npcGO = new List<GameObject>();
    private List<NpcController> _npc = new List<NpcController>();
    private bool _questionOnLeftSide = true;

    /// <summary>
    /// Deferred screens: the type to show, a readiness predicate checked by Dequeue, and an action
    /// run just before the screen is shown.
    /// </summary>
    private readonly List<Tuple<GUIType, FuncD<bool>, ActionD>> _queue = new List<Tuple<GUIType, FuncD<bool>, ActionD>>();

    /// <summary>
    /// When true, the wait screen is hidden automatically at the end of the next incoming
    /// transition.
    /// </summary>
    private bool _waitPush;
    /// <summary>
    /// True between PushWait and the delayed Push; while set, ProcessBack ignores the back key.
    /// </summary>
    private bool _pushWait;

    /// <summary>
    /// Screens that may be visible during battle, exposed through IsGUIAllowBattle.
    /// </summary>
    private static readonly HashSet<GUIType> _battleAllowGUI = new HashSet<GUIType>
                                  {
                                          GUIType.Location,
                                          GUIType.QuestsInfo,
                                          GUIType.QuestsList,
                                          GUIType.CaptureWindow,
                                          GUIType.Battle,
                                          GUIType.None
                                  };

    /// <summary>
    /// Panels disabled by EmergencyRelease, remembered so EmergencyRestore re-enables exactly
    /// those.
    /// </summary>
    private readonly List<UIPanel> _emergency = new List<UIPanel>(64);

    /// <summary>
    /// Disables every enabled UIPanel under the UI root, including those on inactive objects, and
    /// records each one. Panels that were already disabled are not recorded, so they stay disabled
    /// after EmergencyRestore; a second release before a restore drops the first record because the
    /// list is cleared first.
    /// </summary>
    public void EmergencyRelease()
    {
        _emergency.Clear();
        var panels = _uiRoot.GetComponentsInChildren<UIPanel>(true);
        foreach (var panel in panels)
        {
            if (panel.enabled)
            {
                _emergency.Add(panel);
                panel.enabled = false;
                panel.Refresh();
            }
        }
    }

    /// <summary>
    /// Re-enables the panels recorded by EmergencyRelease; all are enabled in one pass before any
    /// is refreshed in a second pass. With nothing recorded it does nothing, and the list is empty
    /// afterwards.
    /// </summary>
    public void EmergencyRestore()
    {
        foreach (var panel in _emergency)
        {
            panel.enabled = true;
        }

        foreach (var panel in _emergency)
        {
            panel.Refresh();
        }

        _emergency.Clear();
    }

    #endregion // Fields


    /// <summary>
    /// Singleton set in Start and cleared in OnDestroy, so it is null before Start runs.
    /// </summary>
    public static GUIController I { get; private set; }
    // Camera which GUI uses
    public Camera Camera { get { return UICamera; } }
    
    /// <summary>
    /// Null until a level has loaded and again between OnLoadLevel and the next OnLevelWasLoaded.
    /// </summary>
    public Camera UICamera { get { return _uiCamera != null ? _uiCamera.camera : null; } }
    public UIRoot UIRoot { get { return _uiRoot; } }
    /// <summary>
    /// Only SwitchState assigns this; the setter logs the old and new screen on every change.
    /// </summary>
    public GUIType CurrentGUI { get { return _CurrentGUI; } private set { Utils.Log("-> from ", _CurrentGUI, " to ", value); _CurrentGUI = value; } }
    public GUIType NextGUI { get { return _nextGUI; } }
    /// <summary>
    /// Yields from the live list rather than a copy, so enumeration reflects the list as it is
    /// while being walked.
    /// </summary>
    public IEnumerable<UIAnchor> CurrentGUIState { get { foreach (var item in _currentGUIState) yield return item; } }
    public IEnumerable<UIAnchor> NextGUIState { get { foreach (var item in _nextGUIState) yield return item; } }

    public GameObject HideObject { get { return _hideObj; } }
    public GameObject ModalGO { get { return _modalGO; } }
    public ModalControllerBase Modal { get { return _modal; } }
    public List<GameObject> NpcGO { get { return _npcGO; } }
    public List<NpcController> Npc { get { return _npc; } }
    public GameObject DialogGO { get { return _dialogGO; } }
    public DialogController Dialog { get { return _dialog; } }

    public bool IsStackEmpty { get { return _stack.Count == 0; } }
    /// <summary>
    /// Any screen-FSM state other than the idle "Wait" counts as a transition.
    /// </summary>
    public bool IsInTransition { get { return _fsmStates.ActiveStateName != "Wait"; } }
    public static bool IsGUIAllowBattle(GUIType gui) { return _battleAllowGUI.Contains(gui); }
    public bool IsDialogVisible { get { return _fsmModalStates.ActiveStateName == "Dialog" || _fsmModalStates.ActiveStateName == "DialogTransitionOut" || _fsmModalStates.ActiveStateName == "DialogTransitionIn"; } }
    public bool IsModalVisible { get { return _fsmModalStates.ActiveStateName == "ModalTransitionOut" || _fsmModalStates.ActiveStateName == "Modal" || _fsmModalStates.ActiveStateName == "ModalTransitionIn" || _fsmModalStates.ActiveStateName == "ModalTransitionSwitch"; } }

    public bool IsDialogOnGo { get { return _fsmModalStates.ActiveStateName == "GoDialog"; } }
    public bool IsModalOnGo { get { return _fsmModalStates.ActiveStateName == "GoModal"; } }

    /// <summary>
    /// Lowers background loading priority so asynchronous loads take less frame time from the
    /// running game.
    /// </summary>
    private void Awake()
    {
        Application.backgroundLoadingPriority = ThreadPriority.Low;
    }

    private void Start()
    {
        I = this;
        DontDestroyOnLoad(gameObject);

        DontDestroyOnLoad(SceneLoaderRoot);
        DontDestroyOnLoad(_uiRoot); 
        DontDestroyOnLoad(WaitScreenRoot.gameObject);

        var go = Utils.MakeGameObj(FSMPrefab);
        go.transform.parent = transform;
        go.transform.localPosition = Vector3.zero;
        _fsmStates = ActionHelpers.GetGameObjectFsm(go, "FSMStates");
        _fsmModalStates = ActionHelpers.GetGameObjectFsm(go, "FSMModalStates");
    }

    private void OnDestroy()
    {
        I = null;
    }

    /// <summary>
    /// Runs after each scene load: finds the new UICamera, builds a fresh hide object and restarts
    /// the modal FSM so a modal or dialog state from the previous scene does not carry over. The
    /// camera's AudioListener is enabled only in the "farm" scene.
    /// </summary>
    private void OnLevelWasLoaded(int levelId)
    {
        _uiCamera = _uiRoot.GetComponentInChildren<UICamera>();
        var audio = (AudioListener) _uiCamera.GetComponent<AudioListener>();
        
        _hideObj = new GameObject { name = "HideObject" };
        _hideObj.transform.parent = _uiCamera.gameObject.transform;
        _hideObj.transform.localScale = Vector3.one;
        _hideObj.transform.position = new Vector3(10000, 0, 0);

        if (_fsmModalStates != null && _fsmModalStates.Fsm != null)
        {
            _fsmModalStates.Fsm.Stop();
            _fsmModalStates.Fsm.Start();
        }

        if (Application.loadedLevelName == "farm")
        {
            audio.enabled = true;
        }
        else
        {
            audio.enabled = false;
        }

        // Force hide startup screen
        this.HideStartupScreen();
    }
    
    /// <summary>
    /// Replays at most one buffered FSM event per frame once the UI camera exists; in a frame that
    /// replays an event, Escape and Menu are not read. The back key is also ignored while UICamera
    /// input is disabled.
    /// </summary>
    private void Update()
    {
        if (_uiCamera != null && _lazyTransitions.Count > 0)
        {
            _fsmStates.Fsm.Event(_lazyTransitions.Dequeue());
        }
        else
        {
            if (global::UICamera.disableInput)
            {
                return;
            }

            if (Input.GetKeyUp(KeyCode.Escape) || Input.GetKeyUp(KeyCode.Menu))
            {
                ProcessBack();
            }
        }
    }

    /// <summary>
    /// True while a screen change is pending or running: buffered events, a "Go…" or transition
    /// state in the screen FSM, or the out/in coroutines still working.
    /// </summary>
    private bool IsInStateChange
    {
        get
        {
            return _lazyTransitions.Count > 0 ||
                _fsmStates.Fsm.ActiveStateName.StartsWith("Go") ||
                _fsmStates.Fsm.ActiveStateName == "TransitionIn" ||
                _fsmStates.Fsm.ActiveStateName == "TransitionOut" ||
                this.TransitionInOutProcess;
        }
    }

    /// <summary>
    /// Handles Escape or Menu. It returns early for None, BattleWin, AdvertisingWindow, Match3Game
    /// and mini-games whose exit button is parked, and whenever a transition, wait screen, scene
    /// loader, tutorial or pending push is active. After that, the order of branches matters: open
    /// modals are handled first, then battle pause, then the runner, then the per-screen back
    /// action.
    /// </summary>
    private void ProcessBack()
    {
        if (CurrentGUI == GUIType.None) return;
        if (CurrentGUI == GUIType.BattleWin) return;
        if (CurrentGUI == GUIType.AdvertisingWindow) return;

        // A mini-game whose WindowExit sits under the hide object has no visible exit button, so
        // back is ignored for it.
        if (CurrentGUI == GUIType.MiniGame || CurrentGUI == GUIType.MiniGame2 || CurrentGUI == GUIType.PairGame || CurrentGUI == GUIType.BreakingGame)
        {
            var w = I.UIRoot.transform.GetComponentInChildren<WindowExit>();
            var t = w.transform.parent;
            if (t == HideObject.transform) return;
        }
        else if (CurrentGUI == GUIType.Match3Game) return;

        if (CurrentGUI != NextGUI || _pushWait || _showSceneLoader || _waitScreen || IsInTransition || IsInStateChange || IsDialogOnGo || IsModalOnGo) return;

        if (TutorialsController.I.IsTutorNow)
            return;

        // Battle is detected either from the model or from the Battle screen being current.
        var isInBattle = ModelGame.IsInBattle || CurrentGUI == GUIType.Battle;

        // An open modal or dialog takes priority: the matching modal is closed by its own
        // controller, while the quest-complete modal is never dismissed by back. A visible dialog
        // gets its last question clicked instead.
        if (IsDialogVisible || IsModalVisible)
        {
            if (_isFacebookModalVisible)
            {
                var facebookAllyController = Utils.FindObject<FacebookAllyController>();
                if (null != facebookAllyController)
                {
                    facebookAllyController.close();
                }
            }
            else
            {
                // don't hide quests modal
                if (_isQuestModalVisible)
                {
                    return;
                }
                else if (_vipModalVisible)
                {
                    var modalVip = Utils.FindObject<NewVipLevelModalController>();
                    if (null != modalVip)
                    {
                        modalVip.close();
                    }
                }
                else if (_isLevelUpModalVisible)
                {
                    var modalLevelUp = Utils.FindObject<NewLevelModalController>();
                    if (null != modalLevelUp)
                    {
                        modalLevelUp.close();
                    }
                }
                else if (_isLevelUpItemModalVisible)
                {
                    var modalLevelUpItem = Utils.FindObject<NewLevelItemController>();
                    if (null != modalLevelUpItem)
                    {
                        modalLevelUpItem.close();
                    }
                }
                else if (_dialog != null && _dialog.enabled)
                {
                    _dialog.ClickLastQuestion();
                }
            }

            // The modal is hidden unless the battle is paused while a boss is arriving; a pending
            // resurrection offer is cancelled first so its listener receives a Cancel result.
            if (!isInBattle || !(BattleTopRightController.I.IsPause && BattleController.I.IsBossIncome ))
            {
                if (BattleController.I != null && BattleController.I.IsRessurectionMode)
                {
                    CommandsStreams.Main.OnNext(new GUIShowRessurectionWindowResult(GUIShowRessurectionWindowResult.ResultE.Cancel));
                    BattleController.I.IsRessurectionMode = false;
                }
                I.HideModal();
            }

            return;
        }

        // In battle, back toggles pause when the pause control reacts; if the Bank screen is open
        // it is closed and resurrection mode is turned back on. Nothing else happens in battle.
        if (isInBattle)
        {
            if (BattleTopRightController.I.IsReactOnPause)
            {
                if (CurrentGUI == GUIType.Bank)
                {
                    BattleController.I.IsRessurectionMode = true;
                    CloseCurrentGUI();
                    return;
                }

                if (BattleTopRightController.I.IsPause)
                {
                    BattleTopRightController.I.ResumeCommand();
                }
                else
                {
                    BattleTopRightController.I.PauseCommand();
                }
            }

            return;
        }

        // In the runner, back only leaves it from the win or lose screens.
        if (IsInRunner)
        {
            if (I.CurrentGUI == GUIType.RunnerLose || I.CurrentGUI == GUIType.RunnerWin)
            {
                GameController.I.ExitFromRunner();
            }
            return;
        }

        if (CurrentGUI == GUIType.UsernameScreen)
            return;

        // Battle result screens exit the battle, MainMenu quits immediately, and Location asks for
        // confirmation; the Yes action saves before quitting. Anything else closes the current
        // screen.
        if (CurrentGUI == GUIType.BattleLose || CurrentGUI == GUIType.BattleLosePVP || CurrentGUI == GUIType.BattleWin || CurrentGUI == GUIType.BattleWinInst || CurrentGUI == GUIType.BattleWinPVP)
            I.BattleExit();
        else if (CurrentGUI == GUIType.MainMenu)
            ExitGame();
        else if (CurrentGUI == GUIType.Location)
            I.ShowMessageBox(
                             "ExitGameConfirm",
                             "No",
                             "Yes",
                             null,
                             () =>
                             {
                                 ModelGame.I.SaveGame();
                                 ExitGame();
                             },
                             false,
                             true);
        else
            CloseCurrentGUI();
    }

    /// <summary>
    /// Some screens need their own hide routine or an event instead of a plain Back, for example
    /// BattleLose broadcasts "BattleExit" after clearing the exit target and the embassy posts a
    /// Close event. Any screen without a case here falls through to Back.
    /// </summary>
    public void CloseCurrentGUI()
    {
        if (CurrentGUI == GUIType.OptionsMenu)
            OptionsMenuController.Hide();
        else if (CurrentGUI == GUIType.StoryWindow)
            StoryWindow.Hide();
        else if (CurrentGUI == GUIType.OrdealWindow)
            OrdealWindow.Hide();
        else if (CurrentGUI == GUIType.BattleLose)
        {
            ControllerActionExit.GoProfileTab = ProfileTab.None;
            ControllerActionExit.Target = null;
            PlayMakerFSM.BroadcastEvent("BattleExit");
        }
        else if (CurrentGUI == GUIType.TechWindow)
            LaboratoryTechWindow.Hide();
        else if (CurrentGUI == GUIType.Globe)
            GlobeUIController.Hide();
        else if (CurrentGUI == GUIType.Shop)
            ShopController.Hide();
        else if (CurrentGUI == GUIType.QuestsInfo)
            QuestInfoController.Hide();
        else if (CurrentGUI == GUIType.WindowPVP)
            WindowPVP.Hide();
        else if (CurrentGUI == GUIType.BuildingEmbassy)
            CommandsStreams.Main.OnNext(new EmbassyEvent((ModelGame.I.GetBuilding(BuildingType.Embassy, false) as ModelBuildingEmbassy), EmbassyEvent.EventTypeE.Close, null, null));
        else if (I.CurrentGUI == GUIType.RunnerLose)
            GameController.I.ExitFromRunner();
        else if (CurrentGUI == GUIType.PVPUserInfo)
        {
            // The PVP user info screen shows a wait screen that auto-hides after the next
            // transition, waits three frames, asks the battle to exit, and only then goes back.
            if (!_switchingOffPVPUserInfo)
            {
                _switchingOffPVPUserInfo = true;
                ShowWaitScreen(ModelGame.I.ServerData.GetPhrase("ProfileWaitingMessage"), true);
                StartCoroutine(Utils.DoFramesLater(this, 3, () =>
                {
                    CommandsStreams.Main.OnNext(new GUIExitFromBattle());
                    Back();
                    _switchingOffPVPUserInfo = false;
                }));
            }
        }
        else
        {
            Utils.LogWarning("Back for " + CurrentGUI.ToString());
            Back();
        }
    }

    public void ExitGame()
    {
        Application.Quit();
    }

    /// <summary>
    /// Subscribes to purchase and promo events on the main command stream, which show popups
    /// through the handlers below.
    /// </summary>
    private void OnEnable()
    {
        _subscriptions = new CompositeDisposable();

        _subscriptions.Add(CommandsStreams.Main.Subscribe<ShopGoodBuyed>(OnShopGoodBuyed));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<UnitRankBuyed>(OnUnitRankBuyed));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<PromoCodeTaken>(OnPromoCodeTaken));
    }

    private void OnDisable()
    {
        _subscriptions.Dispose();
    }

    /// <summary>
    /// Shows or hides the whole UI by toggling the camera object.
    /// </summary>
    public void ToggleGUI()
    {
        _uiCamera.gameObject.SetActive(!_uiCamera.gameObject.activeSelf);
    }

    /// <summary>
    /// Destroys every child of the UI camera except the scene loader, FPS counter and wait screen,
    /// which also removes the hide object and every parked instance. The instance cache and
    /// buffered events are cleared to match, and the camera is nulled so later FSM events are
    /// buffered until OnLevelWasLoaded. The navigation stack is left untouched.
    /// </summary>
    public void OnLoadLevel()
    {
        UnityEngine.Debug.Log("GUIController.OnLoadLevel");

        if (_uiCamera)
        {
            foreach (Transform obj in _uiCamera.transform)
            {
                if (obj == SceneLoaderRoot.transform ||
                    obj == FpsCounter ||
                    obj == WaitScreenRoot.transform)
                    continue;
                Destroy(obj.gameObject);
            }
        }
        _uiCamera = null;

        _guiInstaces.Clear();
        _lazyTransitions.Clear();
        _currentGUIState.Clear();
        _nextGUIState.Clear();
    }

    /// <summary>
    /// Returns the cached prefab and instance for a Resources path, or loads and instantiates them
    /// when there is no entry or the cached instance has been destroyed. A new instance starts
    /// parked under the hide object but still active, because HideGUIPart is called with deactivate
    /// false.
    /// </summary>
    public Tuple<GameObject, GameObject> GetGUIInstancePair(string guiPrefab)
    {
        Tuple<GameObject, GameObject> pair;

        if (_guiInstaces.TryGetValue(guiPrefab, out pair) && pair.Item2 != null)
        {
            return pair;
        }

        Utils.Log("Loading GUI", guiPrefab);

        var g = (GameObject)Resources.Load(guiPrefab);
        pair = Tuple.Create(g, Utils.MakeGameObj(g));

        _guiInstaces[guiPrefab] = pair;

        HideGUIPart(pair.Item2, false);

        return pair;
    }

    public GameObject GetGUIInstance(string guiPrefab)
    {
        return GetGUIInstancePair(guiPrefab).Item2;
    }

    /// <summary>
    /// Creates the instance, keeps it active for one frame, then deactivates it.
    /// </summary>
    private IEnumerator StartPrecache(string guiPrefab)
    {
        var gameObj = GetGUIInstance(guiPrefab);

        gameObj.SetActive(true);
        yield return true;
        gameObj.SetActive(false);
    }

    /// <summary>
    /// Only paths with no cache entry are precached; an entry whose instance was destroyed still
    /// counts as present here.
    /// </summary>
    public void Precache(string guiPrefab)
    {
        if (_guiInstaces.ContainsKey(guiPrefab))
            return;

        StartCoroutine(StartPrecache(guiPrefab));
    }

    /// <summary>
    /// Adds a part's anchor to the list for the incoming screen and points it at the UI camera; a
    /// part without a UIAnchor is logged and not tracked.
    /// </summary>
    public void RegistrateOnNextGui(GameObject nextGuiPart)
    {
        var uiAnchor = nextGuiPart.GetComponent<UIAnchor>();
        if (uiAnchor != null)
        {
            _nextGUIState.Add(uiAnchor);
            uiAnchor.uiCamera = _uiCamera.camera;
            Utils.Log("GUI part", uiAnchor.name, "registered");
        }
        else
        {
            Utils.Log("ERROR: UIAnchor is missing");
        }
    }

    /// <summary>
    /// Swaps the two anchor lists instead of copying them; the old current list becomes the next
    /// list and is emptied. CurrentGUI then takes _nextGUI, which makes NextGUI and CurrentGUI
    /// equal.
    /// </summary>
    internal void SwitchState()
    {
        var a = _currentGUIState;
        _currentGUIState = _nextGUIState;
        _nextGUIState = a;
        _nextGUIState.Clear();

        CurrentGUI = _nextGUI;
    }

    /// <summary>
    /// Records the start time for the minimum display duration and starts LoadBattleScreen by name,
    /// which requests the battle after 0.2 seconds.
    /// </summary>
    public void SceneLoaderShow(SceneLoaderTexturePack.TextureType texType = SceneLoaderTexturePack.TextureType.Default)
    {
        _showSceneLoader = true;
        SceneLoaderRoot.gameObject.SetActive(true);
        var texturePack = SceneLoaderRoot.GetComponentInChildren<SceneLoaderTexturePack>();
        if (texturePack != null)
        {
            texturePack.SetNextTexure(texType);
        }
        _startLoadTime = Time.realtimeSinceStartup;
        StartCoroutine("LoadBattleScreen");
    }

    /// <summary>
    /// Shows the wait screen and yields one frame so it appears before the "BattleExit" broadcast
    /// and the save run.
    /// </summary>
    private IEnumerator DoBattleExit()
    {
        ShowWaitScreen(ModelGame.I.ServerData.GetPhrase("BattleExitWaitingMessage"), true);
        yield return true;
        PlayMakerFSM.BroadcastEvent("BattleExit");
        ModelGame.I.SaveGame();
    }

    /// <summary>
    /// Saves with the flag set before starting the exit coroutine, which saves again after the
    /// broadcast.
    /// </summary>
    public void BattleExit()
    {
        ModelGame.I.SaveGame(true);
        StartCoroutine(DoBattleExit());
    }

    #region Startup

    public void ShowStartup(bool show)
    {
        if (StartupRoot)
        {
            StartupRoot.gameObject.SetActive(show);
        }
    }

    /// <summary>
    /// Waits a frame and then the end of the following frame before hiding the startup screen.
    /// </summary>
    IEnumerator DoHideStartupScreen()
    {
        yield return true;
        yield return new WaitForEndOfFrame();
        this.ShowStartup(false);
    }

    /// <summary>
    /// Starts the hide coroutine only when the startup root exists and is active.
    /// </summary>
    public void HideStartupScreen()
    {
        if (StartupRoot && StartupRoot.gameObject.activeSelf)
        {
            StartCoroutine(DoHideStartupScreen());
        }
    }

    #endregion // Startup

#region WaitScreen

    /// <summary>
    /// autoHideAfterUILoading becomes _waitPush, so the wait screen closes automatically at the end
    /// of the next incoming transition.
    /// </summary>
    public void ShowWaitScreen(string text, bool autoHideAfterUILoading)
    {
        _waitScreen = true;
        _waitPush = autoHideAfterUILoading;
        if (WaitScreenRoot)
        {
            WaitScreenRoot.Show(text);
        }
    }

    /// <summary>
    /// Clears both flags whether or not the wait screen object exists.
    /// </summary>
    public void HideWaitScreen()
    {
        _waitPush = false;
        if (WaitScreenRoot)
        {
            WaitScreenRoot.Hide();
        }
        _waitScreen = false;
    }

    public bool IsWaitScreenVisible()
    {
        return WaitScreenRoot.IsVisible;
    }

#endregion // WaitScreen

    IEnumerator LoadBattleScreen()
    {
        yield return new WaitForSeconds(0.2f);
        GameController.I.FireGotoBattle();
    }

    /// <summary>
    /// Waits until the loader has been visible for at least MinLoadSceneTimeShow before hiding it.
    /// </summary>
    public void SceneLoaderHide()
    {
        StartCoroutine(SceneLoaderHideCoroutine());
    }

    /// <summary>
    /// Loads the prefab only once into the caller's cache field and then creates a fresh popup
    /// every call; unlike modals these are not reused. The popup is parented to the UI camera, so
    /// one must exist.
    /// </summary>
    private T PreparePopup<T>(string path, ref GameObject prefab)
        where T : Component
    {
        if (prefab == null)
            prefab = (GameObject)Resources.Load(path);

        var popup = Utils.MakeGameObj(prefab);
        var result = popup.GetComponent<T>();
        popup.transform.parent = _uiCamera.transform;
        return result;
    }

    /// <summary>
    /// A null start point becomes the screen origin.
    /// </summary>
    public void ShowItemPopup(ServerData.Item item, int count, int totalCount, bool isBuff = false, Vector3? startPoint = null, bool preferCorner = false)
    {
        ItemPopupController popup = PreparePopup<ItemPopupController>("GUI/Common/ItemPopup", ref _popupItemPrefab);
        popup.Init(item, count, totalCount, isBuff, startPoint ?? Vector3.zero, preferCorner);
    }

    public void ShowUnitPopup(ModelUnit modelUnit, bool showRank, Vector3 screenPoint, bool preferCorner = false)
    {
        UnitPopupController popup = PreparePopup<UnitPopupController>("GUI/Common/UnitPopup", ref _popupUnitPrefab);
        popup.Init(modelUnit, showRank, screenPoint, preferCorner);
    }
    
    public void ShowTechMessage(Tech tech, Vector3 screenPoint, bool preferCorner = false)
    {
        TechPopupController popup = this.PreparePopup<TechPopupController>("GUI/Common/TechPopup", ref _popupTechPrefab);
        popup.Init(tech, screenPoint, preferCorner);
    }

    public void ShowRepaMessage(CountableItem item, int incValue, Vector3 screenPoint, bool preferCorner = false)
    {
        RepaPopupController popup = PreparePopup<RepaPopupController>("GUI/Common/RepaPopup", ref _popupRepaPrefab);
        popup.Init(item, incValue, screenPoint, preferCorner);
    }

    public void ShowUpgradePopup(Upgrade item, Vector3 screenPoint, bool preferCorner = false)
    {
        UpgradePopupController popup = PreparePopup<UpgradePopupController>("GUI/Common/UpgradePopup", ref _popupUpgradePrefab);
        popup.Init(item, screenPoint, preferCorner);
    }
    
    internal void ShowBombPopup(ModelBuildingZrk zrk, Vector3 screenPoint, bool preferCorner = false)
    {
        BombPopupController popup = PreparePopup<BombPopupController>("GUI/Common/BombPopup", ref _bombPrefab);
        popup.Init(zrk, screenPoint, preferCorner);
    }

    // Modal
    
    private void PrepareModal(string pref, Vector3? startPoint)
    {
        // Reuses the cached instance for the path, so opening the same modal again reinitialises
        // the same object. The GoModal event is sent before the controller's Init runs in the
        // caller, and the depth is forced to -6 afterwards.
        _modalGO = GetGUIInstance(pref);
        _modal = _modalGO.GetComponent<ModalControllerBase>();
        _modal.StartPoint = startPoint;
        StartShowModal();

        _modalGO.transform.localPosition = new Vector3(_modalGO.transform.localPosition.x, _modalGO.transform.localPosition.y, -6.0f);
    }

    /// <summary>
    /// Phrase-id variants call Init, which receives phrase identifiers; the ShowMessageBoxText
    /// variants pass ready text to InitText. Every variant uses the same cached "GUI/Common/Modal"
    /// instance.
    /// </summary>
    public void ShowMessageBox(string textPhraseId, string button1PhraseId, string button2PhraseId, ActionD button1Action, ActionD button2Action, bool buttonOrange1, bool buttonOrange2, Vector3 startPoint)
    {
        PrepareModal("GUI/Common/Modal", startPoint);

        ModalController controller = _modalGO.GetComponent<ModalController>();
        controller.Init(textPhraseId, button1PhraseId, button2PhraseId, button1Action, button2Action, buttonOrange1, buttonOrange2);
    }

    public void ShowMessageBox(string textPhraseId, string button1PhraseId, string button2PhraseId, ActionD button1Action, ActionD button2Action, bool buttonOrange1, bool buttonOrange2)
    {
        PrepareModal("GUI/Common/Modal", null);

        ModalController controller = _modalGO.GetComponent<ModalController>();
        controller.Init(textPhraseId, button1PhraseId, button2PhraseId, button1Action, button2Action, buttonOrange1, buttonOrange2);
    }

    public void ShowMessageBoxText(string text, string button1Text, string button2Text, ActionD button1Action, ActionD button2Action, bool buttonOrange1, bool buttonOrange2)
    {
        PrepareModal("GUI/Common/Modal", null);

        ModalController controller = _modalGO.GetComponent<ModalController>();
        controller.InitText(text, button1Text, button2Text, button1Action, button2Action, buttonOrange1, buttonOrange2);
    }

    /// <summary>
    /// Same as the bool-colour text variant but with an explicit ButtonColor for each of the two
    /// buttons.
    /// </summary>
    public void ShowMessageBoxText(string text, string button1Text, string button2Text, ActionD button1Action, ActionD button2Action, ButtonColor buttonColor1, ButtonColor buttonColor2)
    {
        PrepareModal("GUI/Common/Modal", null);

        ModalController controller = _modalGO.GetComponent<ModalController>();
        controller.InitText(text, button1Text, button2Text, button1Action, button2Action, buttonColor1, buttonColor2);
    }

    public void ShowMessageBoxText(string text, string button1Text, string button2Text, ActionD button1Action, ActionD button2Action, bool buttonOrange1, bool buttonOrange2, Vector3 startPoint)
    {
        PrepareModal("GUI/Common/Modal", startPoint);

        ModalController controller = _modalGO.GetComponent<ModalController>();
        controller.InitText(text, button1Text, button2Text, button1Action, button2Action, buttonOrange1, buttonOrange2);
    }

    /// <summary>
    /// One OK button whose action does nothing, with default colours.
    /// </summary>
    public void ShowSimpleMessage(string textPhraseId)
    {
        ShowMessageBox(
                       textPhraseId: textPhraseId,
                       buttonPhraseId: "OK",
                       buttonAction: () => { },
                       buttonOrange: false,
                       red: false,
                       undead: false);
    }

    public void ShowMessageBox(string textPhraseId, string buttonPhraseId, ActionD buttonAction, bool buttonOrange, bool red = false, bool undead = false)
    {
        PrepareModal("GUI/Common/Modal", null);

        ModalController controller = _modalGO.GetComponent<ModalController>();
        
        controller.Init(textPhraseId, buttonPhraseId, buttonAction, buttonOrange, red, undead);
    }

    public void ShowMessageBox(string textPhraseId, string buttonPhraseId, ActionD buttonAction, bool buttonOrange, Vector3 startPoint)
    {
        PrepareModal("GUI/Common/Modal", startPoint);

        ModalController controller = _modalGO.GetComponent<ModalController>();
        controller.Init(textPhraseId, buttonPhraseId, buttonAction, buttonOrange, false, false);
    }

    public void ShowMessageBoxText(string text, string buttonText, ActionD buttonAction, bool buttonOrange)
    {
        PrepareModal("GUI/Common/Modal", null);

        ModalController controller = _modalGO.GetComponent<ModalController>();
        
        controller.InitText(text, buttonText, buttonAction, buttonOrange, false, false);
    }

    public void ShowMessageBoxText(string text, string buttonText, ActionD buttonAction, bool buttonOrange, Vector3 startPoint)
    {
        PrepareModal("GUI/Common/Modal", startPoint);

        ModalController controller = _modalGO.GetComponent<ModalController>();
        controller.InitText(text, buttonText, buttonAction, buttonOrange, false, false);
    }

    /// <summary>
    /// Uses the modal FSM like the message boxes but with the promo code prefab.
    /// </summary>
    public void ShowPromoCodePopup(Vector3 startPoint)
    {
        PrepareModal("GUI/Common/PromoCodePopup", startPoint);

        PromoCodePopup controller = _modalGO.GetComponent<PromoCodePopup>();
        controller.Init();
    }

    /// <summary>
    /// All building popups share the one cached PolygonPopup instance; the overloads differ only in
    /// which model is passed to Init.
    /// </summary>
    internal void ShowPolygonUnitPopup(ModelBuildingPolygon model, Vector3 startPoint)
    {
        PrepareModal("GUI/Building/PolygonPopup", startPoint);

        PolygonPopupController controller = _modalGO.GetComponent<PolygonPopupController>();
        controller.Init(model);
    }

    internal void ShowRecruitOffer(Evolution.GameModel.LocationNpc.NpcBot bot, Vector3 startPoint)
    {
        PrepareModal("GUI/Building/PolygonPopup", startPoint);

        PolygonPopupController controller = _modalGO.GetComponent<PolygonPopupController>();
        controller.Init(bot);
    }

    internal void ShowWorkshopItemPopup(ModelBuildingWorkshop model, Vector3 startPoint)
    {
        PrepareModal("GUI/Building/PolygonPopup", startPoint);

        PolygonPopupController controller = _modalGO.GetComponent<PolygonPopupController>();
        controller.Init(model);
    }

    internal void ShowGrenadesItemPopup(ServerData.Item item, Vector3 startPoint)
    {
        PrepareModal("GUI/Building/PolygonPopup", startPoint);

        PolygonPopupController controller = _modalGO.GetComponent<PolygonPopupController>();
        controller.Init(item);
    }

    internal void ShowBaffItemPopup(ServerData.StoreGood model, Vector3 startPoint)
    {
        PrepareModal("GUI/Building/PolygonPopup", startPoint);

        PolygonPopupController controller = _modalGO.GetComponent<PolygonPopupController>();
        controller.Init(model);
    }

    internal void ShowRepairPopup(ModelBuilding model, Vector3 startPoint)
    {
        PrepareModal("GUI/Building/PolygonPopup", startPoint);

        PolygonPopupController controller = _modalGO.GetComponent<PolygonPopupController>();
        controller.Init(model);
    }

    internal void ShowTechPopup(ModelBuildingLaboratory model, Vector3 startPoint)
    {
        PrepareModal("GUI/Building/PolygonPopup", startPoint);

        PolygonPopupController controller = _modalGO.GetComponent<PolygonPopupController>();
        controller.Init(model);
    }

    internal void ShowTechPopup(ModelBuildingAnalyticalCenter model, Vector3 startPoint)
    {
        PrepareModal("GUI/Building/PolygonPopup", startPoint);

        PolygonPopupController controller = _modalGO.GetComponent<PolygonPopupController>();
        controller.Init(model);
    }

    internal void ShowProductPopup(ModelBuildingFactory model, Vector3 startPoint)
    {
        PrepareModal("GUI/Building/PolygonPopup", startPoint);

        PolygonPopupController controller = _modalGO.GetComponent<PolygonPopupController>();
        controller.Init(model);
    }

    internal void ShowSupplyPopup(ModelBuildingSupply model, Vector3 startPoint)
    {
        PrepareModal("GUI/Building/PolygonPopup", startPoint);

        PolygonPopupController controller = _modalGO.GetComponent<PolygonPopupController>();
        controller.Init(model);
    }

    internal void ShowRocketPopup(ModelBuildingZrk model, Vector3 startPoint)
    {
        PrepareModal("GUI/Building/PolygonPopup", startPoint);

        PolygonPopupController controller = _modalGO.GetComponent<PolygonPopupController>();
        controller.Init(model);
    }

    /// <summary>
    /// Waits frame by frame until no modal, dialog, tutorial, quest or level-up modal and no runner
    /// is active, and skips if a VIP modal is already open. When it closes, it starts itself again
    /// while NewVipLevelModalController still has queued level changes, so each queued change gets
    /// its own modal.
    /// </summary>
    public IEnumerator ShowVipLevelBox(Vector3? startPoint = null)
    {
        while (IsModalVisible || IsDialogVisible || TutorialsController.I.IsTutorNow || _isQuestModalVisible || _isLevelUpModalVisible || IsInRunner)
        {
            yield return null;
        }

        if (_vipModalVisible)
        {
            yield break;
        }

        PrepareModal("GUI/NewLevelScreen/NewVipLevelModal", startPoint);

        NewVipLevelModalController modalLevelUp = _modalGO.GetComponent<NewVipLevelModalController>();

        _vipModalVisible = true;

        modalLevelUp.Init(() =>
        {
            _vipModalVisible = false;

            if (NewVipLevelModalController.VipLevelChangedQueue.Count > 0)
            {
                StartCoroutine(ShowVipLevelBox(startPoint));
            }
        });
    }

    /// <summary>
    /// True on any runner screen or whenever the model reports being in the runner; ModelGame.I may
    /// be null here.
    /// </summary>
    internal bool IsInRunner
    {
        get { return CurrentGUI == GUIType.Runner || CurrentGUI == GUIType.RunnerLose || CurrentGUI == GUIType.RunnerWin || ModelGame.I != null && ModelGame.I.IsInRunner; }
    }

    /// <summary>
    /// Shows one level-up modal per queued level change, restarting itself on each close. Once the
    /// queue is empty it hands over to the item and tech modals, which finish by posting
    /// ModalLeveBoxFinished.
    /// </summary>
    public IEnumerator ShowLevelUpBox(Vector3? startPoint = null)
    {
        while (IsModalVisible || IsDialogVisible || TutorialsController.I.IsTutorNow || _isQuestModalVisible || _vipModalVisible || _isFacebookModalVisible || IsInRunner)
        {
            yield return null;
        }

        if (_isLevelUpModalVisible)
        {
            yield break;
        }

        if (NewLevelModalController.PlayerLevelChangedQueue.Count == 0)
        {
            StartCoroutine(ShowLevelUpItemBoxDelayed());
            yield break;
        }

        PrepareModal("GUI/NewLevelScreen/NewLevelScreenModal", startPoint);

        NewLevelModalController modalLevelUp = _modalGO.GetComponent<NewLevelModalController>();

        _isLevelUpModalVisible = true;

        modalLevelUp.Init(() =>
        {
            _isLevelUpModalVisible = false;

            StartCoroutine(ShowLevelUpBox(startPoint));
        });
    }

    /// <summary>
    /// Waits the same conditions as the level-up box, apart from the Facebook flag, before starting
    /// the item modal chain.
    /// </summary>
    private IEnumerator ShowLevelUpItemBoxDelayed()
    {
        while (IsModalVisible || IsDialogVisible || TutorialsController.I.IsTutorNow || _isQuestModalVisible || _vipModalVisible || IsInRunner)
        {
            yield return null;
        }

        StartCoroutine(ShowLevelUpItemBox());
    }

    /// <summary>
    /// Shows item or tech unlocks while either queue has entries, restarting on each close; when
    /// both are empty it posts ModalLeveBoxFinished and stops.
    /// </summary>
    public IEnumerator ShowLevelUpItemBox(Vector3? startPoint = null)
    {
        while (IsModalVisible || IsDialogVisible || TutorialsController.I.IsTutorNow || _isQuestModalVisible || _vipModalVisible || _isFacebookModalVisible || IsInRunner)
        {
            yield return null;
        }

        if (_isLevelUpItemModalVisible)
        {
            yield break;
        }

        if (NewLevelItemController.PlayerLevelItemChangedQueue.Count == 0 && NewLevelItemController.PlayerLevelTechChangedQueue.Count == 0)
        {
            CommandsStreams.Main.OnNext(new ModalLeveBoxFinished());
            yield break;
        }

        PrepareModal("GUI/NewLevelScreen/NewLevelItemModal", startPoint);

        NewLevelItemController modalLevelUpItem = _modalGO.GetComponent<NewLevelItemController>();

        _isLevelUpItemModalVisible = true;

        modalLevelUpItem.Init(() =>
        {
            _isLevelUpItemModalVisible = false;

            StartCoroutine(ShowLevelUpItemBox(startPoint));
        });
    }

    /// <summary>
    /// Starts the quest-complete modal coroutine; the call returns at once.
    /// </summary>
    public void ShowQuestCompleteModalBox(Evolution.GameModel.Quests.AssaultQuest quest, Vector3? startPoint = null)
    {
        StartCoroutine(ShowQuestCompleteModalBoxCoroutine(quest, startPoint));
    }

    /// <summary>
    /// Locks UI input for one second first, then gives up if a quest modal is already open or the
    /// quest is null. It waits until the game is in a normal, loaded state with no competing modal,
    /// and no building-complete screen or search window is current or stacked.
    /// </summary>
    private IEnumerator ShowQuestCompleteModalBoxCoroutine(Evolution.GameModel.Quests.AssaultQuest quest, Vector3? startPoint = null)
    {
        global::UICamera.LockInput();
        yield return new WaitForSeconds(1);
        global::UICamera.UnlockInput();

        if (_isQuestModalVisible || quest == null)
        {
            yield break;
        }

        while (IsModalVisible || IsDialogVisible || TutorialsController.I.IsTutorNow || _isLevelUpItemModalVisible || _vipModalVisible || _isFacebookModalVisible
            || ModelGame.I.IsInLoadGame || ModelGame.I.State != ModelGame.StateE.Normal || IsInRunner || Contains(GUIType.BuildingCompletePush) || Contains(GUIType.BuildingCompleteSwitch) ||
            CurrentGUI == GUIType.BuildingCompletePush || CurrentGUI == GUIType.BuildingCompleteSwitch || CurrentGUI == GUIType.SearchWindow)
        {
            yield return null;
        }

        PrepareModal("GUI/Common/QuestCompletelScreenModal", startPoint);

        QuestCompletelScreenModalController modalQuest = _modalGO.GetComponent<QuestCompletelScreenModalController>();

        _isQuestModalVisible = true;

        modalQuest.Init(quest, () =>
        {
            _isQuestModalVisible = false;
        });
    }

    /// <summary>
    /// Skipped when a Facebook modal is already open; otherwise waits until the player is idle on
    /// the Location screen and no item or VIP modal is up.
    /// </summary>
    internal IEnumerator ShowFacebookLoginCoroutine()
    {
        if (_isFacebookModalVisible)
        {
            yield break;
        }

        while (this.IsWaitModalFacebookCoroutine() || _isLevelUpItemModalVisible || _vipModalVisible)
        {
            yield return null;
        }

        PrepareModal("GUI/FacebookLogin", null);

        FacebookLoginController modalWindow = _modalGO.GetComponent<FacebookLoginController>();

        _isFacebookModalVisible = true;

        modalWindow.Init(() =>
        {
            _isFacebookModalVisible = false;
        });
    }

    /// <summary>
    /// Waits five seconds before the usual idle checks; a null unit group or an open Facebook modal
    /// cancels it.
    /// </summary>
    internal IEnumerator ShowFacebookFightModalBoxCoroutine(ModelLocation.UnitGroupData unitsGroup, Vector3? startPoint = null)
    {
        if (unitsGroup == null)
        {
            yield break;
        }

        if (_isFacebookModalVisible)
        {
            yield break;
        }

        yield return new WaitForSeconds(5);

        while (this.IsWaitModalFacebookCoroutine() || _isLevelUpItemModalVisible || _vipModalVisible)
        {
            yield return null;
        }

        PrepareModal("GUI/FacebookAlly", startPoint);

        FacebookAllyController modalWindow = _modalGO.GetComponent<FacebookAllyController>();

        _isFacebookModalVisible = true;

        modalWindow.Init(unitsGroup, () =>
        {
            _isFacebookModalVisible = false;
        });
    }

    /// <summary>
    /// Same flow as the fight variant with a one-second delay and a single unit.
    /// </summary>
    internal IEnumerator ShowFacebookAllyModalBoxCoroutine(ModelUnit unit, Vector3? startPoint = null)
    {
        if (unit == null)
        {
            yield break;
        }

        if (_isFacebookModalVisible)
        {
            yield break;
        }

        yield return new WaitForSeconds(1);

        while (this.IsWaitModalFacebookCoroutine() || _isLevelUpItemModalVisible || _vipModalVisible)
        {
            yield return null;
        }

        PrepareModal("GUI/FacebookAlly", startPoint);

        FacebookAllyController modalWindow = _modalGO.GetComponent<FacebookAllyController>();

        _isFacebookModalVisible = true;

        modalWindow.Init(unit, () =>
        {
            _isFacebookModalVisible = false;
        });
    }

    /// <summary>
    /// Same flow for a new armour or weapon item, with a one-second delay.
    /// </summary>
    internal IEnumerator ShowFacebookNewArmorOrweaponModalBoxCoroutine(ServerData.Item item, Vector3? startPoint = null)
    {
        if (item == null)
        {
            yield break;
        }

        if (_isFacebookModalVisible)
        {
            yield break;
        }

        yield return new WaitForSeconds(1);

        while (this.IsWaitModalFacebookCoroutine() || _isLevelUpItemModalVisible || _vipModalVisible)
        {
            yield return null;
        }

        PrepareModal("GUI/FacebookAlly", startPoint);

        FacebookAllyController modalWindow = _modalGO.GetComponent<FacebookAllyController>();

        _isFacebookModalVisible = true;

        modalWindow.Init(item, () =>
        {
            _isFacebookModalVisible = false;
        });
    }

    /// <summary>
    /// True while anything would clash with a Facebook modal; it also blocks outside the Location
    /// screen.
    /// </summary>
    private bool IsWaitModalFacebookCoroutine()
    {
        return IsModalVisible || IsDialogVisible || TutorialsController.I.IsTutorNow || ModelGame.I.IsInLoadGame || ModelGame.I.State != ModelGame.StateE.Normal
            || I.CurrentGUI != GUIType.Location || IsInRunner;
    }

    /// <summary>
    /// Both hide methods send the same "HideModal" event to the modal FSM.
    /// </summary>
    internal void HideModal()
    {
        _fsmModalStates.Fsm.Event("HideModal");
    }

    internal void HideMessageBox()
    {
        _fsmModalStates.Fsm.Event("HideModal");
    }

    // Dialogs
    public enum DialogSide
    {
        Left,
        Right,
    }

    /// <summary>
    /// Button colours passed to ModalController.InitText by the ButtonColor message box overload.
    /// </summary>
    public enum ButtonColor
    {
        Green,
        Red,
        Orange,
    }

    /// <summary>
    /// Resolves the phrase id through the server phrase table and shows it with intro animation on
    /// and questions visible.
    /// </summary>
    public void ShowDialog(string phraseId, ServerData.Npc npc, DialogSide side)
    {
        string text = ModelGame.I.ServerData.GetPhrase(phraseId);
        ShowDialogText(text, npc, side);
    }

    public void ShowDialogText(string text, ServerData.Npc npc, DialogSide side)
    {
        ShowDialogText(text, npc, side, true, false);
    }

    public void ShowDialog(string phraseId, ServerData.Npc npc, DialogSide side, bool isNeedIntro, bool hideQuestions)
    {
        string text = ModelGame.I.ServerData.GetPhrase(phraseId);
        ShowDialogText(text, npc, side, isNeedIntro, hideQuestions);
    }

    /// <summary>
    /// Picks the NPC portrait and bubble instances for the side, sets IsNeedIntro and HideQuestions
    /// on the modal FSM, then sends GoDialog. The NPC and dialog controllers are initialised only
    /// after the event has been sent.
    /// </summary>
    public void ShowDialogText(string text, ServerData.Npc npc, DialogSide side, bool isNeedIntro, bool hideQuestions)
    {
        _npcGO.Clear();
        _npc.Clear();
        switch (side)
        {
            case DialogSide.Left:
                _npcGO.Add(GetGUIInstance("GUI/Common/NpcLeft"));
                _dialogGO = GetGUIInstance("GUI/Common/DialogBubbleLeft");
                break;

            case DialogSide.Right:
                _npcGO.Add(GetGUIInstance("GUI/Common/NpcRight"));
                _dialogGO = GetGUIInstance("GUI/Common/DialogBubbleRight");
                break;
        }

        FsmBool n = _fsmModalStates.Fsm.GetFsmBool("IsNeedIntro");
        n.Value = isNeedIntro;

        _npc.Add(_npcGO[0].GetComponent<NpcController>());
        _dialog = _dialogGO.GetComponent<DialogController>();

        FsmBool h = _fsmModalStates.Fsm.GetFsmBool("HideQuestions");
        h.Value = hideQuestions;

        StartShowDialog();
        _npc[0].Init(npc);
        _dialog.Init(text);
    }

    /// <summary>
    /// questionIndex starts at -1; Dialog is taken from the first question, or null when the array
    /// is empty or its first entry is null.
    /// </summary>
    public class QuestionsData
    {
        public ServerData.DialogQuestion[] questions = new ServerData.DialogQuestion[0];
        public int questionIndex = -1;

        public ServerData.Dialog Dialog { get { return (this.questions.Length > 0 && this.questions[0] != null) ? this.questions[0].Dialog : null; } }
    }

    public bool QuestionsOnLeftSide { get { return this._questionOnLeftSide; } }

    /// <summary>
    /// Index 0 is the asking NPC, placed opposite the bubble; index 1 is the player-side portrait,
    /// initialised only if equipped armour carries an Npc. FSM flags are set after the dialog is
    /// initialised and before GoDialog is sent.
    /// </summary>
    public void ShowQuestions(ServerData.Npc npc, QuestionsData questions, bool isNeedIntro, bool animateQuestionsOnly = false)
    {
        _npcGO.Clear();
        _npc.Clear();
        if (_questionOnLeftSide)
        {
            _npcGO.Add(GetGUIInstance("GUI/Common/NpcRight"));
            _npcGO.Add(GetGUIInstance("GUI/Common/NpcLeft"));
            _dialogGO = GetGUIInstance("GUI/Common/DialogBubbleLeft");
        }
        else
        {
            _npcGO.Add(GetGUIInstance("GUI/Common/NpcLeft"));
            _npcGO.Add(GetGUIInstance("GUI/Common/NpcRight"));
            _dialogGO = GetGUIInstance("GUI/Common/DialogBubbleRight");
        }

        _npc.Add(_npcGO[0].GetComponent<NpcController>());
        _npc[0].Init(npc);

        _npc.Add(_npcGO[1].GetComponent<NpcController>());

        // Looks for the first worn item of type Armor in the warehouse bag.
        var uniqueItem = ModelGame.I.Warehouse.Bag.Find(x => x.IsPuton && x.Item.Type == ServerData.Item.TypeE.Armor);

        if ( uniqueItem != null && uniqueItem.Item.Npc != null)
        {
            _npc[1].Init(uniqueItem.Item.Npc, true);
        }

        _dialog = _dialogGO.GetComponent<DialogController>();
        _dialog.Init(questions);

        FsmBool n = _fsmModalStates.Fsm.GetFsmBool("IsNeedIntro");
        n.Value = isNeedIntro;
        FsmBool a = _fsmModalStates.Fsm.GetFsmBool("AnimateQuestionsOnly");
        a.Value = animateQuestionsOnly;

        StartShowDialog();
    }

    /// <summary>
    /// Sets the outro and bubble-only flags on the modal FSM before raising HideDialog, which reads
    /// them.
    /// </summary>
    public void HideDialog(bool isNeedOutro, bool hideBubbleOnly = false)
    {
        FsmBool n = _fsmModalStates.Fsm.GetFsmBool("IsNeedOutro");
        n.Value = isNeedOutro;
        FsmBool h = _fsmModalStates.Fsm.GetFsmBool("HideBubbleOnly");
        h.Value = hideBubbleOnly;

        _fsmModalStates.Fsm.Event("HideDialog");
    }

    /// <summary>
    /// Adds a deferred screen and tries to show it at once unless a screen change is in progress;
    /// otherwise Back or the end of the next incoming transition calls Dequeue.
    /// </summary>
    internal void Enqueue(GUIType gui, FuncD<bool> predicate, ActionD action)
    {
        if (!_queueGUI.Contains(gui))
        {
            throw new ArgumentException(Utils.F("{0} is not a QueueGUI", gui));
        }

        _queue.Add(new Tuple<GUIType, FuncD<bool>, ActionD>(gui, predicate, action));

        if (!IsInStateChange)
            Dequeue();
    }

    /// <summary>
    /// Scans entries in insertion order; the first whose predicate is true is removed and its
    /// action run. NewLevel entries only run their action and the scan goes on. Any other type is
    /// shown: over a pushable top it is switched in when switchable and the stack holds more than
    /// one entry, otherwise pushed; over a non-pushable top it is switched in. Example: stack
    /// [Location], queued SearchWindow gives Push, so [Location, SearchWindow]. The stack must not
    /// be empty.
    /// </summary>
    public bool Dequeue()
    {
        for (int i = 0; i < _queue.Count; i++)
        {
            var q = _queue[i];

            if (q.Item2())
            {
                _queue.RemoveAt(i);

                if (q.Item3 != null)
                    q.Item3();

                if (q.Item1 != GUIType.NewLevel)
                {
                    var parent = _stack[_stack.Count - 1];
                    if (_pushableGUI.Contains(parent))
                    {
                        if (_switchableGUI.Contains(q.Item1) && _stack.Count > 1)
                        {
                            SwitchGUI(q.Item1, false);
                        }
                        else
                        {
                            PushUI(q.Item1, false);
                        }
                    }
                    else
                    {
                        SwitchGUI(q.Item1, false);
                    }

                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Clears the pending-push flag set by PushWait before pushing.
    /// </summary>
    internal void Push(GUIType gui, bool skipTransition = false)
    {
        Utils.Log("PUSH >>", gui);
        _pushWait = false;
        PushUI(gui, true, skipTransition);
    }

    /// <summary>
    /// Yields one frame so the wait screen is on screen before the push starts.
    /// </summary>
    private IEnumerator DoPushWait(GUIType gui, string text, bool waitPush)
    {
        ShowWaitScreen(text, waitPush);
        yield return true;
        Push(gui);
    }

    /// <summary>
    /// Blocks the back key until the delayed push runs, and by default hides the wait screen once
    /// the new screen has transitioned in.
    /// </summary>
    internal void PushWait(GUIType gui, string text, bool transitionEndHide = true)
    {
        _pushWait = true;
        StartCoroutine(DoPushWait(gui, text, transitionEndHide));
    }

    /// <summary>
    /// Pushing the type already on top is ignored and no transition starts. Dequeue calls this with
    /// isPushable false, which skips the membership check.
    /// </summary>
    private void PushUI(GUIType gui, bool isPushable, bool skipTransition = false)
    {
        if (isPushable && !_pushableGUI.Contains(gui))
            throw new ArgumentException(Utils.F("{0} is not a PushableGUI", gui));

        if (_stack.Count > 0)
        {
            if (_stack[_stack.Count - 1] == gui)
                return;
            _stack.Add(gui);
        }
        else
        {
            _stack.Add(gui);
        }

        _nextGUI = gui;

        if (!skipTransition)
            // Start transition
            StartSwitchGui();
    }

    /// <summary>
    /// Logs and switches with membership checking on.
    /// </summary>
    internal void Switch(GUIType gui, bool skipTransition = false)
    {
        Utils.Log("SWITCH", gui);
        SwitchGUI(gui, true, skipTransition);
    }

    /// <summary>
    /// Replaces the top entry, or pops it when the entry below is the target. Example: [MainMap,
    /// Location, Shop] switched to Location gives [MainMap, Location]; switched to Globe gives
    /// [MainMap, Location, Globe]. A one-entry stack has that entry replaced and an empty stack
    /// gets the target added. Switching to the current top does nothing.
    /// </summary>
    private void SwitchGUI(GUIType gui, bool isSwitchable, bool skipTransition = false)
    {
        if (isSwitchable && !_switchableGUI.Contains(gui))
            throw new ArgumentException(Utils.F("{0} is not a SwitchableGUI", gui));

        if (_stack.Count > 0 && _stack[_stack.Count - 1] == gui) return;

        _nextGUI = gui;

        if (_stack.Count >= 2)
        {
            if (_stack[_stack.Count - 2] == _nextGUI)
                _stack.RemoveAt(_stack.Count - 1);
            else
                _stack[_stack.Count - 1] = _nextGUI;
        }
        else if (_stack.Count == 1)
            _stack[_stack.Count - 1] = _nextGUI;
        else
            _stack.Add(_nextGUI);

        if (!skipTransition)
            // Start transition
            StartSwitchGui();

    }

    /// <summary>
    /// Does nothing if newGUI is already stacked. If oldGUI is the top, Switch is called with its
    /// default, so a transition starts and newGUI must be switchable. If oldGUI is deeper, that
    /// entry is overwritten with no transition, and if it is absent newGUI is pushed.
    /// </summary>
    public void ReplaceGUI(GUIType newGUI, GUIType oldGUI, bool skipTransition = false)
    {
        if (Contains(newGUI))
        {
            return;
        }

        for (int i = 0; i < _stack.Count; i++)
            if (_stack[i] == oldGUI)
            {
                if (i == _stack.Count - 1)
                {
                    Switch(newGUI);
                }
                else
                {
                    _stack[i] = newGUI;
                }
                return;
            }

        Push(newGUI, skipTransition);
    }

    /// <summary>
    /// Pops the top and targets the new top. A queued screen that Dequeue shows starts its own
    /// transition, so Back's transition is then skipped. With one or zero entries only a warning is
    /// logged.
    /// </summary>
    public void Back(bool skipTransition = false)
    {
        if (_stack.Count <= 1)
        {
            Utils.LogWarning("[GUICONTROLLER] -- BACK -- STACK EXHAUSTED");
            return;
        }

        _stack.RemoveAt(_stack.Count - 1);

        _nextGUI = _stack[_stack.Count - 1];

        bool dequeued = Dequeue();

        if (!dequeued && !skipTransition)
            // Start transition
            StartSwitchGui();
    }

    public bool Contains(GUIType gui)
    {
        return _stack.Contains(gui);
    }

    /// <summary>
    /// Example: shown at 10.0 s and asked to hide at 11.2 s, it waits 1.8 s more. The texture is
    /// reset to Default before hiding so the next show starts from it.
    /// </summary>
    private IEnumerator SceneLoaderHideCoroutine()
    {
        float waitTime = Time.realtimeSinceStartup - _startLoadTime;
        if (waitTime < MinLoadSceneTimeShow)
        {
            yield return new WaitForSeconds(MinLoadSceneTimeShow - waitTime);
        }
        SceneLoaderRoot.GetComponentInChildren<SceneLoaderTexturePack>().SetNextTexure(SceneLoaderTexturePack.TextureType.Default);
        SceneLoaderRoot.gameObject.SetActive(false);
        _showSceneLoader = false;
    }

    #region Emmiter Responces

    /// <summary>
    /// Runs the popup sequence as a coroutine on ModelGame.I rather than on this component.
    /// </summary>
    private void OnPromoCodeTaken(PromoCodeTaken msg)
    {
        ModelGame.I.StartCoroutine(OnPromoCodeTakenCoro(msg));
    }

    /// <summary>
    /// Shows one item popup per promo entry, 0.8 seconds apart, each with the warehouse's current
    /// total.
    /// </summary>
    private IEnumerator OnPromoCodeTakenCoro(PromoCodeTaken msg)
    {
        foreach (var itemCountTuple in msg.Items)
        {
            var item = itemCountTuple.Item1;
            var count = itemCountTuple.Item2;
            var totalCount = ModelGame.I.Warehouse.GetTotalCount(item);
            ShowItemPopup(
                item,
                count,
                totalCount,
                false);
            yield return new WaitForSeconds(0.8f);
        }
    }

    /// <summary>
    /// Only goods without a timer produce a popup; it starts at the buy button's screen point, or
    /// the origin when there is no button.
    /// </summary>
    private void OnShopGoodBuyed(ShopGoodBuyed obj)
    {
        int totalCount = ModelGame.I.Warehouse.GetTotalCount(obj.Item);

        if (obj.QueryMessage.ShopGood.Timer == null)
        {
            ShowItemPopup(
                obj.Item,
                obj.Count,
                totalCount,
                false,
                obj.QueryMessage.Button == null ? Vector3.zero : CalculateScreenPoint(obj.QueryMessage.Button),
                obj.PreferCorner);
        }
    }

    /// <summary>
    /// The message tag is expected to hold the buy button's GameObject; with none the popup starts
    /// at the origin.
    /// </summary>
    private void OnUnitRankBuyed(UnitRankBuyed obj)
    {
        var button = (GameObject)obj.Tag;
        ShowUnitPopup(obj.Unit, true, button == null ? Vector3.zero : CalculateScreenPoint(button));
    }

    #endregion Emmiter Responces

#region Fsm

    /// <summary>
    /// Builds the event name from the target type, for example GUIType.Shop gives "GoShop", so the
    /// screen FSM needs one event per type.
    /// </summary>
    internal void StartSwitchGui()
    {
        SendFsmEvent("Go" + _nextGUI);
    }

    private void StartShowModal()
    {
        _fsmModalStates.Fsm.Event("GoModal");
    }
    
    private void StartShowDialog()
    {
        _fsmModalStates.Fsm.Event("GoDialog");
    }

    /// <summary>
    /// With no UI camera the event is buffered and replayed by Update after the next level load;
    /// OnLoadLevel discards any that remain.
    /// </summary>
    private void SendFsmEvent(string fsmEvent)
    {
        if (_uiCamera != null)
        {
            _fsmStates.Fsm.Event(fsmEvent);
        }
        else
        {
            _lazyTransitions.Enqueue(fsmEvent);
        }
    }

    public void ShowRoot(GameObject go)
    {
        go.SetActive(true);
    }

    public void HideRoot(GameObject go)
    {
        go.SetActive(false);
    }

    /// <summary>
    /// Returns a pair of local positions for sliding an anchored part: the resting edge or corner
    /// point, and a point one full screen further out in the same direction. Example with a
    /// 1024-wide screen and a Left anchor: resting x is -512 and off-screen x is -1536. isOut true
    /// gives (rest, off-screen) for sliding out, false the reverse. Center slides from one screen
    /// height below; an unknown side returns zeros.
    /// </summary>
    public static Tuple<Vector3, Vector3> GetRayForTransitionGUI(UIAnchor anchor, bool isOut = true)
    {
        const int direction = 1;

        var extentsX = global::UICamera.ScreenWidth2D / 2;
        var extentsY = global::UICamera.ScreenHeight2D / 2;

        Vector3 startDir, normalPosition;

        switch (anchor.side)
        {
            case UIAnchor.Side.BottomLeft:
                startDir = new Vector3(-extentsX - global::UICamera.ScreenWidth2D * direction, -extentsY - global::UICamera.ScreenHeight2D * direction, anchor.transform.localPosition.z);
                normalPosition = new Vector3(-extentsX, -extentsY, anchor.transform.localPosition.z);
                break;

            case UIAnchor.Side.Left:
                startDir = new Vector3(-extentsX - global::UICamera.ScreenWidth2D * direction, 0, anchor.transform.localPosition.z);
                normalPosition = new Vector3(-extentsX, 0, anchor.transform.localPosition.z);
                break;

            case UIAnchor.Side.TopLeft:
                startDir = new Vector3(-extentsX - global::UICamera.ScreenWidth2D * direction, extentsY + global::UICamera.ScreenHeight2D * direction, anchor.transform.localPosition.z);
                normalPosition = new Vector3(-extentsX, extentsY, anchor.transform.localPosition.z);
                break;

            case UIAnchor.Side.Top:
                startDir = new Vector3(0, extentsY + global::UICamera.ScreenHeight2D * direction, anchor.transform.localPosition.z);
                normalPosition = new Vector3(0, extentsY, anchor.transform.localPosition.z);
                break;

            case UIAnchor.Side.TopRight:
                startDir = new Vector3(extentsX + global::UICamera.ScreenWidth2D * direction, extentsY + global::UICamera.ScreenHeight2D * direction, anchor.transform.localPosition.z);
                normalPosition = new Vector3(extentsX, extentsY, anchor.transform.localPosition.z);
                break;

            case UIAnchor.Side.Right:
                startDir = new Vector3(extentsX + global::UICamera.ScreenWidth2D * direction, 0, anchor.transform.localPosition.z);
                normalPosition = new Vector3(extentsX, 0, anchor.transform.localPosition.z);
                break;

            case UIAnchor.Side.BottomRight:
                startDir = new Vector3(extentsX + global::UICamera.ScreenWidth2D * direction, -extentsY - global::UICamera.ScreenHeight2D * direction, anchor.transform.localPosition.z);
                normalPosition = new Vector3(extentsX, -extentsY, anchor.transform.localPosition.z);
                break;

            case UIAnchor.Side.Bottom:
                startDir = new Vector3(0, -extentsY - global::UICamera.ScreenHeight2D * direction, anchor.transform.localPosition.z);
                normalPosition = new Vector3(0, -extentsY, anchor.transform.localPosition.z);
                break;
            case UIAnchor.Side.Center:
                startDir = new Vector3(0, -global::UICamera.ScreenHeight2D, anchor.transform.localPosition.z);
                normalPosition = new Vector3(0, 0, anchor.transform.localPosition.z);
                break;

            default:
                startDir = new Vector3();
                normalPosition = new Vector3();
                break;
        }

        return isOut ? Tuple.Create(normalPosition, startDir) : Tuple.Create(startDir, normalPosition);
    }

    #endregion Fsm

    #region TransitionGUI

    /// <summary>
    /// Converts a world position to UI coordinates with the origin at screen centre. Example:
    /// camera screen point (800, 600), Scale 1, half screen (512, 384) gives (288, 216). A null
    /// transform yields zero.
    /// </summary>
    public static Vector3 CalculateScreenPoint(Camera cam, GameObject gameObject)
    {
        return CalculateScreenPoint(cam, gameObject.transform);
    }

    public static Vector3 CalculateScreenPoint(Camera cam, Transform transform)
    {
        if (transform == null)
        {
            return Vector3.zero;
        }

        Vector3 screenPoint = cam.WorldToScreenPoint(transform.position);

        screenPoint *= global::UICamera.Scale;

        var half = global::UICamera.HalfScreenSize3D;

        return screenPoint - half;
    }

    public static Vector3 CalculateScreenPoint(GameObject gameObject)
    {
        return gameObject != null ? CalculateScreenPoint(gameObject.transform) : Vector3.zero;
    }

    /// <summary>
    /// Uses the singleton's UI camera, which is null before a level has loaded.
    /// </summary>
    public static Vector3 CalculateScreenPoint(Transform transform)
    {
        return CalculateScreenPoint(I.UICamera, transform);
    }

    /// <summary>
    /// Empties the navigation stack without starting any transition or changing CurrentGUI.
    /// </summary>
    public void Clear()
    {
        this._stack.Clear();
    }

    #endregion TransitionGUI

#region Loader

    private void HideLoader()
    {
        if (_guiLoader != null)
        {
            HideRoot(_guiLoader);
        }
    }

    /// <summary>
    /// Created once, centred under the UI camera, and only shown or hidden afterwards.
    /// </summary>
    private void ShowLoader()
    {
        if (_guiLoader == null)
        {
            _guiLoader = Utils.MakeGameObj(GUILoaderPrefab);
            _guiLoader.transform.parent = UICamera.transform;
            _guiLoader.transform.localScale = Vector3.one;
            var anchor = _guiLoader.GetComponent<UIAnchor>();
            anchor.side = UIAnchor.Side.Center;
        }
        ShowRoot(_guiLoader);
    }

#endregion Loader

    /// <summary>
    /// Blocks UI input and marks the transition as running, yields a frame, then lets the FSM move
    /// on. At end of frame each outgoing part's stored position is restored, its anchor re-enabled
    /// and the part parked under the hide object. Input stays disabled until the incoming
    /// transition finishes.
    /// </summary>
    private IEnumerator DoEndFrameTransitionOut(FsmStateAction act, TransitionData data)
    {
        TransitionInOutProcess = true;

        global::UICamera.disableInput = true;
        UnityEngine.Input.ResetInputAxes();

        yield return true;

        UnityEngine.Input.ResetInputAxes();
        act.Finish();

        yield return new WaitForEndOfFrame();

        foreach (var curInst in data.CurrentInstances)
        {
            if (curInst.Key != null)
            {
                curInst.Key.transform.localPosition = curInst.Value.Item2;
                curInst.Key.enabled = true;
                HideGUIPart(curInst.Key.gameObject, true);
            }
        }
    }

    internal void EndFrameTransitionOut(FsmStateAction act, TransitionData data)
    {
        StartCoroutine(DoEndFrameTransitionOut(act, data));
    }
      
    /// <summary>
    /// Reads the previous screen before SwitchState makes the target current, then finishes the FSM
    /// action and re-enables input one frame later. Incoming parts are reparented under the camera,
    /// and activated only when the screen did not change. It then hides an auto-hide wait screen,
    /// posts GUIAfterSwitch with the old and new types plus GUIFinishSwitch, and lets Dequeue show
    /// any queued screen.
    /// </summary>
    internal IEnumerator DoEndFrameTransitionIn(FsmStateAction act, TransitionData data)
    {
        var cur = I.CurrentGUI;
        I.SwitchState();
        act.Finish();
        yield return true;

        UnityEngine.Input.ResetInputAxes();
        global::UICamera.disableInput = false;
        TransitionInOutProcess = false;

        foreach (var next in data.NextInstances)
        {
            ShowGUIPart(next.Key.gameObject, false);
            if (cur == I.NextGUI)
            {
                ShowGUIPart(next.Key.gameObject, true);
            }
        }

        if (_waitPush)
            HideWaitScreen();

        Utils.Log("GUI After Switch ", cur, " >> ", I.NextGUI);
        CommandsStreams.Main.OnNext(new GUIAfterSwitch(cur, I.NextGUI));
        CommandsStreams.Main.OnNext(new GUIFinishSwitch());
        Dequeue();
    }

    internal void EndFrameTransitionIn(FsmStateAction act, TransitionData data)
    {
        StartCoroutine(DoEndFrameTransitionIn(act, data));
    }

    /// <summary>
    /// Recursively enables or disables every UIAnchor under the root. The anchor's depth constant
    /// overrides the offset (Top 0, Middle 0.5, Bottom 1), and the offset is applied only to the
    /// root and only when enabling. Anchors without a camera get one by layer, and enabled anchors
    /// receive "Update" at once so they position before the next frame.
    /// </summary>
    private void EnableAnchors(Transform guiRoot, bool enable, bool root, float rootDepthOffset = 0.5f)
    {
        var anchor = guiRoot.GetComponent<UIAnchor>();
        if (anchor)
        {
            switch (anchor.depthConstant)
            {
                case UIAnchor.DepthConstant.Top:
                    rootDepthOffset = 0.0f;
                    break;
                case UIAnchor.DepthConstant.Middle:
                    rootDepthOffset = 0.5f;
                    break;
                case UIAnchor.DepthConstant.Bottom:
                    rootDepthOffset = 1.0f;
                    break;
            }
            anchor.enabled = enable;
            if (anchor.uiCamera == null)
            {
                anchor.uiCamera = NGUITools.FindCameraForLayer(anchor.gameObject.layer);
            }
            if (root)
            {
                if (enable)
                {
                    anchor.depthOffset = rootDepthOffset;
                }
            }
            if (enable)
                anchor.SendMessage("Update", SendMessageOptions.DontRequireReceiver);
        }
        foreach (Transform child in guiRoot)
        {
            EnableAnchors(child, enable, false);
        }
    }

    /// <summary>
    /// Moves the part under the UI camera at origin and unit scale, tells descendants to re-check
    /// their parent, then enables its anchors. With activate false the object's active state is
    /// left as it is.
    /// </summary>
    public void ShowGUIPart(GameObject guiRoot, bool activate = true, float depthOffset = 0.5f)
    {
        if (activate)
            ShowRoot(guiRoot);
        guiRoot.transform.parent = I.UICamera.transform;
        guiRoot.transform.localPosition = Vector3.zero;
        guiRoot.transform.localScale = Vector3.one;
        guiRoot.transform.BroadcastMessage("CheckParent", SendMessageOptions.DontRequireReceiver);
        EnableAnchors(guiRoot.transform, true, true, depthOffset);
    }

    /// <summary>
    /// Anchors are disabled before reparenting so they do not pull a parked part back on screen;
    /// with deactivate false the part stays active under the hide object.
    /// </summary>
    public void HideGUIPart(GameObject guiRoot, bool deactivate = true)
    {
        EnableAnchors(guiRoot.transform, false, true);
        guiRoot.transform.parent = _hideObj.transform;
        guiRoot.transform.localPosition = Vector3.zero;
        guiRoot.transform.localScale = Vector3.one;
        guiRoot.transform.BroadcastMessage("CheckParent", SendMessageOptions.DontRequireReceiver);
        if (deactivate)
            HideRoot(guiRoot);
    }

#region Nested Names

    /// <summary>
    /// True from the start of an outgoing transition until the incoming one re-enables input;
    /// included in IsInStateChange.
    /// </summary>
    public bool TransitionInOutProcess { get; private set; }

#endregion Nested Names
}
