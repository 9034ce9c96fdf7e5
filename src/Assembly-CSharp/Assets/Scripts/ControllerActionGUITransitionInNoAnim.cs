using HutongGames.PlayMaker;

/// <summary>
/// GUI switch transition-in step (after ControllerActionGUITransitionOutNoAnim): gives the UI camera back the
/// input mask the transition-out took, and lets GUIController show the next screen's parts.
/// </summary>
[ActionCategory("EvoGUIController")]
public class ControllerActionGUITransitionInNoAnim : FsmStateAction
{
	public FsmObject TransitionData;
	public FsmInt InputMask;

	public override void OnEnter()
	{
		base.OnEnter();

		var evtController = GUIController.I.UICamera.GetComponent<UICamera>();
		evtController.eventReceiverMask.value = InputMask.Value;

		GUIController.I.EndFrameTransitionIn(this, (TransitionData)TransitionData.Value);
	}
}
