/*
 * PlayMaker action that posts RunFinished with the parent UnitController's Id to
 * CommandsStreams.Main, skips posting when no controller is found, and finishes either way.
 */
using UnityEngine;
using HutongGames.PlayMaker;

[ActionCategory("EvoUnit")]
public class ControllerActionFireRunFinished : FsmStateAction
{
	public override void OnEnter()
	{
		base.OnEnter();

		var unitController = Fsm.GameObject.transform.parent.GetComponent<UnitController>();
		if (unitController != null)
		{
			CommandsStreams.Main.OnNext(new RunFinished(unitController.Id));
		}

		Finish();
	}
}
