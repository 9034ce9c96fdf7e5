using HutongGames.PlayMaker;

/// <summary>
/// GUI switch step of GUIController's FSMStates: takes the instance of a part of the next screen (its prefab
/// under Resources, made once and kept by GUIController) and registers it for the next screen's transition.
/// </summary>
[ActionCategory("EvoGUIController")]
public class ControllerActionGUIShowPart : FsmStateAction
{
	public FsmString Prefab;

	public override void OnEnter()
	{
		base.OnEnter();

		var part = GUIController.I.GetGUIInstance(Prefab.Value);
		GUIController.I.RegistrateOnNextGui(part);
		Finish();
	}
}
