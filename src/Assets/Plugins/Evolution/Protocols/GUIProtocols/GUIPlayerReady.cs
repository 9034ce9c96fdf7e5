namespace Assets.Plugins.Evolution.Protocols.GUICommands
{
	/// <summary>The player's side of the battle is in place.</summary>
	public sealed class GUIPlayerReady : global::Evolution.Protocols.Command
	{
		public readonly PlayerController Player;

		public GUIPlayerReady(PlayerController player)
		{
			Player = player;
		}
	}
}
