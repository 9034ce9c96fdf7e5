/*
 * Publishes BossIntroFinished on the main command stream when its FSM state is exited, not when it
 * is entered.
 */
using HutongGames.PlayMaker;

[ActionCategory("EvoBattle")]
public class ControllerActionBossIntroFinished : FsmStateAction
{
    public override void OnExit()
    {
        base.OnExit();

        CommandsStreams.Main.OnNext(new BossIntroFinished());
    }
}
