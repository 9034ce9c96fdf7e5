/*
 * Copies the field of view of the given object's camera into StoreResult and finishes. Without an
 * object or camera, StoreResult is left unchanged.
 */
using HutongGames.PlayMaker;
using UnityEngine;

[ActionCategory("Evo/Battle")]
public class ControllerActionGetCameraFov : FsmStateAction
{
    public FsmGameObject Camera;

    [RequiredField]
    [UIHint(UIHint.Variable)]
    public FsmFloat StoreResult;

    public override void OnEnter()
    {
        base.OnEnter();

        if (Camera.Value != null && Camera.Value.camera != null)
        {
            StoreResult.Value = Camera.Value.camera.fov;
        }

        Finish();
    }
}
