/*
 * PlayMaker state action that only finishes on entering its state, so the state passes straight
 * through.
 */
using HutongGames.PlayMaker;

using UnityEngine;


using Evolution.Protocols;

using Evolution.Protocols.Battle;

using Evolution.Protocols.BattleOut;


[ActionCategory("EvoServer")]
public class FSMActionSendCommandBattle : FsmStateAction
{
	public override void OnEnter()
	{
		base.OnEnter();

		Finish();
	}
}
