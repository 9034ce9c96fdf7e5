/*
 * PlayMaker state action that writes a curve's value into a float variable over time and freezes
 * progress while IsPaused is true. OnEnter takes the time of the curve's last key as the end, and
 * finishes at once if the curve is missing or empty. While paused, each update records the
 * progress reached and holds the output at zero. Otherwise it resumes from that progress in real
 * or scaled time, and sends finishEvent once the end is reached.
 */
using HutongGames.PlayMaker;
using UnityEngine;

public class ControllerActionAnimateScaleTimeWithPause : FsmStateAction {
    [RequiredField]
    public FsmBool IsPaused;

    [RequiredField]
    [Tooltip("The animation curve to use.")]
    public FsmAnimationCurve animCurve;

    [RequiredField]
    [UIHint(UIHint.Variable)]
    [Tooltip("The float variable to set.")]
    public FsmFloat floatVariable;

    [Tooltip("Optionally send an Event when the animation finishes.")]
    public FsmEvent finishEvent;

    [Tooltip("Ignore TimeScale. Useful if the game is paused.")]
    public bool realTime;

    private float startTime;
    private float currentTime;
    private float endTime;
    private bool looping;

    private float _pausedTime;
    
    public override void Reset() {
        // by default... realtime is false
        animCurve = null;
        floatVariable = null;
        finishEvent = null;
        realTime = false;

        _pausedTime = 0;
    }

    public override void OnEnter() {
        startTime = FsmTime.RealtimeSinceStartup;

        currentTime = 0f;
        _pausedTime = 0;

        // get our end time, should have at least one keyframe at the end...
        if (animCurve != null && animCurve.curve != null && animCurve.curve.keys.Length > 0) {
            endTime = animCurve.curve.keys[animCurve.curve.length - 1].time;
            looping = ActionHelpers.IsLoopingWrapMode(animCurve.curve.postWrapMode);
        }
        else {
            Finish();
            return;
        }

        floatVariable.Value = animCurve.curve.Evaluate(0f);
    }

    public override void OnUpdate() {
        if (IsPaused.Value) {
            // _pausedTime keeps the furthest progress reached. startTime is reset on every paused
            // frame, so real-time progress resumes from _pausedTime without counting the paused
            // span.
            _pausedTime = Mathf.Max(_pausedTime, currentTime);
            currentTime = 0;
            startTime = FsmTime.RealtimeSinceStartup;
            floatVariable.Value = 0;
            
            return;
        }
        
        if (realTime) {
            currentTime = _pausedTime + FsmTime.RealtimeSinceStartup - startTime;
        }
        else {
            // After a pause currentTime is 0, so Max resumes from _pausedTime; paused at 1.2 s, a
            // first unpaused frame with 0.02 s delta gives 1.22.
            currentTime = Mathf.Max(currentTime, _pausedTime) + Time.deltaTime;
        }

        if (animCurve != null && animCurve.curve != null && floatVariable != null) {
            floatVariable.Value = animCurve.curve.Evaluate(currentTime);
        }

        if (currentTime >= endTime) {
            // A looping curve is not finished here, so this branch runs again on each later frame
            // past endTime.
            if (!looping) {
                Finish();
            }

            if (finishEvent != null) {
                Fsm.Event(finishEvent);
            }
        }
    }
}
