/*
 * Drives the bank discount countdown label and its offer icon. OnEnable subscribes to the
 * discount-active flag and to GUI switch commands, and OnDisable disposes both and stops the
 * timer. While a discount is active, a coroutine rewrites the remaining time every tick. It also
 * pulses the label colour while there is unseen bank news. GUI switches decide visibility: the
 * label and icon appear only on the location screen while the discount runs, and opening the bank
 * clears the news flag.
 */
using Constants = Assets.Plugins.GameModel.Constants;
using System.Collections;
using UnityEngine;
using System;
using Yarx;

public class NewsInBank : MonoBehaviour
{
	public UILabel NewsTimer;
	public UISprite SpOfferIco;

	public AnimationCurve AnimCurve;

	/// <summary>
	/// Shared by every instance and reused on each tick, giving roughly 30 updates per second.
	/// </summary>
	static readonly WaitForSeconds TickInterval = new WaitForSeconds(0.033f);
	
	private CompositeDisposable _subscriptions;
	
	private void OnEnable()
	{
		_subscriptions = new CompositeDisposable();
		_subscriptions.Add(ModelGame.I.BankDiscounts.IsDiscountActive.Subscribe(OnDiscountActive));
		_subscriptions.Add(CommandsStreams.Main.Subscribe<GUISwitch>(OnGuiSwitch));
	}

	private void OnDisable()
	{
		_subscriptions.Dispose();
		StopAllCoroutines();
	}

	private void Start()
	{
		NewsTimer.color = firstColor;
	}

	/// <summary>
	/// Static, so every instance sees it; it is true only while a discount is active and
	/// NewNewsInBank was set.
	/// </summary>
	private static bool _animate = false;
	
	public static bool NewNewsInBank = false;

	readonly static Color firstColor = Constants.ColorsValues[Constants.ColorsNames.ButtonRedText];

	readonly static Color secondColor = Constants.ColorsValues[Constants.ColorsNames.Snow];

	void OnDiscountActive(bool act)
	{
		_animate = act && NewNewsInBank;
		if (act)
		{
			// Started by name so the StopCoroutine call with the same name can stop it. This only
			// runs the countdown; showing the label is left to OnGuiSwitch.
			StartCoroutine("UpdateDiscountTimer");
		}
		else
		{
			NewsTimer.enabled = false;
			SpOfferIco.enabled = false;
			
			_animate = false;
			StopCoroutine("UpdateDiscountTimer");
		}
	}
	
	void OnGuiSwitch(GUISwitch guiSwitch)
	{
		// Opening the bank marks the news as seen, stops the pulse and restores the base colour.
		if (guiSwitch.Next == GUIType.Bank)
		{
			NewNewsInBank = false;
			_animate = false;
			NewsTimer.color = firstColor;
		}

		// Any switch other than to the location screen hides the timer and icon, even if a
		// discount is running.
		if (guiSwitch.Next == GUIType.Location &&
		    ModelGame.I.BankDiscounts.IsDiscountActive.CurrentValue)
		{
			NewsTimer.enabled = true;
			SpOfferIco.enabled = true;
		}
		else
		{
			NewsTimer.enabled = false;
			SpOfferIco.enabled = false;
		}
	}

	void Animate(float time)
	{
		// Evaluated at absolute game time, so the colour cycles as the curve defines over time; a
		// curve value of 0 gives firstColor and 1 gives secondColor.
		float val = AnimCurve.Evaluate(time);

		NewsTimer.color = Color.Lerp(firstColor, secondColor, val);
	}
	
	IEnumerator UpdateDiscountTimer()
	{
		TimeSpan ts = ModelGame.I.BankDiscounts.DiscountTimeLeft;
	
		while (ts.TotalSeconds > 0.0)
		{
			var tsStr = string.Format("{0:D2}:{1:D2}:{2:D2}", 
			        ts.Hours, 
			        ts.Minutes, 
		        	ts.Seconds);
			
			// The text changes once per second, so it is assigned on about one tick in 30.
			if(tsStr != NewsTimer.text) NewsTimer.text = tsStr;

			if (_animate)
				Animate(Time.time);

			yield return TickInterval;
			
			// Re-read after the wait so the loop ends as soon as the model reports no time left.
			ts = ModelGame.I.BankDiscounts.DiscountTimeLeft;
		}
		
		// Hides the timer and icon when the countdown runs out, independent of the active flag.
		NewsTimer.enabled = false;
		SpOfferIco.enabled = false;
	}
}
