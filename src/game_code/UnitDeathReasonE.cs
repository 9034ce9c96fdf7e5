namespace Evolution.Protocols.Battle
{
	/// <summary>What killed a unit.</summary>
	public enum UnitDeathReasonE
	{
		Unknown,
		PsyShot,
		SniperShot,
	}
}
