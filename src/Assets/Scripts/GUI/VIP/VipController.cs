/*
 * Shows the player's VIP level, progress toward the next level, and the diamonds and gold still
 * needed. OnEnable builds a table of purchase thresholds, then subscribes to the VIP level and to
 * the bought-currency totals. Each currency change recomputes progress through IsMaxVip. That
 * method also raises the stored VIP level when purchases have crossed thresholds. It queues the
 * new levels for the announcement box, sends a metric and saves the game.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Plugins.Common;
using Evolution.Util;
using UnityEngine;
using Yarx;

public class VipController : MonoBehaviour
{
	/// <summary>
	/// Gold-to-diamond ratio: purchased gold counts as one tenth of its amount toward VIP, and the
	/// gold shown as needed is ten times the diamonds.
	/// </summary>
	private const int MAGIC_K = 10;
	
	private const string VIP_HELP_PART01 = "VipHelpPart01";
	private const string VIP_HELP_PART02 = "VipHelpPart02";
	private const string VIP_HELP_PART03 = "VipHelpPart03";
	private const string VIP_PRIVELEGE_BUTTON = "VipPrivelegeButton";
	
	private const string VIP = "VIP";
	private const string VIP_AT_MAX = "VipAtMax";
	
	private const string NEXT_VERSION_FEATURE = "NextVersionFeature";

	public UIWidget[] DynamicHelpWidgets;
	
	public UILabel VipLevel;
	public UILabel VipPrivelegeButtonLabel;
	public UILabel VipProgressLabel;
	
	public UISlider VipProgress;
	public UILabel NeedGold;
	public UILabel NeedDiamonds;
	public UILabel NextVip;
	
	public UILabel VipHelpPart01;
	public UILabel VipHelpPart02;
	public UILabel VipHelpPart03;

    private int _maxVipLevel;

	/// <summary>
	/// Index i holds the purchase total required for VIP level i; index 0 is a zero threshold for
	/// the base level.
	/// </summary>
	readonly List<int> OrderedVipLevels = new List<int>();
	
	private CompositeDisposable _subscriptions;

	private void OnEnable()
    {
		_maxVipLevel = RefreshVipReqTable();
		
		_subscriptions = new CompositeDisposable();
		
		_subscriptions.Add(ModelGame.I.VipLevel.Subscribe(OnVipLevel));
		_subscriptions.Add(ModelGame.I.TotalDiamondBought.Subscribe(OnTotalDiamondBought));
		_subscriptions.Add(ModelGame.I.TotalGoldBought.Subscribe(OnTotalGoldBought));
    }

	private int RefreshVipReqTable()
	{
		OrderedVipLevels.Clear();
		OrderedVipLevels.Add(0);
		OrderedVipLevels.AddRange(
			from vl in ModelGame.I.ServerData.VipLevels.Values
			orderby vl.Level
			select vl.CrystalsBuyed);
		// The highest level equals the number of server-defined levels, e.g. three entries give
		// table [0, a, b, c] and max 3.
		return OrderedVipLevels.Count - 1;
	}

	/// <summary>
	/// Returns true at the top level. Example with table [0,100,500,2000]: 100 diamonds plus 205
	/// gold counts as 100+20=120 (integer division). The first threshold above 120 is index 2, so
	/// level 1 is reached. If the stored level was 0, level 1 is queued and stored. needForNext is
	/// 500-120=380 and percent is 120/500=0.24, measured from zero rather than from the current
	/// level's threshold.
	/// </summary>
	bool IsMaxVip(out int nextIndex, out int needForNext, out float percent)
	{
		var boughtSoFar =
			ModelGame.I.TotalDiamondBought.CurrentValue + ModelGame.I.TotalGoldBought.CurrentValue / MAGIC_K;
		
		var vipLevel = ModelGame.I.VipLevel.CurrentValue;
		
		nextIndex = OrderedVipLevels.FindIndex(x => x > boughtSoFar);
		
		if (vipLevel >= _maxVipLevel || nextIndex < 0)
		{
			// At the top only the final level is queued for announcement, not any skipped
			// intermediate ones.
			ModelGame.I.VipLevel.OnNext(Mathf.Max(vipLevel, _maxVipLevel));
			if (vipLevel < ModelGame.I.VipLevel.CurrentValue)
			{
				// announce vip level changed event
				NewVipLevelModalController.VipLevelChangedQueue.Enqueue(ModelGame.I.VipLevel.CurrentValue);
				StartCoroutine(GUIController.I.ShowVipLevelBox());
			}
			nextIndex = _maxVipLevel;
			needForNext = 0;
			percent = 1;
			return true;
		}
		// either the previous one or as if it didn't exist, but then nextIndex would be 0, next vip level in the table
		var vipLevelForNeed = Mathf.Max(nextIndex - 1, 0);
		
		// announce vip level changed event
		if (vipLevelForNeed < vipLevel)
		{
			// The stored level is already above what purchases reach, so progress targets the
			// level after the stored one; this stays within the table because the stored level is
			// below max here.
			nextIndex = vipLevel + 1;
		}
		else if (vipLevelForNeed > vipLevel)
		{
			// Queues every level crossed, e.g. going from 0 to 3 enqueues 1, 2 and 3.
			for (var i = vipLevel; i < vipLevelForNeed; i++)
				NewVipLevelModalController.VipLevelChangedQueue.Enqueue(i + 1);

			ModelGame.I.VipLevel.OnNext(vipLevelForNeed);
			UnityApi.AddMetricWithId(
				(int)MetriksType.VipLevel,
				1,
				(int)ModelGame.I.Player.Level.CurrentValue,
				vipLevelForNeed);
			ModelGame.I.SaveGame();
			StartCoroutine(GUIController.I.ShowVipLevelBox());
		}
		var next = OrderedVipLevels[nextIndex];
		needForNext = Mathf.Max(next - boughtSoFar, 0);
		percent = (float) boughtSoFar/next;
		return false;
	}

	void UpdateVipInfo()
	{
			int nextIndex;
			 
			int needForNext;
			
			float percent;

			var max = IsMaxVip(out nextIndex, out needForNext, out percent);

			VipProgress.sliderValue = percent;

			// The percent is floored, so 0.249 shows as 24%.
			VipProgressLabel.text =
				StringUtils.SafeFormat1(
					ModelGame.I.ServerData.GetPhrase(VIP),
					Mathf.FloorToInt(percent*100) + "%");

			if (!max)
			{
				// Needs are shown only when not at max; at max the labels keep their last values.
				NeedGold.text = (MAGIC_K * needForNext).ToString();
				NeedDiamonds.text = needForNext.ToString();
				NextVip.text = Mathf.Max(nextIndex, 0).ToString();
			}

			TuneUILook(max);

	}
		

	private void OnTotalGoldBought(int gold)
	{
		UpdateVipInfo();
	}
	
	private void OnTotalDiamondBought(int diamonds)
	{
		UpdateVipInfo();
	}
	
	private void OnVipLevel(int lvl)
	{
		VipLevel.text = StringUtils.SafeFormat1(
			ModelGame.I.ServerData.GetPhrase(VIP),
			lvl.ToString());
	}

	void TuneUILook(bool isMax)
	{
		// Reapplies fixed styling and phrases on every refresh.
		VipProgressLabel.effectDistance = new Vector2(2f,2f);
		VipLevel.effectDistance = new Vector2(2f,2f);

		VipPrivelegeButtonLabel.effectColor = new Color32(255,176,36,200);
		VipPrivelegeButtonLabel.effectStyle = UILabel.Effect.Shadow;
		VipPrivelegeButtonLabel.effectDistance = new Vector2(0f,2f);
		VipPrivelegeButtonLabel.text = ModelGame.I.ServerData.GetPhrase(VIP_PRIVELEGE_BUTTON);

		// At max only the first help part changes; parts 2 and 3 keep their previous text.
		VipHelpPart01.text = ModelGame.I.ServerData.GetPhrase(isMax
			? VIP_AT_MAX : VIP_HELP_PART01);
			
		if(!isMax)
		{
			VipHelpPart02.text = ModelGame.I.ServerData.GetPhrase(VIP_HELP_PART02);
			VipHelpPart03.text = ModelGame.I.ServerData.GetPhrase(VIP_HELP_PART03);
		}
		AlignDynamicVipHelp(isMax);
	}

	/// <summary>
	/// At max only the first widget stays enabled. Otherwise widgets are laid out left to right: a
	/// label advances by its text width, and any other widget gets an extra 8 before it and
	/// advances by its x scale. Every widget is followed by a 4 gap. Example: a label 50 wide sits
	/// at 0, then a sprite scaled 20 sits at 62, and the next widget starts at 86.
	/// </summary>
	void AlignDynamicVipHelp(bool isMax)
	{
		int pos = 0;

		int space = 4;

		for (int i = 0; i < DynamicHelpWidgets.Length; i++)
		{
			UIWidget w = DynamicHelpWidgets[i];

			if (isMax)
			{
				w.enabled = (i == 0);
				continue;
			}
			
			bool isLabel = w is UILabel;
			
			Vector3 temp = w.transform.localPosition;

			if (!isLabel)
				pos += 2*space;
			
			temp.x = pos;
			
			w.transform.localPosition = temp;
			
			pos += (int) (isLabel ? ((UILabel) w).TextWidth : w.transform.localScale.x);
			
			pos += space;
		}
	}

	void OnDisable()
	{
		_subscriptions.Dispose();
	}

	/// <summary>
	/// Shows a message box with the next-version phrase key, positioned from the clicked object.
	/// </summary>
	void ClickHandler(GameObject obj)
	{
		GUIController.I.ShowMessageBox(
		NEXT_VERSION_FEATURE,
		"OK",
		() => {},
		false,
		GUIController.CalculateScreenPoint(obj));
	}
}
