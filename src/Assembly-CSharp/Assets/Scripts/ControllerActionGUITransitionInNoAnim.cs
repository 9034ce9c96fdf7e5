using HutongGames.PlayMaker;

/// <summary>
/// GUI switch transition-in step (after ControllerActionGUITransitionOutNoAnim): gives the UI camera back the
/// input mask the transition-out took, activates the next screen's parts, tells the screens of the switch (GUISwitch)
/// once they are active to hear it, and lets GUIController show them.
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

		var data = (TransitionData)TransitionData.Value;
		foreach (var next in data.NextInstances)
			GUIController.I.ShowRoot(next.Key.gameObject);
		CommandsStreams.Main.OnNext(new GUISwitch(GUIController.I.CurrentGUI, GUIController.I.NextGUI));
		GUIController.I.EndFrameTransitionIn(this, data);
	}
}
