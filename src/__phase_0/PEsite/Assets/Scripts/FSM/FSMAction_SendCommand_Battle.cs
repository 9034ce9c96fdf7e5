using HutongGames.PlayMaker;

using UnityEngine;

using Assets.Plugins.Connection;

using Evolution.Protocols;

using Evolution.Protocols.Battle;

using Evolution.Protocols.BattleOut;

using Evolution.ServerRequests;

[ActionCategory("EvoServer")]
public class FSMActionSendCommandBattle : FsmStateAction
{
	public override void OnEnter()
	{
		base.OnEnter();

		Finish();
	}
}
