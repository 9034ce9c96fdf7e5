namespace Evolution.Protocols
{
	/// <summary>Resume the battle from its pause screen.</summary>
	public sealed class BattleInputPause : Command
	{
	}
}
