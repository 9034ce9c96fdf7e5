/// <summary>The kinds of weapons (from the weapon's model name).</summary>
public enum WeaponE
{
	None,
	Pistol,
	MachineGun,
	Shotgun,
	Heavygun,
	Grenade,
}
