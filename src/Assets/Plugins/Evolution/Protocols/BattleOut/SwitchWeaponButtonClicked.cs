namespace Evolution.Protocols.BattleOut
{
	/// <summary>A weapon button was tapped: 0 the pistol, 1 the heavy weapon.</summary>
	public sealed class SwitchWeaponButtonClicked : Command
	{
		public readonly bool IsSwitchToPistol;
		public readonly bool IsSwitchToHeavyWeapon;

		public SwitchWeaponButtonClicked(int weaponIndex)
		{
			IsSwitchToPistol = weaponIndex == 0;
			IsSwitchToHeavyWeapon = weaponIndex == 1;
		}
	}
}
