/*
 * Keeps each named tutorial's progress as strings in one set, where a name plus "Start" means
 * started and a name plus "Finish" means finished, and a running tutorial blocks any other from
 * starting. Finished dialogs start most tutorials: they point the shared tutorial window at an
 * on-screen element, and a click on that element runs a per-tutorial action and finishes it.
 * Battle and GUI commands arrive through stream subscriptions made in Start. These handlers,
 * together with Update, also drive a timed sit/stand-up hint in the learning-fight location. The
 * progress set can be copied out for saving and replaced on load.
 */
#define VERBOSE
using Assets.Plugins.Evolution.GUI.Inventory;
using Assets.Plugins.Evolution.Protocols.GUICommands;
using Assets.Plugins.GameModel;
using static Assets.Plugins.GameModel.ModelWarehouse;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Yarx.Subjects;

/// <summary>
/// Контроллер туториалов
/// </summary>
public class TutorialsController : LogBaseMonoBehaviour
{

    /// <summary>
    /// Routes the inherited logging through the tutorials aspect and supplies the lambda that
    /// yields the TUTORIALS prefix.
    /// </summary>
    public TutorialsController()
    {
        LogAction = LogBase.TutorialsAspect;
        _logPrefix = () => "TUTORIALS";
    }

    
    /// <summary>
    /// The subset that AllBattleTutorialsFinished checks. It includes the first-grenade tutorial
    /// but not the sniper-shot one.
    /// </summary>
    public static readonly string[] BattleTutorials = new[]
    {
        TutorialsController.TutorialFirstGrenade,
        TutorialsController.TutorialSit,
        TutorialsController.TutorialStandup,
        TutorialsController.TutorialShoot,
        TutorialsController.TutorialChangeWeapon,
        TutorialsController.TutorialReload,
        TutorialsController.TutorialChangeTarget,
        TutorialsController.TutorialThrowGrenade
    };

    /// <summary>
    /// Holds all 19 tutorial name constants declared below, in no particular order.
    /// </summary>
    public static readonly string[] AllTutorials = new[]
    {
        TutorialsController.TutorialMapButton,
        TutorialsController.TutorialFirstGrenade,
        TutorialsController.TutorialTeraform,
        TutorialsController.Tutorial4Level,
        TutorialsController.TutorialFirstEnterOnMap,
        TutorialsController.TutorialInventoryButton,
        TutorialsController.TutorialInventoryPuton,
        TutorialsController.TutorialFirstBossAttack,
        TutorialsController.TutorialSit,
        TutorialsController.TutorialStandup,
        TutorialsController.TutorialShoot,
        TutorialsController.TutorialChangeWeapon,
        TutorialsController.TutorialReload,
        TutorialsController.TutorialGlobusTrackShow,
        TutorialSniperShoot,
        TutorialChangeTarget,
        TutorialThrowGrenade,
        TutorialForceWorkshopProductionStep1,
        TutorialForceWorkshopProductionStep2
    };


    /// <summary>
    /// Suffixes appended to a tutorial name to form the set entries. For example, starting
    /// "TutorialSit" adds "TutorialSitStart" and finishing it adds "TutorialSitFinish". The start
    /// entry is never removed on finish, so a finished tutorial holds both entries.
    /// </summary>
    private const string _start = "Start";
    private const string _finish = "Finish";
    /// <summary>
    /// This set is the entire tutorial progress. Every query concatenates a name and a suffix and
    /// tests membership, and LoadStates replaces the set wholesale.
    /// </summary>
    private HashSet<string> _state = new HashSet<string>();


    public const string TutorialMapButton = "TutorialMapButton";
    public const string TutorialFirstGrenade = "TutorialFirstGrenade";
    public const string TutorialTeraform = "TutorialTeraform";
    public const string Tutorial4Level = "Tutorial4Level";
    public const string TutorialFirstEnterOnMap = "TutorialFirstEnterOnMap";
    public const string TutorialInventoryButton = "TutorialInventoryButton";
    public const string TutorialInventoryPuton = "TutorialInventoryPuton";
    public const string TutorialFirstBossAttack = "TutorialFirstBossAttack";
    public const string TutorialSit = "TutorialSit";
    public const string TutorialStandup = "TutorialStandup";
    public const string TutorialShoot = "TutorialShoot";
    public const string TutorialChangeWeapon = "TutorialChangeWeapon";
    public const string TutorialReload = "TutorialReload";
    public const string TutorialGlobusTrackShow = "TutorialGlobusTrackShow";
    public const string TutorialSniperShoot = "TutorialSniperShoot";
    public const string TutorialChangeTarget = "TutorialChangeTarget";
    public const string TutorialThrowGrenade = "TutorialThrowGrenade";
    /// <summary>
    /// The dot is part of the name, so the stored entry becomes
    /// "TutorialForceWorkshopProduction.Step1Start".
    /// </summary>
    public const string TutorialForceWorkshopProductionStep1 = "TutorialForceWorkshopProduction.Step1";
    public const string TutorialForceWorkshopProductionStep2 = "TutorialForceWorkshopProduction.Step2";


    /// <summary>
    /// Gates both the stream subscriptions made in Start and all the work in Update.
    /// </summary>
    private static readonly bool Enabled = true;

	
    /// <summary>
    /// All stops at the first battle tutorial whose Finish entry is missing.
    /// </summary>
    public bool AllBattleTutorialsFinished()
    {        
        return BattleTutorials.All(IsTutorialFinished);
    }

    /// <summary>
    /// Set true by a successful StartTutorial and false by FinishTutorial or FinishTutorialForce.
    /// While it is true, every other StartTutorial call returns false.
    /// </summary>
    public bool IsTutorNow { get; private set; }

    /// <summary>
    /// Assigned in Start and cleared in OnDestroy, so it is null before Start has run.
    /// </summary>
    public static TutorialsController I { get; private set; }

    public GameObject TutorialWindowPrefab;
    GameObject _tutorWindow = null;
    TutorialWindowController _tutorialWindow = null;

    /// <summary>
    /// Builds the window on first access. It instantiates the prefab, parents it under the GUI
    /// camera, resets local scale and position, then finds the controller in the children and calls
    /// Init once. Unity's overloaded null check also treats a destroyed window object as null,
    /// which makes the next access rebuild it.
    /// </summary>
    public TutorialWindowController TutorialWindow
    {
        get
        {
            if (_tutorWindow == null)
            {
                _tutorWindow = Utils.MakeGameObj(TutorialWindowPrefab, null);
                // Assigning parent keeps the world transform, so the local scale and position are
                // reset right after to seat the window at the camera's origin.
                _tutorWindow.transform.parent = GUIController.I.Camera.transform;
                _tutorWindow.transform.localScale = Vector3.one;
                _tutorWindow.transform.localPosition = Vector3.zero;
                _tutorialWindow = _tutorWindow.GetComponentInChildren<TutorialWindowController>();
                _tutorialWindow.Init();
            }

            return _tutorialWindow;
        }
    }

    /// <summary>
    /// True while the window points at an element whose click OnCurrentTutorialElementClick should
    /// act on. The click clears it, and so do both finish methods.
    /// </summary>
    bool _isTargeted = false;


    public bool IsTargeted
    {
        get { return _isTargeted; }
        set { _isTargeted = value; }
    }
  


    /// <summary>
    /// The battle-only handlers go into a separate set so DisposeBattleTutSubs can drop them while
    /// the general handlers stay live until OnDestroy.
    /// </summary>
    Yarx.CompositeDisposable _subscriptions;
    Yarx.CompositeDisposable _battleTutSubs;

    public string CurrentTutorialName
    {
        get
        {            
            return _currentTutorName;
        }
    }

    /// <summary>
    /// Holds the name of the running tutorial, or empty when none is running.
    /// OnCurrentTutorialElementClick switches on it.
    /// </summary>
    string _currentTutorName = string.Empty;

    /// <summary>
    /// The null check covers a call made before Start has created the set. Start builds the set
    /// only once, so the battle handlers stay unsubscribed after this call.
    /// </summary>
    public void DisposeBattleTutSubs()
    {
        if (_battleTutSubs != null)
        {
            _battleTutSubs.Dispose();
        }
    }

    void Start()
    {
        I = this;       
        DontDestroyOnLoad(this);
        _isSitLearn = false;
        _isStandupLearn = false;

        _subscriptions = new Yarx.CompositeDisposable();
        _battleTutSubs = new Yarx.CompositeDisposable();

        if (TutorialsController.Enabled)
        {
            // The outline, gesture, shot and tap handlers are battle-specific and go into the
            // separately disposable set.
            _battleTutSubs.Add(CommandsStreams.Main.Subscribe<Evolution.Protocols.BattleOut.ShotButtonDown>(OnShotButtonDown));
            _battleTutSubs.Add(CommandsStreams.Main.Subscribe<GUIGesture>(OnGUIGesture));
            _battleTutSubs.Add(CommandsStreams.Main.Subscribe<UnitOutline>(OnUnitOutline));
            _battleTutSubs.Add(CommandsStreams.Main.Subscribe<TapToChangeTarget>(OnTapToChangeTarget));

            // These handlers stay active for the controller's lifetime.
            _subscriptions.Add(CommandsStreams.Main.Subscribe<GUIFinishSwitch>(OnGUIFinishSwitch));
            _subscriptions.Add(CommandsStreams.Main.Subscribe<Evolution.Protocols.Battle.FinishBattle>(OnFinishBattle));
            _subscriptions.Add(CommandsStreams.Main.Subscribe<SwitchPoseButtonClicked>(OnSwitchPoseButtonClicked));
            _subscriptions.Add(CommandsStreams.Main.Subscribe<Evolution.Protocols.Locations.BuildingWorkshopEvent>(OnBuildingWorkshopEvent));
        }
    }



    void OnDestroy()
    {
        DisposeBattleTutSubs();

        _subscriptions.Dispose();
        I = null;        
    }

    /// <summary>
    /// _isTargeted follows whether a target was given, so passing null leaves a later element click
    /// with nothing to do.
    /// </summary>
    public void SetTarget(GameObject target, bool showHand = true, bool isSweeppe = false, GestureManager.GestureType direction = GestureManager.GestureType.SwipeDown)
    {
        _isTargeted = target != null;
        TutorialWindow.SetTutorialElement(target, showHand, isSweeppe, direction);
    }


    /// <summary>
    /// Pressing shoot while the player sits is handled like the pose button. That goes through
    /// OnGUIGesture as a SwipeUp, which can complete the stand-up tutorial or dismiss the stand-up
    /// hint.
    /// </summary>
    private void OnShotButtonDown(Evolution.Protocols.BattleOut.ShotButtonDown obj)
    {
        if (ModelGame.I.Player.Pose == Evolution.Protocols.Battle.ChangePose.PoseE.Sit)
        {
            this.OnSwitchPoseButtonClicked(new SwitchPoseButtonClicked());
        }
    }

    void OnBuildingWorkshopEvent(Evolution.Protocols.Locations.BuildingWorkshopEvent msg)
    {        
    }


    /// <summary>
    /// Only a tap on a living opponent that is in threat and has the tapped id changes the player's
    /// target and completes the tutorial. Taps on any other unit leave the tutorial running.
    /// </summary>
    void OnTapToChangeTarget(TapToChangeTarget msg)
    {
        if (IsTutorialInProgress(TutorialChangeTarget))
        {
            var t = ModelGame.I.BattleData.OpponentUnits.Find(x => !x.IsDead && x.IsInThreat() && msg.TargetUnitId == x.Id);

            if (t != null)
            {
                ModelGame.I.BattleData.PlayerUnit.SetTarget(t.Id);
                FinishTutorialChangeTarget();
            }
        }
    }

    /// <summary>
    /// Shared by the tap path and the matching-gesture path in OnGUIGesture. It sends the same
    /// PauseClicked(true) command that other battle tutorials send when they end.
    /// </summary>
    internal void FinishTutorialChangeTarget()
    {
        FinishTutorial(TutorialChangeTarget);
        CommandsStreams.Main.OnNext(new Evolution.Protocols.BattleOut.PauseClicked(true));
        this.TutorialWindow.HideTutorialWindow();
    }

    /// <summary>
    /// Test battles change nothing here. Otherwise the learning-fight counter grows only while
    /// still in the learning phase, and both hint flags are reset for the next fight.
    /// </summary>
    void OnFinishBattle(Evolution.Protocols.Battle.FinishBattle msg)
    {
        if(msg.IsTestBattle)
        {
            return;
        }
        if (this.IsLearnAvaliable())
        {
            this.LearnFigthCount++;
        }

        _isSitLearn = false;
        _isStandupLearn = false;
        this.TutorialWindow.HideTutorialWindow();
    }

    /// <summary>
    /// Counts finished non-test battles in the learning location. IsLearnAvaliable compares it with
    /// LearnFightLocationFightCount.
    /// </summary>
    internal int LearnFigthCount;

    /// <summary>
    /// Decides which pose hint to arm from enemy outlines. Outlined units present while standing
    /// arms the sit hint, and none present while sitting arms the stand-up hint. Each hint becomes
    /// possible only once the matching tutorial is finished. Arming only starts the timer; Update
    /// shows the hint after the timeout.
    /// </summary>
    public void OnUnitOutline(UnitOutline msg)
    {
        if (this.IsLearnAvaliable())
        {
            if (ModelGame.I.BattleData == null)
            {
                return;
            }

            // A dead player cancels both hints and the timer and hides the window.
            if (ModelGame.I.BattleData.PlayerUnit.IsDead)
            {
                _isStandupLearn = false;
                _isSitLearn = false;
                _learnTimerIsStart = false;
                _learnTimerStartTime = Time.realtimeSinceStartup;
                this.TutorialWindow.HideTutorialWindow();
                return;
            }

            // Keyed by unit id and never pruned, but false entries add nothing. For example,
            // {5:true, 7:false} gives _hasRed true, and a later 5:false makes it false.
            _redCount[msg.UnitId] = msg.Enabled;

            _hasRed = false;
            foreach (var item in _redCount)
            {
                _hasRed |= item.Value;
            }

            if (_isSitLearn && !_hasRed)
            {
                _isStandupLearn = false;
                this.TutorialWindow.HideTutorialWindow();
            }

            // The !_isSitLearn guard arms the timer once, so later outline messages do not keep
            // restarting it.
            if (I.IsTutorialFinished(TutorialSit) && _hasRed)
            {
                if (ModelGame.I.BattleData.PlayerUnit.Model.Pose == Evolution.Protocols.Battle.ChangePose.PoseE.StandUp)
                {
                    if (!_isSitLearn)
                    {
                        _isSitLearn = true;
                        _isStandupLearn = false;
                        _learnTimerIsStart = true;
                        _learnTimerStartTime = Time.realtimeSinceStartup;
                    }
                }
                else
                {
                    _isStandupLearn = false;
                    this.TutorialWindow.HideTutorialWindow();
                }
            }

            if (I.IsTutorialFinished(TutorialStandup) && !_hasRed)
            {
                // The stand-up hint needs every opponent's state machine to be past "InitState"
                // and "Created". With zero opponents the check stays true. If any opponent is
                // still in those states, all hint state is cleared.
                if (ModelGame.I.BattleData.PlayerUnit.Model.Pose == Evolution.Protocols.Battle.ChangePose.PoseE.Sit)
                {
                    if (!_isStandupLearn)
                    {
                        bool canShow = true;
                        for (int i = 0; i < ModelGame.I.BattleData.OpponentUnits.Count; i++)
                        {
                            var state = ModelGame.I.BattleData.OpponentUnits[i].Fsm.ActiveStateName;
                            canShow &= state != "InitState" && state != "Created";
                        }
                        if (canShow)
                        {
                            _isStandupLearn = true;
                            _isSitLearn = false;
                            _learnTimerIsStart = true;
                            _learnTimerStartTime = Time.realtimeSinceStartup;
                        }
                        else
                        {
                            _isStandupLearn = false;
                            _isSitLearn = false;
                            _learnTimerIsStart = false;
                            _learnTimerStartTime = Time.realtimeSinceStartup;
                            this.TutorialWindow.HideTutorialWindow();
                        }
                    }
                }
                else
                {
                    _isSitLearn = false;
                    this.TutorialWindow.HideTutorialWindow();
                }
            }
        }
    }

    /// <summary>
    /// Turns the pose button into the equivalent gesture: not standing gives SwipeUp and standing
    /// gives SwipeDown. _isSitButton is true only for the duration of this synchronous call.
    /// </summary>
    private void OnSwitchPoseButtonClicked(SwitchPoseButtonClicked msg)
    {
        _isSitButton = true;
        this.OnGUIGesture(ModelGame.I.Player.Pose != Evolution.Protocols.Battle.ChangePose.PoseE.StandUp ? new GUIGesture(GestureManager.GestureType.SwipeUp) : new GUIGesture(GestureManager.GestureType.SwipeDown));
        _isSitButton = false;
    }

    /// <summary>
    /// Returns true in the configured learning location while the fight count is below the limit,
    /// where a limit of 0 means unlimited. For example, with a limit of 3, counts 0 to 2 give true
    /// and 3 gives false. With a limit of 0 it is always true there.
    /// </summary>
    bool IsLearnAvaliable()
    {
        ServerData.Settings settings = ModelGame.I.ServerData.Settings;
        return settings.LearnFightLocation != null && ModelGame.I.CurrentLocation.PersistId == settings.LearnFightLocation.Id && (this.LearnFigthCount < settings.LearnFightLocationFightCount || settings.LearnFightLocationFightCount == 0);
    }

    /// <summary>
    /// Handles swipes from gestures and from the pose button. In the learning location it dismisses
    /// a hint the player has just followed and completes the sit and stand-up tutorials. In any
    /// location a swipe matching the window's direction completes the change-target tutorial.
    /// </summary>
    void OnGUIGesture(GUIGesture msg)
    {
        this.Log("***********GESTURE", msg.GestureType);

        var battleData = ModelGame.I.BattleData;
        if (battleData != null && battleData.PlayerUnit != null)
        {            
            var isLearnAvaliable = IsLearnAvaliable();

            this.Log("***********GESTURE", msg.GestureType, isLearnAvaliable);

            // Diagnostic logging only. It records why learning is unavailable when a learning
            // location is configured.
            if (!isLearnAvaliable)
            {
                var s = ModelGame.I.ServerData.Settings;
                if (s.LearnFightLocation != null)                
                    this.Log("****GGGG", ModelGame.I.CurrentLocation.PersistId, s.LearnFightLocation.Id, this.LearnFigthCount, s.LearnFightLocationFightCount);
            }

            if (isLearnAvaliable)
            {
                if (battleData.PlayerUnit.IsDead)
                {
                    _isStandupLearn = false;
                    _isSitLearn = false;
                    _learnTimerIsStart = false;
                    _learnTimerStartTime = Time.realtimeSinceStartup;
                    this.TutorialWindow.HideTutorialWindow();
                    return;
                }

                // Swiping down while the sit hint is armed counts as following it, and likewise
                // swiping up for the stand-up hint.
                if (_isSitLearn && msg.GestureType == GestureManager.GestureType.SwipeDown)
                {
                    _isSitLearn = false;
                    this.TutorialWindow.HideTutorialWindow();
                }

                if (_isStandupLearn && msg.GestureType == GestureManager.GestureType.SwipeUp)
                {
                    _isStandupLearn = false;
                    this.TutorialWindow.HideTutorialWindow();
                }


                if (msg.GestureType == GestureManager.GestureType.SwipeDown)
                {
                    Log("************GESTURE SIT", this.IsTutorialStarted(TutorialSit), this.IsTutorialFinished(TutorialSit), this.IsTutorialInProgress(TutorialSit));
                }

                // Sitting is enabled on the battle data before the sit tutorial is marked
                // finished. The tutorial must already have been started elsewhere.
                if (msg.GestureType == GestureManager.GestureType.SwipeDown && this.IsTutorialStarted(TutorialSit) && !this.IsTutorialFinished(TutorialSit))
                {
                    battleData.IsPlayerCanSit = true;
                    CommandsStreams.Main.OnNext(new Evolution.Protocols.BattleOut.PauseClicked(true));
                    this.TutorialWindow.HideTutorialWindow();
                    this.FinishTutorial(TutorialSit);
                }


                if (msg.GestureType == GestureManager.GestureType.SwipeUp && this.IsTutorialStarted(TutorialStandup) && !this.IsTutorialFinished(TutorialStandup))
                {
                    CommandsStreams.Main.OnNext(new Evolution.Protocols.BattleOut.PauseClicked(true));
                    this.TutorialWindow.HideTutorialWindow();
                    this.FinishTutorial(TutorialStandup);
                }
            }

            // A second way to finish change-target: any gesture equal to the direction the window
            // is showing. This check runs even outside the learning location.
            if (this.IsTutorialInProgress(TutorialChangeTarget) && msg.GestureType == this.TutorialWindow.Direction)
            {
                this.FinishTutorialChangeTarget();
            }
        }
    }


    /// <summary>
    /// On switching to the Location GUI, if the boss tutorial has never started and the stored
    /// value under the dialog's variable name is true, it starts the tutorial. It then selects and
    /// centres the camera on the first living boss and finishes the tutorial at once. This mirrors
    /// the boss block in OnDialogFinished.
    /// </summary>
    void OnGUIFinishSwitch(GUIFinishSwitch msg)
    {
        if (GUIController.I.CurrentGUI == GUIType.Location && !this.IsTutorialStarted(TutorialFirstBossAttack) && !this.IsTutorialFinished(TutorialFirstBossAttack))
        {
            var firstBossDialog = ModelGame.I.ServerData.SettingsTutorials.DialogTutorialFirstBossTarget;
            if (firstBossDialog != null)
            {
                var dialog = new DialogsController.ShowDialogData
                                                    {
                                                        DialogData                  = firstBossDialog,
                                                        ShowOnlyOnGui               = new[]{ GUIType.Location, GUIType.MainMap }
                                                    };

                if (ModelGame.I.Values.Get<bool>(dialog.DialogVarName, false))
                {
                    // StartTutorial fails while another tutorial runs. The check then simply
                    // repeats on the next GUI switch.
                    if (this.StartTutorial(TutorialFirstBossAttack))
                    {
                        var unit = ModelGame.I.CurrentLocation.UnitGroups.Find(x => x.IsBoss && !x.IsDead);
                        if (unit != null)
                        {
                            var npc = LocationMapController.I.GetUnit(unit);
                            if (npc != null)
                            {
                                npc.Init(npc.Data);
                                LocationMapController.I.SelectActor(npc);
                                LocationMapController.I.MoveCamera(npc.transform.localPosition);
                            }
                        }

                        this.FinishTutorial(TutorialFirstBossAttack);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Compares the finished dialog's id with each tutorial dialog in the settings. The blocks are
    /// independent, not else-if. Most call StartTutorial, which fails while another tutorial runs,
    /// then point the window at a found element. If the element is missing, they finish the
    /// tutorial at once so it cannot stall. Sit, stand-up, shoot, change-target, throw-grenade and
    /// first-grenade instead require a tutorial already started elsewhere.
    /// </summary>
    internal void OnDialogFinished(ServerData.Dialog dialog)
    {
        var id = dialog.Id;
        Log("DIALOGFINISHED", id);
        if (ModelGame.I.ServerData.SettingsTutorials != null)
        {
            var sdb = ModelGame.I.ServerData.SettingsTutorials.DialogTutorialSearchIron;
            // Short-circuiting means StartTutorial, which has side effects, runs only when the id
            // matches.
            if (sdb != null && id == sdb.Id && StartTutorial(TutorialMapButton))
            {
                ModelGame.I.Globe.NewsUpdated();
                var butMap = (MapLeftBottomPanelController)FindObjectOfType(typeof(MapLeftBottomPanelController));
                if (butMap != null)
                {
                    butMap.Invalidate();
                    _isTargeted = true;
                    TutorialWindow.SetTutorialElement(butMap.ButtonMap.gameObject);

                }
                else
                {
                    FinishTutorial(TutorialMapButton);
                    LogWarning("Tutrial Element was not found (MapLeftBottomPanelController)");
                }
            }


            var fgdb = ModelGame.I.ServerData.SettingsTutorials.DialogTutorialFirstGrenade;
            // The grenade target is stored by the delayed callback in StartTutorial. The renamed
            // object's name is what the click handler later compares against grenade sight names.
            if (fgdb != null && id == fgdb.Id && IsTutorialStarted(TutorialFirstGrenade) && _tutorTarget != null)
            {
                _isTargeted = true;
                _tutorTarget.name += "+";
                TutorialWindow.SetTutorialElement(_tutorTarget);
            }


            var terdb = ModelGame.I.ServerData.SettingsTutorials.DialogTutorialTeraforming;
            if (terdb != null && id == terdb.Id && StartTutorial(TutorialTeraform))
            {
                var teraformWindow = Utils.FindObject<LocationTerraformingController>();
                if (teraformWindow != null)
                {
                    teraformWindow.Init();
                    _isTargeted = true;
                    TutorialWindow.SetTutorialElement(teraformWindow.StartButton.gameObject);
                }
                else
                {
                    FinishTutorial(TutorialTeraform);
                    LogWarning("Tutrial Element was not found (LocationTerraformingController)");
                }



            }

            // The task button is activated first. The grid is then repositioned so that the newly
            // visible button gets laid out.
            var lvl4DB = ModelGame.I.ServerData.SettingsTutorials.DialogTutorial4Level;
            if (lvl4DB != null && id == lvl4DB.Id && StartTutorial(Tutorial4Level))
            {
                var fourLvlTree = Utils.FindObject<LocationRigthMenuController>();
                if (fourLvlTree != null)
                {
                    _isTargeted = true;
                    fourLvlTree.TaskButton.gameObject.SetActive(true);
                    TutorialWindow.SetTutorialElement(fourLvlTree.TaskButton.gameObject);
                    fourLvlTree.Grid.Reposition();
                    fourLvlTree.Grid.repositionNow = true;
                }
                else
                {
                    FinishTutorial(Tutorial4Level);
                    LogWarning("Tutrial Element was not found (LocationRigthMenuController)");
                }
            }

            // Finds the map point whose location id equals the dialog condition's target location.
            // _isTargeted doubles as the found flag checked after the loop.
            var mapAllDb = ModelGame.I.ServerData.SettingsTutorials.DialogTutoriaFirstEnterOnMap;
            if (mapAllDb != null && id == mapAllDb.Id && StartTutorial(TutorialFirstEnterOnMap))
            {
                var objs = (MapLocationPoint[])FindObjectsOfType(typeof(MapLocationPoint));

                for (int i = 0; i < objs.Length; i++)
                {
                    // The as-cast yields null for any other condition type, and then no point
                    // matches.
                    var data = mapAllDb.Condition as ServerData.Dialog.FirstEnterOnMap;
                    if (data != null && data.TargetLocation.Id == objs[i].Location.OnMapData.Location.Id)
                    {
                        _isTargeted = true;
                        TutorialWindow.SetTutorialElement(objs[i].gameObject);
                        break;
                    }
                }

                if (!_isTargeted)
                {
                    FinishTutorial(TutorialFirstEnterOnMap);
                    LogWarning("Tutrial Element was not found (MapLocationPoint)");
                }
            }

            // Starts the inventory-button tutorial on the profile button. Finishing it chains into
            // the put-on tutorial through FinishTutorial.
            var pistolDialog = ModelGame.I.ServerData.SettingsTutorials.DialogTutorialPistolPuton;
            if (pistolDialog != null && id == pistolDialog.Id && StartTutorial(TutorialInventoryButton))
            {
                var butMap = (MapLeftBottomPanelController)FindObjectOfType(typeof(MapLeftBottomPanelController));
                if (butMap != null)
                {
                    _isTargeted = true;
                    TutorialWindow.SetTutorialElement(butMap.ButtonProfile.gameObject);                    
                }
                else
                {
                    FinishTutorial(TutorialInventoryButton);
                    LogWarning("Tutrial Element was not found (MapLeftBottomPanelController)");
                }
            }

            // The boss tutorial needs no click. It selects the boss and finishes immediately.
            var firstBossDialog = ModelGame.I.ServerData.SettingsTutorials.DialogTutorialFirstBossTarget;
            if (firstBossDialog != null && firstBossDialog.Id == id && StartTutorial(TutorialFirstBossAttack))
            {
                var unit = ModelGame.I.CurrentLocation.UnitGroups.Find(x => x.IsBoss && !x.IsDead);
                if (unit != null)
                {
                    var npc = LocationMapController.I.GetUnit(unit);
                    if (npc != null)
                    {
                        npc.Init(npc.Data);
                        LocationMapController.I.SelectActor(npc);
                        LocationMapController.I.MoveCamera(npc.transform.localPosition);
                    }
                }

                this.FinishTutorial(TutorialFirstBossAttack);
            }

            // Enables sitting and shows a hand with a swipe and no target element. The bottom-left
            // controller only has to exist. Without it, the tutorial is ended at once with the
            // same pause command.
            var sitDialog = ModelGame.I.ServerData.SettingsTutorials.DialogTutorialSit;
            if (sitDialog != null && sitDialog.Id == id && this.IsTutorialStarted(TutorialSit) && !this.IsTutorialFinished(TutorialSit))
            {
                ModelGame.I.BattleData.IsPlayerCanSit = true;

                var button = Utils.FindObject<BattleBottomLeftController>();
                if (button != null)
                {
                    _isTargeted = true;
                    TutorialWindow.SetTutorialElement(null, true, true);
                }
                else
                {
                    CommandsStreams.Main.OnNext(new Evolution.Protocols.BattleOut.PauseClicked(true));
                    this.FinishTutorial(TutorialSit);
                    LogWarning("Tutrial Element was not found (BattleBottomLeftController)");
                }
            }        

			
			// Same as the sit block but with an upward swipe. It requires the bottom-right
			// controller.
			var standUpDialog = ModelGame.I.ServerData.SettingsTutorials.DialogTutorialStandup;
			if (standUpDialog != null && standUpDialog.Id == id && this.IsTutorialStarted(TutorialStandup) && !this.IsTutorialFinished(TutorialStandup))
			{
                var button = Utils.FindObject<BattleBottomRightController>();
                if (button != null)
                {
                    _isTargeted = true;
                    TutorialWindow.SetTutorialElement(null, true, true, GestureManager.GestureType.SwipeUp);

                }
                else
                {
                    CommandsStreams.Main.OnNext(new Evolution.Protocols.BattleOut.PauseClicked(true));
                    this.FinishTutorial(TutorialStandup);
                    LogWarning("Tutrial Element was not found (BattleBottomRightController)");
                }
			}

            // Shoot targets nothing and finishes as soon as its dialog ends.
            var shootDialog = ModelGame.I.ServerData.SettingsTutorials.DialogTutorialShoot;
            if (shootDialog != null && id == shootDialog.Id && this.IsTutorialStarted(TutorialShoot))
            {                
                CommandsStreams.Main.OnNext(new Evolution.Protocols.BattleOut.PauseClicked(true));
                this.FinishTutorial(TutorialShoot);
            }

            // Targets the weapon button whose order is Second. Clicking it later switches to
            // weapon 1.
            var chageWeaponDialog = ModelGame.I.ServerData.SettingsTutorials.DialogTutorialChangeWeapon;
            if (chageWeaponDialog != null && id == chageWeaponDialog.Id && StartTutorial(TutorialChangeWeapon))
            {
                var button =Utils.FindFirstObject<WeaponButton>(x => x.Order == WeaponButton.WeaponOrder.Second);
                if (button != null)
                {
                    _isTargeted = true;
                    var target = button.gameObject;
                    TutorialWindow.SetTutorialElement(target);
                }
                else
                {
                    FinishTutorial(TutorialChangeWeapon);
                    LogWarning("Tutrial Element was not found (BattleBottomLeftController)");
                }
            }


            // Both the reload indicator and a weapon button must exist. The indicator is the
            // target and starts scaling until the click resets it.
            var reloadDialog = ModelGame.I.ServerData.SettingsTutorials.DialogTutorialReload;
            if (reloadDialog != null && id == reloadDialog.Id && StartTutorial(TutorialReload))
            {
                var reloadIndicator = Utils.FindObject<ReloadIndicatorController>();
                var weaponButton = Utils.FindObject<WeaponButton>();

                if (weaponButton!=null && reloadIndicator != null)
                {
                    _isTargeted = true;
                    var target = reloadIndicator.gameObject;
                    reloadIndicator.StartScaling();
                    TutorialWindow.SetTutorialElement(target, true, false, GestureManager.GestureType.SwipeDown, true);
                }
                else
                {
                    FinishTutorial(TutorialReload);
                    LogWarning("Tutrial Element was not found (BattleBottomRightController || ReloadIndicatorController)");
                }
            }

            // Targets the map button. The click case finishes this tutorial itself before moving
            // the globe.
            var superBossDialog = ModelGame.I.ServerData.SettingsTutorials.TutorialGlobusTrackShow;
            if (superBossDialog != null && superBossDialog.Id == id && StartTutorial(TutorialGlobusTrackShow))
            {
                var butMap = (MapLeftBottomPanelController)FindObjectOfType(typeof(MapLeftBottomPanelController));
                if (butMap != null)
                {
                    _isTargeted = true;
                    TutorialWindow.SetTutorialElement(butMap.ButtonMap.gameObject);
                }
                else
                {
                    FinishTutorial(TutorialGlobusTrackShow);
                    LogWarning("Tutrial Element was not found (MapLeftBottomPanelController)");
                }
            }


            // The sniper sprite's parent object is used as the clickable target.
            var sniperShootDialog = ModelGame.I.ServerData.SettingsTutorials.TutorialSniperShoot;
            if (sniperShootDialog != null && id == sniperShootDialog.Id && StartTutorial(TutorialSniperShoot))
            {
                var bottomRight = FindObjectOfType(typeof(BattleBottomRightController)) as BattleBottomRightController;
                if (bottomRight != null)
                {
                    _isTargeted = true;
                    var gameObject = bottomRight.SpriteSniper.transform.parent.gameObject;
                    TutorialWindow.SetTutorialElement(gameObject);

                }
                else
                {
                    FinishTutorial(TutorialSniperShoot);
                    LogWarning("Tutrial Element was not found (BattleBottomRightController)");
                }
            }

            // The target is looked up by its instantiated-clone name. Completion comes from a tap
            // or a matching gesture, because the click case for this tutorial does nothing.
            var changeTargetDialog = ModelGame.I.ServerData.SettingsTutorials.TutorialChangeTarget;
            if (changeTargetDialog != null && id == changeTargetDialog.Id && IsTutorialStarted(TutorialChangeTarget) && !IsTutorialFinished(TutorialChangeTarget))
            {
                var target = GameObject.Find("TargetThreat(Clone)");
                _isTargeted = true;
                TutorialWindow.SetTutorialElement(target);
            }

            var ldThrowGrenade = ModelGame.I.ServerData.SettingsTutorials.TutorialThrowGrenade;
            // The return leaves the whole method. This is the last block, so no other check is
            // skipped.
            if (ldThrowGrenade != null && id == ldThrowGrenade.Id)
            {
                if (!IsTutorialStarted(TutorialThrowGrenade) || IsTutorialFinished(TutorialThrowGrenade))
                {
                    return;
                }
                // Targets the first ability button holding a grenade with a count above zero. With
                // no such button, or no buttons at all, the tutorial is finished so the battle is
                // not left waiting.
                var objs = FindObjectsOfType(typeof(AbilityButton4));
                if (objs.Length > 0)
                {
                    bool win = false;
                    for (int i = 0; i < objs.Length; i++)
                    {
                        var item = (AbilityButton4)objs[i];
                        if (item.AbilityItem.Type == ServerData.Item.TypeE.Grenade && item.Count > 0)
                        {

                            win = true;
                            var target = item.gameObject;
                            _isTargeted = true;
                            TutorialWindow.SetTutorialElement(target);
                            break;
                        }
                    }

                    if (!win)
                    {

                        LogWarning("Not enought grenades for tutorial");

                        CommandsStreams.Main.OnNext(new Evolution.Protocols.BattleOut.PauseClicked(true));
                        this.FinishTutorial(TutorialThrowGrenade);
                    }
                }
                else
                {
                    LogWarning("Not enought grenades for tutorial");

                    CommandsStreams.Main.OnNext(new Evolution.Protocols.BattleOut.PauseClicked(true));
                    this.FinishTutorial(TutorialThrowGrenade);
                }
            }

        }
    }



    public void FinishAllStartedTutorials()
    {
    }

    /// <summary>
    /// The set ignores duplicates, so adding an existing entry changes nothing.
    /// </summary>
    private void StateAdd(string state)
    {
        _state.Add(state);

    }

    public void FinishAllTutorials()
    {
    }

    /// <summary>
    /// Removing both entries lets StartTutorial run this tutorial again. IsTutorNow and
    /// _currentTutorName are left untouched.
    /// </summary>
    public void ResetTutorial(string tutorName)
    {
        _state.Remove(tutorName + _start);
        _state.Remove(tutorName + _finish);
    }

    /// <summary>
    /// Set only by the delayed first-grenade callback and cleared by both finish methods.
    /// </summary>
    private GameObject _tutorTarget = null;

    /// <summary>
    /// Succeeds only when no tutorial is running and the name has neither entry. For example, with
    /// "TutorialSitStart" present it returns false. It marks the tutorial current and started
    /// before broadcasting TutorialStart. The game is saved only outside battle, when BattleData is
    /// null.
    /// </summary>
    public bool StartTutorial(string tutorName, GameObject tutorTarget = null)
    {
        if (IsTutorNow)
        {
            Log("StartTutorial failed: Some tutor in progress. Current: " + _currentTutorName + ", try started: " + tutorName);
            return false;
        }

        if (!IsTutorialStarted(tutorName) && !IsTutorialFinished(tutorName))
        {
            Log("StartTutorial -> " + tutorName);

            IsTutorNow = true;
            _currentTutorName = tutorName;
            StateAdd(tutorName + _start);

            // The state changes take effect immediately and only the broadcast is delayed by 0.3
            // s. The target is stored inside the delay, which the grenade block of
            // OnDialogFinished depends on.
            if (tutorName == TutorialFirstGrenade)
            {
                Utils.StartDelayedCoroutine(this, 0.3f, () =>
                {
                    CommandsStreams.Main.OnNext(new Evolution.Protocols.BattleOut.PauseClicked(true));
                    CommandsStreams.Main.OnNext(new Evolution.Protocols.Game.TutorialStart(tutorName));
                    _tutorTarget = tutorTarget;
                    ModelGame.I.Dialogs.CheckDialogsGrenadeTutorials();
                });
            }
            else
            {
                CommandsStreams.Main.OnNext(new Evolution.Protocols.Game.TutorialStart(tutorName));
            }

            if (ModelGame.I.BattleData == null)
            {
                ModelGame.I.SaveGame();
            }

            return true;
        }

        Log("StartTutorial false. Tutor already started: " + tutorName);
        return false;
    }

    /// <summary>
    /// True from start onward, including after finish, because the Start entry is kept.
    /// </summary>
    public bool IsTutorialStarted(string tutorName)
    {
        return _state.Contains(tutorName + _start);
    }

    /// <summary>
    /// True only between start and finish. For example, "XStart" alone gives true, while "XStart"
    /// and "XFinish" together give false.
    /// </summary>
    public bool IsTutorialInProgress(string tutorName)
    {
        return _state.Contains(tutorName + _start) && !_state.Contains(tutorName + _finish);
    }

    public bool IsTutorialFinished(string tutorName)
    {
        return _state.Contains(tutorName + _finish);
    }

    /// <summary>
    /// Adds the Finish entry whether or not the tutorial was started. It clears IsTutorNow and
    /// _currentTutorName regardless of which tutorial is named, and performs no chaining.
    /// </summary>
    public void FinishTutorialForce(string tutorName)
    {
        LogWarning("FinishTutorialForce -> " + tutorName);

        IsTutorNow = false;
        _currentTutorName = string.Empty;
        StateAdd(tutorName + _finish);
        _tutorTarget = null;
        _isTargeted = false;

        if (ModelGame.I.BattleData == null)
        {
            ModelGame.I.SaveGame();
        }

        CommandsStreams.Main.OnNext(new Evolution.Protocols.Game.TutorialFinished(tutorName));
    }

    /// <summary>
    /// Acts only when the named tutorial is in progress; otherwise it just logs a warning. Unless
    /// isManualFinish is set, finishing InventoryButton starts InventoryPuton and Step1 starts
    /// Step2. This succeeds because IsTutorNow was cleared above.
    /// </summary>
    public void FinishTutorial(string tutorName, bool isManualFinish = false)
    {
        if (IsTutorialInProgress(tutorName))
        {
            Log("FinishTutorial -> " + tutorName);

            IsTutorNow = false;
            _currentTutorName = string.Empty;
            StateAdd(tutorName + _finish);
            _tutorTarget = null;
            _isTargeted = false;

            if (ModelGame.I.BattleData == null)
            {
                ModelGame.I.SaveGame();
            }

            CommandsStreams.Main.OnNext(new Evolution.Protocols.Game.TutorialFinished(tutorName));

            if (!isManualFinish)
            {
                if (tutorName == TutorialInventoryButton)
                {
                    StartTutorial(TutorialInventoryPuton);
                }

                if (tutorName == TutorialForceWorkshopProductionStep1)
                {
                    StartTutorial(TutorialForceWorkshopProductionStep2);
                }
            }
        }
        else
        {
            LogWarning("FinishTutorial false. Tutor already finished: " + tutorName);
        }
    }

    /// <summary>
    /// Does nothing unless a target is set. Clearing _isTargeted first makes repeated clicks act
    /// only once. After the per-tutorial action it finishes the current tutorial. Where a case has
    /// already finished it, as the globe case does, the trailing call gets an empty name and only
    /// logs a warning.
    /// </summary>
    public void OnCurrentTutorialElementClick(GameObject sender)
    {
        LogWarning(">> tutors: OnCurrentTutorialElementClick: " + _currentTutorName + " -> Is Targeted: " + _isTargeted);

        if (_isTargeted)
        {
            _isTargeted = false;
            switch (_currentTutorName)
            {
                case TutorialInventoryButton:
                {
                    // Opens the weapon tab and picks the first new, unequipped pistol at or below
                    // the player's level. If none qualifies, null is still sent as the scroll
                    // target and the shown item.
                    ProfileController2.CurrentTab.OnNext(ProfileTab.Weapon);

                    UniqueItem r = null;

                    foreach (var item in ModelGame.I.ServerData.AllUniqueItemsInGame)
                    {
                        if (!item.IsPuton && item.IsNew && item.Item.GetWeaponType() == WeaponE.Pistol && item.Item.Level <= (int)ModelGame.I.Player.Level.CurrentValue)
                        {
                            r = item;
                            break;
                        }
                    }

                    InventoryController2.ScrollTarget = r;
                    InventoryController2.ShowItemChan.OnNext(new ShowItemMessage(r));
                    break;
                }
                case TutorialInventoryPuton:
                {
                    // The true argument includes inactive children, so every draggable content
                    // under the clicked element is enabled.
                    var contents = sender.GetComponentsInChildren<ProfileDraggableContents>(true);
                    foreach (var content in contents)
                    {
                        content.enabled = true;
                    }
                    break;
                }
                case TutorialFirstGrenade:
                {
                    CommandsStreams.Main.OnNext(new Evolution.Protocols.BattleOut.PauseClicked(true));
                    // Finds the grenade controller whose sight has the clicked object's name. It
                    // simulates the sight's click, reports the grenade id read from the state
                    // machine's "GrenadeId" value, and fires "UserTap".
                    var controllers = (GrenadeController[])FindObjectsOfType(typeof(GrenadeController));

                    for (int i = 0; i < controllers.Length; i++)
                    {
                        if (controllers[i].SightGameObject.name == sender.name)
                        {
                            controllers[i].SightGameObject.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);

                            CommandsStreams.Main.OnNext(new Evolution.Protocols.BattleOut.GrenadeRejected(controllers[i].Fsm.Fsm.GetFsmInt("GrenadeId").Value));
                            controllers[i].Fsm.Fsm.Event("UserTap");
                            break;
                        }
                    }
                    break;
                }
                case TutorialSit:
                {
                    break;
                }
                case TutorialStandup:
                {
                    // Sends a shot press ten frames later instead of immediately.
                    CommandsStreams.Main.OnNext(new Evolution.Protocols.BattleOut.PauseClicked(true));
                    const int frames = 10;
                    this.StartCoroutine(Utils.DoFramesLater(this, frames, () => CommandsStreams.Main.OnNext(new Evolution.Protocols.BattleOut.ShotButtonDown())));
                    break;
                }
                case TutorialChangeWeapon:
                {
                    // The weapon switch is sent two frames after the pause command.
                    CommandsStreams.Main.OnNext(new Evolution.Protocols.BattleOut.PauseClicked(true));
                    const int frames = 2;
                    this.StartCoroutine(Utils.DoFramesLater(this, frames, () => CommandsStreams.Main.OnNext(new Evolution.Protocols.BattleOut.SwitchWeaponButtonClicked(1))));
                    break;
                }
                case TutorialReload:
                {     
                    // Stops the indicator's scaling, if the indicator still exists, then lets the
                    // player reload and requests a full reload.
                    var reloadIndicator = Utils.FindObject<ReloadIndicatorController>();
                    if (reloadIndicator!=null)
                    {
                        reloadIndicator.ResetScaling();
                    }
                    CommandsStreams.Main.OnNext(new Evolution.Protocols.BattleOut.PauseClicked(true));
		            ModelGame.I.BattleData.SetPausePlayerReload(false);
                    CommandsStreams.Main.OnNext(new FullReloadClicked(true));		                
                    break;
                }
                case TutorialGlobusTrackShow:
                {
                    this.FinishTutorial(TutorialGlobusTrackShow);
                    // The implicit bool check on the globe controller also rejects a destroyed
                    // instance.
                    if (GlobeUIController.I && ModelGame.I.Globe.GeoPointSuperBoss != null)
                    {
                        ModelGame.I.Globe.NotifyChanged();
                        GlobeUIController.I.GotoGeoPoint(ModelGame.I.Globe.GeoPointSuperBoss);
                    }
                    break;
                }
                case TutorialSniperShoot:
                {
                    CommandsStreams.Main.OnNext(new Evolution.Protocols.BattleOut.PauseClicked(true));
                    CommandsStreams.Main.OnNext(new GUIBeginSniperShot()); 
                    break;
                }
                case TutorialChangeTarget:
                {
                    //да ничо не нажимается надо просто менять цель, а для этого есть штук 5 способов

                    break;
                }
                case TutorialThrowGrenade:
                {
                    // Repeats the grenade search at click time. If no grenade remains, no ability
                    // command is sent, but the tutorial still finishes below.
                    CommandsStreams.Main.OnNext(new Evolution.Protocols.BattleOut.PauseClicked(true));
                    var objs = FindObjectsOfType(typeof(AbilityButton4));
                    ServerData.Item selectedItem = null;

                    for (int i = 0; i < objs.Length; i++)
                    {
                        var item = (AbilityButton4)objs[i];
                        if (item.AbilityItem.Type == ServerData.Item.TypeE.Grenade && item.Count > 0)
                        {
                            selectedItem = item.AbilityItem;
                            break;
                        }
                    }
                    if (selectedItem != null)
                    {
                        CommandsStreams.Main.OnNext(new GUIAbilityCommand(selectedItem));
                    }
                    break;
                }
                default:
                {
                    LogWarning(">> OnCurrentTutorialElementClick: unhandled tutor element click" + _currentTutorName);
                    break;
                }
            }

            FinishTutorial(_currentTutorName);
        }
    }

    /// <summary>
    /// Returns a copy, so changes by the caller do not reach the live set.
    /// </summary>
    public HashSet<string> GetStatesForSave()
    {
        HashSet<string> tempState = new HashSet<string>(_state);

        return tempState;
    }

    /// <summary>
    /// Copies the loaded set. IsTutorNow and the current name are not restored from it.
    /// </summary>
    public void LoadStates(HashSet<string> hash)
    {
        _state = new HashSet<string>(hash);
    }

    /// <summary>
    /// _isSitLearn and _isStandupLearn mark which pose hint is armed. _hasRed reflects whether any
    /// entry in _redCount is true.
    /// </summary>
    bool _isSitLearn = false;
    bool _isStandupLearn = false;
    bool _hasRed = false;
    bool _isSitButton = false;
    readonly Dictionary<int, bool> _redCount = new Dictionary<int, bool>();
    /// <summary>
    /// The timer uses realtimeSinceStartup, which ignores Time.timeScale, so the hint delay still
    /// runs when the game is slowed or paused through time scale.
    /// </summary>
    private bool _learnTimerIsStart;
    private float _learnTimerStartTime;

    /// <summary>
    /// Runs every frame. It cancels an armed stand-up hint if any opponent has returned to an
    /// initial state, and drops hints in sniper mode. Once the timeout expires, it shows the armed
    /// hint if its conditions still hold.
    /// </summary>
    public void Update()
    {
        if (!TutorialsController.Enabled || ModelGame.I == null)
        {
            return;
        }
        var serverData = ModelGame.I.ServerData;
        var battleData = ModelGame.I.BattleData;


        // Repeats the opponent-state check from OnUnitOutline, because opponents can re-enter
        // those states after the hint was armed.
        if (this._isStandupLearn && !this._hasRed && this.IsLearnAvaliable() && battleData != null && battleData.PlayerUnit.Model.Pose == Evolution.Protocols.Battle.ChangePose.PoseE.Sit)
        {
            bool canShow = true;
            for (int i = 0; i < battleData.OpponentUnits.Count; i++)
            {
                var state = battleData.OpponentUnits[i].Fsm.ActiveStateName;
                canShow &= state != "InitState" && state != "Created";
            }
            if (!canShow)
            {
                _isStandupLearn = false;
                _isSitLearn = false;
                _learnTimerIsStart = false;
                _learnTimerStartTime = Time.realtimeSinceStartup;
                this.TutorialWindow.HideTutorialWindow();
            }
        }

        // убираем с экрана подсказки туторила для обучения незря.
        if (BattleSniperController.I != null && BattleSniperController.I.IsSniperModeOn)
        {
            if (this._isSitLearn || this._isStandupLearn)
            {
                _isStandupLearn = false;
                _isSitLearn = false;
                I.TutorialWindow.HideTutorialWindow();
            }
        }

        // LearnTimeout is in milliseconds, so 3000 fires 3.0 s after arming. The flag is cleared
        // first, so the timer fires once. If the pose or outlines have changed by then, no hint is
        // shown until it is armed again.
        if (_learnTimerIsStart && Time.realtimeSinceStartup - _learnTimerStartTime >= serverData.Settings.LearnTimeout / 1000f)
        {
            this._learnTimerIsStart = false;

            if (this._isSitLearn && battleData != null && battleData.PlayerUnit.Model.Pose == Evolution.Protocols.Battle.ChangePose.PoseE.StandUp && this._hasRed)
            {
                // The sit hint shows a swipe with no target and no hand, using the default
                // downward direction. The stand-up hint below uses SwipeUp.
                this.TutorialWindow.SetTutorialElement(null, false, true);
            }
            else if (this._isStandupLearn && battleData != null && battleData.PlayerUnit.Model.Pose == Evolution.Protocols.Battle.ChangePose.PoseE.Sit && !this._hasRed)
            {
                this.TutorialWindow.SetTutorialElement(null, false, true, GestureManager.GestureType.SwipeUp);
            }
        }
    }
}
