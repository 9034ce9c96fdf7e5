namespace Evolution.Protocols.Battle
{
	/// <summary>Health taken from (grenade) or given to (potion) one unit.</summary>
	public sealed class UnitHealthChange
	{
		public int UnitId;
		public int HealthChange;
	}
}
