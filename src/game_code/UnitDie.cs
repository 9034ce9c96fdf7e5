namespace Evolution.Protocols.Battle
{
	/// <summary>A unit died; a psy shot kill heals the killer by PsyshotAddHealth.</summary>
	public sealed class UnitDie : Command
	{
		public readonly int MyId;
		public readonly UnitDeathReasonE DeathReason;
		public readonly int PsyshotAddHealth;

		public UnitDie(int myId, UnitDeathReasonE deathReason, int psyshotAddHealth)
		{
			MyId = myId;
			DeathReason = deathReason;
			PsyshotAddHealth = psyshotAddHealth;
		}
	}
}
