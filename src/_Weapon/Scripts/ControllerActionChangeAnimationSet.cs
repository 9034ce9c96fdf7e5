/*
 * PlayMaker action that, on entering its state, tells the UnitController on the FSM object's
 * parent to change weapon.
 */
using UnityEngine;
using HutongGames.PlayMaker;

[ActionCategory("EvoUnit")]
public class ControllerActionChangeAnimationSet : FsmStateAction
{
	public override void OnEnter()
	{
		base.OnEnter();

		var unitController = Fsm.GameObject.transform.parent.GetComponent<UnitController>();
		unitController.ChangeWeapon();
	}
}
