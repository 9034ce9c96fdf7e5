/*
 * Runs the victory screen shown after a battle. On enable it moves the title and data panels
 * off-screen and hides the continue button. UpdateData then fills in either the quest progress or
 * a row of loot counters, followed by seven animated stat items. Each counter and stat item gets a
 * staggered Delay built from one running sum, so they appear one after another. Update slides the
 * panels in, scrolls the background, and shows the continue button once the summed time has
 * passed. A first click skips the remaining animations, and a later click on a stat item opens a
 * tooltip.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Plugins.Common;
using Assets.Plugins.GameModel;
using Evolution.GameModel.Quests;
using UnityEngine;
using Evolution.Util;
using ServerData;
using Constants = Assets.Plugins.GameModel.Constants;

public class WinController: MonoBehaviour {
	
	
	/**	Контролирует отображения статистики.
	 * 
	 */
	
	private float			_startTime;
	/// <summary>
	/// Set only at the end of UpdateData; until then Update scrolls the background and does nothing
	/// else.
	/// </summary>
	private bool			_isStarted;
	/// <summary>
	/// Ensures ShowButtonContinue runs once, whether Update's timer or a click comes first; it also
	/// switches ClickHandler from skipping animations to showing tooltips.
	/// </summary>
	private bool			_isAnimationFinished;
	/// <summary>
	/// Set after UpdateStartIntro plays the appear sound, so later intro frames do not play it
	/// again.
	/// </summary>
	private bool			_isSoundPlayed;
	
	public		UITexture				BackTexture;
	public		GameObject				LootCounterPrefab;
	public		Transform				LootRoot;
	public		UIGrid					Grid;
	public		Transform				ButtonContinue;
	public		Transform				ScreenRecording;
	
	/// <summary>
	/// Extra pause after the intro slide before the first loot counter or stat item starts; at zero
	/// they start as soon as the panels arrive.
	/// </summary>
	private float			_afterIntroDelay	= 0f;
	public		StatItem				ItemBattleDuration;
	public		StatItem				ItemAccuracy;
	public		StatItem				ItemDamagePerSec;
	public		StatItem				ItemDamageCaused;
	public		StatItem				ItemCrits;
	public		StatItem				ItemSurvival;
	public		StatItem				ItemDamageCausedByAlly;
	public		UISprite				TitleLabel;
	public		GameObject				RootTitle;
	public		GameObject 				RootData;
	public		UISlicedSprite			ButtonBg;
	public		Transform				RewardRoot;
	public		Transform				MissionRoot;
	public		UILabel					MissionLabel;
	public		UILabel					QuestCount;
	public		Transform				QuestProgressRoot;
	
	private List<StatItem>					_statItems			= new List<StatItem>();
	private List<SwfResourceCounter>		_lootItems			= new List <SwfResourceCounter>();
	/// <summary>
	/// Read from Screen.height when the component is created: the title starts one screen height
	/// above its final spot and the data panel one below, and both slide to zero.
	/// </summary>
	private Vector3							_startTitlePos		= new Vector3(0, Screen.height, 0);
	private Vector3							_finishTitlePos		= new Vector3(0, 0, 0);
	private Vector3							_startDataPos		= new Vector3(0, - Screen.height, 0);
	private Vector3							_finishDataPos		= new Vector3(0, 0, 0);
	
	private float							_statItemAnimationPeriod 	= 1.4f;
	private float							_statItemDelayPeriod		= 0.5f;
	/// <summary>
	/// Subtracted once before the first stat item, so stats start 0.5 s earlier than the last loot
	/// delay would imply; the same amount is subtracted in Update's total time.
	/// </summary>
	private float							_statBoostTime				= 0.5f;
	public float							ScrollSpeed					= 0.5f;
	/// <summary>
	/// Length in seconds of the panel slide-in; the appear sound plays at its halfway point.
	/// </summary>
	private float							_startIntroTime				= 1;
	public float							LootAnimationPeriod			= 0.7f;

	void OnEnable() {
		RootTitle.transform.localPosition = _startTitlePos;
		RootData.transform.localPosition = _startDataPos;
		
		NguiUtil.ShowWidgetsRecursively(ButtonContinue.gameObject, false);
		
		_startTime = Time.realtimeSinceStartup;
		
		EvolutionSpecific.SetInternationalAtlas(TitleLabel);

	    // Test battles hide the whole data panel, though UpdateData still fills it in.
	    if (ModelGame.I.BattleData.IsTestBattle)
	    {
	        RootData.SetActive(false);
	    }

        if (!ModelGame.I.IsScreenRecordingEnabled)
        {
            // When screen recording is disabled, the recording button object is removed instead of
            // being hidden.
            UnityEngine.Object.Destroy(ScreenRecording.gameObject);
        }
		
		// Must run last, because UpdateData sets _isStarted, which makes Update begin timing from
		// the _startTime recorded above.
		UpdateData();
	}
	
	void Update() {
		//	Управляет прокруткой фона
		var rect		= BackTexture.uvRect;
		
		// Dividing deltaTime by timeScale recovers roughly real elapsed time, so the scroll speed
		// does not depend on game speed; a timeScale of 0 falls back to 1 to avoid division by
		// zero. For example, timeScale 0.5 and deltaTime 0.01 give 0.02 s, which moves x by 0.01;
		// the % 1 keeps the offset wrapping.
		rect.x			= (rect.x + ScrollSpeed * (Time.deltaTime / (Time.timeScale > 0 ? Time.timeScale : 1f))) % 1;

		BackTexture.uvRect	= rect;
		
		float time		= 0.0f;
		
		if (_isStarted) {
			
			// Real seconds since OnEnable; unaffected by Time.timeScale.
			time = Time.realtimeSinceStartup - _startTime;
			//	Отображает данные
			if (time <= _startIntroTime)
			{
			    UpdateStartIntro(time);
			}
			else {
				// After the intro, the panels are snapped exactly to their final positions, so any
				// lerp remainder from the last intro frame is not left behind.
				RootTitle.transform.localPosition	= _finishTitlePos;
				RootData.transform.localPosition	= _finishDataPos;
			}
			
			// Mirrors the delays built in UpdateData. With 3 loot items and 7 stat items: 3*0.7 +
			// 7*0.5 + 1.4 - 0.5 + 1 = 7.5 s before the continue button appears.
			float totalTime = _lootItems.Count * LootAnimationPeriod + _statItems.Count * _statItemDelayPeriod + _statItemAnimationPeriod - _statBoostTime + _startIntroTime;
			
			if (time > totalTime && !_isAnimationFinished) {
				ShowButtonContinue();
				_isAnimationFinished = true;
			}
			
		}
		
	}

    /// <summary>
    /// Opens the platform preview for screen recording; the button is destroyed in OnEnable when
    /// recording is off.
    /// </summary>
    private void OnScreenRecording()
    {
        UnityApi.ShowPreviewForScreenRecording();
    }

    /// <summary>
    /// n is the fraction of the intro elapsed. At time 0.25 with a 1 s intro, the title sits at
    /// three quarters of the screen height above its end point; the sound plays once time passes
    /// 0.5.
    /// </summary>
    void UpdateStartIntro(float time)
    {
        if (!_isSoundPlayed && time > _startIntroTime / 2)
        {
            SoundController.I.PlayGUISound("win_menu_appear", false);
            _isSoundPlayed = true;
        }

        var n = time / _startIntroTime;
        n = Mathf.Clamp01(n);
        RootTitle.transform.localPosition = Vector3.Lerp(_startTitlePos, _finishTitlePos, n);
        RootData.transform.localPosition = Vector3.Lerp(_startDataPos, _finishDataPos, n);
    }

    /// <summary>
    /// Builds the reveal schedule: delay accumulates the intro, then each loot counter, then each
    /// stat item, and each item stores its own start time.
    /// </summary>
    void UpdateData()
    {
        var delay = 0f;

        RootTitle.transform.localPosition = _startTitlePos;
        RootData.transform.localPosition = _startDataPos;

        delay += _startIntroTime;
        delay += _afterIntroDelay;

        var quest = BattleController.I.BattleStats.Quest;

        if (quest != null)
        {
            MissionRoot.gameObject.SetActive(true);
            RewardRoot.gameObject.SetActive(false);

            // Only assault quests are looked up in QuestManager; for any other quest originalQuest
            // stays null.
            var originalQuest = quest.AssaultQuest
                ? ModelGame.I.QuestManager.GetAssaultQuest(quest.PersistId)
                : null;

            MissionLabel.text = quest.Title;

            // Progress for a started or dropped assault quest counts units already handled: with
            // UnitsCount 10 and 4 units left, the label shows "6/10".
            if (originalQuest != null && (originalQuest.IsStarted || originalQuest.IsDropReceived) )
            {
                QuestProgressRoot.gameObject.SetActive(true);
                QuestCount.text = Utils.F("{0}/{1}", originalQuest.UnitsCount - originalQuest.Units.Count, originalQuest.UnitsCount);
            }
            else if (originalQuest == null && !quest.IsEndless)
            {
                QuestProgressRoot.gameObject.SetActive(true);
                QuestCount.text = Utils.F("{0}/{1}", quest.CurrentCount, quest.MaxCount);
            }
            else
            {
                QuestProgressRoot.gameObject.SetActive(false);
            }
        }
        else
        {
            NguiUtil.ShowWidgetsRecursively(MissionRoot.gameObject, false);
            NguiUtil.ShowWidgetsRecursively(RewardRoot.gameObject, true);

            //	Лут.
            var items = ModelGame.I.Warehouse.Drop;
            items.Sort(SortItems);

            // Counters from an earlier call are detached before Destroy, because Unity destroys
            // objects only at the end of the frame; without detaching, Grid.Reposition below would
            // still lay them out.
            foreach (var oldCounter in _lootItems)
            {
                oldCounter.transform.parent = null;
                Destroy(oldCounter.gameObject);
            }
            _lootItems.Clear();

            foreach (var i in items)
            {
                GameObject g = Utils.MakeGameObj(LootCounterPrefab, null, string.Empty, true);

                g.transform.parent = LootRoot;
                // Each counter starts with zero height; ClickHandler sets its scale to one when
                // the player skips the animation.
                g.transform.localScale = new Vector3(1f, 0.0f, 1f);
                g.transform.localPosition = Vector3.zero;

                var counter = g.GetComponent<SwfResourceCounter>();
                counter.SetItemCount(i.Item1, i.Item2, 0);

                counter.AnimationDuration = LootAnimationPeriod;
                _lootItems.Add(counter);
            }

            // After the grid lays out the new counters, they are re-sorted with SortLootX, so the
            // delays below follow that order rather than the drop order.
            Grid.Reposition();
            _lootItems.Sort(SwfResourceCounter.SortLootX);
            foreach (var i in _lootItems)
            {
                // With a 1 s intro and a 0.7 s period, the counters start at 1.0, 1.7 and 2.4 s,
                // and delay ends at 3.1.
                i.Delay = delay;
                delay += LootAnimationPeriod;
            }
        }

        delay -= _statBoostTime;
        _statItems.Clear();

        _statItems.Add(ItemBattleDuration);
        ItemBattleDuration.Delay = delay;
        delay += _statItemDelayPeriod;
        ItemBattleDuration.AnimationDuration = _statItemAnimationPeriod;
        ItemBattleDuration.StartValue = 0f;
        ItemBattleDuration.FinishValue = BattleController.I.Stats.DurationInSeconds;
        ItemBattleDuration.NearestValue = BattleController.I.NearestStats.DurationInSeconds;
        // Shows minutes and seconds, plus hours when there are any: 125 s shows "02:05". Infinite
        // or NaN values leave the label unchanged, because TimeSpan.FromSeconds rejects them.
        ItemBattleDuration.FormatAction = delegate(UILabel label, object startValue, object finishValue, object nearestValue, float animationAmount) {
            float a = Mathf.Lerp((float) startValue, (float) finishValue, animationAmount);
            if (double.IsInfinity(a) || double.IsNaN(a) || double.IsNegativeInfinity(a) || double.IsPositiveInfinity(a))
            {
                return;
            }
            var ts = TimeSpan.FromSeconds(a);
            label.text = (ts.Hours <= 0 ? string.Empty : ts.Hours.ToString("D2")) + ts.Minutes.ToString("D2") + ":" + ts.Seconds.ToString("D2");
        };

        _statItems.Add(ItemAccuracy);
        ItemAccuracy.Delay = delay;
        delay += _statItemDelayPeriod;
        ItemAccuracy.AnimationDuration = _statItemAnimationPeriod;
        ItemAccuracy.StartValue = 0f;
        // This item displays PsyShotAddedHealth, not a hit ratio.
        ItemAccuracy.FinishValue = (float)BattleController.I.Stats.PsyShotAddedHealth;
        ItemAccuracy.NearestValue = (float)BattleController.I.NearestStats.PsyShotAddedHealth;
        ItemAccuracy.FormatAction = delegate(UILabel label, object startValue, object finishValue, object nearestValue, float animationAmount) {
            float a = Mathf.Lerp((float) startValue, (float) finishValue, animationAmount);
            float a1 = (float)nearestValue;

            // A negative nearest value means there is nothing to compare with, so only the number
            // is shown. For example, finish 120 and nearest 100 give "120", the green colour, the
            // arrow, then "100"; a tie is red.
            if (a1 >= 0 && !IsTestBattle)
            {
                var color = (float)finishValue > a1 ? Constants.GreenTextColorString : Constants.RedTextColorString;
                label.text = Utils.F("{0:0} {1}{2} {3:0}", a, color, Constants.IconArrow, a1);
            }
            else
            {
                label.text = Utils.F("{0:0}", a);
            }

            // Read by ClickHandler to decide whether clicking this item opens the tooltip.
            ItemAccuracy.IsTooltipNeed = a1 >= 0;
        };

        _statItems.Add(ItemDamagePerSec);
        ItemDamagePerSec.Delay = delay;
        delay += _statItemDelayPeriod;
        ItemDamagePerSec.AnimationDuration = _statItemAnimationPeriod;
        ItemDamagePerSec.StartValue = 0f;
        ItemDamagePerSec.FinishValue = BattleController.I.Stats.DamagePerSecond;
        ItemDamagePerSec.NearestValue = BattleController.I.NearestStats.DamagePerSecond;
        ItemDamagePerSec.FormatAction = delegate(UILabel label, object startValue, object finishValue, object nearestValue, float animationAmount) {
            float a = Mathf.Lerp((float) startValue, (float) finishValue, animationAmount);
            float a1 = (float)nearestValue;

            if (a1 >= 0 && !IsTestBattle)
            {
                var color = (float)finishValue > a1 ? Constants.GreenTextColorString : Constants.RedTextColorString;
                label.text = Utils.F("{0:0} {1}{2} {3:0}", a, color, Constants.IconArrow, a1);
            }
            else
            {
                label.text = Utils.F("{0:0}", a);
            }

            ItemDamagePerSec.IsTooltipNeed = a1 >= 0;
        };

        _statItems.Add(ItemDamageCaused);
        ItemDamageCaused.Delay = delay;
        delay += _statItemDelayPeriod;
        ItemDamageCaused.AnimationDuration = _statItemAnimationPeriod;
        ItemDamageCaused.StartValue = 0;
        ItemDamageCaused.FinishValue = BattleController.I.Stats.TotalDamagesPlayer;
        ItemDamageCaused.NearestValue = BattleController.I.NearestStats.TotalDamagesPlayer;
        ItemDamageCaused.FormatAction = delegate(UILabel label, object startValue, object finishValue, object nearestValue, float animationAmount) {
            // This delegate unboxes its values as int, so it works only if they were stored as
            // int; that is why StartValue here is 0 and not 0f as on the float items.
            float a = Mathf.Lerp((int) startValue, (int) finishValue, animationAmount);
            int a1 = (int)nearestValue;

            // Unlike the float items, a nearest value of 0 counts as no comparison here, and a tie
            // with the nearest value is coloured red.
            if (a1 > 0 && !IsTestBattle)
            {
                var color = (int)finishValue <= a1 ? Constants.RedTextColorString : Constants.GreenTextColorString;
                label.text = Utils.F("{0:0} {1}{2} {3:0}", a, color, Constants.IconArrow, a1);
            }
            else
            {
                label.text = Utils.F("{0:0}", a);
            }

            ItemDamageCaused.IsTooltipNeed = a1 > 0;
        };

        _statItems.Add(ItemDamageCausedByAlly);
        ItemDamageCausedByAlly.Delay = delay;
        delay += _statItemDelayPeriod;
        ItemDamageCausedByAlly.AnimationDuration = _statItemAnimationPeriod;
        ItemDamageCausedByAlly.StartValue = 0;
        ItemDamageCausedByAlly.FinishValue = BattleController.I.Stats.TotalDamagesAlly;
        ItemDamageCausedByAlly.NearestValue = BattleController.I.NearestStats.TotalDamagesAlly;
        ItemDamageCausedByAlly.FormatAction = delegate(UILabel label, object startValue, object finishValue, object nearestValue, float animationAmount) {
            float a = Mathf.Lerp((int) startValue, (int) finishValue, animationAmount);
            int a1 = (int)nearestValue;

            if (a1 > 0 && !IsTestBattle)
            {
                var color = (int)finishValue <= a1 ? Constants.RedTextColorString : Constants.GreenTextColorString;
                label.text = Utils.F("{0:0} {1}{2} {3:0}", a, color, Constants.IconArrow, a1);
            }
            else
            {
                label.text = Utils.F("{0:0}", a);
            }

            ItemDamageCausedByAlly.IsTooltipNeed = a1 > 0;
        };

        _statItems.Add(ItemCrits);
        ItemCrits.Delay = delay;
        delay += _statItemDelayPeriod;
        ItemCrits.AnimationDuration = _statItemAnimationPeriod;
        ItemCrits.StartValue = 0;
        ItemCrits.FinishValue = BattleController.I.Stats.TotalAbsorbedDamages;
        ItemCrits.NearestValue = BattleController.I.NearestStats.TotalAbsorbedDamages;
        ItemCrits.FormatAction = delegate(UILabel label, object startValue, object finishValue, object nearestValue, float animationAmount) {
            float a = Mathf.Lerp((int) startValue, (int) finishValue, animationAmount);
            int a1 = (int)nearestValue;

            // This item shows TotalAbsorbedDamages, and unlike the other int items it shows a
            // comparison even when the nearest value is 0.
            if (a1 >= 0 && !IsTestBattle)
            {
                var color = (int)finishValue <= a1 ? Constants.RedTextColorString : Constants.GreenTextColorString;
                label.text = Utils.F("{0:0} {1}{2} {3:0}", a, color, Constants.IconArrow, a1);
            }
            else
            {
                label.text = Utils.F("{0:0}", a);
            }

            ItemCrits.IsTooltipNeed = a1 >= 0;
        };

        _statItems.Add(ItemSurvival);
        ItemSurvival.Delay = delay;
        delay += _statItemDelayPeriod;
        ItemSurvival.AnimationDuration = _statItemAnimationPeriod;
        ItemSurvival.StartValue = 0f;
        ItemSurvival.FinishValue = BattleController.I.Stats.SurvivalPercent;
        ItemSurvival.NearestValue = BattleController.I.NearestStats.SurvivalPercent;
        ItemSurvival.FormatAction = delegate(UILabel label, object startValue, object finishValue, object nearestValue, float animationAmount) {
            float a = Mathf.Lerp((float) startValue, (float) finishValue, Mathf.Clamp01(animationAmount));
            var a1 = (float)nearestValue;

            if (a1 >= 0)
            {
                // The colour compares the animated value, not the final one, so it can change
                // during the count-up: with finish 80 and nearest 60 it stays red until the shown
                // value passes 60.
                var color = a > a1 ? Constants.GreenTextColorString : Constants.RedTextColorString;

                if (IsTestBattle)
                {
                    label.text = Utils.F("{0:0}%", a);
                }
                else
                {
                    label.text = Utils.F("{0:0}% {1}{2} {3:0}", a, color, Constants.IconArrow, a1);
                }
            }
            else
            {
                label.text = Utils.F("{0:0}%", a);
            }

            ItemSurvival.IsTooltipNeed = a1 >= 0;
        };

        // start animations
        foreach (var i in _statItems)
        {
            // IsStarted lets each item begin counting once its own Delay has elapsed.
            i.IsStarted = true;
        }

        _isStarted = true;
        // Reset so Update can show the button again if the screen is rebuilt.
        _isAnimationFinished = false;
    }

    /// <summary>
    /// Reads the flag from BattleController's stats with null checks, while OnEnable and
    /// ClickHandler read ModelGame.I.BattleData.IsTestBattle.
    /// </summary>
    private bool IsTestBattle { get { var ctrl = BattleController.I; return ctrl != null && ctrl.BattleStats != null && ctrl.BattleStats.IsTestBattle; } }

    /// <summary>
    /// Orders drops by ascending SortOrder: SortOrder 3 versus 5 returns -2, so the first item
    /// comes first.
    /// </summary>
    private int SortItems(Tuple<Item, int> x, Tuple<Item, int> y)
    {
        return x.Item1.SortOrder - y.Item1.SortOrder;
    }
    
    /// <summary>
    /// Leaves the battle through GUIController.
    /// </summary>
    void OKButtonOnClick ()
    {
	  GUIController.I.BattleExit();
    }
    
    void ClickHandler(GameObject obj) {
		//	обработчик клика по экрану.
		
		//	1. если еще производиться анимация, то нужно анимацию прервать и отобразить 
		//	все конечные значения
		if (!_isAnimationFinished) {
			//	1
			foreach (var counter in _lootItems) {
				// A zero delay and a one-frame duration make each counter and stat item jump to
				// its final value on the next frame.
				counter.Delay = 0f;
                // Counters were created with zero height, so they are restored to full size here.
                counter.transform.localScale = Vector3.one;
                counter.AnimationDuration = Time.deltaTime;
			}
			
			//	2
			foreach (var statItem in _statItems) {
				statItem.Delay = 0f;
				statItem.AnimationDuration = Time.deltaTime;
			}
			
			ShowButtonContinue();
			
			_isAnimationFinished = true;
		}
		else {
			//	2. если анимациz завершена, то нужно отобразить тултип показывающий подробные характеристики 
			//	рейда.
			
			if (_statItems.Any(i => i.gameObject == obj))
			{
			    var si = obj.GetComponent<StatItem>();
			    // No tooltip in test battles, or when the item had no nearest value to compare
			    // with.
			    if (si.IsTooltipNeed && !ModelGame.I.BattleData.IsTestBattle)
			    {
			        // The tooltip opens at the clicked item's screen position.
			        Vector3 pos = GUIController.CalculateScreenPoint(obj);
			        GUIController.I.ShowMessageBox("StatTooltip", string.Empty, null, false, pos);
			    }
			}
		}
	}
    
    /// <summary>
    /// Reached from Update once the total time has passed or from the first click;
    /// _isAnimationFinished keeps it to one call each time the screen opens.
    /// </summary>
    void ShowButtonContinue() {
        NguiUtil.ShowWidgetsRecursively(ButtonContinue.gameObject, true);
        SoundController.I.PlayGUISound("win_menu_continue", false);

        ButtonSplashAnimator.Make(ButtonContinue, ButtonBg.transform, true, true, 0, null);
    }
}
