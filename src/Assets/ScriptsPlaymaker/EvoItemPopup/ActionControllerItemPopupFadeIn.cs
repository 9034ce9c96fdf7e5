/*
 * PlayMaker action that claims the least-used popup target in the shared Slots counts and animates
 * the popup from its start point to that target. One motion curve drives alpha, position and
 * scale, and the action finishes after the curve's last key.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("EvoItemPopup")]
    public class ActionControllerItemPopupFadeIn : FsmStateAction
    {
        public FsmVector3 StartPoint;
        public FsmAnimationCurve MotionCurve;
        public FsmInt SlotIndex;
        public FsmBool PreferCorner;

        private float _timer;
        private UIWidget[] _widgets;
        private Vector3 _finishPoint;

        public override void OnEnter()
        {
            base.OnEnter();

            _timer = 0f;
            _widgets = Fsm.GameObject.GetComponentsInChildren<UIWidget>();

            int minSlotCount = int.MaxValue;
            int index = 0;
            var foundCorner = false;
            for (int i = 0; i < BasePopupController.Slots.Count; i++)
            {
                var slot = BasePopupController.Slots[i];

                var point = BasePopupController.Points[i];
                var isCorner = point.x != 0 && point.y != 0;

                // A slot wins when it holds fewer popups than the best so far; on a tie it wins
                // only if corners are preferred, no corner has won yet and the point is a corner.
                // With all counts at zero and PreferCorner set, index 0 (the centre) wins first,
                // then index 1, the first corner, takes over and keeps it.
                if ((minSlotCount > slot) || (!foundCorner && PreferCorner.Value && slot == minSlotCount && isCorner))
                {
                    minSlotCount = BasePopupController.Slots[i];
                    index = i;
                    foundCorner = isCorner;
                }
            }

            // The corner preference is reset to false after one pick.
            PreferCorner.Value = false;
            _finishPoint = BasePopupController.Points[index];
            BasePopupController.Slots[index] = minSlotCount + 1;

            SlotIndex.Value = index;
        }

        public override void OnUpdate()
        {
            base.OnUpdate();

            // Each frame adds at most 0.05 s, so one long frame cannot skip most of the curve.
            _timer += Mathf.Min(Time.deltaTime, 0.05f);

            var curve = MotionCurve.curve;

            var t_min = curve.keys[curve.length - 1].time;

            var alpha = curve.Evaluate(_timer);

            foreach (var widget in _widgets)
            {
                widget.alpha = alpha;
            }

            var pointV = Vector3.Lerp(StartPoint.Value, _finishPoint, alpha);
            Fsm.GameObject.transform.localPosition = new Vector3(pointV.x, pointV.y, Fsm.GameObject.transform.localPosition.z);
            Fsm.GameObject.transform.localScale = new Vector3(alpha, alpha, alpha);
           
            if (_timer > t_min)
            {
                Finish();
            }
        }
    }
}
