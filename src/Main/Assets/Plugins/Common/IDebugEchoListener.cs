namespace Assets.Plugins.Common
{
	// Told of each line the debug console prints (the console window redraws its text).
	public interface IDebugEchoListener
	{
		void Echo(DebugCommandMessage messageType, string text);
	}
}
