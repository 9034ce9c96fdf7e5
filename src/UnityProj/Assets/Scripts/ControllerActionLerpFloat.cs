/*
 * Writes Mathf.Lerp of From and To by Amount into StoreResult on entry, and again every frame
 * while EveryFrame is on. With EveryFrame off, it writes once and finishes.
 */
using HutongGames.PlayMaker;
using Evolution;
using UnityEngine;


[ActionCategory("Evo/Battle")]
public class ControllerActionLerpFloat : FsmStateAction
{
    [RequiredField]
    public FsmFloat From;

    [RequiredField]
    public FsmFloat To;

    [RequiredField]
    public FsmFloat Amount;

    [RequiredField]
    [UIHint(UIHint.Variable)]
    public FsmFloat StoreResult;

    public bool EveryFrame;



    /// <summary>
    /// Editor defaults: From and To become variable references, StoreResult is unset and per-frame
    /// updates are on. Amount is not reset.
    /// </summary>
    public override void Reset()
    {
        From = new FsmFloat { UseVariable = true };
        To = new FsmFloat { UseVariable = true };
        StoreResult = null;
        EveryFrame = true;
    }

    public override void OnEnter()
    {
        DoFloatLerp();

        if (!EveryFrame)
            Finish();
    }

    public override void OnUpdate()
    {
        DoFloatLerp();
    }

    void DoFloatLerp()
    {
        // Mathf.Lerp clamps Amount to 0..1, so From 2, To 6, Amount 0.25 gives 3.
        StoreResult.Value = Mathf.Lerp(From.Value, To.Value, Amount.Value);
    }
}
