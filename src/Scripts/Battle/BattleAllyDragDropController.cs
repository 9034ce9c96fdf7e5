/*
 * Lets the player choose a new enemy target for an allied unit by dragging from the ally onto a
 * bot, with either the mouse or touch. With touch, one finger drags, and a second finger tapping a
 * bot commits at once. Update polls input every frame, raycasts to find units, and drives
 * DragStart, then DragUpdate, then DragFinish. DragFinish publishes SetAllyTarget on the main
 * command stream when a bot was picked. Marker effects on the ally and the target are swapped
 * between inactive and active prefabs through the battle FxManager. A countdown hides the markers
 * soon after the last drag activity, and unit death or battle end cancels a drag.
 */
using System.Linq;
using UnityEngine;
using Evolution;
using Evolution.GameModel;
using Evolution.Protocols;
using Evolution.Protocols.Battle;
using Evolution.Protocols.BattleOut;
using Evolution.Util;
using Yarx;

public class BattleAllyDragDropController : MonoBehaviour
{
    private CompositeDisposable _subscriptions;
    /// <summary>
    /// True from DragStart until DragFinish clears _startPos.
    /// </summary>
    public bool IsInDrag { get { return _startPos != null; } }
    public UISprite StartPoint;
    public UISprite EndPoint;
    public UISlicedSprite Line;
    public GameObject FxActive;
    public GameObject FxInactive;
    private float _hideDuration = 0.7f;
    /// <summary>
    /// Divided by UICamera.Scale so that DragUpdate, which multiplies it back, puts the end marker
    /// 100 UI units up and right of the pointer. For example, at scale 2 this is (50,50) screen
    /// pixels, and the marker lands at pos*2 + (100,100).
    /// </summary>
    private readonly Vector3 TargetOffset = new Vector3(100, 100, 0) / UICamera.Scale;

    private Vector3? _startPos;
    private GameObject _fxAlly;
    private GameObject _fxTarget;
    private UnitController _prevUnit;
    private UnitController _targetUnit;
    /// <summary>
    /// Set when a single touch starts a drag on an ally, so later frames of that touch do not
    /// restart the drag. Cleared only once all fingers lift.
    /// </summary>
    private bool _waitSecondTouch;
    /// <summary>
    /// Blocks all further touch handling after a second-finger commit, until every finger lifts.
    /// </summary>
    private bool _secondTouchFired;
    private UnitController _ally;
    /// <summary>
    /// Reset to _hideDuration by DragStart, DragUpdate and DragFinish, then counted down in Update;
    /// the markers are hidden when it reaches zero.
    /// </summary>
    private float _hideTimer;

    public static BattleAllyDragDropController I { get; private set; }

    private void OnEnable()
    {
        // Recreated on each enable because OnDisable disposes the previous set.
        _subscriptions = new CompositeDisposable();
        _subscriptions.Add(CommandsStreams.Main.Subscribe<UnitDie>(OnUnitDie));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<FinishBattle>(OnFinishBattle));
    }

    private void OnDisable()
    {
        _subscriptions.Dispose();
    }

    private void Start()
    {
        I = this;

        // Hides this object's widgets; DragStart enables only EndPoint.
        NguiUtil.ShowWidgetsRecursively(gameObject, false);
    }

    private void OnDestroy()
    {
        I = null;
    }

    private void Update()
    {
        // While paused, or while BattleData reports IsPlayerCanSit false, input is ignored and the
        // hide timer does not tick either.
        if (BattleTopRightController.I != null && BattleTopRightController.I.IsPause || 
            ModelGame.I.BattleData != null && !ModelGame.I.BattleData.IsPlayerCanSit)
            return;

        if (Input.touchCount > 0)
        {
            switch (Input.touchCount)
            {
                case 1:
                    if (!_secondTouchFired)
                    {
                        if (_waitSecondTouch == false)
                        {
                            // Raycast without the offset, so the touch must land directly on a
                            // living ally.
                            var unit = CheckRaycast(Input.touches[0].position, null);
                            if (unit != null && unit.Role == ModelUnit.RoleE.Ally && unit.Health > 0) 
                            {
                                _waitSecondTouch = true;
                                DragStart(unit);
                            }
                        }
                        if (_startPos != null)
                            DragUpdate(Input.touches[0].position);
                    }
                    break;
                case 2:
                    // The second finger is raycast at its own position, and hitting a bot
                    // retargets and commits in the same frame.
                    if (_waitSecondTouch && !_secondTouchFired && _ally != null)
                    {
                        var target = CheckRaycast(Input.touches[1].position, null);
                        if (target != null && target.Role == ModelUnit.RoleE.Bot)
                        {
                            SetNewTarget(target);
                            DragFinish();
                            _secondTouchFired = true;
                        }
                    }
                    break;
            }
        }
        else
        {
            // All fingers lifted: end the touch drag and re-arm for the next one.
            if (_waitSecondTouch)
            { 
                DragFinish();
                _waitSecondTouch = false;
                _secondTouchFired = false;
            }

            if (Input.GetMouseButtonDown(0))
            {
                var unit = CheckRaycast(Input.mousePosition, null);
                if (unit != null && unit.Role == ModelUnit.RoleE.Ally && unit.Health > 0) 
                {
                    DragStart(unit);
                }
            }

            if (_startPos != null)
                DragUpdate(Input.mousePosition);

            if (Input.GetMouseButtonUp(0))
                DragFinish();
        }

        // Runs after input, so a drag that keeps updating keeps the markers visible.
        if (_hideTimer > 0)
        {
            _hideTimer -= Time.deltaTime;
            if (_hideTimer <= 0)
            {
                HideCursors();
            }
        }
    }

    private void OnUnitDie(UnitDie obj)
    {
        // _prevUnit is not cleared here, so DragFinish still sends a pending SetAllyTarget.
        if (_ally != null && obj.MyId == _ally.Id)
        {
            HideCursors();
            DragFinish();
        }
    }

    private void OnFinishBattle(FinishBattle obj)
    {
        if (_ally != null)
        {
            HideCursors();
            DragFinish();
        }
    }

    private void HideCursors()
    {
        if (_fxTarget != null)
        {
            BattleController.I.FxManager.KillFx(_fxTarget, true);
            _fxTarget = null;
        }

        if (_fxAlly != null)
        {
            BattleController.I.FxManager.KillFx(_fxAlly, true);
            _fxAlly = null;
        }
    }

    private void SetNewTarget(UnitController bot)
    {
        // Requires _fxAlly to exist; DragStart always creates it before any retargeting.
        var pos = _fxAlly.transform.position;

        BattleController.I.FxManager.KillFx(_fxAlly, true);
        _fxAlly = BattleController.I.FxManager.NewFx(FxActive, new FxParams(), null, false);
        InitBillboards(_fxAlly);
        _fxAlly.transform.position = pos;

        if (_fxTarget != null)
        {
            BattleController.I.FxManager.KillFx(_fxTarget, true);
            _fxTarget = null;
        }

        _fxTarget = BattleController.I.FxManager.NewFx(FxActive, new FxParams(), null, false);
        InitBillboards(_fxTarget);
        _fxTarget.transform.parent = bot.transform;
        _fxTarget.transform.localPosition = Vector3.zero;
        _fxTarget.transform.localScale = Vector3.one;

        // Remembered so that DragUpdate skips rebuilding effects while the pointer stays on the
        // same bot. DragFinish sends this unit as the new target.
        _prevUnit = bot;
    }

    private UnitController CheckRaycast(Vector3 inputPos, Vector3? offset)
    {
        var cam = CameraController.I.SingleCamera;
        var screenPoint = inputPos;
        // Casts at most 100 units, and only against the GUI_01 layer. It returns null when nothing
        // is hit or when the hit collider has no UnitController.
        var ray = cam.ScreenPointToRay(screenPoint + (offset ?? Vector3.zero));
        RaycastHit hit;
        if (Physics.Raycast(ray, out hit, 100, 1 << LayerMask.NameToLayer("GUI_01")))
        {
            var unit = hit.collider.GetComponent<UnitController>();
            return unit;
        }
        return null;
    }

    private void DragStart(UnitController unit)
    {
        _hideTimer = _hideDuration;
        _ally = unit;

        EndPoint.enabled = true;

        // Taken from the mouse position even on the touch path. DragUpdate is called at the end so
        // the end marker appears at once.
        _startPos = Input.mousePosition;

        if (_fxAlly == null)
        {
            _fxAlly = BattleController.I.FxManager.NewFx(FxInactive, new FxParams(), null, false);
            InitBillboards(_fxAlly);
            _fxAlly.transform.position = unit.transform.position;
        }
        // Looks up the ally's current target among the right-side units, so it can be shown with
        // an inactive marker while dragging.
        _targetUnit = BattleController.I.Players[ArenaSideE.Right].Units.FirstOrDefault(u => u.Id == unit.Model.CurrentTargetInBattleId);

        if (_targetUnit != null && _fxTarget == null)
        {
            _fxTarget = BattleController.I.FxManager.NewFx(FxInactive, new FxParams(), null, false);
            InitBillboards(_fxTarget);
            _fxTarget.transform.parent = _targetUnit.transform;
            _fxTarget.transform.localPosition = Vector3.zero;
            _fxTarget.transform.localScale = Vector3.one;
        }

        DragUpdate(_startPos.Value);
    }

    private void DragUpdate(Vector3 pos)
    {
        _hideTimer = _hideDuration;

        EndPoint.transform.localPosition = pos * UICamera.Scale + TargetOffset * UICamera.Scale;

        // Uses the offset point, so the unit under the end marker is chosen rather than the one
        // under the finger.
        var unit = CheckRaycast(pos, TargetOffset);
        if (unit != null && unit.Role == ModelUnit.RoleE.Bot)
        {
            if (_prevUnit != unit)
            {
                SetNewTarget(unit);
            }
        }
        else if (_prevUnit != null)
        {
            // The pointer left the bot: drop the pending target, turn the ally marker back to
            // inactive, and restore the inactive marker on the existing target.
            _prevUnit = null;

            if (_fxTarget != null)
            {
                BattleController.I.FxManager.KillFx(_fxTarget, true);
                _fxTarget = null;
            }

            var pos2 = _fxAlly.transform.position;
            BattleController.I.FxManager.KillFx(_fxAlly, true);
            _fxAlly = BattleController.I.FxManager.NewFx(FxInactive, new FxParams(), null, false);
            InitBillboards(_fxAlly);
            _fxAlly.transform.position = pos2;

            if (_targetUnit != null)
            {
                _fxTarget = BattleController.I.FxManager.NewFx(FxInactive, new FxParams(), null, false);
                InitBillboards(_fxTarget);
                _fxTarget.transform.parent = _targetUnit.transform;
                _fxTarget.transform.localPosition = Vector3.zero;
                _fxTarget.transform.localScale = Vector3.one;
            }
        }
    }

    private void DragFinish()
    {
        // Clearing _ally makes the unit-death and battle-end handlers ignore later events.
        _ally = null;

        NguiUtil.ShowWidgetsRecursively(gameObject, false);
        _startPos = null;
        _hideTimer = _hideDuration;
        if (_prevUnit != null)
        {
            // This is the only place the shown code sends a retarget. With no bot selected, the
            // drag simply ends.
            CommandsStreams.Main.OnNext(new SetAllyTarget(_prevUnit.Id));
        }
        _prevUnit = null;
    }

    private void InitBillboards(GameObject fx)
    {
        // Forces every billboard in the effect to face the battle camera.
        Billboard[] billboards = fx.GetComponentsInChildren<Billboard>();
        foreach (var billboard in billboards)
        {
            billboard.Camera = CameraController.I.SingleCamera;
            billboard.ForceUseCamera = true;
        }
    }
}
