/*
 * PlayMaker action that publishes a GUIUnitRenderDrag command carrying SendDragFinishMessage on
 * CommandsStreams.Main and then finishes. It does this on entering the state when Delay is unset
 * or not positive, or otherwise once Delay seconds of scaled frame time have passed.
 */
using HutongGames.PlayMaker;
using UnityEngine;

[ActionCategory("EvoUnit")]
public class UnitRendererActionSendDragMessage: FsmStateAction
{
    public FsmBool SendDragFinishMessage;
    public FsmFloat Delay;
    private float _timer;

    public override void OnEnter()
    {
        base.OnEnter();

        if (Delay == null || Delay.Value <= 0)
        {
            CommandsStreams.Main.OnNext(new GUIUnitRenderDrag(SendDragFinishMessage.Value));
            Finish();
        }
        else
        {
            _timer = 0;
        }
    }

    public override void OnUpdate()
    {
        base.OnUpdate();
        // Time.deltaTime follows the time scale, so the delay stretches or stops with it.
        _timer += Time.deltaTime;
        if (_timer >= Delay.Value)
        {
            CommandsStreams.Main.OnNext(new GUIUnitRenderDrag(SendDragFinishMessage.Value));
            Finish();
        }
    }
}
