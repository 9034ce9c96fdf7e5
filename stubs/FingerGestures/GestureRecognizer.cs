// Stand-in for FingerGestures' GestureRecognizer (the FingerGestures input library, not rebuilt): a
// component that reads the touches each frame and sends what it recognizes, by message, to its
// EventMessageTarget (its own GameObject when none is set).
using UnityEngine;

public enum ContinuousGesturePhase
{
	None,
	Started,
	Updated,
	Ended
}

public abstract class GestureRecognizer : MonoBehaviour
{
	public GameObject EventMessageTarget;

	protected void SendGestureMessage(string messageName, object gesture)
	{
		var target = EventMessageTarget != null ? EventMessageTarget : gameObject;
		target.SendMessage(messageName, gesture, SendMessageOptions.DontRequireReceiver);
	}
}
