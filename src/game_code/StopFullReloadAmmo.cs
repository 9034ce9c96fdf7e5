namespace Evolution.Protocols.Battle
{
	/// <summary>A full reload ended; not Success when it was broken off.</summary>
	public sealed class StopFullReloadAmmo : Command
	{
		public readonly int UnitId;
		public readonly bool Success;

		public StopFullReloadAmmo(int unitId, bool success = true)
		{
			UnitId = unitId;
			Success = success;
		}
	}
}
