namespace Assets.Plugins.Evolution.Protocols.Battle
{
	/// <summary>A unit stopped reloading by shots.</summary>
	public sealed class StopReloadAmmo : global::Evolution.Protocols.Command
	{
		public readonly int UnitId;

		public StopReloadAmmo(int unitId)
		{
			UnitId = unitId;
		}
	}
}
