/*
 * PlayMaker action that finishes at once, takes the questions data stored in the static slot,
 * clears that slot, and publishes a dialog-closed command carrying it.
 */
using UnityEngine;
using Assets.Plugins.GameModel;
using Evolution.Protocols.Game;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("EvoGUIController")]
	public class ControllerActionGUIDialogTransitionFinished : FsmStateAction
	{
		public static GUIController.QuestionsData questionsData;
		
		public override void OnEnter()
		{
			base.OnEnter();
			Finish();
			var lastQuestionData = questionsData;
			questionsData = null;
			CommandsStreams.Main.OnNext(new DialogClosed(lastQuestionData));
		}
	}
}
