namespace Evolution.Protocols.BattleOut
{
	/// <summary>The reload button of a unit was tapped.</summary>
	public sealed class FastReloadClicked : Command
	{
		public readonly int UnitId;

		public FastReloadClicked(int unitId)
		{
			UnitId = unitId;
		}
	}
}
