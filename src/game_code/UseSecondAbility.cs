namespace Evolution.Protocols.Battle
{
	/// <summary>The player's weapon uses its second ability.</summary>
	public sealed class UseSecondAbility : Command
	{
		public readonly WeaponSecondAbility Ability;

		public UseSecondAbility(WeaponSecondAbility ability)
		{
			Ability = ability;
		}
	}
}
