/*
 * Quaternion version of the float lerp action: writes Quaternion.Slerp of From and To by Amount
 * into StoreResult on entry, and then every frame. With EveryFrame off, it writes once and
 * finishes.
 */
using HutongGames.PlayMaker;
using Evolution;
using UnityEngine;

[ActionCategory("Evo/Battle")]
public class ControllerActionSlerpQuaternion : FsmStateAction
{
    [RequiredField]
    public FsmQuaternion From;

    [RequiredField]
    public FsmQuaternion To;

    [RequiredField]
    public FsmFloat Amount;

    [RequiredField]
    [UIHint(UIHint.Variable)]
    public FsmQuaternion StoreResult;

    public bool EveryFrame;

    /// <summary>
    /// Editor defaults match the float lerp action: variable-bound From and To, no result variable,
    /// per-frame updates on.
    /// </summary>
    public override void Reset()
    {
        From = new FsmQuaternion { UseVariable = true };
        To = new FsmQuaternion { UseVariable = true };
        StoreResult = null;
        EveryFrame = true;
    }

    public override void OnEnter()
    {
        DoQuaternionSlerp();

        if (!EveryFrame)
            Finish();
    }

    public override void OnUpdate()
    {
        DoQuaternionSlerp();
    }

    private void DoQuaternionSlerp()
    {
        // Slerp clamps Amount to 0..1 and takes the shorter arc, so 0.5 between 0 and 90 degrees
        // about one axis gives 45 degrees.
        StoreResult.Value = Quaternion.Slerp(From.Value, To.Value, Amount.Value);
    }
}
