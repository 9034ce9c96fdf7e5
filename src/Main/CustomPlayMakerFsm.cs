/*
 * RealUpdate steps the FSM on demand and skips it once it has finished.
 */
using Assets.Plugins.Common;
using UnityEngine;

public class CustomPlayMakerFsm : PlayMakerFSM {

	void Update () {
	}

    internal void RealUpdate() {
        if (Fsm.Finished) {
            return;
        }
        Fsm.Update();
    }


}
