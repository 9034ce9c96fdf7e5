namespace Evolution.Protocols.Battle
{
	/// <summary>The boss arrives: play its intro.</summary>
	public sealed class StartBossIntro : Command
	{
	}
}
