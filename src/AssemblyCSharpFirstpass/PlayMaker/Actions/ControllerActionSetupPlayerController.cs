/*
 * PlayMaker action that, on entering its state, points the FSM's CameraForShaking variable at
 * CameraController's single camera, then finishes at once.
 */
using HutongGames.PlayMaker;
using UnityEngine;

[ActionCategory("EvoPlayer")]
public class ControllerActionSetupPlayerController : FsmStateAction {

	public override void OnEnter() {
		base.OnEnter();
		var po = Fsm.GameObject.GetComponent<PlayerController>();
		FsmGameObject cameraGo = Fsm.GetFsmGameObject("CameraForShaking");
		cameraGo.Value = CameraController.I.SingleCamera.gameObject;
		base.Finish();
	}
}
