/*
 * Declares a split timer, plus start and finish position, rotation and projection matrix for a
 * left and a right camera. It defines no state action methods of its own.
 */
using HutongGames.PlayMaker;
using UnityEngine;

[ActionCategory("EvoBattle")]
public class ControllerActionIntroSplitCamera : FsmStateAction
{
    public FsmGameObject IntroCamera;
    public FsmFloat IntroCameraSplitTime;

    private float _timer;

    private Vector3 _leftCameraStartPos;
    private Vector3 _rightCameraStartPos;
    private Quaternion _leftCameraStartRot;
    private Quaternion _rightCameraStartRot;
    private Matrix4x4 _leftCameraStartProj;
    private Matrix4x4 _rightCameraStartProj;

    private Vector3 _leftCameraFinishPos;
    private Vector3 _rightCameraFinishPos;
    private Quaternion _leftCameraFinishRot;
    private Quaternion _rightCameraFinishRot;
    private Matrix4x4 _leftCameraFinishProj;
    private Matrix4x4 _rightCameraFinishProj;
}
