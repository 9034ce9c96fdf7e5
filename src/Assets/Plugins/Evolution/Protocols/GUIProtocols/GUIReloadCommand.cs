namespace Assets.Plugins.Evolution.Protocols.GUICommands
{
	/// <summary>The reload button of a unit was tapped.</summary>
	public sealed class GUIReloadCommand : global::Evolution.Protocols.Command
	{
		public readonly int UnitId;

		public GUIReloadCommand(int unitId)
		{
			UnitId = unitId;
		}
	}
}
