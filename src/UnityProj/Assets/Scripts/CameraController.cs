using System.Linq;
using Evolution.Battle.LocalServer;
using Evolution.GameModel;
using Evolution.Protocols.Battle;
using HutongGames.PlayMaker;
using UnityEngine;
using Yarx;
using Yarx.Subjects;

public class CameraController : MonoBehaviour
{
    /// <summary>
    /// Static handle that the FSM actions use to reach the camera and its root. It is null before
    /// Start runs and after the object is destroyed.
    /// </summary>
    public static CameraController I { get; private set; }

    /// <summary>
    /// Holds every stream subscription made in OnEnable, so one Dispose in OnDisable detaches them
    /// all. A fresh container is created on each enable.
    /// </summary>
    private CompositeDisposable _subscriptions;

    private PlayMakerFSM _fsm;

    /// <summary>
    /// Camera whose fieldOfView the win and lose zoom actions ease each frame.
    /// </summary>
    public Camera SingleCamera;

    /// <summary>
    /// Object that the zoom actions rotate toward their target and that the intro action adds an
    /// Animation component to.
    /// </summary>
    public GameObject CameraRoot;

    /// <summary>
    /// Clip that the intro camera action plays on CameraRoot.
    /// </summary>
    public AnimationClip CameraIntroClip;

    public AnimationClip MobIntroCenterClip;
    public AnimationClip MobIntroLeftClip;
    public AnimationClip MobIntroRightClip;

    private void OnEnable()
    {
        _subscriptions = new CompositeDisposable();

        _subscriptions.Add(CommandsStreams.Main.Subscribe<LoadContent>(OnLoadContent));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<MoveToDistance>(OnMoveToDistance));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<UnitDie>(OnUnitDie));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<FinishBattle>(OnFinishBattle));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<DistanceChanged>(OnDistanceChanged));

        // Every handler and Go method dereferences _fsm, so a PlayMakerFSM must be on this
        // GameObject.
        _fsm = GetComponent<PlayMakerFSM>();
    }

    private void OnFinishBattle(FinishBattle obj)
    {
        // When the battle ends, the camera returns to its default view without publishing
        // CameraStateChanged.
        _fsm.Fsm.Event("GoDefault");
    }

    private void OnDisable()
    {
        _subscriptions.Dispose();
    }

    private void Start()
    {
        I = this;
    }

    private void OnDestroy()
    {
        I = null;
    }

    private void OnLoadContent(LoadContent obj)
    {
        // Points the FSM's default and near-distance camera positions at the loaded arena's pivots
        // before the init event, so those states have targets to move to.
        var defaultCamera = _fsm.FsmVariables.GetFsmGameObject("DefaultCameraPos");
        defaultCamera.Value = BattleController.I.UnitedArenaPivots.Camera.gameObject;

        var defaultCamera2 = _fsm.FsmVariables.GetFsmGameObject("BotOnNearDistanceCameraPos");
        defaultCamera2.Value = BattleController.I.UnitedArenaPivots.CameraUp.gameObject;

        _fsm.Fsm.Event("GoInit");
    }

    private void OnMoveToDistance(MoveToDistance obj)
    {
        // While sniper mode is on, distance commands are ignored and leave the camera untouched.
        if (BattleSniperController.I.IsSniperModeOn)
        {
            return;
        }

        // Only right-side units can pull the camera. The unit is matched by the command's UnitId,
        // and if no unit matches, nothing happens.
        var unit = BattleController.I.Players[ArenaSideE.Right].Units.FirstOrDefault(u => u.Id == obj.UnitId);
        // The near view is taken when a unit reaches Near and is not in breakthrough. A unit in
        // breakthrough triggers it earlier, at Middle, in OnDistanceChanged.
        if (unit != null && obj.Distance == MoveToDistance.DistanceE.Near && !unit.Model._unitBattleData.IsInBreakthrough)
        {
            // CameraStateChanged is published only when the state actually changes, but the FSM
            // event is sent either way.
            if (_fsm.Fsm.ActiveStateName != "BotOnNearDistance")
            {
                CommandsStreams.Main.OnNext(new CameraStateChanged(CameraStateChanged.CameraState.BotOnNearDistance, unit));
            }

            _fsm.Fsm.Event("GoBotOnNearDistance");
        }
    }

    private void OnDistanceChanged(DistanceChanged obj)
    {
        if (BattleSniperController.I.IsSniperModeOn)
        {
            return;
        }

        var unit = BattleController.I.Players[ArenaSideE.Right].Units.FirstOrDefault(u => u.Id == obj.UnitId);
        // Same as OnMoveToDistance, but for units in breakthrough, whose arrival at Middle
        // distance already switches to the near view.
        if (unit != null && obj.Distance == MoveToDistance.DistanceE.Middle && unit.Model._unitBattleData.IsInBreakthrough)
        {
            if (_fsm.Fsm.ActiveStateName != "BotOnNearDistance")
            {
                CommandsStreams.Main.OnNext(new CameraStateChanged(CameraStateChanged.CameraState.BotOnNearDistance, unit));
            }

            _fsm.Fsm.Event("GoBotOnNearDistance");
        }
    }

    private bool IsInSniperMode()
    {
        // Returns false when no sniper controller instance exists, instead of dereferencing it.
        return BattleSniperController.I != null && BattleSniperController.I.IsSniperModeOn;
    }

    private void OnUnitDie(UnitDie obj)
    {
        // After a death, looks for any right-side unit that is still alive at Near distance.
        // Finding one keeps the near view; otherwise the camera goes back to default.
        var unit = BattleController.I.Players[ArenaSideE.Right].Units.FirstOrDefault(u => !u.Model.IsDead && u.Model.Distance == MoveToDistance.DistanceE.Near);

        // Sniper mode, missing battle data or no near unit each fall back to the default view. In
        // that branch unit may be null and is still passed into CameraStateChanged.
        if (!IsInSniperMode() && ModelGame.I.BattleData != null && unit != null)
        {
            if (_fsm.Fsm.ActiveStateName != "BotOnNearDistance")
            {
                CommandsStreams.Main.OnNext(new CameraStateChanged(CameraStateChanged.CameraState.BotOnNearDistance, unit));
            }

            _fsm.Fsm.Event("GoBotOnNearDistance");
        }
        else
        {
            if (_fsm.Fsm.ActiveStateName != "Default")
            {
                CommandsStreams.Main.OnNext(new CameraStateChanged(CameraStateChanged.CameraState.Default, unit));
            }

            _fsm.Fsm.Event("GoDefault");
        }
    }

    public void GoSniperShotIntro(GameObject target, float time)
    {
        {
            // The target and intro time must be written before the event, because the intro state
            // reads these variables.
            var fsmVariable = _fsm.FsmVariables.GetFsmGameObject("SniperTarget");
            fsmVariable.Value = target;
        }

        {
            var fsmVariable = _fsm.FsmVariables.GetFsmFloat("SniperIntroTime");
            fsmVariable.Value = time;
        }

        _fsm.Fsm.Event("GoIntroSniper");

        // Checked after the event is sent. If the FSM is not in Default, it announces Default with
        // the first living Near unit, which may be null.
        if (_fsm.Fsm.ActiveStateName != "Default")
        {
            var nearUnit = BattleController.I.Players[ArenaSideE.Right].Units.FirstOrDefault(u => !u.Model.IsDead && u.Model.Distance == MoveToDistance.DistanceE.Near);
            CommandsStreams.Main.OnNext(new CameraStateChanged(CameraStateChanged.CameraState.Default, nearUnit));
        }
    }


    public void GoBulletFlight()
    {
        _fsm.Fsm.Event("GoBulletFlight");
    }

    public void GoSniperSlomoShow(GameObject target, float time)
    {
        {
            var fsmVariable = _fsm.FsmVariables.GetFsmGameObject("SniperTarget");
            fsmVariable.Value = target;
        }

        {
            var fsmVariable = _fsm.FsmVariables.GetFsmFloat("SniperSlomoShowTime");
            fsmVariable.Value = time;
        }

        _fsm.Fsm.Event("GoSniperSlomoShow");
    }

    public void GoSniperMissShow(float time)
    {
        {
            var fsmVariable = _fsm.FsmVariables.GetFsmFloat("SniperMissShowTime");
            fsmVariable.Value = time;
        }

        _fsm.Fsm.Event("GoSniperMissShow");
    }

    /// <summary>
    /// Sets the animation duration, then fires the same event the command handlers use, but without
    /// publishing CameraStateChanged.
    /// </summary>
    public void GoBotOnNearDistance(float time)
    {
        {
            var fsmVariable = _fsm.FsmVariables.GetFsmFloat("BotOnNearDistanceAnimTime");
            fsmVariable.Value = time;
        }

        _fsm.Fsm.Event("GoBotOnNearDistance");
    }

    public void GoDefault(float time)
    {
        {
            var fsmVariable = _fsm.FsmVariables.GetFsmFloat("DefaultStateAnimTime");
            fsmVariable.Value = time;
        }

        _fsm.Fsm.Event("GoDefault");
    }

    internal void GoSniperOutro(float time)
    {
        var fsmVariable = _fsm.FsmVariables.GetFsmFloat("SniperOutroTime");
        fsmVariable.Value = time;

        _fsm.Fsm.Event("GoSniperOutro");
    }

    /// <summary>
    /// The win and lose events carry no variables; their zoom actions take their settings from
    /// their own fields.
    /// </summary>
    public void GoBattleWin()
    {
        _fsm.Fsm.Event("GoBattleWin");
    }

    public void GoBattleLose()
    {
        _fsm.Fsm.Event("GoBattleLose");
    }
}
