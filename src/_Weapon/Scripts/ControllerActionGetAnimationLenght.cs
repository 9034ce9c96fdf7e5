/*
 * PlayMaker action that plays a named legacy Animation clip on the owner or a chosen object and
 * stores that clip's length in seconds in an FSM float.
 */
using HutongGames.PlayMaker;
using UnityEngine;

[ActionCategory("EvoUnit")]
public class ControllerActionGetAnimationLenght : FsmStateAction
{
	[CheckForComponent(typeof(Animation))]
	[RequiredField]
	public FsmOwnerDefault gameObject;

	[RequiredField]
	[UIHint(UIHint.Animation)]
	public FsmString AnimName;

	[RequiredField]
	[UIHint(UIHint.Variable)]
	public FsmFloat StoreTime;

	public override void Reset()
	{
		gameObject = null;
		AnimName = null;
		StoreTime = null;
	}

	public override void OnEnter()
	{
		var go = gameObject.OwnerOption == OwnerDefaultOption.UseOwner ? Owner : gameObject.GameObject.Value;
		// When the object, its Animation component or the clip is missing, the action returns
		// without calling Finish and StoreTime keeps its old value.
		if (go == null) return;

		// do a legacy animation
		if (go.animation == null)
		{
			LogWarning("Missing animation component: " + go.name);
			return;
		}

		// The clip starts playing before its length is read, so running this action also triggers
		// the animation.
		go.animation.Play(AnimName.Value);

		AnimationState anim = go.animation[AnimName.Value];
		if (anim == null)
		{
			LogWarning("Missing animation: " + AnimName.Value);
			return;
		}

		StoreTime.Value = anim.length;
		Finish();
	}
}
