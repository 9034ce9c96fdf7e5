namespace Assets.Plugins.Evolution.Protocols
{
	/// <summary>The runner minigame is left.</summary>
	public sealed class ExitFromRunner : global::Evolution.Protocols.Command
	{
	}
}
