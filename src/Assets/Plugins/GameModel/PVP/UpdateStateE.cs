namespace Assets.Plugins.GameModel.PVP
{
	// The state of a request for fresh data from the server: none yet, waiting, got it, failed.
	public enum UpdateStateE
	{
		None,
		InProcess,
		Success,
		Fail
	}
}
