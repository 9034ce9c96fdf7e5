/*
 * Adds _reloadAmount to the current weapon's ammo, clamped to 0..MaxAmmo, then sends the new count
 * and the end of reloading.
 */
using Evolution.Protocols.Battle;
using HutongGames.PlayMaker;
using UnityEngine;

namespace Evolution.Battle.LocalServer
{
	[ActionCategory("EvoBattleModel")]
	public class ModelActionReload : FsmStateAction
	{
		public FsmInt _reloadAmount;

		public FsmInt _id;

		public override void OnEnter()
		{
			base.OnEnter();

			BattleData batData = ModelGame.I.BattleData;
			var currentWeaponParams = batData.GetUnitData(_id.Value).Model.CurrentInBattleWeaponParams;
			int maxAmmo = currentWeaponParams.MaxAmmo;
			int amouunt = _reloadAmount.Value;

			// Example: 25 of 30 ammo plus 10 gives 30. A negative amount larger than the current
			// ammo gives 0.
			int newAmmoCount = Mathf.Clamp(currentWeaponParams.AmmoCount + amouunt, 0, maxAmmo);
			currentWeaponParams.ReloadAmmo(newAmmoCount);

			var setAmmo = new SetAmmo(_id.Value, newAmmoCount);
			CommandsStreams.Main.OnNext(setAmmo);
			CommandsStreams.Main.OnNext(new Assets.Plugins.Evolution.Protocols.Battle.StopReloadAmmo(setAmmo.UnitId));

			Finish();
		}
	}
}
