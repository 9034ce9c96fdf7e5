/*
 * Shows one instance mission as a reward row. Init stores the mission and calls Invalidate, which
 * builds the task text from a server phrase, fills the progress counter, shows or hides the stat
 * and take buttons and the row itself, and sets the reward item. OnTakeReward hands out the
 * reward, refreshes the row and then starts a slide by setting _time to zero. Update then moves
 * Child from one screen width to the left back to its origin over MovingTime.
 */
using System;
using UnityEngine;
using Evolution.GameModel.Instances;
using Assets.Plugins.GameModel;

public class InstanceReward : MonoBehaviour
{
    /// <summary>
    /// Length in seconds of the slide that OnTakeReward starts.
    /// </summary>
    private const float MovingTime = 0.75f;

    public Evolution.GameModel.Instances.Mission Mission { get; private set; }
    public PVPCellItem Reward;
    public UILabel StatLabel;
    public Transform StatButton;
    public Transform TakeButton;
    public UILabel InfoLabel;
    public UISprite Marker;
    public UISprite StatSprite;
    public Transform Child;

    /// <summary>
    /// Elapsed slide time; a negative value means no slide is running, so Update leaves Child where
    /// it is.
    /// </summary>
    private float _time = -1f;

    public void Init(Evolution.GameModel.Instances.Mission mission)
    {
        Mission = mission;

        Invalidate();
    }

    void Update()
    {
        if (_time >= 0)
        {
            _time += Time.deltaTime;
            // Example: with ScreenWidth2D 800, at 0.375 s k is 0.5 and Child sits at x = -400; at
            // 0.75 s or later k is 1 and x is 0.
            var k = Mathf.Clamp(_time/MovingTime, 0f, 1f);
            Child.transform.localPosition = new Vector3(-(1f - k)*UICamera.ScreenWidth2D, 0, 0);
            // Once k reaches 1, _time is pinned at 1f, which is past MovingTime and so still
            // clamps to k = 1, keeping Child at x = 0.
            if(k == 1f)
            {
                _time = 1f;
            }
        }
    }

    public void Invalidate()
    {
        // A mission with no current task uses the End type, so the phrase key becomes
        // "InstMission" followed by End.
        var type = Mission.CurrentTask == null ? ModelInstances.MissionType.End : Mission.CurrentTask.Type;
        var info = ModelGame.I.ServerData.GetPhrase("InstMission" + type);

        // The casts use as, so a task whose class does not match its type gives a
        // NullReferenceException, and a malformed phrase makes string.Format throw; either case is
        // logged and the unformatted phrase is kept.
        try
        {
            switch(type)
            {
                case ModelInstances.MissionType.KillBot:
                    info = string.Format(info,
                                         (Mission.CurrentTask as ModelInstances.KillBotTask).BotName);
                    break;
                case ModelInstances.MissionType.KillTagBot:
                    info = string.Format(info,
                                         (Mission.CurrentTask as ModelInstances.KillTagBotTask).TagName);
                    break;
                case ModelInstances.MissionType.WeaponKill:
                    info = string.Format(info,
                                         (Mission.CurrentTask as ModelInstances.WeaponKillTask).WeaponName);
                    break;
                case ModelInstances.MissionType.CompleteWaves:
                    info = string.Format(info,
                                         (Mission.CurrentTask as ModelInstances.CompleteWavesTask).WaveCount);
                    break;
                // The tag name here is itself a phrase key, so it is translated before it is
                // inserted.
                case ModelInstances.MissionType.WeaponKillTag:
                    info = string.Format(info,
                                         ModelGame.I.ServerData.GetPhrase((Mission.CurrentTask as ModelInstances.KillWeaponTagTask).TagName));
                    break;
            }
        }
        catch(Exception e)
        {
            Utils.LogWarning(e.Message);
        }

        SetStatValue(Mission.IterNum, Mission.IterCount);
        InfoLabel.text = info;
        StatButton.gameObject.SetActive(Mission.IsCurrentMissionAvailable);
        TakeButton.gameObject.SetActive(Mission.IsMissionCompleted);
        InfoLabel.enabled = !Mission.IsMissionCompleted;
        // The whole row is hidden when the current mission is not available, even after the labels
        // above have been filled.
        gameObject.SetActive(Mission.IsCurrentMissionAvailable);

        // When the reward has no item, the reward cell keeps whatever it showed before.
        if (Mission.MissionReward.Item1 != null)
        {
            Reward.SetResItem(Mission.MissionReward.Item1, Mission.MissionReward.Item2,Constants.ColorsNames.Snow);
        }
        Utils.SetSprite(StatSprite, Mission.IsMissionCompleted ? "QuestButton" : "questCountBack");
    }

    /// <summary>
    /// The order matters: the reward is taken first so that Invalidate shows the mission's new
    /// state, and only then is the slide restarted.
    /// </summary>
    public void OnTakeReward(GameObject sender)
    {
        Mission.TakeMissionReward();

        Invalidate();

        _time = 0f;
    }

    /// <summary>
    /// KillBot tasks show a marker instead of a counter; every other type shows value/count, for
    /// example 2 of 5 as "2/5".
    /// </summary>
    public void SetStatValue(int value, int count)
    {
        var type = Mission.CurrentTask == null ? ModelInstances.MissionType.End : Mission.CurrentTask.Type;
        switch (type)
        {
            case ModelInstances.MissionType.KillBot:
                StatLabel.enabled = false;
                Marker.enabled = true;
                return;
            default:
                StatLabel.enabled = true;
                Marker.enabled = false;
                break;
        }

        StatLabel.text = Utils.F("{0}/{1}", value, count);
    }
}
