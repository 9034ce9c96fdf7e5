/*
 * Tracks a daily login chain for the launch bonus. The chain is checked when the GUI switches to
 * the location screen and periodically from Update, each time only once internet time holds a
 * valid date. Each check compares the saved last time with now, either by calendar day or, when
 * the server sets a period in minutes, by elapsed periods. On a new period it clears the seven
 * day-entry flags, advances or restarts the chain count and raises the bonus news flag, which
 * opening the launch bonus screen clears.
 */
using UnityEngine;
using Yarx;
using System;
using Evolution.GameModel;

public class LaunchBonusUpdater : MonoBehaviour 
{
    const string LAUNCH_BONUS_LAST_TIME = "LaunchBonusLastTime";
	internal const string LAUNCH_BONUS_DAY_CHAIN_COUNT = "LaunchBonusDaysChainCount";
	internal const string LAUNCH_BONUS_ENTRY_NAME = "LauncBonusEntry_";

    private CompositeDisposable _subscritptions;
    /// <summary>
    /// Starting at float.MaxValue makes the first Update run a check at once, since adding
    /// deltaTime still leaves it above the threshold.
    /// </summary>
    private float _lastTimeLaunchBonusUpdate = float.MaxValue;

    void Start()
    {
        this._subscritptions = new CompositeDisposable();
        _subscritptions.Add(CommandsStreams.Main.Subscribe<GUIAfterSwitch>(OnGUIAfterSwitch));
    }

    private void OnDestroy()
    {
        _subscritptions.Dispose();
    }

    void Update()
    {
        UpdateLaunchBonus();
    }

    private void OnGUIAfterSwitch(GUIAfterSwitch obj)
    {
        if (obj.Next == GUIType.Location && ModelGame.I.InternetTime.IsValidDate)
        {
            CheckLaunchBonus();
        }
        if(obj.Next == GUIType.LaunchBonus)
        {
            ModelGame.I.NewsInBonus.OnNext(false);
        }
    }

    private void UpdateLaunchBonus()
    {
        _lastTimeLaunchBonusUpdate += Time.deltaTime;
        var time = 3600f;
        if (ModelGame.I.ServerData.Settings.PeriodGameStartMinutes > 0)
        {
            time = ModelGame.I.ServerData.Settings.PeriodGameStartMinutes / 2;
        }
        if (_lastTimeLaunchBonusUpdate > time)
        {
            // The timer restarts whether or not the check runs, so an invalid date waits for the
            // next interval.
            _lastTimeLaunchBonusUpdate = 0;
            if (ModelGame.I.InternetTime.IsValidDate)
            {
                CheckLaunchBonus();
            }
        }
    }

    private void CheckLaunchBonus()
    {
        if (ModelGame.I != null && ModelGame.I.State == ModelGame.StateE.Normal)
        {
            var now = ModelGame.I.InternetTime.Now;
            var count = ModelGame.I.Values.Get(LAUNCH_BONUS_DAY_CHAIN_COUNT, 0);

            // The first check only records the current time; the chain starts counting from the
            // next check.
            if (ModelGame.I.Values.Contains(LAUNCH_BONUS_LAST_TIME))
            {
                var last = System.DateTime.FromBinary(ModelGame.I.Values.Get(LAUNCH_BONUS_LAST_TIME, 0L));
                var nowDate = now.Date.ToLocalTime();
                var dif = (nowDate - last.Date.ToLocalTime());
                bool isNewDay = dif.TotalDays > 0;

                // A positive server period replaces the calendar-day test: a new period begins
                // once more than that many minutes have passed since the last recorded time.
                var min = ModelGame.I.ServerData.Settings.PeriodGameStartMinutes;
                if (min > 0)
                {
                    dif = now.ToLocalTime() - last.ToLocalTime();
                    isNewDay = dif.TotalMinutes > min;
                }

                if (isNewDay)
                {
					CommandsStreams.Main.OnNext(new DateChanged(now));

                    // Clears the per-day entry flags for indexes 0 to 6.
                    for (int i = 0; i < 7; i++)
                    {
                        ModelGame.I.Values.Set(LAUNCH_BONUS_ENTRY_NAME + i, false);
                    }
                   
                    int distance = 0;

                    if (min <= 0)
                    {
                        distance = (int)(dif.TotalDays);
                    }
                    else
                    {
                        distance = (int)(dif.TotalMinutes / min);
                    }

                    // Only a gap of exactly one day or period extends the chain, which wraps from
                    // 7 back to 1. E.g. with a 60-minute period, 90 minutes gives distance 1 and
                    // count 3 becomes 4, while 150 minutes gives 2 and the chain restarts at 1.
                    if (distance == 1)
                    {
                        count++;
                        if (count > 7)
                        {
                            count = 1;
                        }
                    }
                    else
                    {
                        count = 1;
                    }

                    bool showBonusNew = false;
                    // A non-positive count is raised to 1 without flagging news.
                    if (count > 0)
                    {
                        showBonusNew = true;
                    }
                    else
                    {
                        count = 1;
                    }

                    ModelGame.I.Values.Set(LAUNCH_BONUS_DAY_CHAIN_COUNT, count);
                    // The last time moves only when a new period is found, so periods are measured
                    // from the last grant, not from each check.
                    ModelGame.I.Values.Set(LAUNCH_BONUS_LAST_TIME, now.ToBinary());

                    if (showBonusNew)
                    {
                        ModelGame.I.NewsInBonus.OnNext(true);
                    }
                }
            }
            else
            {
                ModelGame.I.Values.Set(LAUNCH_BONUS_LAST_TIME, now.ToBinary());
            }
        }
    }
}
