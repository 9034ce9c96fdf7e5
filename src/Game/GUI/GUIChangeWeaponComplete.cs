/// <summary>A unit has its new weapon in hand.</summary>
public sealed class GUIChangeWeaponComplete : Evolution.Protocols.Command
{
	public readonly int UnitId;
	public readonly WeaponParams Weapon;

	public GUIChangeWeaponComplete(int unitId, WeaponParams weapon)
	{
		UnitId = unitId;
		Weapon = weapon;
	}
}
