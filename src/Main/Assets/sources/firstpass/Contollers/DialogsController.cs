/*
 * Queues scripted NPC dialogs and tutorial prompts and shows them one entry at a time. Handlers
 * subscribed in Awake on CommandsStreams.Main, and the public Check methods called from elsewhere,
 * look up a ServerData dialog by its condition type. They enqueue it with AddDialog, which filters
 * out duplicates, dialogs the goals mark outdated and show-once dialogs already seen, and then
 * call OnDialogClosed, which pumps the queue and hands the next entry to GUIController. Each later
 * DialogClosed message pumps the next entry; a finished dialog is removed, its id is saved in
 * ModelGame.I.Values, and a DialogFinished message triggers goals, pauses and the GUI dequeue.
 * Radio dialogs wait in a separate list until ShowRadioDialog moves one in, and the main queue can
 * be saved to a string and restored from it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Assets.Plugins.Common;
using static Assets.Plugins.GameModel.ModelWarehouse;
using Assets.Plugins.TiledLocation;
using static Assets.Plugins.TiledLocation.MaskSpaceModel;
using Evolution;
using Evolution.Battle.LocalServer;
using Evolution.GameModel;
using Evolution.GameModel.Technologies;
using Evolution.Protocols;
using Evolution.Protocols.Battle;
using Evolution.Protocols.BattleOut;
using Evolution.Protocols.Game;
using Evolution.Protocols.Locations;
using ServerData;
using UnityEngine;
using Yarx;
using Condition = ServerData.Dialog.TutorialThrowGrenade;

/// <summary>
/// Awake must run before any handler or Check method, because it creates RadioDialogs and both
/// subscription sets.
/// </summary>
internal class DialogsController : MonoBehaviour
{
    /// <summary>
    /// Values key holding the id of the last non-battle dialog whose first entry was shown; a
    /// mismatch with VarNameDialogFinished marks an interrupted dialog, which CheckAllDialogs
    /// re-queues and which AddDialog lets through the show-once filter.
    /// </summary>
    private const string VarNameDialogStarted = "DialogStarted";
    /// <summary>
    /// Values key holding the id of the last non-battle dialog removed from the queue after its
    /// final entry.
    /// </summary>
    private const string VarNameDialogFinished = "DialogFinished";
    /// <summary>
    /// Prefix of the per-dialog shown flag; ShowDialogData.GetDialogVarName appends the dialog id,
    /// so dialog 42 gets "dialog_condition_shown_42".
    /// </summary>
    private const string VarNameDialog = "dialog_condition_shown_";
    /// <summary>
    /// Separates ShowDialogData records in the saved string; records use "***" and ";" internally,
    /// so this character must not appear inside them.
    /// </summary>
    private const string _dialogsSeparator = "|";
    /// <summary>
    /// Main queue, scanned front to back by OnDialogClosed; a dialog leaves it only once all its
    /// entries have been shown.
    /// </summary>
    private readonly List<ShowDialogData> _dialogs = new List<ShowDialogData>();
    /// <summary>
    /// Dialog ids waiting to be queued; CheckAllDialogs consumes only the first one per call.
    /// </summary>
    internal readonly List<int> DangledDialogs = new List<int>();
    private CompositeDisposable _subscriptions;
    /// <summary>
    /// Static, so it is shared by every instance; each Awake replaces it with a new set, and
    /// DisposeBattleTutSubs disposes whichever set is current.
    /// </summary>
    private static CompositeDisposable _battleTutSubs;
    /// <summary>
    /// Set for each entry in OnDialogClosed and passed to HideDialog when that entry is clicked.
    /// </summary>
    private bool _isNeedOutro;
    /// <summary>
    /// Overwritten by every AddDialog call and cleared by ShowRadioDialog; OnGUIDialogClicked reads
    /// it to choose how to hide the text.
    /// </summary>
    private bool _questionsMode;
    /// <summary>
    /// One-shot flag: the next entry shown takes it as its questions mode and then resets it to
    /// false.
    /// </summary>
    private bool _hideQuestions;
    /// <summary>
    /// _lastSide is the side of the entry just shown, and _currentSide is the side of the entry
    /// after it; OnGUIDialogClicked compares the two.
    /// </summary>
    private GUIController.DialogSide _lastSide;
    private GUIController.DialogSide _currentSide;
    /// <summary>
    /// When set, AddDialog rejects every dialog and OnDialogClosed shows nothing.
    /// </summary>
    internal bool DontShowDialogs;
    /// <summary>
    /// While true, Update re-runs OnGUISniperShotReady every frame until the sniper prompt is
    /// queued or cannot be.
    /// </summary>
    private bool _sniperShootReady;
    /// <summary>
    /// False until the first GUI switch after start or Restart runs the full CheckAllDialogs; later
    /// switches run a shorter set of checks.
    /// </summary>
    private bool _checkDialogsInLoad;
    /// <summary>
    /// Loaded once from Resources and reused; _back is the instance shown behind the dialog text
    /// and destroyed when no entry is on screen.
    /// </summary>
    private GameObject _backPrefab;
    private GameObject _back;
    /// <summary>
    /// Frame in which OnDialogClosed last advanced a non-empty queue, so several pumps within one
    /// frame show only one entry.
    /// </summary>
    private int _frameNumber;

    /// <summary>
    /// Only disposes the set; the field keeps the disposed set until the next Awake assigns a new
    /// one.
    /// </summary>
    public void DisposeBattleTutSubs()
    {
        if (_battleTutSubs != null) _battleTutSubs.Dispose();
    }

    /// <summary>
    /// Drops both subscription sets, so no stream handler runs on a destroyed component.
    /// </summary>
    public void OnDestroy()
    {
        DisposeBattleTutSubs();
        Utils.DisposeAndSetNull(ref _subscriptions);
    }

    /// <summary>
    /// Battle-tutorial handlers go into the static set and everything else into the instance set;
    /// OnDestroy disposes both.
    /// </summary>
    public void Awake()
    {
        _sniperShootReady = false;
        // Created here rather than at the declaration, so AddDialog and Restart depend on Awake
        // having run.
        RadioDialogs = new List<ShowDialogData>();
        _battleTutSubs = new CompositeDisposable();
        _battleTutSubs.Add(CommandsStreams.Main.Subscribe<Threat>(OnThreat));
        _battleTutSubs.Add(CommandsStreams.Main.Subscribe<UnitOutline>(OnUnitOutline));
        _battleTutSubs.Add(CommandsStreams.Main.Subscribe<BattleFullPause>(OnBattleFullPause));
        _battleTutSubs.Add(CommandsStreams.Main.Subscribe<GUISniperShotReady>(OnGUISniperShotReady));
        _battleTutSubs.Add(CommandsStreams.Main.Subscribe<RunFinished>(OnRunFinished));
        _battleTutSubs.Add(CommandsStreams.Main.Subscribe<SwitchWeapon>(OnSwitchWeapon));
        _battleTutSubs.Add(CommandsStreams.Main.Subscribe<ChangePose>(OnChangePose));
        _battleTutSubs.Add(CommandsStreams.Main.Subscribe<SetTarget>(OnSetTarget));
        _subscriptions = new CompositeDisposable();
        _subscriptions.Add(CommandsStreams.Main.Subscribe<DialogClosed>(OnDialogClosed));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<GUIDialogClicked>(OnGUIDialogClicked));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<GUIFinishSwitch>(OnGUIFinishSwitch));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<FinishBattle>(OnFinishBattle));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<StartBattle>(OnStartBattle));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<DialogFinished>(OnDialogFinished));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<LocationExplorerEvent>(OnLocationExplorerEvent));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<BuildingPolygonEvent>(OnBuildingPolygonEvent));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<ModalLeveBoxFinished>(OnModalLeveBoxFinished));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<ModelTechTreeEvent>(OnModelTechTreeEvent));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<UniqueItemEvent>(OnUniqueItemEvent));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<QuestManagerEvent>(OnQuestManagerEvent));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<CameraStateChanged>(OnCameraStateChanged));
    }

    /// <summary>
    /// A pending sniper prompt from an earlier battle is dropped at battle start, and again at
    /// battle end.
    /// </summary>
    private void OnStartBattle(StartBattle obj)
    {
        _sniperShootReady = false;
    }

    /// <summary>
    /// Reacts only when the player's own unit finishes a run.
    /// </summary>
    private void OnRunFinished(RunFinished obj)
    {
        if (obj.UnitId != ModelGame.I.BattleData.PlayerUnit.Id)
            return;
        if (GUIController.I == null)
            return;
        // Waits half a second on GUIController.I, then tries the shoot tutorial first; the grenade
        // tutorial is considered only when the shoot dialog is not queued.
        Utils.StartDelayedCoroutine(GUIController.I, 0.5f, () =>
        {
            if (CheckShootTutorial())
                return;
            if (TutorialsController.I.IsTutorialStarted("TutorialThrowGrenade") ||
                TutorialsController.I.IsTutorialFinished("TutorialThrowGrenade"))
                return;
            // The grenade tutorial needs at least three living opponents; for example, two living
            // opponents out of four is not enough.
            if (ModelGame.I.BattleData.OpponentUnits.Count(x => !x.IsDead) < 3)
                return;
            // Condition is the alias for Dialog.TutorialThrowGrenade. The current fight counts, so
            // with FightsCount 2 a dialog requiring FightCount 3 qualifies, because 2 + 1 >= 3.
            var dlg =
                ModelGame.I.ServerData.Dialogs.Values.FirstOrDefault(
                    x =>
                        x.Condition is Condition &&
                        ModelGame.I.FightsCount + 1 >= (x.Condition as Condition).FightCount);
            // The tutorial start and the pause are published only when the dialog was actually
            // queued; OnDialogClosed(null) then shows its first entry.
            if (AddDialog(dlg, true))
            {
                TutorialsController.I.StartTutorial("TutorialThrowGrenade");
                CommandsStreams.Main.OnNext(new PauseClicked(true));
                OnDialogClosed(null);
            }
        });
    }

    /// <summary>
    /// Reacts only to the start of an assault quest, and not while the GUI is invalid, on the main
    /// menu or in the story window.
    /// </summary>
    private void OnQuestManagerEvent(QuestManagerEvent msg)
    {
        if (msg.EventType == QuestManagerEvent.EventTypeE.StartAssaultQuest)
        {
            if (GUIController.I.CurrentGUI == GUIType.Invalid)
                return;
            if (GUIController.I.CurrentGUI == GUIType.MainMenu)
                return;
            if (GUIController.I.CurrentGUI == GUIType.StoryWindow)
                return;
            var dlg =
                ModelGame.I.ServerData.Dialogs.Values.FirstOrDefault(
                    x => x.Condition is Dialog.FirstQuestEvent);
            if (AddDialog(dlg))
            {
                OnDialogClosed(null);
            }
        }
    }

    /// <summary>
    /// An added technology item can queue two dialogs: the TechNew dialog for the first technology
    /// whose conditions list the item, and, below, a LootItemTake dialog matched by item id.
    /// </summary>
    private void OnUniqueItemEvent(UniqueItemEvent msg)
    {
        if (msg.Item.Item.Type == Item.TypeE.Technology)
        {
            if (msg.EventType == UniqueItemEvent.EventTypeE.Added)
            {
                var tcl = ModelGame.I.TechTree.GetItemConditionList(msg.Item.Item, SelectionType.All);
                // Only the owner of the first condition is used; an empty list means no technology
                // dialog.
                var tech = tcl.Count <= 0 ? null : tcl[0].Owner;
                if (tech != null)
                {
                    var dlg =
                        ModelGame.I.ServerData.Dialogs.Values.FirstOrDefault(
                            x => x.Condition is Dialog.TechNew && (x.Condition as Dialog.TechNew).Technology.Id == tech.Id);
                    if (AddDialog(dlg))
                    {
                        OnDialogClosed(null);
                    }
                }
            }
        }
        // Runs for every added item, technologies included, so one event may queue both dialogs.
        if (msg.EventType == UniqueItemEvent.EventTypeE.Added)
        {
            var dlg =
                ModelGame.I.ServerData.Dialogs.Values.FirstOrDefault(
                    x => x.Condition is Dialog.LootItemTake && (x.Condition as Dialog.LootItemTake).Item.Id == msg.Item.Item.Id);
            if (AddDialog(dlg))
            {
                OnDialogClosed(null);
            }
        }
    }

    /// <summary>
    /// Each technology has two dialogs: TechReady when its conditions complete, and TechLearned
    /// when it is finished.
    /// </summary>
    private void OnModelTechTreeEvent(ModelTechTreeEvent msg)
    {
        if (msg.EventType == ModelTechTreeEvent.EventTypeE.ConditionsCompleted)
        {
            var dlg =
                ModelGame.I.ServerData.Dialogs.Values.FirstOrDefault(
                    x => x.Condition is Dialog.TechReady && (x.Condition as Dialog.TechReady).Technology.Id == msg.Tech.Id);
            if (AddDialog(dlg))
            {
                OnDialogClosed(null);
            }
        }
        if (msg.EventType == ModelTechTreeEvent.EventTypeE.TechCompleted)
        {
            var dlg =
                ModelGame.I.ServerData.Dialogs.Values.FirstOrDefault(
                    x => x.Condition is Dialog.TechLearned && (x.Condition as Dialog.TechLearned).Technology.Id == msg.Tech.Id);
            if (AddDialog(dlg))
            {
                OnDialogClosed(null);
            }
        }
    }

    /// <summary>
    /// Only a resurrected bot qualifies. This dialog publishes PauseClicked(false) when queued, and
    /// FireDialogFinished publishes PauseClicked(true) when it ends.
    /// </summary>
    internal void TryShowRessurectedDialog(UnitBattleData unit)
    {
        if (unit.Summoned == UnitBattleData.SummonedE.Ressurected
            && unit.Model.Role == ModelUnit.RoleE.Bot)
        {
            var dlg = FindFirstDialogWithCondition<Dialog.FirstRessurectedBot>();
            if (AddDialog(dlg, true))
            {
                CommandsStreams.Main.OnNext(new PauseClicked(false));
                OnDialogClosed(null);
            }
        }
    }

    /// <summary>
    /// Returns true only when a self-destructing opponent is present and its dialog was queued;
    /// that result stops the else-if chain in OnSetTarget.
    /// </summary>
    private bool TryShowBomberDialog()
    {
        var unit = ModelGame.I.BattleData.OpponentUnits.Find(x => x.Model.IsKillSelfAfterAttack);
        if (unit != null)
        {
            Dialog dlg = FindFirstDialogWithCondition<Dialog.BomberEnter>();
            if (AddDialog(dlg, true))
            {
                CommandsStreams.Main.OnNext(new PauseClicked(true));
                OnDialogClosed(null);
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Returns the first dialog in ServerData.Dialogs whose Condition is of type T, or null when
    /// there is none.
    /// </summary>
    internal static Dialog FindFirstDialogWithCondition<T>() where T : class
    {
        var dlg = ModelGame.I.ServerData.Dialogs.Values.FirstOrDefault(x => IsDialogCondtion<T>(x));
        return dlg;
    }

    private static bool IsDialogCondtion<T>(Dialog x) where T : class
    {
        return x.Condition is T;
    }

    /// <summary>
    /// Queues the armored-target dialog only when some opponent is armored and no opponent is a
    /// boss.
    /// </summary>
    private bool TryShowArmoredDialog()
    {
        var unit = ModelGame.I.BattleData.OpponentUnits.Find(x => x.Model.IsArmored);
        if (unit != null)
        {
            //если вражина сам является босом...
            var boss = ModelGame.I.BattleData.OpponentUnits.Find(x => x.Model.IsBoss);
            if (boss == null)
            {
                Dialog dlg = FindFirstDialogWithCondition<Dialog.FirstArmoredTarget>();
                if (AddDialog(dlg, true))
                {
                    CommandsStreams.Main.OnNext(new PauseClicked(true));
                    OnDialogClosed(null);
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Like the resurrected-bot dialog, it publishes PauseClicked(false) when queued and gets
    /// PauseClicked(true) from FireDialogFinished when it ends.
    /// </summary>
    internal bool TryShowGuardianDialog()
    {
        var unit = ModelGame.I.BattleData.OpponentUnits.Find(x => x.IsGuardian);
        if (unit != null)
        {

            Dialog dlg = FindFirstDialogWithCondition<Dialog.FirstGuardian>();
            if (AddDialog(dlg, true))
            {
                CommandsStreams.Main.OnNext(new PauseClicked(false));
                OnDialogClosed(null);
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// When the player sets a target, at most one of the sniper prompt, the bomber dialog or the
    /// armored dialog is tried, in that order.
    /// </summary>
    private void OnSetTarget(SetTarget obj)
    {
        if (obj.UnitId == ModelGame.I.BattleData.PlayerUnit.Id)
        {
            if (_sniperShootReady)
            {
                OnGUISniperShotReady(null);
            }
            else if (TryShowBomberDialog())
            {

            }
            else if (TryShowArmoredDialog())
            {

            }
        }
        else
        {
            // A target set by any other unit can trigger the commander dialog, but only outside
            // PvP and only when an opponent is a group captain.
            if (ModelGame.I.BattleData == null) return;
            if (ModelGame.I.BattleData.IsPvP) return;
            var opp = ModelGame.I.BattleData.OpponentUnits.Find(x => x.Model.InGroupType == UnitInGroup.TypeE.Capitan);
            if (opp == null) return;

            var dlg =
                ModelGame.I.ServerData.Dialogs.Values.FirstOrDefault(x => x.Condition is Dialog.CommanderEnter);
            if (AddDialog(dlg, true))
            {
                CommandsStreams.Main.OnNext(new PauseClicked(true));
                OnDialogClosed(null);
            }
        }
    }

    /// <summary>
    /// Standing up can make the player ready for the sniper prompt, so a pending prompt is
    /// re-checked.
    /// </summary>
    private void OnChangePose(ChangePose obj)
    {
        BattleData battleData = ModelGame.I.BattleData;
        if (battleData != null &&
            battleData.PlayerUnit != null &&
            obj.UnitId == battleData.PlayerUnit.Id &&
            obj.Pose == ChangePose.PoseE.StandUp &&
            _sniperShootReady)
        {
            OnGUISniperShotReady(null);
        }
    }

    /// <summary>
    /// Switching weapons re-checks a pending sniper prompt in the same way.
    /// </summary>
    private void OnSwitchWeapon(SwitchWeapon obj)
    {
        if (obj.UnitId == ModelGame.I.BattleData.PlayerUnit.Id)
        {
            if (_sniperShootReady)
                OnGUISniperShotReady(null);
        }
    }

    /// <summary>
    /// The adrenaline dialog can be queued only in the close-range camera state, on a unit that can
    /// use adrenaline, with the player carrying a second in-battle weapon.
    /// </summary>
    private void OnCameraStateChanged(CameraStateChanged msg)
    {
        if (msg.State != CameraStateChanged.CameraState.BotOnNearDistance)
            return;

        if (msg.Unit != null && msg.Unit.Model.IsAdrenalineAvailable)
        {
            var player = ModelGame.I.Player;
            if (player != null && player.SecondInBattleWeaponParams != null)
            {
                Dialog dlg = FindFirstDialogWithCondition<Dialog.Adrenaline>();
                if (dlg == null) return;
                if (AddDialog(dlg, true))
                {
                    CommandsStreams.Main.OnNext(new PauseClicked(true));
                    OnDialogClosed(null);
                    // The result is written back into the message, so its publisher can read
                    // whether the dialog was queued; when no such dialog is configured, the
                    // message is left unchanged.
                    msg.AdrenalineDialogShowed = true;
                }
                else
                {
                    msg.AdrenalineDialogShowed = false;
                }
            }
        }
    }

    /// <summary>
    /// Called from Update every frame while _sniperShootReady is set, so it polls until every
    /// condition holds.
    /// </summary>
    private void OnGUISniperShotReady(GUISniperShotReady obj)
    {
        // Returns without touching _sniperShootReady once the tutorial has started or finished.
        if (TutorialsController.I.IsTutorialFinished("TutorialSniperShoot") ||
            TutorialsController.I.IsTutorialStarted("TutorialSniperShoot"))
            return;

        _sniperShootReady = true;
        if (ModelGame.I.BattleData != null && ModelGame.I.BattleData.PlayerUnit != null)
        {
            // The player unit is looked up among the left-side units of BattleController.
            var unit =
                BattleController.I.Players[ArenaSideE.Left].Units.FirstOrDefault(
                    u => ModelGame.I.BattleData.PlayerUnit.Id == u.Id);
            if (unit == null) return;
            // Waits while the player sits, has no ammo, lacks battle data, or has a state machine
            // outside "SelectAction"; returning here leaves the flag set for the next frame.
            if (unit.Pose == ChangePose.PoseE.Sit ||
                unit.Ammo <= 0 ||
                unit.Model == null ||
                unit.Model._unitBattleData == null ||
                unit.Model._unitBattleData.Fsm == null ||
                unit.Model._unitBattleData.Fsm.ActiveStateName != "SelectAction")
                return;

            // Requires the player's current target to be a living opponent at near distance.
            var seenTarget =
                ModelGame.I.BattleData.OpponentUnits.FirstOrDefault(
                    u =>
                        u.Id == ModelGame.I.BattleData.PlayerUnit._currentTargetId &&
                        u.Distance == MoveToDistance.DistanceE.Near && !u.IsDead);
            if (seenTarget == null)
                return;

            var dlg =
                ModelGame.I.ServerData.Dialogs.Values.FirstOrDefault(x => x.Condition is Dialog.TutorialSniperShoot);
            if (AddDialog(dlg, true))
            {
                // Clearing the flag stops the polling once the dialog is queued.
                _sniperShootReady = false;
                TutorialsController.I.TutorialWindow.HideTutorialWindow();
                OnDialogClosed(null);
                CommandsStreams.Main.OnNext(new PauseClicked(true));
            }
            else if (dlg == null)
            {
                // не загружены туториалы

                _sniperShootReady = false;
            }
        }
    }

    /// <summary>
    /// Only a pause being switched on leads to the reload tutorial check.
    /// </summary>
    private void OnBattleFullPause(BattleFullPause msg)
    {
        if (!msg.Enabled) return;
        //режим перезарядки
        CheckDialogTutorialReload();
    }

    private void CheckDialogTutorialReload()
    {
        if (TutorialsController.I.IsTutorialFinished("TutorialReload") ||
            TutorialsController.I.IsTutorialStarted("TutorialReload"))
            return;

        // Uses the same fight-count rule as the grenade tutorial: the current fight counts, so
        // FightsCount + 1 is compared with the condition's FightCount.
        var dlg =
            ModelGame.I.ServerData.Dialogs.Values.FirstOrDefault(
                x => x.Condition is Dialog.TutorialReload &&
                     ModelGame.I.FightsCount + 1 >= (x.Condition as Dialog.TutorialReload).FightCount);
        if (AddDialog(dlg, true))
        {
            // The reload pause on the battle data is set only when the dialog was queued.
            ModelGame.I.BattleData.SetPausePlayerReload(true);

            CommandsStreams.Main.OnNext(new PauseClicked(true));
            OnDialogClosed(null);
        }
    }

    /// <summary>
    /// Если нажал кнопу шута, показать диалог, пауза
    /// </summary>
    public bool CheckShootTutorial()
    {
        // Returns true only when the shoot dialog was queued and its tutorial started;
        // OnRunFinished uses this to skip the grenade tutorial.
        if (TutorialsController.I.IsTutorialFinished("TutorialShoot") ||
            TutorialsController.I.IsTutorialStarted("TutorialShoot"))
            return false;

        var dlg =
            ModelGame.I.ServerData.Dialogs.Values.FirstOrDefault(x => x.Condition is Dialog.TutorialShoot);
        if (AddDialog(dlg, true))
        {
            TutorialsController.I.StartTutorial("TutorialShoot");
            CommandsStreams.Main.OnNext(new PauseClicked(true));
            OnDialogClosed(null);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Offered only when the player's second weapon is automatic; ModelGame.I.Player must not be
    /// null here.
    /// </summary>
    public void CheckChangeWeaponTutorial()
    {
        var player = ModelGame.I.Player;
        if (!TutorialsController.I.IsTutorialFinished("TutorialChangeWeapon") &&
            !TutorialsController.I.IsTutorialStarted("TutorialChangeWeapon") &&
            player.SecondWeaponParams != null &&
            player.SecondWeaponParams.IsAutomatic)
        {
            var dlg =
                ModelGame.I.ServerData.Dialogs.Values.FirstOrDefault(x => x.Condition is Dialog.TutorialChangeWeapon);
            if (AddDialog(dlg, true))
            {
                OnDialogClosed(null);
                CommandsStreams.Main.OnNext(new PauseClicked(true));
            }
        }
    }

    /// <summary>
    /// Only a threat being switched on matters.
    /// </summary>
    private void OnThreat(Threat obj)
    {
        if (obj.On)
        {
            BattleData battleData = ModelGame.I.BattleData;

            Settings settings = ModelGame.I.ServerData.Settings;
            // On the learning-fight location a threat drives the stand-up tutorial; elsewhere it
            // may drive the change-target tutorial.
            if (settings.LearnFightLocation != null &&
                ModelGame.I.CurrentLocation.PersistId == settings.LearnFightLocation.Id)
            {
                if (!TutorialsController.I.IsTutorialFinished("TutorialStandup"))
                {
                    if (battleData.PlayerUnit.Model.Pose == ChangePose.PoseE.Sit)
                    {
                        var dlg =
                            ModelGame.I.ServerData.Dialogs.Values.FirstOrDefault(
                                x => x.Condition is Dialog.TutorialStandup);
                        if (AddDialog(dlg, true))
                        {
                            TutorialsController.I.StartTutorial("TutorialStandup");
                            CommandsStreams.Main.OnNext(new PauseClicked(true));
                            OnDialogClosed(null);
                        }
                    }
                    else
                    {
                        // A player who is already standing finishes the stand-up tutorial without
                        // seeing it.
                        TutorialsController.I.FinishTutorial("TutorialStandup", true);
                    }
                }
            }
            else
            {
                // change target!
                if (!TutorialsController.I.IsTutorialStarted("TutorialChangeTarget") &&
                    !TutorialsController.I.IsTutorialFinished("TutorialChangeTarget"))
                {
                    // Checked 0.4 s later. battleData is captured now, so the callback also
                    // returns early if ModelGame.I.BattleData has become null meanwhile.
                    StartCoroutine(Utils.DoSecondsLater(this, 0.4f, () =>
                    {
                        if (ModelGame.I.BattleData == null)
                            return;
                        // Counts as a threat only with at least two living opponents and a
                        // threatening unit that is not the player's current target.
                        bool isThreatToPlayer = battleData.OpponentUnits.Count(x => !x.IsDead) >= 2 &&
                                                obj.UnitId != battleData.PlayerUnit.CurrentTargetId;
                        if (isThreatToPlayer)
                        {
                            var dlg =
                                ModelGame.I.ServerData.Dialogs.Values.FirstOrDefault(
                                    x => x.Condition is Dialog.TutorialChangeTarget);
                            if (AddDialog(dlg, true))
                            {
                                TutorialsController.I.StartTutorial("TutorialChangeTarget");
                                CommandsStreams.Main.OnNext(new PauseClicked(true));
                                OnDialogClosed(null);
                            }
                        }
                    }));
                }
            }
        }
    }

    /// <summary>
    /// Called when the change-target dialog finishes: if no opponent has left "InitState", there is
    /// no other target yet, so the tutorial is finished.
    /// </summary>
    private void CheckTutorialChangeTargetNoEnemies()
    {
        if (TutorialsController.I.IsTutorialInProgress("TutorialChangeTarget"))
        {
            if (ModelGame.I.BattleData.OpponentUnits.Count(x => x.Fsm.ActiveStateName != "InitState") <= 0)
            {
                TutorialsController.I.FinishTutorialChangeTarget();
            }
        }
    }

    /// <summary>
    /// Closing a level-up box may make a user-level dialog due.
    /// </summary>
    private void OnModalLeveBoxFinished(ModalLeveBoxFinished obj)
    {
        CheckDialogsLevel();
    }

    /// <summary>
    /// Empties both queues and makes the next GUI switch run CheckAllDialogs again; the persisted
    /// started and finished ids and the shown flags are left untouched.
    /// </summary>
    internal void Restart()
    {
        _checkDialogsInLoad = false;
        _dialogs.Clear();
        RadioDialogs.Clear();
    }

    /// <summary>
    /// Works only on the learning-fight location: an outline appearing drives the sit tutorial, and
    /// an outline disappearing drives the stand-up tutorial.
    /// </summary>
    public void OnUnitOutline(UnitOutline msg)
    {
        ServerData.Location learnFightLocation = ModelGame.I.ServerData.Settings.LearnFightLocation;
        if (learnFightLocation != null &&
            ModelGame.I.CurrentLocation.PersistId == learnFightLocation.Id)
        {
            if (msg.Enabled)
            {
                if (!TutorialsController.I.IsTutorialFinished("TutorialSit"))
                {
                    if (ModelGame.I.BattleData.PlayerUnit.Model.Pose == ChangePose.PoseE.StandUp)
                    {
                        var dlg =
                            ModelGame.I.ServerData.Dialogs.Values.FirstOrDefault(
                                x => x.Condition is Dialog.TutorialUnitOutline);
                        if (AddDialog(dlg, true))
                        {
                            TutorialsController.I.StartTutorial("TutorialSit");
                            CommandsStreams.Main.OnNext(new PauseClicked(true));
                            OnDialogClosed(null);
                        }
                    }
                    else
                    {

                        // If the player is already sitting when the outline appears, the sit
                        // tutorial is finished without a dialog.
                        TutorialsController.I.FinishTutorial("TutorialSit", true);
                    }
                }
            }
            else
            {
                if (!TutorialsController.I.IsTutorialFinished("TutorialStandup"))
                {
                    if (ModelGame.I.BattleData.PlayerUnit.Model.Pose == ChangePose.PoseE.Sit)
                    {
                        var dlg =
                            ModelGame.I.ServerData.Dialogs.Values.FirstOrDefault(
                                x => x.Condition is Dialog.TutorialStandup);
                        if (AddDialog(dlg, true))
                        {
                            TutorialsController.I.StartTutorial("TutorialStandup");
                            CommandsStreams.Main.OnNext(new PauseClicked(true));
                            OnDialogClosed(null);
                        }
                    }
                    else if (TutorialsController.I.IsTutorialFinished("TutorialSit"))
                    {
                        // Standing after the sit tutorial is done force-finishes the stand-up
                        // tutorial instead of showing it.
                        TutorialsController.I.FinishTutorialForce("TutorialStandup");
                    }
                }
            }
        }
    }

    /// <summary>
    /// Full sweep, run on the first GUI switch after load or Restart.
    /// </summary>
    public void CheckAllDialogs()
    {
        if (GUIController.I.CurrentGUI == GUIType.Invalid)
            return;
        if (GUIController.I.CurrentGUI == GUIType.MainMenu)
            return;
        if (GUIController.I.CurrentGUI == GUIType.StoryWindow)
            return;

        // A dangled id is consumed even when it cannot be queued. If it is queued, it is shown at
        // once and the other checks wait for a later call.
        if (DangledDialogs.Count > 0)
        {
            int id = DangledDialogs[0];
            DangledDialogs.Remove(id);
            if (AddDialogById(id))
            {
                OnDialogClosed(null);
                return;
            }
        }

        // Each check queues and usually pumps on its own; the frame guard in OnDialogClosed keeps
        // them from advancing more than one entry this frame.
        CheckFinishBattleDialogs(null);
        CheckDialogsLocationCondition();
        CheckAllyRankUpDialog();
        CheckDialogsAnomalyCount();
        CheckDialogsLevel();
        CheckDialogsTutorialFirstEnterOnMap();
        CheckDialogsTutorialFirstEnterToOrdeals();

        // Both ids default to -1. A started id that differs from the finished id means a
        // non-battle dialog was interrupted; for example, started 7 and finished 5 re-queues
        // dialog 7.
        var dstarted = ModelGame.I.Values.Get(VarNameDialogStarted, -1);
        var dfinished = ModelGame.I.Values.Get(VarNameDialogFinished, -1);
        if (dstarted != -1 && dstarted != dfinished)
        {
            Debug.LogWarning("Find unfinished dialog: " + dstarted);
            var dlg =
                ModelGame.I.ServerData.Dialogs.Values.FirstOrDefault(
                    x => x.Id == dstarted);
            // The in-battle flag for the resumed dialog is read from "DialogStartedAIB", and is
            // false when absent.
            bool inBattle = ModelGame.I.Values.Get("DialogStartedAIB", false);
            if (AddDialog(dlg, inBattle))
            {
                OnDialogClosed(null);
            }
        }
    }

    /// <summary>
    /// fromBreakedVideo skips the GUI check. The first-visit dialog comes from the current location
    /// and is limited to the Location screen.
    /// </summary>
    public void CheckDialogsLocationCondition(bool forceCheckIfAdded = true, bool fromBreakedVideo = false)
    {
        GUIType gui;
        if (!fromBreakedVideo)
        {
            gui = GUIController.I.CurrentGUI;
            if (gui == GUIType.Invalid)
                return;
            if (gui == GUIType.MainMenu)
                return;
            if (gui == GUIType.StoryWindow)
                return;
        }

        var loc = ModelGame.I.CurrentLocation;
        var dlg = loc.DialogOpenedFirstTime;
        if (AddDialog(dlg, false, new [] { GUIType.Location }))
        {
            if (dlg != null &&
                loc != null &&
                loc.PersistId == ModelGame.I.ServerData.Settings.StartLocation.CleanLocation.Id &&
                dlg != null &&
                loc != null &&
                loc.PersistId == ModelGame.I.ServerData.Settings.StartLocation.CleanLocation.Id)
            {
                UnityApi.TapjoyEngagementComplete("YOUR_TAPJOY_ENGAGEMENT_ID");
            }
            // Callers that pass false only queue the dialog and pump later themselves.
            if (forceCheckIfAdded)
                OnDialogClosed(null);
        }
    }

    /// <summary>
    /// The Puton checks share one pattern: skip on an invalid GUI or the main menu, queue the first
    /// dialog with the matching condition on the default location screens, then pump.
    /// </summary>
    public void CheckDialogsFirstArmorPuton()
    {
        if (GUIController.I.CurrentGUI == GUIType.Invalid)
            return;
        if (GUIController.I.CurrentGUI == GUIType.MainMenu)
            return;

        var dlg =
            ModelGame.I.ServerData.Dialogs.Values.FirstOrDefault(
                x => x.Condition is Dialog.FirstArmorPuton);
        if (AddDialog(dlg))
        {
            OnDialogClosed(null);
        }
    }

    public void CheckDialogsFirstArmorWihWingsPuton()
    {
        if (GUIController.I.CurrentGUI == GUIType.Invalid)
            return;
        if (GUIController.I.CurrentGUI == GUIType.MainMenu)
            return;

        var dlg =
            ModelGame.I.ServerData.Dialogs.Values.FirstOrDefault(
                x => x.Condition is Dialog.FirstArmorWithWingsPuton);
        if (AddDialog(dlg))
        {
            OnDialogClosed(null);
        }
    }

    public void CheckDialogsFirstSniperPistolPuton()
    {
        if (GUIController.I.CurrentGUI == GUIType.Invalid)
            return;
        if (GUIController.I.CurrentGUI == GUIType.MainMenu)
            return;

        var dlg =
            ModelGame.I.ServerData.Dialogs.Values.FirstOrDefault(
                x => x.Condition is Dialog.FirstSniperPistolPuton);
        if (AddDialog(dlg))
        {
            OnDialogClosed(null);
        }
    }

    public void CheckDialogsFirstHeavyWeaponPuton()
    {
        if (GUIController.I.CurrentGUI == GUIType.Invalid)
            return;
        if (GUIController.I.CurrentGUI == GUIType.MainMenu)
            return;

        var dlg =
            ModelGame.I.ServerData.Dialogs.Values.FirstOrDefault(
                x => x.Condition is Dialog.FirstHeavyWeaponPuton);
        if (AddDialog(dlg))
        {
            OnDialogClosed(null);
        }
    }

    /// <summary>
    /// Unlike most checks, this queues every dialog whose UserLevel equals the player's level
    /// truncated to int, not only the first.
    /// </summary>
    public void CheckDialogsLevel(bool forceCheckIfAdded = true)
    {
        if (GUIController.I.CurrentGUI == GUIType.Invalid)
            return;
        if (GUIController.I.CurrentGUI == GUIType.MainMenu)
            return;

        foreach (var dlg in ModelGame.I.ServerData.Dialogs.Values)
        {
            var c = dlg.Condition as Dialog.UserLevel;
            if (c != null && (int)ModelGame.I.Player.Level.CurrentValue == c.Level)
            {
                if (AddDialog(dlg))
                {
                    if (forceCheckIfAdded)
                        OnDialogClosed(null);
                }
            }
        }
    }

    /// <summary>
    /// The predicate itself requires the Globe screen, and the queued dialog is limited to that
    /// screen.
    /// </summary>
    public void CheckDialogsTutorialFirstEnterOnMap()
    {
        if (GUIController.I.CurrentGUI == GUIType.MainMenu)
            return;
        if (GUIController.I.CurrentGUI == GUIType.Invalid)
            return;

        var dlg =
            ModelGame.I.ServerData.Dialogs.Values.FirstOrDefault(
                x => x.Condition is Dialog.FirstEnterOnMap &&
                     GUIController.I.CurrentGUI == GUIType.Globe);
        if (AddDialog(dlg, false, new[] {GUIType.Globe}))
        {
            OnDialogClosed(null);
        }
    }

    /// <summary>
    /// Matches only while the ordeal list is the current screen; the queued dialog still uses the
    /// default location screens.
    /// </summary>
    public void CheckDialogsTutorialFirstEnterToOrdeals()
    {
        if (GUIController.I.CurrentGUI == GUIType.MainMenu)
            return;
        if (GUIController.I.CurrentGUI == GUIType.Invalid)
            return;

        var dlg =
            ModelGame.I.ServerData.Dialogs.Values.FirstOrDefault(
                x => x.Condition is Dialog.FirstOrdealsOpen &&
                     GUIController.I.CurrentGUI == GUIType.OrdealList);
        if (AddDialog(dlg))
        {
            OnDialogClosed(null);
        }
    }

    /// <summary>
    /// Allowed in battle, so the queued dialog has no screen restriction.
    /// </summary>
    public void CheckDialogsGrenadeTutorials()
    {
        if (GUIController.I.CurrentGUI == GUIType.MainMenu) return;
        if (GUIController.I.CurrentGUI == GUIType.Invalid) return;
        var dlg =
            ModelGame.I.ServerData.Dialogs.Values.FirstOrDefault(
                x => x.Condition is ServerData.Dialog.TutorialGrenadeDialog);
        if (AddDialog(dlg, true))
        {
            OnDialogClosed(null);
        }
    }

    /// <summary>
    /// Once queued, the dialog is shown at once if the battle is already in BattleProcess;
    /// otherwise a coroutine on ModelGame waits for that state.
    /// </summary>
    public void CheckDialogFirstSniper()
    {
        if (GUIController.I.CurrentGUI == GUIType.MainMenu) return;
        if (GUIController.I.CurrentGUI == GUIType.Invalid) return;
        var dlg =
            ModelGame.I.ServerData.Dialogs.Values.FirstOrDefault(
                x => x.Condition is Dialog.TutorialFirstSniper);
        if (AddDialog(dlg, true))
        {
            if (ModelGame.I.BattleData._battleStateMachineData.CurrentState == BattleData.BattleFsmStateE.BattleProcess)
            {
                OnDialogClosed(null);
                CommandsStreams.Main.OnNext(new PauseClicked(true));
            }
            else
            {
                ModelGame.I.StartCoroutine(DialogFirstSniperDelay());
            }
        }
    }

    /// <summary>
    /// Checks the battle state once per frame, then pumps the queue and publishes the pause.
    /// </summary>
    private IEnumerator DialogFirstSniperDelay()
    {
        while (ModelGame.I.BattleData._battleStateMachineData.CurrentState != BattleData.BattleFsmStateE.BattleProcess)
        {
            yield return null;
        }

        OnDialogClosed(null);
        CommandsStreams.Main.OnNext(new PauseClicked(true));
    }

    /// <summary>
    /// Counts the current map's locations that are open at levelValue. For example, restrictions 1,
    /// 3 and 5 at level 3 give 2, and the dialog for this map whose Count is exactly 2 is queued.
    /// </summary>
    public void CheckDialogsLocationUnlockCondition(int levelValue, bool forceCheckIfAdded = false)
    {
        if (GUIController.I.CurrentGUI == GUIType.MainMenu)
            return;
        if (GUIController.I.CurrentGUI == GUIType.Invalid)
            return;

        ModelMap map = ModelGame.I.CurrentMap;
        if (map == null)
            return;

        int unlockCount = 0;
        foreach (var loc in map.Locations)
        {
            if (loc.LevelRestriction <= levelValue)
                unlockCount++;
        }

        var dlg =
            ModelGame.I.ServerData.Dialogs.Values.FirstOrDefault(
                x => x.Condition is Dialog.UnlockedLocationsOnMap &&
                     (x.Condition as Dialog.UnlockedLocationsOnMap).Map.Id == map.Id &&
                     (x.Condition as Dialog.UnlockedLocationsOnMap).Count == unlockCount);
        if (AddDialog(dlg))
        {
            if (forceCheckIfAdded)
                OnDialogClosed(null);
        }
    }

    /// <summary>
    /// Queues the dialog whose Count equals the total anomaly count; it is shown only on the
    /// Location screen.
    /// </summary>
    public void CheckDialogsAnomalyCount()
    {
        if (GUIController.I == null) return;
        if (GUIController.I.CurrentGUI == GUIType.MainMenu ||
            GUIController.I.CurrentGUI == GUIType.Invalid)
            return;
        var dlg =
            ModelGame.I.ServerData.Dialogs.Values.FirstOrDefault(
                x => x.Condition is Dialog.AnomalyCount && (x.Condition as Dialog.AnomalyCount).Count == ModelGame.I.AnomalyTotalCount);
        if (AddDialog(dlg, false, new[] { GUIType.Location }))
        {
            OnDialogClosed(null);
        }
    }

    /// <summary>
    /// Pumps the queue, showing whatever battle code queued through OnEnemyBoss or OnFightStart.
    /// </summary>
    internal void StartInBattleDialog()
    {
        OnDialogClosed(null);
    }

    /// <summary>
    /// Queues the boss dialog for this units group without showing it; the returned bool tells the
    /// caller whether StartInBattleDialog has something to show.
    /// </summary>
    internal bool OnEnemyBoss(UnitsGroup unitsGroup)
    {
        var dlg =
            ModelGame.I.ServerData.Dialogs.Values.FirstOrDefault(
                x => x.Condition is Dialog.BossCome &&
                     (x.Condition as Dialog.BossCome).UnitsGroup != null &&
                     (x.Condition as Dialog.BossCome).UnitsGroup.Id == unitsGroup.Id);
        return AddDialog(dlg, true);
    }

    internal bool OnFightStart(UnitsGroup unitsGroup)
    {
        var dlg =
            ModelGame.I.ServerData.Dialogs.Values.FirstOrDefault(
                x => x.Condition is Dialog.StartFight &&
                     (x.Condition as Dialog.StartFight).UnitsGroup != null &&
                     (x.Condition as Dialog.StartFight).UnitsGroup.Id == unitsGroup.Id);
        return AddDialog(dlg, true);
    }

    /// <summary>
    /// Taking a unit at a building polygon may complete an ally rank-up.
    /// </summary>
    private void OnBuildingPolygonEvent(BuildingPolygonEvent msg)
    {
        if (msg.EventType == BuildingPolygonEvent.EventTypeE.UnitTake)
            CheckAllyRankUpDialog();
    }

    /// <summary>
    /// Matches only while ModelGame.I.IsAllyRankUp is set, which FireDialogFinished clears; it
    /// queues without pumping.
    /// </summary>
    public void CheckAllyRankUpDialog()
    {
        if (GUIController.I.CurrentGUI == GUIType.MainMenu ||
            GUIController.I.CurrentGUI == GUIType.Invalid)
            return;

        var dlg =
            ModelGame.I.ServerData.Dialogs.Values.FirstOrDefault(
                x => x.Condition is Dialog.AllyRankUp && ModelGame.I.IsAllyRankUp);
        AddDialog(dlg, false, new[] {GUIType.Location});
    }

    /// <summary>
    /// Needs ModelGame.I.IsItemCrafted to be set and a dialog for this exact item; the flag is
    /// cleared when the dialog finishes.
    /// </summary>
    public void CheckCraftItemDialog(Item item)
    {
        if (item == null)
            return;
        if (GUIController.I.CurrentGUI == GUIType.MainMenu ||
            GUIController.I.CurrentGUI == GUIType.Invalid)
            return;

        var dlg =
            ModelGame.I.ServerData.Dialogs.Values.FirstOrDefault(
                x => x.Condition is Dialog.ItemCraftDone && ModelGame.I.IsItemCrafted &&
                     (x.Condition as Dialog.ItemCraftDone).Item.Id == item.Id);
        if (AddDialog(dlg, false, new [] { GUIType.Location }))
        {
            OnDialogClosed(null);
        }
    }

    private void OpenZoneOnLocationDlg(ServerData.Dialog dialog)
    {
        if (AddDialog(dialog, false, new [] { GUIType.Location }))
        {
            OnDialogClosed(null);
        }
    }

    /// <summary>
    /// Disables UI input and pans the location camera to pos. After 0.75 s it pings the bot if one
    /// was given, waits another 0.75 s, re-enables input, and only then queues the dialog.
    /// </summary>
    private IEnumerator DoOpenZoneOnLocationDlg(ServerData.Dialog dialog, Vector2 pos, SwfBot bot)
    {
        UICamera.disableInput = true;
        LocationMapController.I.MoveCamera(pos);
        yield return new WaitForSeconds(0.75f);
        if (bot)
        {
            bot.StartPingAnim();
        }
        yield return new WaitForSeconds(0.75f);
        UICamera.disableInput = false;
        OpenZoneOnLocationDlg(dialog);
    }

    private void StartOpenZoneOnLocationDlg(ServerData.Dialog dialog, Vector2 pos, SwfBot bot)
    {
        StartCoroutine(DoOpenZoneOnLocationDlg(dialog, pos, bot));
    }

    /// <summary>
    /// An opened exploration point can queue the dialog tied to that location id and zone name; the
    /// lambda keeps the matched condition in dlgCondition to pick the camera target.
    /// </summary>
    private void OnLocationExplorerEvent(LocationExplorerEvent msg)
    {
        if (msg.EventType == LocationExplorerEvent.EventTypeE.ExpPointOpen)
        {
            ServerData.Dialog.OpenZoneOnLocation dlgCondition = null;
            var dlg =
                ModelGame.I.ServerData.Dialogs.Values.FirstOrDefault(
                    x =>
                    {
                        var s = x.Condition as Dialog.OpenZoneOnLocation;
                        if (s == null)
                            return false;
                        if (s.Location.Id == msg.Explorer.Location.PersistId && s.ZoneName == msg.ExpPoint.CoordName)
                        {
                            dlgCondition = s;
                            return true;
                        }
                        return false;
                    });

            if (dlg != null)
            {
                // The camera preview runs only while the location map shows the explored location;
                // otherwise the dialog is queued directly.
                if (LocationMapController.I && LocationMapController.I.Location == msg.Explorer.Location)
                {
                    // A unit standing on the look-at zone is preferred as the camera target and
                    // gets the ping.
                    foreach (var u in LocationMapController.I.Units)
                    {
                        if (u.Data.Mask != null && u.Data.Mask.Name == dlgCondition.LookAtZone)
                        {
                            StartOpenZoneOnLocationDlg(dlg, u.transform.localPosition, u);
                            return;
                        }
                    }
                    // Without such a unit, the centre tile of the look-at zone is converted to
                    // viewport coordinates; an empty zone name means no camera move.
                    var mask = (dlgCondition.LookAtZone != String.Empty) ? msg.Explorer.Location.GetZoneMaskByName(dlgCondition.LookAtZone) : null;
                    if (mask != null)
                    {
                        var centerPos = MaskSpaceModel.Location.TileToViewport(mask.GetCenter());
                        StartOpenZoneOnLocationDlg(dlg, centerPos, null);
                        return;
                    }
                }
                OpenZoneOnLocationDlg(dlg);
            }
        }
    }

    private void OnFinishBattle(FinishBattle msg)
    {
        _sniperShootReady = false;
    }

    /// <summary>
    /// Buildings are compared by reference, so only the same Building object matches.
    /// </summary>
    public void CheckBuildingCompleteDialog(Building building)
    {
        if (GUIController.I.CurrentGUI == GUIType.MainMenu ||
            GUIController.I.CurrentGUI == GUIType.Invalid)
            return;

        var dlg =
            ModelGame.I.ServerData.Dialogs.Values.FirstOrDefault(
                x => x.Condition is Dialog.BuildingComplete && (x.Condition as Dialog.BuildingComplete).Building == building);
        if (AddDialog(dlg, false, new [] { GUIType.Location }))
        {
            OnDialogClosed(null);
        }
    }

    /// <summary>
    /// Ignored on the main menu, the username screen and an invalid GUI.
    /// </summary>
    private void OnGUIFinishSwitch(GUIFinishSwitch msg)
    {
        if (GUIController.I.CurrentGUI == GUIType.MainMenu) return;
        if (GUIController.I.CurrentGUI == GUIType.UsernameScreen) return;
        if (GUIController.I.CurrentGUI == GUIType.Invalid) return;

        if (!_checkDialogsInLoad)
        {
            CheckAllDialogs();
            _checkDialogsInLoad = true;
        }
        else
        {
            // Later switches check only while no dialog is visible, and these checks only queue;
            // the single OnDialogClosed at the end shows the first one.
            if (!GUIController.I.IsDialogVisible)
            {
                CheckDialogsLocationCondition(false);
                CheckDialogs(false);
                CheckDialogsTutorialFirstEnterOnMap();
                if (GUIController.I.CurrentGUI == GUIType.Location)
                    CheckDialogsLevel(false);
                OnDialogClosed(null);
            }
        }
    }

    /// <summary>
    /// Runs only when there is no message or the message has no quest. The location supplies the
    /// dialog for its LeaveCount, which may appear on the Location and MainMap screens.
    /// </summary>
    internal void CheckFinishBattleDialogs(FinishBattle msg, bool forceCheckIfAdded = true)
    {
        if (GUIController.I.CurrentGUI == GUIType.MainMenu ||
            GUIController.I.CurrentGUI == GUIType.Invalid)
            return;

        if (msg == null || msg.Quest == null)
        {

            var loc = ModelGame.I.CurrentLocation;
            var dlg = loc.DialogLiveEnemiesOnLocationCount(loc.LeaveCount);
            if (AddDialog(dlg, false, new [] { GUIType.Location, GUIType.MainMap }))
            {
                if (forceCheckIfAdded)
                    OnDialogClosed(null);
            }
        }
    }

    /// <summary>
    /// Currently delegates only to the building-entry check.
    /// </summary>
    private void CheckDialogs(bool forceCheckIfAdded = true)
    {
        if (GUIController.I.CurrentGUI == GUIType.MainMenu ||
            GUIController.I.CurrentGUI == GUIType.Invalid)
            return;


        CheckDialogsBuildingCondition(GUIController.I.CurrentGUI, forceCheckIfAdded);
    }

    internal void CheckDialogSearchPointFirstOpen(bool forceCheckIfAdded = true)
    {
        if (GUIController.I.CurrentGUI == GUIType.MainMenu ||
            GUIController.I.CurrentGUI == GUIType.Invalid)
            return;

        var dlg =
            ModelGame.I.ServerData.Dialogs.Values.FirstOrDefault(
                x => x.Condition is Dialog.SearchPointFirstOpen);
        if (AddDialog(dlg))
        {
            if (forceCheckIfAdded)
                OnDialogClosed(null);
        }
    }

    /// <summary>
    /// Queues any dialog on the default location screens; hideQuestions applies to the next entry
    /// shown.
    /// </summary>
    internal bool ShowDialog(ServerData.Dialog dialog, bool forceCheckIfAdded = true, bool hideQuestions = false)
    {
        if (AddDialog(dialog, false, null, hideQuestions))
        {
            if (forceCheckIfAdded)
                OnDialogClosed(null);
            return true;
        }
        return false;
    }

    internal void ShowQuestions(Npc npc, GUIController.QuestionsData questions, bool isNeedIntro, bool isNeedOutro, bool animateQuestionsOnly)
    {
        GUIController.I.ShowQuestions(npc, questions, isNeedIntro, animateQuestionsOnly);
    }

    internal Dialog GetInstancesShopDialog()
    {
        var dialog =
            ModelGame.I.ServerData.Dialogs.Values.FirstOrDefault(
                x => x.Condition is Dialog.FirstEnterInstancesShop);
        return dialog;
    }

    /// <summary>
    /// Queued for the instance shop screen only.
    /// </summary>
    internal void CheckInstanceShop()
    {
        var dlg = GetInstancesShopDialog();
        if( AddDialog(dlg, false, new [] { GUIType.ShopInstance } ) )
        {
            OnDialogClosed(null);
        }

    }

    /// <summary>
    /// Runs only on complete-building screens with a building shown. Each dialog's condition is
    /// cast to FirstEnterInBuilding, which gives null for other condition types, and passed to the
    /// building.
    /// </summary>
    private void CheckDialogsBuildingCondition(GUIType gui, bool forceCheckIfAdded = true)
    {
        if (GUIController.I.CurrentGUI == GUIType.MainMenu ||
            GUIController.I.CurrentGUI == GUIType.Invalid ||
            !gui.IsCompleteBuildingScreen())
            return;

        ModelBuilding building = ModelGame.I.CurrentShownBuilding;
        if (building == null)
            return;

        var dlg =
            ModelGame.I.ServerData.Dialogs.Values.FirstOrDefault(
                x => building.CheckCondition(x.Condition as Dialog.FirstEnterInBuilding));
        if (AddDialog(dlg))
        {
            if (forceCheckIfAdded)
                OnDialogClosed(null);
        }
    }

    /// <summary>
    /// Looks the dialog up by id; a missing id gives null, which AddDialog rejects.
    /// </summary>
    internal bool AddDialogById(int dialogId)
    {
        var dlg =
            ModelGame.I.ServerData.Dialogs.Values.FirstOrDefault(
                x => x.Id == dialogId);
        return AddDialog(dlg);
    }

    /// <summary>
    /// Returns true only when the dialog was put in a queue; callers then pump with OnDialogClosed.
    /// Every call overwrites _hideQuestions and _questionsMode, even one that is rejected.
    /// </summary>
    private bool AddDialog(ServerData.Dialog dialog, bool allowShowInBattle = false, GUIType[] showOnlyOnGui = null, bool hideQuestions = false)
    {
        _hideQuestions = hideQuestions;
        _questionsMode = hideQuestions;
        if (DontShowDialogs)
            return false;

        // Rejects null, a dialog already waiting in either queue, and a dialog the goals mark
        // outdated.
        if (dialog != null &&
            _dialogs.Find(x => x.DialogData.Id == dialog.Id) == null &&
            RadioDialogs.Find(x => x.DialogData.Id == dialog.Id) == null &&
            !GoalsController.I.IsDialogOutdatedByGoals(dialog))
        {
            // In-battle dialogs and dialogs with an explicit screen list use that list, where null
            // means any screen; all others default to GUITypeExtensions.GuisLocation.
            var data = new ShowDialogData
                           {
                               DialogData = dialog,
                               AllowShowInBattle = allowShowInBattle,
                               ShowOnlyOnGui =
                                   (allowShowInBattle || showOnlyOnGui != null)
                                        ? showOnlyOnGui
                                        : GUITypeExtensions.GuisLocation
                           };
            var dialogStarted = ModelGame.I.Values.Get(VarNameDialogStarted, -1);
            var dialogFinished = ModelGame.I.Values.Get(VarNameDialogFinished, -1);
            // A show-once dialog passes only if it was never shown, or if it is the started but
            // unfinished dialog being resumed; for example, started 7, finished 5 and dialog id 7.
            if (
                    !dialog.ShowOnce ||
                    (dialogStarted != dialogFinished && dialog.Id == dialogStarted) ||
                    !WasDialogShown(dialog)
               )
            {
                // Radio dialogs wait in RadioDialogs until ShowRadioDialog moves one into the main
                // queue.
                if (!dialog.IsRadio)
                {
                    _dialogs.Add(data);
                }
                else
                {
                    RadioDialogs.Add(data);
                }
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// The flag is set by OnDialogClosed when the first entry is shown, and by RemoveRadioDialog.
    /// </summary>
    public bool WasDialogShown(ServerData.Dialog dialog)
    {
        return ModelGame.I.Values.Get(ShowDialogData.GetDialogVarName(dialog), false);
    }

    /// <summary>
    /// Starts at most the first goal linked to the dialog, and only when that goal's text is not
    /// empty. onlyLogic skips the GUI side effects and the dequeue.
    /// </summary>
    internal void FireDialogFinished(ServerData.Dialog dialog, bool onlyLogic = false)
    {
        foreach (var goal in ModelGame.I.ServerData.Goals)
        {
            if (goal.Value.Dialog != null && goal.Value.Dialog.Id == dialog.Id)
            {
                if (Utils.IsNonEmpty(goal.Value.Text))
                    GoalsController.I.StartGoal(goal.Value);
                break;
            }
        }

        if (!onlyLogic)
        {
            if (dialog.Condition is Dialog.TutorialChangeTarget)
            {
                CheckTutorialChangeTargetNoEnemies();
            }

            #region pause player

            // Clearing these flags keeps CheckAllyRankUpDialog and CheckCraftItemDialog from
            // matching again.
            if (dialog.Condition is Dialog.AllyRankUp)
            {
                ModelGame.I.IsAllyRankUp = false;
            }
            if (dialog.Condition is Dialog.ItemCraftDone)
            {
                ModelGame.I.IsItemCrafted = false;
            }
            // These in-battle dialogs publish PauseClicked(true) once they end.
            if (dialog.Condition is Dialog.TutorialFirstSniper)
            {
                CommandsStreams.Main.OnNext(new PauseClicked(true));
            }

            if (dialog.Condition is Dialog.CommanderEnter)
            {
                CommandsStreams.Main.OnNext(new PauseClicked(true));
            }

            if (dialog.Condition is Dialog.BomberEnter)
            {
                CommandsStreams.Main.OnNext(new PauseClicked(true));
            }

            if (dialog.Condition is Dialog.FirstArmoredTarget)
            {
                CommandsStreams.Main.OnNext(new PauseClicked(true));
            }

            if (dialog.Condition is Dialog.Adrenaline)
            {
                CommandsStreams.Main.OnNext(new PauseClicked(true));
            }

            if (dialog.Condition is Dialog.FirstGuardian)
            {
                CommandsStreams.Main.OnNext(new PauseClicked(true));
            }

            if (dialog.Condition is Dialog.FirstRessurectedBot)
            {
                CommandsStreams.Main.OnNext(new PauseClicked(true));
            }

            #endregion
        }

        // The tutorials controller is always notified, even with onlyLogic.
        TutorialsController.I.OnDialogFinished(dialog);
        if (!onlyLogic)
            GUIController.I.Dequeue();
    }

    /// <summary>
    /// Reached through the DialogFinished message that OnDialogClosed publishes when it removes a
    /// dialog.
    /// </summary>
    private void OnDialogFinished(DialogFinished dialog)
    {
        FireDialogFinished(dialog.Dialog);
    }

    /// <summary>
    /// Polls each frame until no modal is visible, then pumps.
    /// </summary>
    private IEnumerator OnDialogClosedDelayed(DialogClosed msg)
    {
        while (GUIController.I.IsModalVisible)
            yield return null;

        OnDialogClosed(msg);
    }

    /// <summary>
    /// With questions, the data is stored in a static field of a PlayMaker action, and the flag
    /// passed to HideDialog is whether the chosen question has no follow-up dialog.
    /// </summary>
    private void OnGUIDialogClicked(GUIDialogClicked obj)
    {
        if (obj.Questions != null)
        {
            HutongGames.PlayMaker.Actions.ControllerActionGUIDialogTransitionFinished.questionsData = obj.Questions;
            var q = obj.Questions.questions[obj.Questions.questionIndex];
            GUIController.I.HideDialog(q.Dialog == null);
        }
        else if (_currentSide != _lastSide && _questionsMode)
        {
            // In questions mode, a change of side between this entry and the next hides with true.
            GUIController.I.HideDialog(true);
        }
        else
        {
            // Otherwise the outro decided when the entry was shown is used.
            GUIController.I.HideDialog(_isNeedOutro, _questionsMode);
        }
    }

    /// <summary>
    /// Shows the next entry of the first queued dialog that can appear on the current screen, or on
    /// the next screen during a transition. Each finished dialog met on the way is removed and a
    /// DialogFinished message is published for it. At most one entry is shown per call; the next
    /// call normally comes from the DialogClosed message.
    /// </summary>
    private void OnDialogClosed(DialogClosed msg)
    {
        int i = 0;

        // Nothing is shown while a save is being loaded.
        if (ModelGame.I != null && ModelGame.I.IsInLoadGame)
            return;

        if (DontShowDialogs ||
            GUIController.I.IsModalVisible)
        {
            // A visible modal defers the pump until it closes; DontShowDialogs on its own just
            // returns.
            if (GUIController.I.IsModalVisible)
            {
                GUIController.I.StartCoroutine(OnDialogClosedDelayed(msg));
            }
            return;
        }
        // Battle state is decided from the loaded scene name.
        var battle = GameController.I.IsBattleState(Application.loadedLevelName);
 
        // With an empty queue, the background left from the last entry is destroyed.
        if (_dialogs.Count == 0 || i == _dialogs.Count)
        {
            if (_back != null)
            {
                Destroy(_back);
            }
        }

        if (_dialogs.Count > 0)
        {
            // A second pump in the same frame returns early; the frame is recorded only when the
            // queue is not empty.
            if (_frameNumber == Time.frameCount)
            {
                return;
            }
            _frameNumber = Time.frameCount;
        }

        while (i < _dialogs.Count)
        {
            ShowDialogData data = _dialogs[i];
            // Set for every dialog examined, so after the loop it holds the last one looked at.
            CurrentDialog = data;
            if (!data.IsDone)
            {
                if (
                    data.IsCanBeShown(
                        battle, GUIController.I.TransitionInOutProcess ? GUIController.I.NextGUI : GUIController.I.CurrentGUI))
                {
                    // On the first entry: mark the dialog shown, record the started id for
                    // non-battle dialogs, publish DialogStarted, and remove the radio dialogs it
                    // lists.
                    if (data.CurrentEntryIndex == 0)
                    {
                        if (ModelGame.I != null)
                        {
                            ModelGame.I.Values.Set(data.DialogVarName, true);
                            if (!data.AllowShowInBattle)
                            {
                                ModelGame.I.Values.Set(VarNameDialogStarted, data.DialogData.Id);
                            }
                        }

                        CommandsStreams.Main.OnNext(new DialogStarted(data.DialogData));

                        if (data.DialogData._RemovedDialogs.Count > 0)
                        {
                            for (int j = 0; j < data.DialogData._RemovedDialogs.Count; j++)
                            {
                                int id = data.DialogData._RemovedDialogs[j];
                                RemoveRadioDialog(id);
                            }
                        }

                    }
                    // The index advances before the entry is used, so from here on
                    // CurrentEntryIndex is one past the entry being shown.
                    var entry = data.DialogData.Entries[data.CurrentEntryIndex++];

                    if (entry != null)
                    {
                        // refEntry is searched backward from index - 2, the entry before this one,
                        // and nextEntry forward from the new index. Their sides fall back to this
                        // entry's side when there is no such entry.
                        var refEntry = data.DialogData.Entries.FindReverse(data.CurrentEntryIndex - 2, x => true);
                        var nextEntry = data.DialogData.Entries.Find(data.CurrentEntryIndex, x => true);
                        // Left maps to side 0, and any other location to side 1.
                        var side = (GUIController.DialogSide) ((entry.Location == DialogEntry.LocationE.Left) ? 0 : 1);
                        var sideRef = (refEntry != null)
                                          ? ((GUIController.DialogSide)
                                             ((refEntry.Location == DialogEntry.LocationE.Left) ? 0 : 1))
                                          : side;

                        var sideNext = (nextEntry != null)
                                          ? ((GUIController.DialogSide)
                                             ((nextEntry.Location == DialogEntry.LocationE.Left) ? 0 : 1))
                                          : side;

                        // A player speaker is replaced by the NPC of the worn armor; an outro is
                        // needed when the next speaker differs or there is no next entry.
                        var npc = GetNpcWithArmor(entry.Npc);

                        _isNeedOutro = nextEntry == null || GetNpcWithArmor(nextEntry.Npc) != npc;

                        // Создаем компонент пустого фона
                        if (_backPrefab == null)
                        {
                            _backPrefab = (GameObject) Resources.Load("GUI/Common/TransparentBackground");
                        }

                        // The background is created under the UI camera at local z 20 and kept
                        // across entries.
                        if (_back == null)
                        {
                            _back = Utils.MakeGameObj(_backPrefab);
                            _back.transform.parent = GUIController.I.UICamera.transform;
                            _back.transform.localScale = Vector3.one;
                            _back.transform.localPosition = new Vector3(0f, 0f, 20f);
                        }

                        bool fIntro;
                        // Intro and outro follow the speaker's side. For sides L, L, R, the first
                        // entry gets an intro and no outro; the second gets no intro but an outro,
                        // because the next side differs; the third, being last, gets an outro and
                        // an intro, because the previous side was L. A single-entry dialog gets
                        // both.
                        if (data.CurrentEntryIndex == 1)
                        {
                            if (data.DialogData.Entries.Length == 1)
                            {
                                fIntro = true;
                                _isNeedOutro = true;
                            }
                            else
                            {
                                fIntro = true;
                                _isNeedOutro = false;
                            }

                            if (sideNext != side)
                            {
                                _isNeedOutro = true;
                            }
                        }
                        else if (data.CurrentEntryIndex >= data.DialogData.Entries.Length)
                        {
                            fIntro = false;
                            _isNeedOutro = true;
                            if (sideRef != side)
                            {
                                fIntro = true;
                            }
                        }
                        else
                        {
                            fIntro = false;
                            _isNeedOutro = false;
                            if (sideRef != side)
                            {
                                fIntro = true;
                            }

                            if (sideNext != side)
                            {
                                _isNeedOutro = true;
                            }
                        }

                        // This entry consumes the one-shot hide-questions flag.
                        var questionsMode = _hideQuestions;
                        _hideQuestions = false;

                        _lastSide = side;
                        _currentSide = sideNext;
                        GUIController.I.ShowDialogText(entry.MaleText, npc, side, fIntro, questionsMode);
                        // Stops after one entry, so the player clicks through the dialog.
                        break;
                    }
                    // A null entry is skipped: the loop re-examines the same dialog with the
                    // advanced index.
                    if (_back != null)
                        Destroy(_back);
                    continue;
                }
            }

            // Reached when the dialog is done or cannot be shown on this screen.
            if (_back != null)
            {
                Destroy(_back);
            }

            if (data.IsDone)
            {
                // The finished id is recorded only for non-battle dialogs; i is not advanced,
                // because the next dialog slides into slot i.
                _dialogs.RemoveAt(i);

                if (!data.AllowShowInBattle && ModelGame.I != null)
                {
                    ModelGame.I.Values.Set(VarNameDialogFinished, data.DialogData.Id);
                }
                CommandsStreams.Main.OnNext(new DialogFinished(data.DialogData));
            }
            else
            {
                // A dialog that cannot be shown on this screen stays queued, and the scan moves
                // on.
                i++;
            }
        }
    }

    /// <summary>
    /// Removes a queued radio dialog, and recursively the ones it lists, marking each as shown so
    /// the show-once filter keeps it out. Each dialog is removed before recursing, so a cycle stops
    /// at the first repeated id.
    /// </summary>
    private void RemoveRadioDialog(int id)
    {
        var q = RadioDialogs.Find(delegate(ShowDialogData x) { return x.DialogData.Id == id; });
        if (q != null)
        {
            RadioDialogs.Remove(q);
            if (q.DialogData._RemovedDialogs.Count > 0)
            {
                for (int i = 0; i < q.DialogData._RemovedDialogs.Count; i++)
                {
                    int removed = q.DialogData._RemovedDialogs[i];
                    RemoveRadioDialog(removed);
                }
            }
            ModelGame.I.Values.Set(q.DialogVarName, true);
        }
    }

    public bool HasRadioDialog()
    {
        return RadioDialogs.Count > 0;
    }

    /// <summary>
    /// Takes the most recently added radio dialog, clears questions mode, and pumps.
    /// </summary>
    public bool ShowRadioDialog()
    {
        if (HasRadioDialog())
        {
            _questionsMode = false;
            _dialogs.Add(RadioDialogs[RadioDialogs.Count - 1]);
            RadioDialogs.RemoveAt(RadioDialogs.Count - 1);
            OnDialogClosed(null);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Each record is followed by "|", for example "12***3***False***5;7;|".
    /// </summary>
    internal string GetDialogsSerializationString()
    {
        var sb = new StringBuilder(_dialogs.Count * 128);
        foreach (var s in _dialogs)
        {
            sb.Append(s.GetSerializationString());
            sb.Append(_dialogsSeparator);
        }
        return sb.ToString();
    }

    /// <summary>
    /// Unparsable records come back null and are skipped, as are dialogs already in _dialogs; the
    /// rest are appended in order.
    /// </summary>
    internal void AddFromDialogsSerializationString(string text)
    {
        var list = new List<ShowDialogData>();
        var dialogs = text.Split(new[] {_dialogsSeparator}, StringSplitOptions.RemoveEmptyEntries);
        foreach (var s in dialogs)
        {
            var data = ShowDialogData.CreateFromSerializationString(s);
            if (data != null && _dialogs.Find(x => x.DialogData.Id == data.DialogData.Id) == null)
            {
                list.Add(data);
            }
        }
        _dialogs.AddRange(list);
    }

    internal ShowDialogData CurrentDialog { get; private set; }

    internal List<ShowDialogData> RadioDialogs { get; private set; }

    /// <summary>
    /// Returns refNpc unless it is the player and a worn armor item has its own Npc, in which case
    /// that Npc is returned.
    /// </summary>
    public static Npc GetNpcWithArmor(Npc refNpc)
    {
        Npc retNpc = refNpc;
        var player = ModelGame.I.Player;
        if (retNpc != null && retNpc.IsPlayer && player != null)
        {
            UniqueItem armorItem = ModelGame.I.Warehouse.Bag.Find(x => x.IsPuton && x.Item.Type == Item.TypeE.Armor);

            if (armorItem != null && armorItem.Item.Npc != null)
                retNpc = armorItem.Item.Npc;
        }
        return retNpc;
    }

    /// <summary>
    /// Drives the sniper prompt polling.
    /// </summary>
    private void Update()
    {
        if (_sniperShootReady)
        {
            OnGUISniperShotReady(null);
        }
    }


    /// <summary>
    /// Queue item: a dialog, the index of its next entry, and the screens where it may appear.
    /// </summary>
    internal class ShowDialogData
    {
        private const string _saveSeparator = "***";
        private const string _guiSeparator = ";";
        internal bool AllowShowInBattle;

        internal int CurrentEntryIndex;

        internal ServerData.Dialog DialogData;

        /// <summary>
        /// null means any screen.
        /// </summary>
        internal GUIType[] ShowOnlyOnGui;

        /// <summary>
        /// True once every entry has been shown; a dialog with no entries is done immediately.
        /// </summary>
        internal bool IsDone
        {
            get { return CurrentEntryIndex >= DialogData.Entries.Length; }
        }

        internal string DialogVarName
        {
            get { return GetDialogVarName(DialogData); }
        }

        /// <summary>
        /// False on a screen outside ShowOnlyOnGui, and false whenever the iCloud window is current
        /// or next; otherwise true when AllowShowInBattle is set or the game is not in battle.
        /// </summary>
        internal bool IsCanBeShown(bool inBattle, GUIType gui)
        {
            if (ShowOnlyOnGui != null && ShowOnlyOnGui.IndexOf(gui) == -1)
                return false;

            if( GUIController.I.CurrentGUI == GUIType.iCloudWindow || GUIController.I.NextGUI == GUIType.iCloudWindow )
                return false;

            return AllowShowInBattle || (!AllowShowInBattle && !inBattle);
        }

        /// <summary>
        /// Key of the per-dialog shown flag in ModelGame.I.Values.
        /// </summary>
        public static string GetDialogVarName(ServerData.Dialog dlg)
        {
            return Utils.F("{0}{1}", VarNameDialog, dlg.Id);
        }

        /// <summary>
        /// Parses the id, the entry index, the in-battle flag and an optional screen list; any
        /// failure, including an unknown id or a missing field, is logged and yields null.
        /// </summary>
        internal static ShowDialogData CreateFromSerializationString(string text)
        {
            if (text == null)
                text = string.Empty;
            try
            {
                var s = text.Split(new[] {_saveSeparator}, StringSplitOptions.RemoveEmptyEntries);
                var data = new ShowDialogData();
                int dialogId = Int32.Parse(s[0]);
                data.DialogData =
                    ModelGame.I.ServerData.Dialogs.First(x => x.Value.Id == dialogId).Value;
                data.CurrentEntryIndex = Int32.Parse(s[1]);
                data.AllowShowInBattle = Boolean.Parse(s[2]);
                // A record without screens ends in "***", whose empty tail is dropped by
                // RemoveEmptyEntries, so ShowOnlyOnGui stays null.
                if (s.Length > 3)
                {
                    List<GUIType> list = new List<GUIType>();
                    var values = s[3].Split(new[] {_guiSeparator}, StringSplitOptions.RemoveEmptyEntries);
                    foreach (var v in values)
                    {
                        // Screens are stored as their integer enum values.
                        list.Add((GUIType) Int32.Parse(v));
                    }
                    data.ShowOnlyOnGui = list.ToArray();
                }

                return data;
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError("ShowDialogData.CreateFromSerializationString fail for text={" + text + "} MESSAGE=" + e.Message);
                return null;
            }
        }

        /// <summary>
        /// The layout is id***index***flag***screens. For example, dialog 12 at entry 3, not in
        /// battle, on screens 5 and 7 gives "12***3***False***5;7;". bool.ToString yields "True" or
        /// "False", which Boolean.Parse reads back.
        /// </summary>
        internal string GetSerializationString()
        {
            var sb = new StringBuilder(256);
            sb.Append(DialogData.Id);
            sb.Append(_saveSeparator);
            sb.Append(CurrentEntryIndex);
            sb.Append(_saveSeparator);
            sb.Append(AllowShowInBattle);
            sb.Append(_saveSeparator);
            if (ShowOnlyOnGui != null)
            {
                foreach (var v in ShowOnlyOnGui)
                {
                    sb.Append((int) v);
                    sb.Append(_guiSeparator);
                }
            }
            return sb.ToString();
        }
    }
}
