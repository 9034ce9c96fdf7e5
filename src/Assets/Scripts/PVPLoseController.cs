/*
 * Drives the PVP defeat screen. On enable it parks the title above the screen and the data panel
 * below it, hides the continue button and records a real-time start. UpdateData then builds two
 * valour counters, one for the player and one for the opponent, and fills in their names, levels
 * and country flags. Update slides both panels into place over StartIntroTime and reveals the
 * continue button once, after the time all counters need has passed. A click before then skips the
 * animation, and later clicks on stat items may open a tooltip.
 */
using System.Collections.Generic;
using System.Linq;
using Evolution.Protocols.Battle;
using UnityEngine;

public class PVPLoseController : MonoBehaviour
{
	public UITexture BackTexture;

	public GameObject LootCounterPrefab;

	public UIGrid ValourLootRoot;

	public UIGrid LostValourLootRoot;

	public UILabel ValourText;

	public UILabel LostValourText;

	public Transform ButtonContinue;

	public UISprite Flag1;

	public UISprite Flag2;

	public GameObject RootTitle;

	public GameObject RootData;

	public UISlicedSprite ButtonBg;

	private readonly List<StatItem> _statItems = new List<StatItem>();

	private readonly List<SwfResourceCounter> _lootItems = new List<SwfResourceCounter>();

	/// <summary>
	/// Start positions read Screen.height when the component is created: the title starts one
	/// screen height above its finish, and the data panel starts one screen height below.
	/// </summary>
	private Vector3 _startTitlePos = new Vector3(0f, Screen.height, 0f);

	private Vector3 _finishTitlePos = new Vector3(0f, 0f, 0f);

	private Vector3 _startDataPos = new Vector3(0f, 0f - (float)Screen.height, 0f);

	private Vector3 _finishDataPos = new Vector3(0f, 0f, 0f);

	/// <summary>
	/// Together with LootAnimationPeriod, these stat timings set when Update reveals the continue
	/// button.
	/// </summary>
	private float _statItemAnimationPeriod = 1.4f;

	private float _statItemDelayPeriod = 0.5f;

	private float _statBoostTime = 0.5f;

	public float ScrollSpeed = 0.5f;

	public float StartIntroTime = 0.4f;

	public float LootAnimationPeriod = 0.7f;

	private float _startTime;

	private bool _isStarted;

	private bool _isAnimationFinished;

	private void OnEnable()
	{
		RootTitle.transform.localPosition = _startTitlePos;
		RootData.transform.localPosition = _startDataPos;
		Evolution.Util.NguiUtil.ShowWidgetsRecursively(ButtonContinue.gameObject, false);
		// _startTime is taken before UpdateData, and UpdateData sets _isStarted at its end, so
		// Update runs no timeline until the data is built.
		_startTime = Time.realtimeSinceStartup;
		UpdateData();
		SoundController.I.PlayGUISound("victory");
	}

	private void Update()
	{
		Rect uvRect = BackTexture.uvRect;
		// Divides by a positive timeScale so the scroll follows real time, uses 1 when timeScale
		// is 0, and wraps the offset with % 1f.
		uvRect.x = (uvRect.x + ScrollSpeed * (Time.deltaTime / ((!(Time.timeScale > 0f)) ? 1f : Time.timeScale))) % 1f;
		BackTexture.uvRect = uvRect;
		if (!_isStarted)
		{
			return;
		}
		// Seconds since OnEnable on the real-time clock, which Time.timeScale does not affect.
		float num = Time.realtimeSinceStartup - _startTime;
		if (num <= StartIntroTime)
		{
			UpdateStartIntro(num);
		}
		else
		{
			// After the intro, the panels are pinned to their finish positions every frame, so a
			// last lerp step short of 1 cannot leave them off target.
			RootTitle.transform.localPosition = _finishTitlePos;
			RootData.transform.localPosition = _finishDataPos;
		}
		// The finish time is one loot period per counter, plus one stat delay per stat item, plus
		// one stat animation, minus the boost. With two counters and no stat items: 2*0.7 + 0 +
		// 1.4 - 0.5 = 2.3 s.
		float num2 = (float)_lootItems.Count * LootAnimationPeriod + (float)_statItems.Count * _statItemDelayPeriod + _statItemAnimationPeriod - _statBoostTime;
		// _isAnimationFinished makes the reveal happen once, whether Update reaches it here or
		// ClickHandler does.
		if (num > num2 && !_isAnimationFinished)
		{
			ShowButtonContinue();
			_isAnimationFinished = true;
		}
	}

	private void UpdateStartIntro(float time)
	{
		// Progress runs from 0 to 1: with StartIntroTime 0.4 and time 0.1, the panels are a
		// quarter of the way in.
		float num = time / StartIntroTime;
		num = Mathf.Clamp01(num);
		RootTitle.transform.localPosition = Vector3.Lerp(_startTitlePos, _finishTitlePos, num);
		RootData.transform.localPosition = Vector3.Lerp(_startDataPos, _finishDataPos, num);
	}

	private void UpdateData()
	{
		// num is the running start delay on the real-time timeline, so loot counters begin after
		// the intro.
		float num = 0f;
		RootTitle.transform.localPosition = _startTitlePos;
		RootData.transform.localPosition = _startDataPos;
		num += StartIntroTime;
		FinishBattle battleStats = BattleController.I.BattleStats;
		// Counters from an earlier enable are detached and destroyed, so each showing builds fresh
		// ones. Detaching first matters because Destroy only takes effect at frame end, and this
		// keeps the old counters out of the grid's Reposition.
		foreach (var oldCounter in _lootItems)
		{
			oldCounter.transform.parent = null;
			Destroy(oldCounter.gameObject);
		}
		_lootItems.Clear();
		GameObject gameObject = Utils.MakeGameObj(LootCounterPrefab, ValourLootRoot.transform, string.Empty);
		// Counters start with zero height; ClickHandler restores full scale when the animation is
		// skipped.
		gameObject.transform.localScale = new Vector3(1f, 0f, 1f);
		SwfResourceCounter component = gameObject.GetComponent<SwfResourceCounter>();
		component.SetItemCount(ModelGame.I.ServerData.GetItemByType(ServerData.Item.TypeE.Valour), battleStats.PVPValour, 0, false, false, true);
		component.AnimationDuration = LootAnimationPeriod;
		_lootItems.Add(component);
		// In a forced-out battle the counter shows a fixed 0, with no icon and no animation.
		if (ModelGame.I.BattleData.IsForceOutPVP)
		{
			component.Count.text = "0";
			component.IconSprite.gameObject.SetActive(false);
			component.AnimationDuration = 0f;
		}
		gameObject = Utils.MakeGameObj(LootCounterPrefab, LostValourLootRoot.transform, string.Empty);
		gameObject.transform.localScale = new Vector3(1f, 0f, 1f);
		component = gameObject.GetComponent<SwfResourceCounter>();
		component.SetItemCount(ModelGame.I.ServerData.GetItemByType(ServerData.Item.TypeE.Valour), battleStats.PVPOpponentValour, 0, false, true, false);
		component.AnimationDuration = LootAnimationPeriod;
		_lootItems.Add(component);
		if (ModelGame.I.BattleData.IsForceOutPVP)
		{
			component.Count.text = "0";
			component.IconSprite.gameObject.SetActive(false);
			component.AnimationDuration = 0f;
		}
		ValourText.text = Utils.F(ModelGame.I.ServerData.GetPhrase("NicknamePVP"), ModelGame.I.Player.Name, ModelGame.I.Player.Level.CurrentValue);
		string pVPOpponentName = battleStats.PVPOpponentName;
		string pVPOpponentCountry = battleStats.PVPOpponentCountry;
		int pVPOpponentFlag = battleStats.PVPOpponentFlag;
		// In a forced-out battle whose opponent uid passes IsUid, the opponent name comes from the
		// PVP rating settings, and the flag and country are blanked to -1 and empty before
		// display.
		if (ModelGame.I.BattleData.IsForceOutPVP && ModelGame.I.AuthServer.IsUid(battleStats.PVPOpponentUid))
		{
			pVPOpponentName = ModelGame.I.ServerData.SettingsPvpRating.ProxyOpponentName;
			pVPOpponentFlag = -1;
			pVPOpponentCountry = string.Empty;
		}
		LostValourText.text = Utils.F(ModelGame.I.ServerData.GetPhrase("NicknamePVP"), pVPOpponentName, battleStats.PVPOpponentLevel);
		// Lays out the counters just added to each grid.
		ValourLootRoot.Reposition();
		LostValourLootRoot.Reposition();
		PVPRaitingEntry.SetCountry(Flag1, battleStats.PVPCountry, battleStats.PVPUid, battleStats.PVPFlag);
		PVPRaitingEntry.SetCountry(Flag2, pVPOpponentCountry, battleStats.PVPOpponentUid, pVPOpponentFlag);
		Vector3 localPosition = ValourText.transform.localPosition;
		// Places each flag left of its label by the label's text width plus 10 units: a label at x
		// 50 with width 120 puts the flag at -80.
		localPosition.x -= ValourText.TextWidth + 10f;
		Flag1.transform.localPosition = localPosition;
		localPosition = LostValourText.transform.localPosition;
		localPosition.x -= LostValourText.TextWidth + 10f;
		Flag2.transform.localPosition = localPosition;
		// Staggers the counters: with StartIntroTime 0.4 and period 0.7, the player counter starts
		// at 0.4 s and the opponent counter at 1.1 s.
		foreach (SwfResourceCounter lootItem in _lootItems)
		{
			lootItem.Delay = num;
			num += LootAnimationPeriod;
		}
		num -= _statBoostTime;
		_isStarted = true;
		_isAnimationFinished = false;
	}

	private int SortItems(ServerData.BonusElement x, ServerData.BonusElement y)
	{
		// Orders by ascending Item.SortOrder: comparing 5 against 2 gives 3, so the element with 2
		// comes first.
		return x.Item.SortOrder - y.Item.SortOrder;
	}

	private void OKButtonOnClick()
	{
		GUIController.I.BattleExit();
	}

	private void ClickHandler(GameObject obj)
	{
		// A click while the animation runs skips it: counters lose their delay, get full scale and
		// a one-frame duration, and the continue button appears. The click does nothing else.
		if (!_isAnimationFinished)
		{
			foreach (SwfResourceCounter lootItem in _lootItems)
			{
				lootItem.Delay = 0f;
				lootItem.transform.localScale = Vector3.one;
				lootItem.AnimationDuration = Time.deltaTime;
			}
			{
				foreach (StatItem statItem in _statItems)
				{
					statItem.Delay = 0f;
					statItem.AnimationDuration = Time.deltaTime;
				}
				ShowButtonContinue();
				_isAnimationFinished = true;
				return;
			}
		}
		// Only a click on a registered stat item can open the tooltip, which is placed at that
		// item's screen point.
		if (_statItems.Any((StatItem i) => i.gameObject == obj))
		{
			StatItem component = obj.GetComponent<StatItem>();
			if (component.IsTooltipNeed)
			{
				Vector3 screenPoint = GUIController.CalculateScreenPoint(obj);
				GUIController.I.ShowMessageBox("StatTooltip", string.Empty, null, false, screenPoint);
			}
		}
	}

	private void ShowButtonContinue()
	{
		Evolution.Util.NguiUtil.ShowWidgetsRecursively(ButtonContinue.gameObject);
		ButtonSplashAnimator.Make(ButtonContinue, ButtonBg.transform);
	}
}
