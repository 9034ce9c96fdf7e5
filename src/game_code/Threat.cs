namespace Evolution.Protocols.Battle
{
	/// <summary>A bot starts or stops threatening (aiming at) the player before its attack.</summary>
	internal sealed class Threat : Command
	{
		internal readonly int UnitId;
		internal readonly bool On;

		private Threat(int unitId, bool on)
		{
			UnitId = unitId;
			On = on;
		}

		internal static Threat CreateThreatOn(int unitId)
		{
			return new Threat(unitId, true);
		}

		internal static Threat CreateThreatOff(int unitId)
		{
			return new Threat(unitId, false);
		}
	}
}
