/*
 * After Wait seconds of unscaled time, eases the battle camera's field of view toward FarFov and
 * turns the camera root toward a point chosen at entry. That point is the last shot bot's
 * position, or else the first active, living right-side unit. The point is copied once, so the
 * camera does not follow the object if it moves.
 */
using System.Linq;
using HutongGames.PlayMaker;
using UnityEngine;

[ActionCategory("EvoBattle")]
public class ControllerActionBattleLoseCameraZoom : FsmStateAction
{
    public FsmFloat FarFov;

    public FsmFloat NearFov;

    public FsmFloat Wait;

    private float _startTime;

    private Vector3 _targetPoint;

    private float _targetFov;

    public override void OnEnter()
    {
        base.OnEnter();

        _startTime = Time.realtimeSinceStartup;

        _targetFov = FarFov.Value;

        // If neither source exists, _targetPoint keeps its value from the previous entry, or zero
        // on the first entry.
        if (BattleController.I.LastShotBotPos != null)
        {
            _targetPoint = BattleController.I.LastShotBotPos.position;
        }
        else
        {
            var unit = BattleController.I.Players[ArenaSideE.Right].Units.FirstOrDefault(u => u.Model.IsActiveInBattle && !u.Model.IsDead);
            if (unit != null)
            {
                _targetPoint = unit.transform.position;
            }
        }

        // Targets lower than 0.5 are raised to a height of 0.5.
        if (_targetPoint.y < 0.5f)
        {
            _targetPoint.y = 0.5f;
        }
    }

    public override void OnUpdate()
    {
        base.OnUpdate();

        var timer = Time.realtimeSinceStartup - _startTime;

        if (timer < Wait.Value)
        {
            return;
        }

        // A fixed factor of 0.1 per frame closes 10% of the remaining gap each frame, so FOV 40
        // easing toward 60 becomes 42, then 43.8. The speed of the ease depends on the frame rate.
        CameraController.I.SingleCamera.fieldOfView = Mathf.Lerp(CameraController.I.SingleCamera.fieldOfView, _targetFov, 0.1f);

        var lastQuat = CameraController.I.CameraRoot.transform.rotation;

        // LookAt snaps to the full target rotation, then the slerp from the saved rotation keeps
        // only a 10% step of that turn.
        CameraController.I.CameraRoot.transform.LookAt(_targetPoint);

        CameraController.I.CameraRoot.transform.rotation = Quaternion.Slerp(lastQuat, CameraController.I.CameraRoot.transform.rotation, 0.1f);
    }
}
