using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	/// <summary>
	/// GoModal step of GUIController's FSMModalStates: shows the modal that GUIController prepared (ModalGO) over
	/// the screens, in place of the one shown before.
	/// </summary>
	[ActionCategory("EvoGUIController")]
	public class ControllerActionGUIModalTransitionIn : FsmStateAction
	{
		/// <summary>
		/// The modal now on screen, shared with ControllerActionGUIModalTransitionOut; null when
		/// none is shown.
		/// </summary>
		internal static GameObject Shown;

		public override void OnEnter()
		{
			base.OnEnter();
			// A different modal shown before is hidden first. The same modal shown again is not
			// hidden in between.
			if (Shown != null && Shown != GUIController.I.ModalGO)
				GUIController.I.HideGUIPart(Shown);
			Shown = GUIController.I.ModalGO;
			GUIController.I.ShowGUIPart(Shown);
			Finish();
		}
	}
}
