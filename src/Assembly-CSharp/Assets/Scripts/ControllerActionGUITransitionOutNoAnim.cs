/*
 * Prepares a GUI transition-out without animation when the FSM state is entered. It announces the
 * switch, then builds transition data that pairs each outgoing and incoming GUI item with a ray.
 * It blocks UI input and hands the data to the controller.
 */
using System.Collections.Generic;
using HutongGames.PlayMaker;

[ActionCategory("EvoGUIController")]
public class ControllerActionGUITransitionOutNoAnim : FsmStateAction
{
		public FsmObject TransitionData;
		public FsmInt InputMask;

		public override void OnEnter ()
		{
			base.OnEnter ();

			Utils.Log ("GUI Before Switch ", GUIController.I.CurrentGUI, " >> ", GUIController.I.NextGUI);
			CommandsStreams.Main.OnNext (new GUIBeforeSwitch (GUIController.I.CurrentGUI, GUIController.I.NextGUI));

			TransitionData transData = new TransitionData ();
			TransitionData.Value = transData;

			foreach (var item in GUIController.I.CurrentGUIState) {
					transData.CurrentInstances.Add (item, GUIController.GetRayForTransitionGUI (item));
			}

			foreach (var item in GUIController.I.NextGUIState) {
				var sameFound = false;
				// When the GUIs differ, an item in both states is removed from CurrentInstances
				// and not added to NextInstances, so shared items skip the transition; when they
				// are equal, every next item is added.
				if(GUIController.I.CurrentGUI != GUIController.I.NextGUI)
				foreach (var currItem in GUIController.I.CurrentGUIState) {
					if(item == currItem){
						sameFound = true;
						transData.CurrentInstances.Remove(currItem);
						break;
					}
				} 
				if(!sameFound)
					transData.NextInstances.Add (item, GUIController.GetRayForTransitionGUI (item,false));
			}

			var evtController = GUIController.I.UICamera.GetComponent<UICamera>();
			// The old mask is kept in InputMask before being zeroed; a mask of 0 stops every layer
			// from receiving UICamera events.
			InputMask.Value = evtController.eventReceiverMask.value;
			evtController.eventReceiverMask.value = 0;

			GUIController.I.EndFrameTransitionOut (this,transData);
		}


		
}
