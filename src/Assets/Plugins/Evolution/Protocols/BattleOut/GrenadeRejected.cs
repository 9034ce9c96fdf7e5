namespace Evolution.Protocols.BattleOut
{
	/// <summary>A thrown grenade was taken back (it did not reach its target).</summary>
	public sealed class GrenadeRejected : Command
	{
		public readonly int GrenadeId;

		public GrenadeRejected(int grenadeId)
		{
			GrenadeId = grenadeId;
		}
	}
}
