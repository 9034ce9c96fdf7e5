namespace Assets.Plugins.Evolution.Protocols.GUICommands
{
	/// <summary>A unit finished (or stopped) reloading.</summary>
	public sealed class GUIReloadEnd : global::Evolution.Protocols.Command
	{
		public readonly int UnitId;

		public GUIReloadEnd(int unitId)
		{
			UnitId = unitId;
		}
	}
}
