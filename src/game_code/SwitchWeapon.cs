/*
 * A battle command that names the unit by id and carries the weapon parameters it leaves and the
 * ones it takes.
 */
namespace Evolution.Protocols.Battle
{
	/// <summary>A unit changes weapon.</summary>
	public sealed class SwitchWeapon : Command
	{
		public readonly int UnitId;
		public readonly WeaponParams OldWeapon;
		public readonly WeaponParams NewWeapon;

		public SwitchWeapon(int unitId, WeaponParams oldWeapon, WeaponParams newWeapon)
		{
			UnitId = unitId;
			OldWeapon = oldWeapon;
			NewWeapon = newWeapon;
		}
	}
}
