namespace Assets.Plugins.Evolution.Protocols.GUICommands
{
	/// <summary>A unit starts reloading: ReloadTime seconds left of TotalTime.</summary>
	public sealed class GUIReloadStart : global::Evolution.Protocols.Command
	{
		public readonly int UnitId;
		public readonly float ReloadTime;
		public readonly float TotalTime;

		public GUIReloadStart(int unitId, float reloadTime, float totalTime)
		{
			UnitId = unitId;
			ReloadTime = reloadTime;
			TotalTime = totalTime;
		}
	}
}
