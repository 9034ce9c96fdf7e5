/*
 * Animates an FSM float from StartValue to FinishValue over AnimationTime seconds, then finishes
 * the action and optionally sends FinishEvent. Time is counted either from scaled frame deltas or
 * from unscaled real time since entry.
 */
using HutongGames.PlayMaker;
using UnityEngine;

[ActionCategory("Evo/Battle")]
public class ControllerActionAnimateFloat : FsmStateAction
{
    [RequiredField]
    public FsmFloat AnimationTime;

    [RequiredField]
    public FsmFloat StartValue;

    [RequiredField]
    public FsmFloat FinishValue;

    [RequiredField]
    [UIHint(UIHint.Variable)]
    public FsmFloat FloatVariable;

    [Tooltip("Optionally send an Event when the animation finishes.")]
    public FsmEvent FinishEvent;

    [Tooltip("Ignore TimeScale. Useful if the game is paused.")]
    public bool RealTime = false;

    /// <summary>
    /// Real time at entry, read only when RealTime is set.
    /// </summary>
    private float startTime;
    /// <summary>
    /// Seconds elapsed since entry, used as the interpolation input.
    /// </summary>
    private float currentTime;

    public override void OnEnter()
    {
        startTime = FsmTime.RealtimeSinceStartup;
        currentTime = 0f;
        // The variable holds StartValue from entry onward, before the first update runs.
        FloatVariable.Value = StartValue.Value;
    }

    public override void OnUpdate()
    {
        // update the current time

        if (RealTime)
        {
            currentTime = FsmTime.RealtimeSinceStartup - startTime;
        }
        else
        {
            currentTime += Time.deltaTime;
        }

        // process the animation here

        if (FloatVariable == null)
        {
            Finish();
            if (FinishEvent != null) Fsm.Event(FinishEvent);
            return;
        }

        if (AnimationTime.Value > 0.0f)
        {
            // Mathf.Lerp clamps the fraction to 0..1. For example, 0.5s into a 2s animation from
            // 10 to 20 gives 0.25 and the value 15.
            var timeDelta = currentTime / AnimationTime.Value;
            FloatVariable.Value = Mathf.Lerp(StartValue.Value, FinishValue.Value, timeDelta);
        }
        else
        {
            // A zero or negative duration jumps straight to the finish value, and the check below
            // then finishes on the first update.
            FloatVariable.Value = FinishValue.Value;
        }

        // skip to the end if past the specified end value

        if (currentTime >= AnimationTime.Value)
        {
            Finish();

            // send finish event

            if (FinishEvent != null) Fsm.Event(FinishEvent);
        }
    }
}
