namespace Evolution.Protocols.Battle
{
	/// <summary>A unit comes under suppression fire or out of it.</summary>
	public sealed class UnitSuppression : Command
	{
		public readonly int UnitId;
		public readonly bool IsUnderSuppression;

		public UnitSuppression(int unitId, bool isUnderSuppression)
		{
			UnitId = unitId;
			IsUnderSuppression = isUnderSuppression;
		}
	}
}
