namespace Evolution.Protocols.Battle
{
	/// <summary>How the player's squad fights.</summary>
	public enum BattleBehaviourStyleE
	{
		Passive,
		Aggresive,
	}
}
