/*
 * A battle command with no data but the dissolved unit's id.
 */
namespace Evolution.Protocols.Battle
{
	/// <summary>A summoned unit dissolved.</summary>
	public sealed class UnitDissolved : Command
	{
		public readonly int UnitId;

		public UnitDissolved(int unitId)
		{
			UnitId = unitId;
		}
	}
}
