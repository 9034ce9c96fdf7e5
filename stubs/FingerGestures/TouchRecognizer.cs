// Stand-in for FingerGestures' TouchRecognizer (the FingerGestures input library, not rebuilt): the
// first finger down starts a touch, its moves update it, the last finger up ends it. Sent as
// "OnTouch" with the TouchGesture.
using UnityEngine;

public class TouchGesture
{
	public ContinuousGesturePhase Phase;
	public Vector2 Position;
	public int FingerCount;
}

public class TouchRecognizer : GestureRecognizer
{
	public string EventMessageName = "OnTouch";

	TouchGesture _gesture;

	void Update()
	{
		var touches = Input.touches;
		if (touches.Length > 0)
		{
			var position = touches[0].position;
			if (_gesture == null)
			{
				_gesture = new TouchGesture { Phase = ContinuousGesturePhase.Started, Position = position, FingerCount = touches.Length };
				SendGestureMessage(EventMessageName, _gesture);
			}
			else if (position != _gesture.Position || touches.Length != _gesture.FingerCount)
			{
				_gesture.Phase = ContinuousGesturePhase.Updated;
				_gesture.Position = position;
				_gesture.FingerCount = touches.Length;
				SendGestureMessage(EventMessageName, _gesture);
			}
		}
		else if (_gesture != null)
		{
			_gesture.Phase = ContinuousGesturePhase.Ended;
			SendGestureMessage(EventMessageName, _gesture);
			_gesture = null;
		}
	}
}
