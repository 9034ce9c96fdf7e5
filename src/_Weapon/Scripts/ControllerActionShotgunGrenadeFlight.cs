/*
 * PlayMaker action that flies the FSM object from StartPos to a landing point over Duration
 * seconds while spinning it. OnEnter aims 10 units from the left-side player unit toward its
 * current target, or, with no target, just above the average enemy middle slot. OnUpdate stands
 * still while battle data is missing or paused and finishes once the timer reaches Duration.
 */
using System.Linq;
using Evolution.GameModel;
using HutongGames.PlayMaker;
using UnityEngine;

[ActionCategory("EvoUnit")]
public class ControllerActionShotgunGrenadeFlight : FsmStateAction
{
	public FsmVector3 StartPos;
	public FsmFloat Duration;
	public FsmAnimationCurve XAnimation;
	public FsmAnimationCurve YAnimation;

	private float _timer;
	private Vector3 _finishPos;
	private Vector3 _startPos;

	public override void OnEnter()
	{
		_timer = 0f;
		_startPos = StartPos.Value;

		var unit = BattleController.I.Players[ArenaSideE.Right].Units.FirstOrDefault(u => u.Id == ModelGame.I.BattleData.PlayerUnit._currentTargetId);
		if (unit != null)
		{
			var hero = BattleController.I.Players[ArenaSideE.Left].Units.FirstOrDefault(u => u.Role == ModelUnit.RoleE.Player);
			var dir = unit.transform.position - hero.transform.position;
			_finishPos = hero.transform.position + dir.normalized * 10f;
		}
		else
		{
			var finishPos = new Vector3();
			var count = 0;
			foreach (var slot in BattleController.I.UnitedArenaPivots.EnemySlotsMiddle)
			{
				finishPos += slot.position;
				count++;
			}
			finishPos /= count;
			_finishPos = finishPos + Vector3.up * 0.1f;
		}
	}

	public override void OnUpdate()
	{
		if (ModelGame.I.BattleData == null || ModelGame.I.BattleData.IsBattleInPause)
		{
			return;
		}

		var percent = _timer / Duration.Value;

		// Each curve is sampled across its whole time span: with its last key at 2 and percent
		// 0.5, it is evaluated at 1, and that value blends start to finish on its axis, while z
		// moves linearly with percent.
		var xTime = XAnimation.curve.keys[XAnimation.curve.keys.Length - 1].time * percent;
		var yTime = YAnimation.curve.keys[YAnimation.curve.keys.Length - 1].time * percent;

		var pos = new Vector3(Mathf.Lerp(_startPos.x, _finishPos.x, XAnimation.curve.Evaluate(xTime)),
			Mathf.Lerp(_startPos.y, _finishPos.y, YAnimation.curve.Evaluate(yTime)),
			Mathf.Lerp(_startPos.z, _finishPos.z, percent));
		Fsm.GameObject.transform.position = pos;
		// Turns 720 degrees per second, two full turns, about the object's local up axis.
		Fsm.GameObject.transform.rotation *= Quaternion.AngleAxis(720f * Time.deltaTime, Vector3.up);

		_timer += Time.deltaTime;
		if (_timer >= Duration.Value)
		{
			Finish();
		}
	}
}
