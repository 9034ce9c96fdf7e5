/*
 * On entry, branches the FSM using the battle model rather than the unit views. Any opponent unit
 * that is non-null, alive and at Near distance sends BotOnNearDistanceEvent. Every other case,
 * including missing battle data, sends DefaultEvent. An event that is not set is skipped.
 */
using HutongGames.PlayMaker;
using Evolution.Battle.LocalServer;
using System.Linq;
using Evolution.Protocols.Battle;

[ActionCategory("Evo/Battle")]
public class ControllerActionCheckBotOnNearDistance : FsmStateAction
{
    public FsmEvent DefaultEvent;
    public FsmEvent BotOnNearDistanceEvent;

    public override void OnEnter()
    {
        if (ModelGame.I.BattleData != null && ModelGame.I.BattleData.OpponentUnits != null &&
            ModelGame.I.BattleData.OpponentUnits.Any(u => u != null && !u.IsDead && u.Distance == MoveToDistance.DistanceE.Near))
        {
            if (BotOnNearDistanceEvent != null) Fsm.Event(BotOnNearDistanceEvent);
        }
        else
        {
            if (DefaultEvent != null) Fsm.Event(DefaultEvent);
        }
    }
}
