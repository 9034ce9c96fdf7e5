/*
 * Two PlayMaker actions count a float variable down by frame time to zero, then finish and send
 * FinishEvent if one is set. The second one freezes both the countdown and the finishing while a
 * bool variable is true.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace Assets.Plugins.Common {

    [ActionCategory("Time")]
    public class FsmStateWaitAndChangeVar : FsmStateAction {

        [RequiredField]
        public FsmFloat Variable;
        public FsmEvent FinishEvent;

        public override void OnEnter() {
            base.OnEnter();
            // A variable already at or below zero finishes on entry, without waiting a frame.
            if (Variable.Value <= 0f) {
                DoFinish();
            }
        }

        public override void OnUpdate() {
            base.OnUpdate();
            var v = Variable.Value;
            if (v > 0f) {
                // Clamping at 0 stops the value going negative: 0.05 with a 0.1 s frame becomes 0
                // and finishes this frame.
                Variable.Value = Mathf.Clamp(v - Time.deltaTime, 0f, v);
            }

            if (Variable.Value <= 0f) {
                DoFinish();
            }
        }

        private void DoFinish() {
            Finish();
            if (FinishEvent != null) {
                Fsm.Event(FinishEvent);
            }
        }

    }


    [ActionCategory("Time")]
    public class FsmStateWaitAndChangeVarWithPause : FsmStateAction {

        [RequiredField]
        public FsmFloat Variable;
        [RequiredField]
        public FsmBool PauseVariable;
        public FsmEvent FinishEvent;

        public override void OnEnter() {
            base.OnEnter();
            // While paused, even a zero variable does not finish on entry; it finishes on the
            // first unpaused update.
            if (Variable.Value <= 0f && !PauseVariable.Value) {
                DoFinish();
            }
        }

        public override void OnUpdate() {
            base.OnUpdate();
            if (PauseVariable.Value) {
                return;
            }
            var v = Variable.Value;
            if (v > 0f) {
                Variable.Value = Mathf.Clamp(v - Time.deltaTime, 0f, v);
            }

            if (Variable.Value <= 0f) {
                DoFinish();
            }
        }

        private void DoFinish() {
            Finish();
            if (FinishEvent != null) {
                Fsm.Event(FinishEvent);
            }
        }
    }

}
