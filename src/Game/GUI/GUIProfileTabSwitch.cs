/// <summary>The profile switched tabs.</summary>
public sealed class GUIProfileTabSwitch : Evolution.Protocols.Command
{
	/// <summary>
	/// The tab shown before the switch; Current is the tab shown now.
	/// </summary>
	public readonly ProfileTabType Previous;
	public readonly ProfileTabType Current;

	public GUIProfileTabSwitch(ProfileTabType previous, ProfileTabType current)
	{
		Previous = previous;
		Current = current;
	}
}
