namespace Evolution.Protocols.Battle
{
	/// <summary>The units are in place, the fight begins.</summary>
	public sealed class StartBattle : Command
	{
	}
}
