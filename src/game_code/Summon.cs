namespace Evolution.Protocols.Battle
{
	/// <summary>A unit was summoned into the battle.</summary>
	public sealed class Summon : Command
	{
		public readonly int Id;

		public Summon(int id)
		{
			Id = id;
		}
	}
}
