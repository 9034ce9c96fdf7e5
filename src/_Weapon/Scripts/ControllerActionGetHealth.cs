/*
 * PlayMaker action that copies the parent UnitController's Health into an FSM int and finishes at
 * once.
 */
using HutongGames.PlayMaker;

[ActionCategory("EvoUnit")]
public class ControllerActionGetHealth : FsmStateAction
{
	public FsmInt Health;

	public override void OnEnter()
	{
		base.OnEnter();

		UnitController controller = Fsm.GameObject.transform.parent.GetComponent<UnitController>();
		Health.Value = controller.Health;
		Finish();
	}
}
