namespace Evolution.Protocols.BattleOut
{
	/// <summary>The shot button was tapped.</summary>
	public sealed class ShotButtonClicked : Command
	{
	}
}
