/*
 * On entry, finds the HUD vertical divider and rewrites its local x from a difference of the GUI
 * camera's pixel-rect widths, keeping y and z. It finishes at once.
 */
using HutongGames.PlayMaker;
using UnityEngine;

[ActionCategory("EvoBattle")]
public class ControllerActionBattleStart : FsmStateAction {
	public override void OnEnter() {
		base.OnEnter();

		var vDivider = (HUDVerticalDivider) Object.FindObjectOfType(typeof (HUDVerticalDivider));

		vDivider.transform.localPosition = new Vector3(0.5f * (GUIController.I.Camera.pixelRect.width - GUIController.I.Camera.pixelRect.width), vDivider.transform.localPosition.y, vDivider.transform.localPosition.z);

		Finish();
	}
}
