namespace HutongGames.PlayMaker.Actions
{
	/// <summary>HideModal step of GUIController's FSMModalStates: hides the modal that ControllerActionGUIModalTransitionIn showed.</summary>
	[ActionCategory("EvoGUIController")]
	public class ControllerActionGUIModalTransitionOut : FsmStateAction
	{
		public override void OnEnter()
		{
			base.OnEnter();
			if (ControllerActionGUIModalTransitionIn.Shown != null)
				GUIController.I.HideGUIPart(ControllerActionGUIModalTransitionIn.Shown);
			// Cleared so the next ControllerActionGUIModalTransitionIn has nothing old to hide.
			ControllerActionGUIModalTransitionIn.Shown = null;
			Finish();
		}
	}
}
