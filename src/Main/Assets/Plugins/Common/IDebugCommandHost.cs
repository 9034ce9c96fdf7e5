namespace Assets.Plugins.Common
{
	// The console a debug command runs in (handlers take it with the command line and its arguments).
	public interface IDebugCommandHost
	{
		void Echo(string text);
	}
}
