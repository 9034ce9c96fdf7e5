/*
 * Once the state is entered, waits Delay times TimeScale seconds, then plays the named runner
 * sound from the owning game object and finishes. An empty name finishes at once.
 */
using System;
using UnityEngine;
using HutongGames.PlayMaker;

[ActionCategory("Runner")]
public class PlayAnimationSound : FsmStateAction {
	public FsmString SoundName;
	public FsmFloat Delay;
	public FsmFloat TimeScale;

	private float _timer;

	public override void OnEnter () {
		base.OnEnter();
		_timer = 0;

		if (String.IsNullOrEmpty(SoundName.Value)) {
			Finish();
		}
	}

	public override void OnUpdate() {
		base.OnUpdate();

		_timer += Time.deltaTime;
		if (_timer > Delay.Value * TimeScale.Value) {
			_timer = 0;
			SoundController.I.PlayRunnerSound(Fsm.GameObject, Vector3.zero, false, SoundName.Value);
			Finish();
		}
	}
}
