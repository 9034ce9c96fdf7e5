namespace Evolution.Protocols.Battle
{
	/// <summary>The battle intro starts: it lasts IntroTime seconds; UnitIds are the player's side put in battle.</summary>
	public sealed class StartIntro : Command
	{
		public readonly float IntroTime;
		public readonly int[] UnitIds;

		public StartIntro(float introTime, int[] unitIds)
		{
			IntroTime = introTime;
			UnitIds = unitIds;
		}
	}
}
