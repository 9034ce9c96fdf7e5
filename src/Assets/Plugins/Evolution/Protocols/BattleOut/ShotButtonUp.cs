namespace Evolution.Protocols.BattleOut
{
	/// <summary>The shot button was released.</summary>
	public sealed class ShotButtonUp : Command
	{
	}
}
