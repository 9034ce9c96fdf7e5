/*
 * PlayMaker state action that publishes a ContentLoaded message on the main command stream when
 * Command is FightIntroFinished.
 */
using HutongGames.PlayMaker;

using UnityEngine;

using Evolution.Protocols.BattleOut;

using Evolution.Protocols;

[ActionCategory("EvoBattle")]
public class FSMActionSendCommand : FsmStateAction
{
	public CommandE Command;
	
	public override void OnEnter()
	{
		base.OnEnter();
		
		if (Command == CommandE.FightIntroFinished)
		{
			Utils.LogForce("SEND CONTENT LOADED");
			
			CommandsStreams.Main.OnNext(new ContentLoaded(null, null, null, null));
		}

		// Finishes on every path, including None, so the state never waits.
		Finish();
	}

	public enum CommandE { None, FightIntroFinished }
}
