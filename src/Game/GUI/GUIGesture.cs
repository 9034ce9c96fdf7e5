/// <summary>A gesture on the screen.</summary>
public sealed class GUIGesture : Evolution.Protocols.Command
{
	public readonly GestureManager.GestureType GestureType;

	public GUIGesture(GestureManager.GestureType gestureType)
	{
		GestureType = gestureType;
	}
}
