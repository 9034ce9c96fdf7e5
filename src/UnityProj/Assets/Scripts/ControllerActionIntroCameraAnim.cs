/*
 * On entry, adds an Animation component to the camera root and plays the intro clip on it. When
 * IntroTotalTime is positive, it sets the speed so the clip lasts that long.
 */
using HutongGames.PlayMaker;
using UnityEngine;

[ActionCategory("EvoBattle")]
public class ControllerActionIntroCameraAnim : FsmStateAction
{

	public FsmFloat IntroTotalTime;

    public override void OnEnter()
    {
        base.OnEnter();

		var anim = CameraController.I.CameraRoot.AddComponent<Animation>();

		var cl = CameraController.I.CameraIntroClip;

	    anim.AddClip(cl, "anim");

		if (IntroTotalTime.Value > 0)
		{
			// Speed is the clip length divided by the wanted time, so a 4s clip fitted into 2s
			// plays at speed 2.
			var koof = cl.length / IntroTotalTime.Value;

			foreach (AnimationState state in anim)
			{
				state.speed = koof;
			}
		}

		anim.Play("anim");
    }
}
