namespace Evolution.Protocols
{
	/// <summary>The kinds of PlayerOutputCommand (the commands for the location).</summary>
	public enum BattleCommands
	{
	}
}
