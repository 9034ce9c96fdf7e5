using HutongGames.PlayMaker;
using UnityEngine;

/// <summary>
/// The unit view's throw (AnimateThrow): the grenade (Weapons/Grenade) leaves the thrower with what PlayerController put into
/// the view FSM's variables (its model, explosion, sound, id, flight time); its own FSM flies it to the target (ControllerActionFlight).
/// </summary>
[ActionCategory("EvoGrenade")]
public class ControllerActionGrenadeInit : FsmStateAction
{
	public override void OnEnter()
	{
		var unit = Fsm.GameObject.transform.parent.GetComponent<UnitController>();
		var grenade = Utils.MakeGameObj("Weapons/Grenade").GetComponent<GrenadeController>();
		grenade.transform.position = unit.transform.position;
		grenade.OwnerSide = unit.Model.Side;
		grenade.GrenadePrefabPath = Fsm.GetFsmString(GrenadeController.VarNameGrenadePrefabPath).Value;
		grenade.ExplosionPrefabPath = Fsm.GetFsmString(GrenadeController.VarNameGrenadeExplosionPrefabPath).Value;
		grenade.ExplosionSound = Fsm.GetFsmString(GrenadeController.VarNameGrenadeExplosionSound).Value;
		grenade.GrenadeId = Fsm.GetFsmInt(GrenadeController.VarNameGrenadeId).Value;
		grenade.FlyTime = Fsm.GetFsmFloat(GrenadeController.VarNameGrenadeFlyTime).Value;
		grenade.TimeScale = Fsm.GetFsmFloat("TimeScale").Value;
		Finish();
	}
}
