namespace HutongGames.PlayMaker.Actions
{
	/// <summary>
	/// HideDialog step of GUIController's FSMModalStates (after ControllerActionGUIDialogTransitionIn): hides the
	/// dialog's bubble and, unless only the bubble goes (HideBubbleOnly), its NPCs.
	/// </summary>
	[ActionCategory("EvoGUIController")]
	public class ControllerActionGUIDialogTransitionOut : FsmStateAction
	{
		public FsmBool HideBubbleOnly;

		public override void OnEnter()
		{
			base.OnEnter();
			// With HideBubbleOnly the NPCs stay on screen for the next step of the dialog.
			if (!HideBubbleOnly.Value)
				foreach (var npc in GUIController.I.NpcGO)
					GUIController.I.HideGUIPart(npc);
			// DialogGO stays null until a dialog has been shown once.
			if (GUIController.I.DialogGO != null)
				GUIController.I.HideGUIPart(GUIController.I.DialogGO);
			Finish();
		}
	}
}
