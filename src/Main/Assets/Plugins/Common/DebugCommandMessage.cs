namespace Assets.Plugins.Common
{
	// What a line of the debug console is: a command typed, an answer, an error.
	public enum DebugCommandMessage
	{
		Command,
		Echo,
		Error
	}
}
