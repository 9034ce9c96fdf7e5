/*
 * PlayMaker action that releases the popup's slot and animates it out toward the middle of a
 * randomly chosen screen edge. Alpha and scale follow the motion curve, while the position moves
 * from where the popup was toward that edge as the curve falls, ending after the curve's last key.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("EvoItemPopup")]
    public class ActionControllerItemPopupFadeOut : FsmStateAction
    {
        public FsmAnimationCurve MotionCurve;
        public FsmInt SlotIndex;

        private enum Direction
        {
            Left,
            Right,
            Up,
            Down
        }

        private float _timer;
        private UIWidget[] _widgets;
        private Vector3 _startPoint;
        private Vector3 _finishPoint;
        
        public override void OnEnter()
        {
            base.OnEnter();

            _timer = 0f;
            _widgets = Fsm.GameObject.GetComponentsInChildren<UIWidget>();
            _startPoint = Fsm.GameObject.transform.localPosition;

            // Random.Range with int arguments excludes the upper bound, so 0 to 3 yields each of
            // the four directions.
            var side = (Direction)UnityEngine.Random.Range(0, 4);
            switch (side)
            {
                case Direction.Left:
                    // Half the screen width, scaled by UICamera.Scale, puts the target at the
                    // vertical middle of the left edge, keeping the current z.
                    _finishPoint = new Vector3(-Screen.width * UICamera.Scale / 2f, 0, Fsm.GameObject.transform.localPosition.z);
                    break;

                case Direction.Right:
                    _finishPoint = new Vector3(Screen.width * UICamera.Scale / 2f, 0, Fsm.GameObject.transform.localPosition.z);
                    break;

                case Direction.Up:
                    _finishPoint = new Vector3(0, Screen.height * UICamera.Scale / 2f, Fsm.GameObject.transform.localPosition.z); 
                    break;

                case Direction.Down:
                    _finishPoint = new Vector3(0, -Screen.height * UICamera.Scale / 2f, Fsm.GameObject.transform.localPosition.z); 
                    break;
            }
                        
            // SlotIndex holds the index the fade-in stored, so this lowers the same count that the
            // fade-in raised.
            var val = BasePopupController.Slots[SlotIndex.Value];
            BasePopupController.Slots[SlotIndex.Value] = val - 1;
        }

        public override void OnUpdate()
        {
            base.OnUpdate();

            _timer += Mathf.Min(Time.deltaTime, 0.05f);

            var curve = MotionCurve.curve;

            var t_min = curve.keys[curve.length - 1].time;

            var alpha = curve.Evaluate(_timer);

            foreach (var widget in _widgets)
            {
                widget.alpha = alpha;
            }

            // Lerping by 1 - alpha means that at alpha 1 the popup stays where it was and at alpha
            // 0 it reaches the edge.
            var pointV = Vector3.Lerp(_startPoint, _finishPoint, 1 - alpha);
        Fsm.GameObject.transform.localPosition = new Vector3(pointV.x, pointV.y, Fsm.GameObject.transform.localPosition.z);
			Fsm.GameObject.transform.localScale = new Vector3(alpha, alpha, alpha);
				
					
			
			if (_timer > t_min)
            {
                Finish();
            }
        }
    }
}
