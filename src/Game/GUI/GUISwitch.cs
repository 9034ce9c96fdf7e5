/// <summary>The screen switches from Current to Next.</summary>
public sealed class GUISwitch : Evolution.Protocols.Command
{
	public GUISwitch(GUIType current, GUIType next)
	{
		Current = current;
		Next = next;
	}

	public GUIType Current { get; private set; }
	public GUIType Next { get; private set; }
}
