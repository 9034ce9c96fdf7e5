/// <summary>Open this tab of the profile.</summary>
public sealed class DoGUIProfileSwitch : Evolution.Protocols.Command
{
	public readonly ProfileTabType To;

	public DoGUIProfileSwitch(ProfileTabType to)
	{
		To = to;
	}
}
