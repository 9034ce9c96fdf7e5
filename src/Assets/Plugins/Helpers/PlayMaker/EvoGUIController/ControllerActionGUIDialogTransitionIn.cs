/*
 * PlayMaker action that brings the dialog on screen, either at once or through a two-stage
 * animation driven from OnUpdate. OnEnter records start and finish positions for each NPC and, in
 * bubble-only mode, the starting alpha of each bubble widget. OnUpdate then slides the NPCs in
 * during stage 0, and widens the dialog during stage 1 while fading the bubble. DoFinish snaps
 * everything to its final state, hides the faded bubble, resets the two mode flags and ends the
 * action. ShowGUIPart and HideGUIPart move a GUI root between the UI camera and the hidden holder.
 */
using UnityEngine;
using System.Collections.Generic;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("EvoGUIController")]
	public class ControllerActionGUIDialogTransitionIn : FsmStateAction
	{
		/// <summary>
		/// Real time is used, so the animation still runs when Time.timeScale is zero.
		/// </summary>
		private float _startTime;
		
		public FsmFloat NpcAnimationTime;
		public FsmFloat DialogAnimationTime;
		
		public FsmBool IsNeedIntro;
		public FsmBool HideQuestionsAnimateBubbleOnly;
		public FsmBool AnimateQuestionsOnly;
		
		private bool _first;
		/// <summary>
		/// Start and finish positions per NPC; OnUpdate and DoFinish look them up, so every NPC
		/// must be present when OnEnter runs.
		/// </summary>
		private Dictionary<NpcController, Vector3> _startPos = new Dictionary<NpcController, Vector3>();
		private Dictionary<NpcController, Vector3> _finishPos = new Dictionary<NpcController, Vector3>();
		/// <summary>
		/// Original alphas of the widgets faded in bubble-only mode; DoFinish restores them after
		/// the bubble is hidden, and a non-empty map is how it knows to hide the bubble.
		/// </summary>
		private Dictionary<UIWidget, float> _startAlpha = new Dictionary<UIWidget, float>();
		
		/// <summary>
		/// 0 means the NPCs are sliding in, 1 means the dialog is widening, and 2 means done.
		/// </summary>
		int _animationStage;
		
		GameObject _bubble;
		
		public override void OnEnter()
		{
			base.OnEnter();
			
			_finishPos.Clear();
			_startPos.Clear();
			_startAlpha.Clear();
			// With no intro, everything is shown in place and the action ends without any
			// animation.
			if (!IsNeedIntro.Value)
			{
				foreach(var npc in GUIController.I.Npc)
				{
					ShowGUIPart(npc.gameObject);
					npc.StartSplash(false);
				}
				
				ShowGUIPart(GUIController.I.DialogGO);
				
				Finish();
				
				return;
			}
			
			_startTime = Time.realtimeSinceStartup;
			
			for(int i = 0; i < GUIController.I.Npc.Count; i++)
			{
				NpcController npc = GUIController.I.Npc[i];
				
				// NPCs finish at x = 0 and keep their y and z.
				_finishPos[npc] = new Vector3(0, npc.Root.localPosition.y, npc.Root.localPosition.z);
				if (AnimateQuestionsOnly.Value && i == 0)
				{
					_startPos[npc] = _finishPos[npc];
				}
				else
				{
					// NPCs with a non-zero side start 318 units to the right, and the others 318
					// to the left, scaled by UICamera.Scale; at scale 1.5 that is 477 units,
					// lerped back to 0.
					_startPos[npc] = new Vector3(_finishPos[npc].x + (npc.Side != 0 ? 318f : -318f) * UICamera.Scale, _finishPos[npc].y, _finishPos[npc].z);
				}
				
				if (!HideQuestionsAnimateBubbleOnly.Value)
				{
					npc.Root.localPosition = _startPos[npc];
				}
				
				npc.GetComponent<UIAnchor>().depthOffset = 0;
			}
			
			_animationStage = 0;
			
			// The dialog starts with zero width, and stage 1 grows its x scale to 1.
			GUIController.I.Dialog.Root.localScale = new Vector3(0, 1, 1);
			
			_first = true;
			
			// Bubble-only mode skips the NPC slide and goes straight to stage 1, fading the bubble
			// and the question-side NPC.
			if (HideQuestionsAnimateBubbleOnly.Value)
			{
				_animationStage = 1;
				if (GUIController.I.QuestionsOnLeftSide)
				{
					_bubble = Utils.FindChildByName(GUIController.I.UIRoot.transform, "DialogBubbleLeft(Clone)", true).gameObject;
				}
				else
				{
					_bubble = Utils.FindChildByName(GUIController.I.UIRoot.transform, "DialogBubbleRight(Clone)", true).gameObject;
				}
				
				var widgets = new List<UIWidget>();
				widgets.AddRange(_bubble.GetComponentsInChildren<UIWidget>());
				widgets.AddRange((GUIController.I.QuestionsOnLeftSide ? NpcController.Left : NpcController.Right).GetComponentsInChildren<UIWidget>());
				foreach(var widget in widgets)
				{
					_startAlpha[widget] = widget.alpha;
				}
			}
		}
		
		public override void OnUpdate()
		{
			base.OnUpdate();
			
			// Parts are shown on the first update rather than in OnEnter, so NPCs are already at
			// their start positions when they appear.
			if (_first)
			{
				_first = false;
				
				foreach(var npc in GUIController.I.NpcGO)
				{ 
					ShowGUIPart(npc);
				}
				
				ShowGUIPart(GUIController.I.DialogGO);
			}
			
			float delta = Time.realtimeSinceStartup - _startTime;
			
			float deltaC = 0;
			
			switch(_animationStage)
			{
			case 0:
				// Vector3.Lerp clamps t to 0..1, so a ratio above 1 before the stage switch cannot
				// overshoot.
				deltaC = delta / NpcAnimationTime.Value;
				foreach(var npc in GUIController.I.Npc)
				{
					npc.Root.localPosition = Vector3.Lerp(_startPos[npc], _finishPos[npc], deltaC);
				}
				
				if (delta > NpcAnimationTime.Value)
				{
					foreach(var npc in GUIController.I.Npc)
					{
						npc.Root.localPosition = _finishPos[npc];
						npc.StartSplash(true);
					}
					
					_animationStage++;
				}
				break;
				
				
			case 1:
				// Outside bubble-only mode, stage 1 time counts from the end of the NPC slide:
				// with NpcAnimationTime 0.3, DialogAnimationTime 0.2 and delta 0.4, the time
				// becomes 0.1 and the scale 0.5.
				delta -= HideQuestionsAnimateBubbleOnly.Value ? 0 : NpcAnimationTime.Value; 
				deltaC = delta / DialogAnimationTime.Value;
				GUIController.I.Dialog.Root.localScale = new Vector3(Mathf.Lerp(0, 1, deltaC), 1, 1);
				if (HideQuestionsAnimateBubbleOnly.Value)
				{
					foreach(var widget in _startAlpha)
					{
						widget.Key.alpha = Mathf.Lerp(widget.Value, 0, deltaC);
					}
				}
				if (delta > DialogAnimationTime.Value)
				{
					GUIController.I.Dialog.Root.localScale = new Vector3(1, 1, 1);
					_animationStage++;
					
					// Values are forced to their exact ends here, because the last lerp frame may
					// stop short of 1.
					DoFinish();
				}
				break;
			}
		}
		
		private void DoFinish()
		{
			foreach(var npc in GUIController.I.Npc)
			{
				npc.Root.localPosition = _finishPos[npc];
			}
			if (_startAlpha.Count > 0)
			{
				foreach(var widget in _startAlpha)
				{
					widget.Key.alpha = widget.Value;
				}
				HideGUIPart((GUIController.I.QuestionsOnLeftSide) ? NpcController.Left.gameObject : NpcController.Right.gameObject);
				HideGUIPart(_bubble);
				_bubble = null;
				_startAlpha.Clear();
			}
			
			// Both flags apply to one entry only and go back to false, so the next entry uses the
			// full intro unless they are set again.
			HideQuestionsAnimateBubbleOnly.Value = false;
			AnimateQuestionsOnly.Value = false;
			
			GUIController.I.Dialog.EnableQuestionColliders(true);
			Finish();
		}
		
		/// <summary>
		/// The anchor is turned off before reparenting, so it does not pull the object back into
		/// place while it sits under the hidden holder.
		/// </summary>
		void HideGUIPart(GameObject guiRoot)
		{
			{
				var anchor = guiRoot.GetComponent<UIAnchor>();
				if (anchor != null)
				{
					anchor.enabled = false;
				}
			}			
			guiRoot.transform.parent = GUIController.I.HideObject.transform;
			guiRoot.transform.localPosition = Vector3.zero;
			guiRoot.transform.BroadcastMessage("CheckParent", SendMessageOptions.DontRequireReceiver);
			GUIController.I.HideRoot(guiRoot);
		}
		
		/// <summary>
		/// The root is shown, then its anchor is re-enabled and it is put under the UI camera at
		/// unit scale. Children get CheckParent and MarkAsChanged, so widgets pick up their new
		/// parent and redraw.
		/// </summary>
		void ShowGUIPart(GameObject guiRoot)
		{
			GUIController.I.ShowRoot(guiRoot);
			{
				var anchor = guiRoot.GetComponent<UIAnchor>();
				if (anchor != null)
				{
					anchor.enabled = true;
				}
			}			
			guiRoot.transform.parent = GUIController.I.UICamera.transform;
			guiRoot.transform.localScale = Vector3.one;
			guiRoot.transform.BroadcastMessage("CheckParent", SendMessageOptions.DontRequireReceiver);
			guiRoot.BroadcastMessage("MarkAsChanged", SendMessageOptions.DontRequireReceiver);
		}
	}
}
