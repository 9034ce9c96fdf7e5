/*
 * PlayMaker action that posts GUIChangeWeaponComplete with the parent UnitController's Id and
 * current in-battle weapon params to CommandsStreams.Main, then finishes.
 */
using UnityEngine;
using HutongGames.PlayMaker;

[ActionCategory("EvoUnit")]
public class ControllerActionChangeWeaponFinished : FsmStateAction
{
	public override void OnEnter()
	{

		var unitController = Fsm.GameObject.transform.parent.GetComponent<UnitController>();
		CommandsStreams.Main.OnNext(new GUIChangeWeaponComplete(unitController.Id, unitController.Model.CurrentInBattleWeaponParams));
		Finish();
	}
}
