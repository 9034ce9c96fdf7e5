namespace Assets.Plugins.Evolution.Protocols.GUICommands
{
	/// <summary>The player leaves the battle (or the minigame) from its screen.</summary>
	public sealed class GUIExitFromBattle : global::Evolution.Protocols.Command
	{
	}
}
