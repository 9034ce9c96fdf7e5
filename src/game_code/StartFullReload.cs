using ServerData;

namespace Evolution.Protocols.Battle
{
	/// <summary>A unit starts a full reload of its weapon; ReloadData holds the weapon's reload windows
	/// (fast and strong reload) that the indicator shows.</summary>
	public sealed class StartFullReload : Command
	{
		public readonly int UnitId;
		public readonly Item Weapon;

		public StartFullReload(int unitId, Item weapon)
		{
			UnitId = unitId;
			Weapon = weapon;
		}

		public WeaponReloadData ReloadData
		{
			get { return Weapon.Reload; }
		}
	}
}
