/// <summary>The screen is about to switch from Current to Next.</summary>
public sealed class GUIBeforeSwitch : Evolution.Protocols.Command
{
	public GUIBeforeSwitch(GUIType current, GUIType next)
	{
		Current = current;
		Next = next;
	}

	public GUIType Current { get; private set; }
	public GUIType Next { get; private set; }
}
