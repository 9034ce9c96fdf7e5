/*
 * Shows a time event as a shrinking, color-shifting fill bar. Assigning Timer subscribes to the
 * event's time-left stream, and each tick stores the remaining fraction in Value and calls Refresh
 * to redraw the sprite.
 */
using System;
using Assets.Plugins.TimeEvents;
using UnityEngine;
using Yarx;

public class TimerController : MonoBehaviour
{
	public double? PeriodInSec;

	private const float Half = 0.5f;
	private const float Quarter = Half / 2f;

	public float Value;
	public Color ColorFull;
	public Color ColorHalf;
	public Color ColorQuater;

	public UIFilledSprite Cooldown;

	private ITimeEvent _timer;
	private CompositeDisposable _subscriptionsTimer;

	internal ITimeEvent Timer {
		get {
			return _timer;
		}
		set {
			// Disposing the old subscriptions first stops a replaced timer from still driving this
			// bar.
			if (_subscriptionsTimer != null)
				_subscriptionsTimer.Dispose();

			_timer = value;

			if (_timer != null)
			{
				_subscriptionsTimer = new CompositeDisposable();
				_subscriptionsTimer.Add(_timer.TimeLeftChan.Subscribe(OnTimerChanged));
			}
		}
	}

	void OnTimerChanged(TimeSpan obj)
	{
		if (_timer != null)
		{
			// Progress runs from 0 to 1, so subtracting it from 1 gives the remaining fraction.
			// When PeriodInSec is set, progress is measured against that period.
			Value = 1 - (PeriodInSec == null ? _timer.Progress01 : _timer.GetProgress01(PeriodInSec.Value));


			Refresh();
		}
	}

	void Refresh()
	{
		Value = Mathf.Clamp01(Value);
		Cooldown.fillAmount = Value;

		float innerPrc = Value;

		// For example, Value 0.75 gives innerPrc (0.75 − 0.5) / 0.5 = 0.5, a color halfway from
		// ColorHalf to ColorFull. Below 0.25 the color is fixed at ColorQuater.
		if (Value >= Half)
		{
			innerPrc = (Value - Half) / Half;
			Cooldown.color = Color.Lerp(ColorHalf, ColorFull, innerPrc);
		}
		else if (Value >= Quarter)
		{
			innerPrc = (Value - Quarter) / Quarter;
			Cooldown.color = Color.Lerp(ColorQuater, ColorHalf, innerPrc);
		}
		else
		{
			Cooldown.color = ColorQuater;
		}
	}

	void OnDestroy()
	{
		if (_subscriptionsTimer != null)
			_subscriptionsTimer.Dispose();
	}
}
