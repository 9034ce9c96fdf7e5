// Stand-in for FingerGestures' PinchRecognizer and PinchGesture (the FingerGestures input library, not
// rebuilt): two touches down start a pinch, each frame the gap between them changes sends the
// change, lifting a finger ends it. Sent as "OnPinch" with the PinchGesture.
using UnityEngine;

public class PinchGesture
{
	public ContinuousGesturePhase Phase;
	/// <summary>The screen position between the two fingers.</summary>
	public Vector2 Position;
	/// <summary>The distance between the two fingers, in pixels.</summary>
	public float Gap;
	/// <summary>How much the gap changed since the last message.</summary>
	public float Delta;
}

public class PinchRecognizer : GestureRecognizer
{
	public string EventMessageName = "OnPinch";

	PinchGesture _gesture;

	void Update()
	{
		var touches = Input.touches;
		if (touches.Length >= 2)
		{
			var a = touches[0].position;
			var b = touches[1].position;
			var gap = Vector2.Distance(a, b);
			var position = (a + b) * 0.5f;
			if (_gesture == null)
			{
				_gesture = new PinchGesture { Phase = ContinuousGesturePhase.Started, Position = position, Gap = gap };
				SendGestureMessage(EventMessageName, _gesture);
			}
			else if (gap != _gesture.Gap)
			{
				_gesture.Phase = ContinuousGesturePhase.Updated;
				_gesture.Delta = gap - _gesture.Gap;
				_gesture.Gap = gap;
				_gesture.Position = position;
				SendGestureMessage(EventMessageName, _gesture);
			}
		}
		else if (_gesture != null)
		{
			_gesture.Phase = ContinuousGesturePhase.Ended;
			_gesture.Delta = 0f;
			SendGestureMessage(EventMessageName, _gesture);
			_gesture = null;
		}
	}
}
