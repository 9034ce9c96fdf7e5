/*
 * Win-screen version of the lose zoom: after Wait seconds of unscaled time, eases the camera FOV
 * toward FarFov and turns the camera root toward a target. Unlike the lose zoom, it stores a
 * Transform, so a moving target is followed every frame. It turns at 3% per frame rather than 10%.
 */
using System.Linq;
using HutongGames.PlayMaker;
using UnityEngine;

[ActionCategory("EvoBattle")]
public class ControllerActionBattleWinCameraZoom : FsmStateAction
{
    public FsmFloat FarFov;

    public FsmFloat NearFov;

    public FsmFloat Wait;

    private float _startTime;

    /// <summary>
    /// Either the last shot bot's transform or the first right-side unit whose GameObject is
    /// active. When this is null, each frame aims at the first far enemy slot instead.
    /// </summary>
    private Transform _targetPoint;

    private float _targetFov;

    public override void OnEnter()
    {
        base.OnEnter();

        _startTime = Time.realtimeSinceStartup;

        _targetFov = FarFov.Value;

        if (BattleController.I.LastShotBotPos != null)
        {
            _targetPoint = BattleController.I.LastShotBotPos;
        }
        else
        {
            var unit = BattleController.I.Players[ArenaSideE.Right].Units.FirstOrDefault(u => u.gameObject.activeSelf);
            _targetPoint = unit != null ? unit.transform : null;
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

        CameraController.I.SingleCamera.fieldOfView = Mathf.Lerp(CameraController.I.SingleCamera.fieldOfView, _targetFov, 0.1f);

        var lastQuat = CameraController.I.CameraRoot.transform.rotation;

        // Under Unity's overloaded equality, a destroyed target compares equal to null, so it also
        // falls back to the far slot.
        var target = _targetPoint == null ? BattleController.I.UnitedArenaPivots.EnemySlotsFar[0].position : _targetPoint.position;

        // Keeps the aim height at 0.5 or above, as the lose zoom does.
        if (target.y < 0.5f)
        {
            target.y = 0.5f;
        }

        CameraController.I.CameraRoot.transform.LookAt(target);

        // A factor of 0.03 keeps 97% of last frame's rotation, so the turn is much slower than the
        // 10% FOV easing.
        CameraController.I.CameraRoot.transform.rotation = Quaternion.Slerp(lastQuat, CameraController.I.CameraRoot.transform.rotation, 0.03f);
    }
}
