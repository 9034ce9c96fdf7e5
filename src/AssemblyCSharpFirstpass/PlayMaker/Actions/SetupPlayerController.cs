/*
 * On entering its state, fetches the owner's PlayerController and the CameraForShaking FSM
 * variable, then finishes at once.
 */
using HutongGames.PlayMaker;
using UnityEngine;

[ActionCategory("EvoPlayer")]
public class SetupPlayerController : FsmStateAction {

	public override void OnEnter() {
		base.OnEnter();
		var po = Fsm.GameObject.GetComponent<PlayerController>();
		FsmGameObject cameraGo = Fsm.GetFsmGameObject("CameraForShaking");
		base.Finish();
	}
}
