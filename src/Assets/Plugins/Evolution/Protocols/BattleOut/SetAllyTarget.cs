namespace Evolution.Protocols.BattleOut
{
	/// <summary>The player dragged the ally onto an enemy.</summary>
	public sealed class SetAllyTarget : Command
	{
		public readonly int TargetId;

		public SetAllyTarget(int targetId)
		{
			TargetId = targetId;
		}
	}
}
