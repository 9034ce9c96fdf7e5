/*
 * Shows a timed reload bar for one unit, placed on screen over the "middle" child of that unit's
 * current weapon model. Command-stream events drive a countdown in _timer. A full-reload start
 * sets the countdown to the reload time and lays out the fast and strong zones on the bar, and
 * LateUpdate then moves the timer thumb across the bar. After a success or failure the widgets
 * fade with the remaining countdown, and once the countdown drops below zero the indicator hides
 * itself. Pose changes slide the bar vertically, and several events end the display early by
 * zeroing the timer.
 */
using System;
using UnityEngine;
using Evolution.Protocols.Battle;
using Assets.Plugins.Evolution.Protocols.Battle;
using Assets.Plugins.Evolution.Util;

public class ReloadIndicatorController : GestureManager
{
	/// <summary>
	/// Reload times are mapped onto this width as their fraction of the total reload time.
	/// </summary>
	const float IndicatorWidth = 235.0f; //in pixels
	const float PoseSitY = -220;
	const float PoseStandUpY = -140;

	/// <summary>
	/// Created in Start and disposed in OnDestroy, so every handler stays subscribed while the
	/// object is hidden.
	/// </summary>
	Yarx.CompositeDisposable _subscriptions;

	/// <summary>
	/// Non-null only while a reload display runs; LateUpdate does nothing while it is null.
	/// </summary>
	Transform _targetTransform;
	/// <summary>
	/// Remaining seconds of the current display. Setting it to zero draws one last frame, and the
	/// display hides on the frame after.
	/// </summary>
	float _timer;
	float _duration;

	float _changePoseDuration = 0.3f;
	float _changePoseStartPos = -140;
	float _changePoseFinishPos = -140;

	UIWidget[] _widgets;

	bool _isFailed;
	bool _isSuccessed;

	/// <summary>
	/// When this is above _changePoseDuration, no vertical slide runs.
	/// </summary>
	float _changePoseTimer;

	public UnitController Unit { get; set; }

	public TweenScale TweenScale;
	public UISlicedSprite FastThumb;
	public UISlicedSprite StrongThumb;
	public UISprite TimerThumb;

	void Start()
	{
		// Gathered while the object is still active, because this overload skips inactive
		// children.
		_widgets = GetComponentsInChildren<UIWidget>();

		gameObject.SetActive(false);
		TweenScale.enabled = false;
		transform.localScale = Vector3.one;

		_subscriptions = new Yarx.CompositeDisposable();
		_subscriptions.Add(CommandsStreams.Main.Subscribe<StartFullReload>(OnStartFullReload));
		_subscriptions.Add(CommandsStreams.Main.Subscribe<StopFullReloadAmmo>(OnStopFullReloadAmmo));
		_subscriptions.Add(CommandsStreams.Main.Subscribe<FullReloadFailed>(OnFullReloadFailed));
		_subscriptions.Add(CommandsStreams.Main.Subscribe<FullReloadSuccessed>(OnFullReloadSuccessed));
		_subscriptions.Add(CommandsStreams.Main.Subscribe<ChangePose>(OnChangePose));
		_subscriptions.Add(CommandsStreams.Main.Subscribe<ExecuteShot>(OnExecuteShot));
		_subscriptions.Add(CommandsStreams.Main.Subscribe<SwitchWeapon>(OnSwitchWeapon));
		_subscriptions.Add(CommandsStreams.Main.Subscribe<UnitDie>(OnUnitDie));
		_subscriptions.Add(CommandsStreams.Main.Subscribe<FinishBattle>(OnFinishBattle));
		_subscriptions.Add(CommandsStreams.Main.Subscribe<GUIHideSniperTarget>(OnGUIHideSniperTarget));
		_subscriptions.Add(CommandsStreams.Main.Subscribe<GUIBeginSniperShot>(OnGUIBeginSniperShot));
		_subscriptions.Add(CommandsStreams.Main.Subscribe<EnableWings>(OnEnableWings));
	}

	void OnDestroy()
	{
		if (_subscriptions != null)
			_subscriptions.Dispose();
	}

	public void StartScaling()
	{
		TweenScale.enabled = true;
		// Passing false plays the tween in its reverse direction.
		TweenScale.Play(false);
	}

	public void ResetScaling()
	{
		TweenScale.Reset();
		TweenScale.enabled = false;
		transform.localScale = Vector3.one;
	}

	void LateUpdate()
	{
		if (_targetTransform != null)
		{
			if (_timer >= 0)
			{
				// Falls from 1 to 0 as the timer counts down. For example, with a 2 s duration and
				// 0.5 s left, progress is 0.25 and the thumb sits at 0.75 * 235 = 176.25.
				float progress = _timer / _duration;
				// Once a result is known, the thumb stops and progress becomes a fade. A failure
				// sets a 0.5 s duration; a success fades over whatever remains of the reload.
				if (_isSuccessed || _isFailed)
				{
					foreach (var widget in _widgets)
						widget.alpha = progress;
				}
				else
				{
					var thumbLocalPosition = TimerThumb.transform.localPosition;
					thumbLocalPosition.x = (1.0f - progress) * IndicatorWidth;
					TimerThumb.transform.localPosition = thumbLocalPosition;
	
					// Before the reload tutorial has started or finished, the battle pauses once
					// the thumb passes a third of the strong zone's width past its start. For
					// example, a zone at x 100 with width 30 gives a barrier of 110.
					if (!TutorialsController.I.IsTutorialStarted("TutorialReload") && !TutorialsController.I.IsTutorialFinished("TutorialReload"))
					{
						Vector3 strongThumbLocalPosition = StrongThumb.transform.localPosition;
						Vector3 strongThumbLocalScale = StrongThumb.transform.localScale;
						float barrierPoint = strongThumbLocalPosition.x + strongThumbLocalScale.x / 3;
						if (thumbLocalPosition.x >= barrierPoint)
						{
							CommandsStreams.Main.OnNext(new BattleFullPause(true));
						}
					}
				}

				_timer -= Time.deltaTime;

				// The check comes before the increment, so progress never exceeds 1.
				if (_changePoseTimer <= _changePoseDuration)
				{
					progress = _changePoseTimer / _changePoseDuration;
					Vector3 pos = transform.localPosition;
					pos.y = Mathf.Lerp(_changePoseStartPos, _changePoseFinishPos, progress);
					transform.localPosition = pos;

					_changePoseTimer += Time.deltaTime;
				}
			}
			else
			{
				// Clearing the target stops LateUpdate until the next reload start.
				_targetTransform = null;
				gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// These unit-matched handlers end the display by zeroing the timer.
	/// </summary>
	void OnEnableWings(EnableWings obj)
	{
		if (obj.Id == Unit.Id)
		{
			_timer = 0;
		}
	}

	void OnGUIHideSniperTarget(GUIHideSniperTarget obj)
	{
		UpdatePosition();
	}

	void OnFinishBattle(FinishBattle obj)
	{
		gameObject.SetActive(false);
	}

	void OnUnitDie(UnitDie obj)
	{
		if (obj.MyId == Unit.Id)
		{
			_timer = 0;
		}
	}

	void OnSwitchWeapon(SwitchWeapon obj)
	{
		if (obj.UnitId == Unit.Id)
		{
			_timer = 0;
		}
	}

	void OnExecuteShot(ExecuteShot obj)
	{
		if (obj.MyId == Unit.Id)
		{
			_timer = 0;
		}
	}

	void OnChangePose(ChangePose obj)
	{
		if (obj.UnitId != Unit.Id)
			return;

		// Restarting from the current y lets a new slide begin smoothly, even in the middle of a
		// previous one.
		_changePoseTimer = 0;

		switch (obj.Pose)
		{
			case ChangePose.PoseE.StandUp:
				_changePoseStartPos = transform.localPosition.y;
				_changePoseFinishPos = PoseStandUpY;
				break;
			case ChangePose.PoseE.Sit:
				_changePoseStartPos = transform.localPosition.y;
				_changePoseFinishPos = PoseSitY;
				break;
		}
	}

	/// <summary>
	/// Only a reload of this unit, with its current weapon found in WeaponTuples and having a
	/// "middle" child, shows the bar.
	/// </summary>
	void OnStartFullReload(StartFullReload obj)
	{
		if (obj.UnitId == Unit.Id)
		{
			if (Unit.WeaponTuples != null)
			{
				foreach (var tuple in Unit.WeaponTuples)
				{
					if (tuple.Item1 == Unit.Weapon)
					{
						_targetTransform = Utils.FindChildByName(tuple.Item2.transform, "middle");
						break;
					}
				}
			}

			if (_targetTransform != null)
			{
				UpdatePosition();
				gameObject.SetActive(true);
				// ReloadData values are milliseconds. With ReloadTime 2000, ReloadStart 500 and
				// ReloadEnd 800, the fast zone starts at 0.25 * 235 = 58.75, and its scale x (used
				// as the width) is 94 - 58.75 = 35.25.
				_duration = obj.ReloadData.ReloadTime / 1000.0f;
				_timer = _duration;
				// Starting at the full duration suppresses any pose slide left over from before.
				_changePoseTimer = _changePoseDuration;

				var pos = FastThumb.transform.localPosition;
				pos.x = obj.ReloadData.ReloadStart / 1000.0f / _duration * IndicatorWidth;
				FastThumb.transform.localPosition = pos;
				var scale = FastThumb.transform.localScale;
				scale.x = obj.ReloadData.ReloadEnd / 1000.0f / _duration * IndicatorWidth - pos.x;
				FastThumb.transform.localScale = scale;

				pos = StrongThumb.transform.localPosition;
				pos.x = obj.ReloadData.ForceStart / 1000.0f / _duration * IndicatorWidth;
				StrongThumb.transform.localPosition = pos;
				scale = StrongThumb.transform.localScale;
				scale.x = obj.ReloadData.ForceEnd / 1000.0f / _duration * IndicatorWidth - pos.x;
				StrongThumb.transform.localScale = scale;

				// Clears the green or red tint left by an earlier result.
				foreach (var widget in _widgets)
					widget.color = Color.white;

				_isFailed = false;
				_isSuccessed = false;
			}
		}
	}

	void OnStopFullReloadAmmo(StopFullReloadAmmo obj)
	{
		if (Unit.Id == obj.UnitId)
		{
			_isSuccessed = obj.Success;

			if (obj.Success)
			{
				foreach (var widget in _widgets)
				{
					widget.color = Color.green;
					widget.alpha = 1.0f;
				}
				// The sound and message depend on the player unit's forced ammo count, not on this
				// indicator's unit.
				if (ModelGame.I.BattleData.PlayerUnit.Model.CurrentInBattleWeaponParams.ForcedAmmoCount > 0)
				{
					BattleMessageController.I.ShowText(ModelGame.I.ServerData.GetPhrase("BattleForcedAmmoMessage"), false, true);
					SoundController.I.PlayGUISound("reload_bonus", true);
				}
				else
				{
					SoundController.I.PlayGUISound("reload", true);
				}
			}
			else
			{
				// A failed stop zeroes the timer, closing the bar without the fade.
				_timer = 0.0f;
			}
		}
	}
	
	void UpdatePosition()
	{
		if (_targetTransform != null)
		{
			// Projects the target through the game camera into viewport space, then back out
			// through the UI camera. The local y is then replaced by the pose height, where any
			// nonzero pose counts as sitting, and the position is rounded to whole pixels.
			Vector3 pos = UnityExtensions.WorldToViewportPointEx(CameraController.I.SingleCamera, _targetTransform.position);
			pos = GUIController.I.UICamera.ViewportToWorldPoint(pos);
			pos.z = 0;
			transform.position = pos;
			Vector3 localPos = transform.localPosition;
			localPos.y = (Unit.Pose != 0) ? PoseSitY : PoseStandUpY;
			localPos.z = 0;
			transform.localPosition = MathUtil.RoundToInt(localPos);
		}
	}

	/// <summary>
	/// Has no unit check: it tints every widget red and starts a 0.5 s fade.
	/// </summary>
	void OnFullReloadFailed(FullReloadFailed obj)
	{
		foreach (var widget in _widgets)
		{
			widget.color = Color.red;
			widget.alpha = 1.0f;
		}

		_duration = 0.5f;
		_timer = _duration;
		_isFailed = true;

		Unit.PlayVoice(ServerData.SoundProfileEntry.EventE.ReloadMiss);
		SoundController.I.PlayGUISound("reload_fail", true);
	}

	void OnFullReloadSuccessed(FullReloadSuccessed obj)
	{
		Unit.PlayVoice(ServerData.SoundProfileEntry.EventE.ReloadHit);
	}

	void OnClick()
	{
		CommandsStreams.Main.OnNext(new FullReloadClicked(true));
	}

	/// <summary>
	/// Ends the display on any sniper shot start, whatever the unit.
	/// </summary>
	void OnGUIBeginSniperShot(GUIBeginSniperShot obj)
	{
		_timer = 0;
	}
}
