namespace Evolution.Protocols.BattleOut
{
	/// <summary>The shot button was pressed.</summary>
	public sealed class ShotButtonDown : Command
	{
	}
}
