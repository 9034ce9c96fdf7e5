/*
 * Spawns the air-strike effect prefab, when one is set, at the averaged position of the owner
 * PlayerController's slots, then finishes the action.
 */
using HutongGames.PlayMaker;
using UnityEngine;

[ActionCategory("EvoPlayer")]
public class ControllerActionAirStrikeAction : FsmStateAction {
	
	public FsmGameObject AirStrikeFxPrefab;
	
	public override void OnEnter() {
		base.OnEnter();
		var po = Fsm.GameObject.GetComponent<PlayerController>();

		if (AirStrikeFxPrefab.Value != null) {
			var pos = new Vector3();
			foreach (var slot in po.Slots) {
					pos += slot.Value.Position;
			}
			// The sum divided by the slot count is the average; slots at (0,0,0) and (4,2,0) give
			// (2,1,0).
			pos = pos / po.Slots.Values.Count;
			var go = Utils.MakeGameObj(AirStrikeFxPrefab.Value, null);
			go.transform.position = pos;
		}
		
	    base.Finish();
	}
}
