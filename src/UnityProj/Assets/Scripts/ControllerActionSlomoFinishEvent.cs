/*
 * Publishes SniperSlomoFinished on the main command stream when its state is entered, then
 * finishes immediately.
 */
using HutongGames.PlayMaker;

[ActionCategory("EvoBattle")]
public class ControllerActionSlomoFinishEvent : FsmStateAction
{
    public override void OnEnter()
    {
        base.OnEnter();

        CommandsStreams.Main.OnNext(new SniperSlomoFinished());

        Finish();
    }
}
