namespace Evolution.Protocols
{
	/// <summary>What the battle manager did (e.g. "resume").</summary>
	public sealed class BattleManagerOutputCommand : Command
	{
		public readonly string Action;

		public BattleManagerOutputCommand(string action)
		{
			Action = action;
		}
	}
}
