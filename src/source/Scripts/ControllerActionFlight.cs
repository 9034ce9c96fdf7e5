/*
 * Moves a grenade through the air as a PlayMaker state action. OnEnter picks a start point and a
 * target point; after that, each unpaused frame moves the object along curves, spins it, keeps a
 * screen-space sight over it, and finishes once Duration has elapsed. For a Right-side owner, the
 * target is the average of the player slot pivots. For a Left-side owner, it is the average of the
 * middle enemy slot pivots, or a point 10 units from the player toward the unit the player is
 * currently targeting. For a Right-owned grenade, a tap on its collider that passes the pause and
 * tutorial checks rejects it: it broadcasts GrenadeRejected and fires the "UserTap" FSM event.
 */
using Assets.Plugins.Evolution.Util;
using Evolution.GameModel;
using Evolution.Protocols.BattleOut;
using HutongGames.PlayMaker;
using UnityEngine;
using System.Linq;
using Yarx;

[ActionCategory("EvoGrenade")]
public class ControllerActionFlight : FsmStateAction
{
    /// <summary>
    /// Shared by all instances. Each OnEnter takes the current value and then advances it, wrapping
    /// at the length of _zOffsets. Successive grenades therefore cycle through offsets -2, -1, 0,
    /// +1, +2; for example, the third grenade gets index 2, which is a z offset of 0.
    /// </summary>
    static int _currentOffsetIndex = 0;
    #region vars
    private Vector3 _startPos;
    private Vector3 _finishPos;
    private GrenadeController _controller;
    private float _timer;
    private Collider _collider;
    private Camera _camera;
    private int _offsetIndex;
    public FsmFloat Duration;
    public FsmAnimationCurve XAnimation;
    public FsmAnimationCurve YAnimation;
    public FsmInt GrenadeId;
    #endregion

    /// <summary>
    /// Latches true after the first-grenade tutorial check, so the check runs at most once for this
    /// action instance.
    /// </summary>
    private bool _isTutorCheked;

    private static float[] _zOffsets = new float[] { -2, -1, 0, +1, +2 };

    public override void OnEnter()
    {
        base.OnEnter();

        _timer = 0;
        _controller = Fsm.GameObject.GetComponent<GrenadeController>();
        _camera = CameraController.I.SingleCamera;
        _collider = Fsm.GameObject.GetComponentInChildren<Collider>();
        // Post-increment: this grenade keeps the old value and the next grenade gets the following
        // one.
        _offsetIndex = _currentOffsetIndex++;
        if (_currentOffsetIndex >= _zOffsets.Length)
        {
            _currentOffsetIndex = 0;
        }

        _startPos = Fsm.GameObject.transform.position;
        if (_controller.IsShuffle)
        {
            // The same offset is added to _finishPos below, so a shuffled path is shifted sideways
            // in z without changing its slope.
            _startPos += new Vector3(0, 0, _zOffsets[_offsetIndex]);
        }


        // unit changed via shot: we lock him for grenades
        Vector3 finishPos = new Vector3();
        // Number of positions summed into finishPos; the sum is divided by it after the switch to
        // get their mean.
        int count = 0;
        switch (_controller.OwnerSide) // from owner side view
        {
            case ArenaSideE.Left:
                // Finds the Right-side unit whose Id equals the player's current target id.
                var lastUnit = BattleController.I.Players[ArenaSideE.Right].Units.FirstOrDefault(u => u.Id == ModelGame.I.BattleData.PlayerUnit._currentTargetId);
                if (lastUnit != null)
                {
                    var player = BattleController.I.Players[ArenaSideE.Left].Units.FirstOrDefault(u => u.Role == ModelUnit.RoleE.Player);
                    var direction = lastUnit.transform.position - player.transform.position;
                    // Aims 10 units from the player along the direction toward that unit; count =
                    // 1 makes the later division leave this point unchanged.
                    _finishPos = player.transform.position + direction.normalized * 10;
                    finishPos = _finishPos;
                    count = 1;
                }
                else // regular behaviour for unit
                {
                    foreach (var trans in BattleController.I.UnitedArenaPivots.EnemySlotsMiddle)
                    {
                        finishPos += trans.position;
                        count++;
                    }
                }
                break;
            case ArenaSideE.Right:
                foreach (var trans in BattleController.I.UnitedArenaPivots.PlayerSlots)
                {
                    finishPos += trans.position;
                    count++;
                }
                break;
        }

        // Averages the summed pivots; for example, pivots at x = 2 and x = 4 give x = 3, and 0.5
        // is then added to y.
        finishPos /= count;
        _finishPos = finishPos + Vector3.up*0.5f;
        if (_controller.IsShuffle)
        {
            _finishPos += new Vector3(0, 0, _zOffsets[_offsetIndex]);
        }

        // The sight is shown only when the owner is Right, the same side whose grenades OnUpdate
        // lets the user tap.
        var me = _controller.OwnerSide == ArenaSideE.Left ? ArenaSideE.Right : ArenaSideE.Left;
        if (me == ArenaSideE.Left)
        {
            _controller.ShowSight(_camera);
            UpdateSightPos();
        }
    }

    public override void OnUpdate()
    {
        base.OnUpdate();
        var me = _controller.OwnerSide == ArenaSideE.Left ? ArenaSideE.Right : ArenaSideE.Left;
        // The tutorial is offered only after 0.3 seconds of flight, and only for grenades coming
        // from the Right side.
        if (me == ArenaSideE.Left && !_isTutorCheked && _timer >= 0.3f)
        {
            if (ModelGame.I.ServerData.SettingsTutorials.DialogTutorialFirstGrenade != null)
            {
                TutorialsController.I.StartTutorial("TutorialFirstGrenade", _controller.SightGameObject);
            }
            _isTutorCheked = true;
        }

        if (ModelGame.I.BattleData.IsBattleInPause == false)
        {
            // Progress of the flight as a fraction of Duration.
            var timePasssed = _timer / Duration.Value;
            // Scales progress to the time of the curve's last key, so a curve of any length spans
            // the whole flight; for example, a last key at 2 and progress 0.25 gives xTime 0.5.
            var xTime = XAnimation.curve.keys[XAnimation.curve.keys.Length - 1].time * timePasssed;
            var yTime = YAnimation.curve.keys[YAnimation.curve.keys.Length - 1].time * timePasssed;
            // x is eased by the X curve, y moves linearly plus the arc height read from the Y
            // curve, and z moves linearly.
            Fsm.GameObject.transform.position = new Vector3(
                x: Mathf.Lerp(_startPos.x, _finishPos.x, XAnimation.curve.Evaluate(xTime)),
                y: Mathf.Lerp(_startPos.y, _finishPos.y, timePasssed) + YAnimation.curve.Evaluate(yTime),
                z: Mathf.Lerp(_startPos.z, _finishPos.z, timePasssed)
                );
            // Spins the grenade at 720 degrees per second around the vertical axis.
            Fsm.GameObject.transform.rotation *= Quaternion.AngleAxis(720 * Time.deltaTime, Vector3.up);

            _timer += Time.deltaTime;
            if (_timer >= Duration.Value)
            {
                Finish();
            }

            if (_controller == null)
                return;

            if (_controller.SightGameObject != null)
            {
                UpdateSightPos();
            }

            if (_controller.OwnerSide == ArenaSideE.Right)
            {
                Vector3 inputPos = new Vector3();
                bool userTap = false;

                if (Input.GetMouseButtonDown(0))
                {
                    userTap = true;
                    inputPos = Input.mousePosition;
                }

                // When both are present, a single touch replaces the mouse position read above.
                if (Input.touchCount == 1)
                {
                    userTap = true;
                    inputPos = Input.touches[0].position;
                }

                if (userTap)
                {
                    var ray = _camera.ScreenPointToRay(inputPos);
                    RaycastHit hitInfo;
                    if (Physics.Raycast(ray, out hitInfo))
                    {
                        var hitCollider = hitInfo.collider;
                        // Accepts the tap only if it hits this grenade's own collider, the battle
                        // is unpaused or paused for the first-grenade tutorial, and that tutorial
                        // is finished or already started with its target set.
                        if (hitCollider == _collider &&
                            (!ModelGame.I.BattleData.IsBattleInPause ||
                        (ModelGame.I.BattleData.IsBattleInPause && TutorialsController.I.IsTutorNow && TutorialsController.I.CurrentTutorialName == "TutorialFirstGrenade")) &&
                            (TutorialsController.I.IsTutorialFinished("TutorialFirstGrenade") ||
                            TutorialsController.I.IsTutorialStarted("TutorialFirstGrenade") && TutorialsController.I.IsTargeted))
                        {
                            _controller.SightGameObject.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
                            // Tells subscribers of the command stream which grenade the user
                            // rejected.
                            CommandsStreams.Main.OnNext(new GrenadeRejected(GrenadeId.Value));
                            // немедленно отправляем команду перестать анимировать
                            Fsm.Event("UserTap");
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Projects the grenade's world position through viewport space into the GUI camera's world
    /// space and zeroes z, so the sight sits over it on screen. The sight's scale then grows from
    /// the 0.3 set by ShowSight toward 1 by Time.deltaTime per frame.
    /// </summary>
    private void UpdateSightPos()
    {
        // перевод в позицию UI
        var sightPos = _camera.WorldToViewportPointEx(Fsm.GameObject.transform.position);
        sightPos = GUIController.I.Camera.ViewportToWorldPoint(sightPos);
        sightPos.z = 0;
        _controller.SightGameObject.transform.position = sightPos;

        var localPos = _controller.SightGameObject.transform.localPosition;
        localPos.z = 0;
        _controller.SightGameObject.transform.localPosition = localPos.RoundToInt();
        _controller.SightGameObject.transform.localScale = Vector3.MoveTowards(_controller.SightGameObject.transform.localScale, Vector3.one, Time.deltaTime);
    }
}
