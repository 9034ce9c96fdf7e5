/*
 * Declares a delay and a rect animation time, which defaults to one second, and adds no behaviour
 * of its own.
 */
using HutongGames.PlayMaker;

[ActionCategory("EvoBattle")]
public class ControllerActionBattleResultCameraUpdate : FsmStateAction
{
	public float Delay;
	public float RectAnimationTime = 1f;
}
