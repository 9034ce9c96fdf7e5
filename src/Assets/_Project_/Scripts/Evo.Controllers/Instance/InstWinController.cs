/*
 * Drives the post-battle victory screen for an instance. OnEnable resets the panels and buttons,
 * builds a single tactical-points loot counter from BattleStats, and fills RewardGrid. Update then
 * runs one shared timeline: it scrolls the background, slides the title and data panels in, raises
 * the reward rows one at a time and counts each mission's digits up. The continue and trade
 * buttons appear once the computed total time has passed, or earlier when ClickHandler skips the
 * animation. Both buttons exit the battle, and the trade button also sets a flag for the instance
 * shop.
 */
using System.Collections.Generic;
using Assets.Plugins.Evolution.Protocols.GUICommands;
using Assets.Plugins.GameModel;
using Evolution;
using Evolution.GameModel;
using Evolution.GameModel.Instances;
using Evolution.Util;
using UnityEngine;
using Yarx;

public class InstWinController : MonoBehaviour
{
	private CompositeDisposable _subscriptions;

	public UITexture BackTexture;
	public GameObject LootCounterPrefab;
	public UIGrid LootRoot;
	public UIGrid ResLootRoot;
	public Transform ValourLootRoot;
	public Transform ButtonContinue;
	public Transform ButtonTrade;
	public UILabel NumKillsLabel;
	public UISprite TitleLabel;
	public GameObject RootTitle;
	public GameObject RootData;
	public UISlicedSprite ButtonBg;
	public UIGrid RewardGrid;
	public GameObject RewardPrefab;
	public UILabel InstButtonLabel;
	public UILabel RewardReducedLabel;
	private readonly List<SwfResourceCounter> _lootItems = new List<SwfResourceCounter>();
	/// <summary>
	/// These are evaluated from Screen.height when the component is created, so the panels start
	/// one screen above and below their resting origin.
	/// </summary>
	private Vector3 _startTitlePos = new Vector3(0, Screen.height,	0);
	private Vector3 _finishTitlePos = new Vector3(0, 0,				0);	
	private Vector3 _startDataPos = new Vector3(0, -Screen.height,	0);
	private Vector3 _finishDataPos = new Vector3(0, 0,				0);	
	private float _startTime;
	private bool _isStarted;
	private float _statItemAnimationPeriod = 1.4f;
	private float _statItemDelayPeriod = 0.5f;
	private float _statBoostTime = 0.5f;
	public float ScrollSpeed = 0.5f;
	public float StartIntroTime = 0.4f;
	public float LootAnimationPeriod = 0.7f;
	private bool _isAnimationFinished = false;
	/// <summary>
	/// Both reward timers use -1 as a finished sentinel, so their update methods return early once
	/// they reach it; OnEnable resets them to 0.
	/// </summary>
	private float _rewardsTime = 0;
	private float _rewardsDigitTime = 0;

	void OnEnable()
	{
		RootTitle.transform.localPosition = _startTitlePos;
		RootData.transform.localPosition = _startDataPos;
		ButtonContinue.gameObject.SetActive(false);
		ButtonTrade.gameObject.SetActive(false);
		_startTime = 0;
		_rewardsTime = 0;
		_rewardsDigitTime = 0;
		EvolutionSpecific.SetInternationalAtlas(TitleLabel);
		InstButtonLabel.text = Constants.MakeSymbol(Constants.IconTPoints, Constants.ColorsNames.White) + ModelGame.I.ServerData.GetPhrase("InstWinShop");
		UpdateData();
		SoundController.I.PlayGUISound("victory");
	}

	void Update()
	{
		var rect = BackTexture.uvRect;
		// Dividing by timeScale keeps the animation speed independent of the game's time scale,
		// and the guard avoids division by zero. For example, deltaTime 0.01 at timeScale 0.5
		// gives dt 0.02.
		var dt = Time.deltaTime / (Time.timeScale > 0 ? Time.timeScale : 1);
		// The modulo wraps the scroll offset so a positive offset stays in [0,1) and never grows
		// without bound.
		rect.x = (rect.x + ScrollSpeed * dt) % 1f;
		BackTexture.uvRect = rect;
		if (_isStarted)
		{
			_startTime += dt;
			var time = _startTime;
			if (time <= StartIntroTime)
			{
				UpdateStartIntro(time);
			}
			else
			{
				RootTitle.transform.localPosition = _finishTitlePos;
				RootData.transform.localPosition = _finishDataPos;
			}
			// The continue deadline covers every loot counter, then 1.25s per reward row, plus
			// 0.25s. With one counter, 0.7s periods and 3 rows it is 0.7 + 3.75 + 0.25 = 4.7s.
			var totalTime = _lootItems.Count * LootAnimationPeriod + RewardGrid.transform.childCount * 1.25f + 0.25f;
			if (time > totalTime && !_isAnimationFinished)
			{
				ShowButtonContinue();
				_isAnimationFinished = true;
			}

			UpdateRewards(dt);
			UpdateRewardsDigit(dt);
		}
	}

	private void UpdateStartIntro(float time)
	{
		var percent = time / StartIntroTime;
		percent = Mathf.Clamp01(percent);
		RootTitle.transform.localPosition = Vector3.Lerp(_startTitlePos, _finishTitlePos, percent);
		RootData.transform.localPosition = Vector3.Lerp(_startDataPos, _finishDataPos, percent);
	}
	
	private void UpdateData()
	{
		var time = 0f;

		RootTitle.transform.localPosition = _startTitlePos;
		RootData.transform.localPosition = _startDataPos;

		time += StartIntroTime;
		NumKillsLabel.text = Constants.MakeSymbol(BattleController.I.BattleStats.NumKills.ToString(), Constants.ColorsNames.Bisque1);
		// Counters from a previous enable are destroyed, so re-enabling does not stack counters.
		foreach (var oldCounter in _lootItems)
		{
			oldCounter.transform.parent = null;
			Destroy(oldCounter.gameObject);
		}
		_lootItems.Clear();

		var go = Utils.MakeGameObj(LootCounterPrefab, ValourLootRoot, string.Empty, true);
		// The counter starts with a y scale of 0; ClickHandler forces it to full scale when the
		// animation is skipped.
		go.transform.localScale = new Vector3(1, 0, 1);
		var script = go.GetComponent<SwfResourceCounter>();
		script.SetItemCount(ModelGame.I.ServerData.GetItemByType(ServerData.Item.TypeE.TacticalPoints), BattleController.I.BattleStats.TacticalPoints, 0, false, false, BattleController.I.BattleStats.IsTacticalPointsReduced);
		RewardReducedLabel.active = BattleController.I.BattleStats.IsTacticalPointsReduced;
		script.AnimationDuration = LootAnimationPeriod;
		_lootItems.Add(script);
		
		LootRoot.Reposition();
		ResLootRoot.Reposition();

		// Delays are staggered by LootAnimationPeriod after the intro, so the first counter starts
		// at 0.4s and a second one would start at 1.1s.
		foreach (var counter in _lootItems)
		{
			counter.Delay = time;
			time += LootAnimationPeriod;
		}

		time -= _statBoostTime;

		_isStarted = true;
		_isAnimationFinished = false;

		InstanceWindow.SetRewards(RewardGrid, RewardPrefab, BattleController.I.BattleStats.AdvInstance);
	}

	private void UpdateRewards(float dt)
	{
		if (_rewardsTime == -1)
		{
			return;
		}

		_rewardsTime += dt;
		for (int i = 0; i < RewardGrid.transform.childCount; i++)
		{
			var destPos = new Vector3(0, - RewardGrid.cellHeight * i, 0);
			var beginPos = new Vector3(0, -UICamera.ScreenHeight2D, 0);
			// Loop index i animates child childCount-1-i, so the last child rises first. Row i
			// starts at 0.5 + i*1.25s and lands 0.5s later; for example, i=2 moves from 3.0s to
			// 3.5s.
			var percent = Mathf.Clamp((_rewardsTime - 0.5f - i * 1.25f) / 0.5f, 0, 1);
			RewardGrid.transform.GetChild(RewardGrid.transform.childCount - 1 - i).transform.localPosition = Vector3.Lerp(beginPos, destPos, percent);
			// Only the final row landing stops this timer.
			if (percent == 1 && i == RewardGrid.transform.childCount - 1)
			{
				_rewardsTime = -1;
			}
		}
	}

	private void UpdateRewardsDigit(float dt)
	{
		if (_rewardsDigitTime == -1)
		{
			return;
		}

		_rewardsDigitTime += dt;
		var advInstance = BattleController.I.BattleStats.AdvInstance;
		float percent = 0;
		for (int i = 0; i < RewardGrid.transform.childCount; i++)
		{
			var mission = RewardGrid.transform.GetChild(RewardGrid.transform.childCount - 1 - i).GetComponent<InstanceReward>().Mission;
			var j = advInstance.Missions.FindIndex(a => a == mission);
			// k is the battle's recorded points for this mission, or 0 when the mission is not
			// found in Missions.
			var k = j < 0 || j >= advInstance.Missions.Count ? 0 : BattleController.I.BattleStats.InstMissionPoints[j];

			// Each row's digits begin 0.25s after that row has landed, then count from k to
			// IterNum over 0.5s.
			percent = Mathf.Clamp((_rewardsDigitTime - 1.25f - i * 1.25f) / 0.5f, 0, 1);
			var reward = RewardGrid.transform.GetChild(RewardGrid.transform.childCount - 1 - i).GetComponent<InstanceReward>();
			if (k != mission.IterNum)
			{
				reward.SetStatValue(Mathf.FloorToInt(Mathf.Lerp(k, mission.IterNum, percent)), mission.IterCount);
			}
			else
			{
				var pos = reward.transform.localPosition;
				// When there is nothing to count, the row shakes instead: the triangle wave sweeps
				// x from -6 to 6 and back twice. At percent 1 the wave wraps to 0, which leaves x
				// at -6.
				var shake = percent * 2 % 1;
				pos.x = Mathf.Lerp(-6, 6, Mathf.Clamp(shake / 0.5f, 0, 1) - Mathf.Clamp((shake - 0.5f) / 0.5f, 0, 1));
				reward.transform.localPosition = pos;
			}
			reward.TakeButton.gameObject.SetActive(mission.IsMissionCompleted && percent == 1);
			reward.InfoLabel.enabled = !mission.IsMissionCompleted || percent != 1;
			Utils.SetSprite(reward.StatSprite, mission.IsMissionCompleted && percent == 1 ? "QuestButton" : "questCountBack");
		}
		// percent holds the value from the last loop pass, so this timer stops when the last row's
		// digits finish.
		if (percent == 1)
		{
			_rewardsDigitTime = -1;
		}
	}

	private void OKButtonOnClick()
	{
		GUIController.I.BattleExit();
	}

	private void OnTradeClick()
	{
		ControllerActionExit.GoInstShop = true;
		GUIController.I.BattleExit();
	}

	private void ClickHandler(GameObject obj)
	{
		// The skip zeroes each counter's delay and gives it a one-frame duration so it finishes at
		// once; the reward timers keep running.
		if (!_isAnimationFinished)
		{
			foreach (var swfResourceCounter in _lootItems)
			{
				swfResourceCounter.Delay = 0;
				swfResourceCounter.transform.localScale = Vector3.one;
				swfResourceCounter.AnimationDuration = Time.deltaTime;
			}
			ShowButtonContinue();
			_isAnimationFinished = true;
		}
	}

	private void ShowButtonContinue()
	{
		ButtonContinue.gameObject.SetActive(true);
		ButtonTrade.gameObject.SetActive(true);
		ButtonSplashAnimator.Make(ButtonContinue, ButtonBg.transform, true, true);
	}
}
