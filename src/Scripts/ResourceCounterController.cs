/*
 * Shows one resource as an icon label plus a count, resizes its background to fit, and plays a
 * delayed vertical pop-in scale animation. SetItemCount chooses the icon, formats the count and
 * computes Width from the label sizes. Update drives the scale from ScaleAnimation each frame.
 * SortLootX orders counters left to right by their local x.
 */
using System;
using UnityEngine;

public class ResourceCounterController : MonoBehaviour
{
	/// <summary>
	/// Total laid-out width, set by SetItemCount: icon width plus count width plus 5 units of
	/// padding on each side.
	/// </summary>
	public float Width { get; private set; }

	private float _delayTimer;
	private float _timer;

	public UILabel Icon;
	public UILabel Count;
	public UISlicedSprite Bg;
	public AnimationCurve ScaleAnimation;

	public float Delay;
	public float AnimationDuration;

	public ServerData.Item ResItem;
	public int ResCount;

	/// <summary>
	/// Resource types not listed here fall back to the enum name as the icon text. Valour shares
	/// the medal icon, Metal shares steel, and MarkerForDaysPrize shares the clock.
	/// </summary>
	public static string GetItemIcon(ServerData.Item.TypeE type)
	{
		switch (type)
		{
			case ServerData.Item.TypeE.Gold:
				return Assets.Plugins.GameModel.Constants.IconCoin;
			case ServerData.Item.TypeE.Diamond:
				return Assets.Plugins.GameModel.Constants.IconDiamond;
			case ServerData.Item.TypeE.Mineral:
				return Assets.Plugins.GameModel.Constants.IconBattery;
			case ServerData.Item.TypeE.Energy:
				return Assets.Plugins.GameModel.Constants.IconEnergy;
			case ServerData.Item.TypeE.Steklovit:
				return Assets.Plugins.GameModel.Constants.IconCrystall;
			case ServerData.Item.TypeE.Magmatit:
				return Assets.Plugins.GameModel.Constants.IconGemStone;
			case ServerData.Item.TypeE.Steel:
				return Assets.Plugins.GameModel.Constants.IconSteel;
			case ServerData.Item.TypeE.Medal:
				return Assets.Plugins.GameModel.Constants.IconMedal;
			case ServerData.Item.TypeE.Disc:
				return Assets.Plugins.GameModel.Constants.IconLaserDisc;
			case ServerData.Item.TypeE.Valour:
				return Assets.Plugins.GameModel.Constants.IconMedal;
			case ServerData.Item.TypeE.Exp:
				return Assets.Plugins.GameModel.Constants.IconStar;
			case ServerData.Item.TypeE.Metal:
				return Assets.Plugins.GameModel.Constants.IconSteel;
			case ServerData.Item.TypeE.Time:
				return Assets.Plugins.GameModel.Constants.IconClock;

			case ServerData.Item.TypeE.Document:
				return Assets.Plugins.GameModel.Constants.DocumentSymbol;

			case ServerData.Item.TypeE.TacticalPoints:
				return Assets.Plugins.GameModel.Constants.IconTPoints;
			
			case ServerData.Item.TypeE.MarkerForDaysPrize:
				return Assets.Plugins.GameModel.Constants.IconClock;
			
			case ServerData.Item.TypeE.Stimulator:
				return Assets.Plugins.GameModel.Constants.IconStimulator;
			
			default:
				return type.ToString();
		}
	}

	public static string GetItemIcon(ServerData.Item item)
	{
		return GetItemIcon(item.Type);
	}

	/// <summary>
	/// Count is read as seconds for Time items. For other items, checkAvaliable colours it red when
	/// the warehouse holds fewer than count. A positive bonusCount is appended in green, e.g.
	/// "120+30".
	/// </summary>
	public void SetItemCount(ServerData.Item item, int count, int bonusCount = 0, bool checkAvaliable = false)
	{
		ResItem = item;
		ResCount = count;
		Icon.text = GetItemIcon(item);
		if (item.Type != ServerData.Item.TypeE.Time)
		{
			if (!checkAvaliable) Count.text = count.ToString();
			else
			{
				if (ModelGame.I.Warehouse.GetCountableById(item).Count.CurrentValue < count)
				     Count.text = Assets.Plugins.GameModel.Constants.RedTextColorString + count + "[-]";
				else Count.text = count.ToString ();
			}
		}
		else
		{
			// Only hours and minutes are shown, so 3725 seconds gives "01:02". TimeSpan.Hours
			// excludes whole days, so 90000 seconds (25 h) shows "01:00".
			var span = new TimeSpan(0, 0, count);
			Count.text = Utils.F("{0:00}:{1:00}", span.Hours, span.Minutes);
		}
		if (bonusCount > 0)
		{
			Count.text += Assets.Plugins.GameModel.Constants.GreenTextColorString + "+" + bonusCount + "[-]";
		}

		const int padding = 5;
		var iconW = Icon.relativeSize.x * Icon.transform.localScale.x;
		var cntW = Count.relativeSize.x * Count.transform.localScale.x;
		var pos = Count.transform.localPosition;
		// Example: icon width 30 and count width 40 place the count at x=35. Width becomes
		// 30+40+10=80, the background x scale 80-15=65, and the background x 15. The background
		// starts at the icon's middle.
		pos.x = iconW + padding;
		Count.transform.localPosition = pos;
		
		Width = iconW + cntW + padding * 2;
		
		var tscale = Bg.transform.localScale;
		tscale.x = Width - iconW / 2f;
		Bg.transform.localScale = tscale;
		
		var tpos = Bg.transform.localPosition;
		tpos.x = iconW / 2f;
		Bg.transform.localPosition = tpos;
	}

	void Update()
	{
		// While Delay has not yet elapsed, the animation timer does not advance and the scale is
		// left unchanged.
		if (Delay > 0)
		{
			_delayTimer += Time.deltaTime;
			if (_delayTimer < Delay)
				return;
		}

		_timer += Time.deltaTime;

		var f = _timer / AnimationDuration;
		var end = ScaleAnimation[ScaleAnimation.length - 1].time;
		// Time is doubled and clamped to the curve's last key, so the curve finishes at half of
		// AnimationDuration and holds there. With duration 1 and last key 1, t=0.25 samples at
		// 0.5.
		var v = ScaleAnimation.Evaluate(Mathf.Clamp(f*end*2, 0, end));
		transform.localScale = new Vector3(1, v, 1);
	}
	
	/// <summary>
	/// Comparison for sorting counters by ascending local x; equal x returns 0.
	/// </summary>
	public static int SortLootX(ResourceCounterController x, ResourceCounterController y)
	{
		var sx = x.transform.localPosition.x;
		var sy = y.transform.localPosition.x;
		if (sx > sy) return 1;
		if (sx < sy) return -1;
		
		return 0;
	}
}
