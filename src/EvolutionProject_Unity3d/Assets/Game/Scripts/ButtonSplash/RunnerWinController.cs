/*
 * Drives the runner victory screen: on enable it puts the title and data panels off screen, builds
 * one loot counter per dropped item and chains delays so the loot counters and then four stat
 * items animate in turn. Update scrolls the background, slides the panels in over the intro
 * period, and shows the continue button once the computed total time has passed. A click before
 * that point cuts every delay and duration so everything completes at once; after it, a click on a
 * stat item can open a tooltip.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Plugins.GameModel;
using Evolution.Util;
using UnityEngine;

public class RunnerWinController : MonoBehaviour
{
	public UITexture BackTexture;
	public GameObject LootCounterPrefab;
	public Transform LootRoot;
	public UIGrid Grid;
	public Transform ButtonContinue;
	public StatItem ItemBattleDuration;
	public StatItem ItemObstacleHitCount;
	public StatItem ItemMissilePickupCount;
	public StatItem ItemAverageSpeed;
	public UISprite TitleLabel;
	public GameObject RootTitle;
	public GameObject RootData;
	public UISlicedSprite ButtonBg;
	public UILabel WinText;

	private readonly List<StatItem> _statItems = new List<StatItem>();
	private readonly List<SwfResourceCounter> _lootItems = new List<SwfResourceCounter>();

	/// <summary>
	/// Real time taken in OnEnable; Update measures every timing check from it, so the sequence
	/// ignores Time.timeScale.
	/// </summary>
	private float _startTime;
	private float _afterIntroDelay;
	private bool _isStarted;
	private bool _isAnimationFinished;
	private bool _isSoundPlayed;

	/// <summary>
	/// Screen.height is read when the component is constructed, so the title starts one screen
	/// height above its resting position.
	/// </summary>
	private Vector3 _startTitlePos = new Vector3(0f, Screen.height, 0f);
	private Vector3 _finishTitlePos = new Vector3(0f, 0f, 0f);

	private Vector3 _startDataPos = new Vector3(0f, -Screen.height, 0f);
	private Vector3 _finishDataPos = new Vector3(0f, 0f, 0f);

	private float _startIntroTime = 1.0f;

	private float _statItemAnimationPeriod = 1.4f;
	private float _statItemDelayPeriod = 0.5f;

	/// <summary>
	/// Subtracted once after the loot delays so the first stat item starts this much before the
	/// last loot slot ends; Update subtracts it from finishTime as well.
	/// </summary>
	private float _statBoostTime = 0.5f;

	public float ScrollSpeed = 0.5f;
	public float LootAnimationPeriod = 0.7f;

	private void OnEnable()
	{
		RootTitle.transform.localPosition = _startTitlePos;
		RootData.transform.localPosition = _startDataPos;
		ButtonContinue.gameObject.SetActive(false);

		_startTime = Time.realtimeSinceStartup;

		EvolutionSpecific.SetInternationalAtlas(TitleLabel);
		WinText.text = ModelGame.I.ServerData.GetPhrase("RunnerWinText");

		UpdateData();
	}

	private void Update()
	{
		var rect = BackTexture.uvRect;
		// Dividing by timeScale undoes time scaling so the scroll speed stays constant when the
		// game is slowed; at timeScale 0 the divisor becomes 1 to avoid division by zero.
		rect.x += ScrollSpeed * (Time.deltaTime / (Time.timeScale > 0 ? Time.timeScale : 1));
		// Modulo keeps the offset below 1 so it does not grow without bound.
		rect.x = rect.x % 1.0f;
		BackTexture.uvRect = rect;

		if (_isStarted)
		{
			var delta = Time.realtimeSinceStartup - _startTime;

			// During the intro both panels slide in; after it they are pinned to their rest
			// positions every frame.
			if (delta <= _startIntroTime)
			{
				UpdateStartIntro(delta);
			}
			else
			{
				RootTitle.transform.localPosition = _finishTitlePos;
				RootData.transform.localPosition = _finishDataPos;
			}

			// Built from the same constants UpdateData uses; e.g. 3 loot items give 2.1 + 2.0 +
			// 1.4 - 0.5 + 1.0 = 6.0 seconds after enable.
			var finishTime = (_lootItems.Count * LootAnimationPeriod) +
				(_statItems.Count * _statItemDelayPeriod) +
				_statItemAnimationPeriod - _statBoostTime +
				_startIntroTime;
			// The flag makes the reveal happen once; ClickHandler sets it too, so an early skip
			// does not show the button a second time.
			if (delta > finishTime && !_isAnimationFinished)
			{
				ShowButtonContinue();
				_isAnimationFinished = true;
			}
		}
	}

	/// <summary>
	/// Shared by the timed reveal in Update and the skip path in ClickHandler.
	/// </summary>
	private void ShowButtonContinue()
	{
		ButtonContinue.gameObject.SetActive(true);
		SoundController.I.PlayGUISound("win_menu_continue", false);
		ButtonSplashAnimator.Make(ButtonContinue, ButtonBg.transform);
	}

	private void UpdateStartIntro(float time)
	{
		if (!_isSoundPlayed && time > _startIntroTime / 2)
		{
			SoundController.I.PlayGUISound("win_menu_appear", false);
			_isSoundPlayed = true;
		}

		// Clamp guards against time just past the intro; e.g. 0.5 s gives amount 0.5, with both
		// panels halfway to their targets.
		var amount = time / _startIntroTime;
		amount = Mathf.Clamp01(amount);
		RootTitle.transform.localPosition = Vector3.Lerp(_startTitlePos, _finishTitlePos, amount);
		RootData.transform.localPosition = Vector3.Lerp(_startDataPos, _finishDataPos, amount);
	}

	/// <summary>
	/// Rebuilds the loot counters from the warehouse drop and sets up the four stat items, giving
	/// each a Delay from a running currentTime so they play one after another; _isStarted is set
	/// last so Update times only a fully built screen.
	/// </summary>
	private void UpdateData()
	{
		var currentTime = 0.0f;

		RootTitle.transform.localPosition = _startTitlePos;
		RootData.transform.localPosition = _startDataPos;

		currentTime += _startIntroTime;
		currentTime += _afterIntroDelay;

		var drop = ModelGame.I.Warehouse.Drop;
		// Sorts the warehouse drop list itself in place, by item SortOrder.
		drop.Sort(SortItems);

		foreach (var oldCounter in _lootItems)
		{
			// Detaching first removes the old counter from LootRoot at once, since Destroy only
			// takes effect at frame end, so Grid.Reposition does not lay out old children.
			oldCounter.transform.parent = null;
			Destroy(oldCounter.gameObject);
		}
		_lootItems.Clear();
		foreach (var item in drop)
		{
			var counter = Utils.MakeGameObj(LootCounterPrefab);
			counter.transform.parent = LootRoot;
			// Starts flattened to zero height; the skip path in ClickHandler restores full scale.
			counter.transform.localScale = new Vector3(1f, 0f, 1f);
			counter.transform.localPosition = Vector3.zero;

			var swfCounter = counter.GetComponent<SwfResourceCounter>();
			swfCounter.SetItemCount(item.Item1, item.Item2, 0, false);
			swfCounter.AnimationDuration = LootAnimationPeriod;

			_lootItems.Add(swfCounter);
		}

		Grid.Reposition();
		// Delays are given after the grid positions the counters and the list is re-sorted with
		// SortLootX, so the order of animation follows that sort, not drop order.
		_lootItems.Sort(SwfResourceCounter.SortLootX);

		foreach (var counter in _lootItems)
		{
			// With a 1.0 intro and three counters the delays are 1.0, 1.7 and 2.4, leaving
			// currentTime at 3.1 before the boost brings it to 2.6.
			counter.Delay = currentTime;
			currentTime += LootAnimationPeriod;
		}
		currentTime -= _statBoostTime;

		_statItems.Clear();

		_statItems.Add(ItemBattleDuration);
		// Each later stat starts 0.5 s after the previous one; after three loot counters the four
		// delays are 2.6, 3.1, 3.6 and 4.1.
		ItemBattleDuration.Delay = currentTime;
		currentTime += _statItemDelayPeriod;
		ItemBattleDuration.AnimationDuration = _statItemAnimationPeriod;
		ItemBattleDuration.StartValue = 0f;
		ItemBattleDuration.FinishValue = RunnerController.I.Stats.Duration;
		ItemBattleDuration.NearestValue = -1f;
		ItemBattleDuration.FormatAction =
			(UILabel label, object startValue, object finishValue, object nearestValue, float animationAmount) =>
			{
				var value = Mathf.Lerp((float)startValue, (float)finishValue, animationAmount);
				// Leaves the label unchanged for non-finite values, since TimeSpan.FromSeconds
				// throws on NaN and on overflow.
				if (double.IsInfinity(value) || double.IsNaN(value) ||
				    double.IsNegativeInfinity(value) || double.IsPositiveInfinity(value)) return;
				var ts = TimeSpan.FromSeconds(value);
				// Hours appear only when nonzero: 3725 s shows 01:02:05 and 125 s shows 02:05.
				label.text = (ts.Hours <= 0 ? string.Empty : ts.Hours.ToString("D2") + ":") +
				             ts.Minutes.ToString("D2") + ":" + ts.Seconds.ToString("D2");
			};

		_statItems.Add(ItemObstacleHitCount);
		ItemObstacleHitCount.Delay = currentTime;
		currentTime += _statItemDelayPeriod;
		ItemObstacleHitCount.AnimationDuration = _statItemAnimationPeriod;
		// These values are boxed ints, which the formatter's (int) unboxing casts need; a boxed
		// float here would make those casts throw.
		ItemObstacleHitCount.StartValue = 0;
		ItemObstacleHitCount.FinishValue = RunnerController.I.Stats.ObstacleHitCount;
		ItemObstacleHitCount.NearestValue = -1;
		ItemObstacleHitCount.FormatAction =
			(UILabel label, object startValue, object finishValue, object nearestValue, float animationAmount) =>
			{
				var value = Mathf.Lerp((int)startValue, (int)finishValue, animationAmount);
				var nearest = (int)nearestValue;
				if (nearest >= 0)
				{
					// Red when the result is at or below nearest, green when above; with nearest
					// -1 this branch is skipped and only the count is shown.
					var color = ((int)finishValue <= nearest ?
						Constants.RedTextColorString : Constants.GreenTextColorString);
					label.text = Utils.F("{0:0} {1}{2} {3:0}", value,
						color, Constants.IconArrow, nearest);
				}
				else
				{
					label.text = Utils.F("{0:0}", value);
				}

				// ClickHandler reads this flag to decide whether the tooltip opens.
				ItemObstacleHitCount.IsTooltipNeed = nearest >= 0;
			};

		_statItems.Add(ItemMissilePickupCount);
		ItemMissilePickupCount.Delay = currentTime;
		currentTime += _statItemDelayPeriod;
		ItemMissilePickupCount.AnimationDuration = _statItemAnimationPeriod;
		ItemMissilePickupCount.StartValue = 0;
		ItemMissilePickupCount.FinishValue = RunnerController.I.Stats.MissilePickupCount;
		ItemMissilePickupCount.NearestValue = -1;
		ItemMissilePickupCount.FormatAction =
			(UILabel label, object startValue, object finishValue, object nearestValue, float animationAmount) =>
			{
				// Same formatting as the obstacle count, and it needs the same int boxing.
				var value = Mathf.Lerp((int)startValue, (int)finishValue, animationAmount);
				var nearest = (int)nearestValue;
				if (nearest >= 0)
				{
					var color = ((int)finishValue <= nearest ?
						Constants.RedTextColorString : Constants.GreenTextColorString);
					label.text = Utils.F("{0:0} {1}{2} {3:0}", value,
						color, Constants.IconArrow, nearest);
				}
				else
				{
					label.text = Utils.F("{0:0}", value);
				}

				ItemMissilePickupCount.IsTooltipNeed = nearest >= 0;
			};

		_statItems.Add(ItemAverageSpeed);
		ItemAverageSpeed.Delay = currentTime;
		currentTime += _statItemDelayPeriod;
		ItemAverageSpeed.AnimationDuration = _statItemAnimationPeriod;
		ItemAverageSpeed.StartValue = 0f;
		ItemAverageSpeed.FinishValue = RunnerController.I.Stats.AverageSpeed;
		ItemAverageSpeed.NearestValue = -1f;
		ItemAverageSpeed.FormatAction =
			(UILabel label, object startValue, object finishValue, object nearestValue, float animationAmount) =>
			{
				var value = Mathf.Lerp((float)startValue, (float)finishValue, animationAmount);
				var nearest = (float)nearestValue;
				// The threshold here is nearest > 0, and the default path of -1 appends the
				// localized speed unit phrase.
				if (nearest > 0)
				{
					var color = ((float)finishValue > nearest ?
						Constants.GreenTextColorString : Constants.RedTextColorString);
					label.text = Utils.F("{0:0} {1}{2} {3:0}", value,
						color, Constants.IconArrow, nearest);
				}
				else
				{
					label.text = Utils.F("{0:0} {1}", value, ModelGame.I.ServerData.GetPhrase("RunnerWinStatSpeedUnits"));
				}

				ItemAverageSpeed.IsTooltipNeed = nearest > 0;
			};

		foreach (var item in _statItems)
		{
			// Each item is marked started only after its delay, duration and formatter are set.
			item.IsStarted = true;
		}

		_isStarted = true;
		_isAnimationFinished = false;
	}

	/// <summary>
	/// Subtraction comparer for ascending SortOrder; 3 against 5 gives -2, so 3 sorts first.
	/// </summary>
	private int SortItems(Tuple<ServerData.Item, int> x, Tuple<ServerData.Item, int> y)
	{
		return x.Item1.SortOrder - y.Item1.SortOrder;
	}

	private void OKButtonOnClick()
	{
		GameController.I.ExitFromRunner();
	}

	/// <summary>
	/// Two phases: any click before the animations finish skips them; after that, only clicks on a
	/// stat item may open a tooltip.
	/// </summary>
	private void ClickHandler(GameObject obj)
	{
		if (_isAnimationFinished == false)
		{
			foreach (var counter in _lootItems)
			{
				// Zero delay and a one-frame duration make every counter and stat reach its end
				// value within about one frame.
				counter.Delay = 0f;
				counter.transform.localScale = Vector3.one;
				counter.AnimationDuration = Time.deltaTime;
			}
			foreach (var item in _statItems)
			{
				item.Delay = 0f;
				item.AnimationDuration = Time.deltaTime;
			}

			ShowButtonContinue();
			_isAnimationFinished = true;

			return;
		}

		if (_statItems.Any(i => i.gameObject == obj))
		{
			// The object matched a stat item's GameObject just above, so this lookup finds that
			// StatItem.
			var statItem = obj.GetComponent<StatItem>();
			if (statItem.IsTooltipNeed)
			{
				var pos = GUIController.CalculateScreenPoint(obj);
				GUIController.I.ShowMessageBox("StatTooltip", string.Empty, null, false, pos);
			}
		}
	}
}
