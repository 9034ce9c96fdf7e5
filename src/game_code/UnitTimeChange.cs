namespace Evolution.Protocols.Battle
{
	/// <summary>Time of a unit runs at TimeK (below 1 slowed, e.g. by a freeze shot).</summary>
	public sealed class UnitTimeChange : Command
	{
		public readonly int UnitId;
		public readonly float TimeK;
		public readonly bool FreezeShot;

		public UnitTimeChange(int unitId, float timeK, bool freezeShot)
		{
			UnitId = unitId;
			TimeK = timeK;
			FreezeShot = freezeShot;
		}
	}
}
