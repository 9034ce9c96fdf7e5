/*
 * Accumulates a building's mined resource over time and lets the player collect it. A pausable
 * timer runs for a period taken from server settings; each time it completes, it restarts and the
 * elapsed hours times the hourly income are added, capped at capacity, and the new amount is
 * published on the main command stream. Update must be called every frame to drive the timer and
 * to pause it while the building is broken or its sabotage is captured; a game-time increase
 * message can also advance it. Collecting removes whole units only and reschedules the local
 * "full" push notification.
 */
using System;
using System.Collections.Generic;
using Assets.Plugins.Common;
using Assets.Plugins.TimeEvents;
using Evolution.Protocols;
using Evolution.Protocols.Game;
using Evolution.Protocols.Locations;
using ServerData;
using UnityEngine;
using Yarx;
using Timers = Assets.Plugins.TimeEvents.Main;

namespace Evolution.GameModel
{
  class ModelResMining : IDisposable
  {
    CompositeDisposable _subscriptions;
    
    public ModelResMining(ModelBuilding model)
    {
      Model = model;
      Timer = Timers.CreateInternetTimeEventWithPause();
      _subscriptions = new CompositeDisposable();
      // Held in _subscriptions so Dispose can end it.
      _subscriptions.Add(CommandsStreams.Main.Subscribe<IncreaseGameTime>(OnIncreaseGameTime));
    }

    public void Init(int incomeResourcePerHour, float resAmount, ServerData.Item resItem, int resCapacity)
    {
      IncomeResourcePerHour = incomeResourcePerHour;
      ResItem = resItem;
      ResCapacity = resCapacity;
      ResAmount = resAmount;
      // ResAmount is set before StartMining because UpdateNotification uses it to compute the
      // delay of the "full" push.
      StartMining();
    }

    public void Dispose()
    {
      Utils.DisposeAndSetNull(ref _subscriptions);
    }

    void StartMining()
    {
      Timer.Start(IncomePeriod);
      UpdateNotification();
    }

    private void MiningCompleted(float elapsedTime)
    {
      // elapsedTime is in hours, read by TimerCompleted; for example 120 per hour over 0.25 hours
      // gives 30.
      IncomeResources((float) (IncomeResourcePerHour * elapsedTime));
    }

    private void IncomeResources(float income)
    {
      // When already full, nothing is added and no event is sent.
      if (ResAmount < ResCapacity)
      {
        // For example, amount 95 plus income 10 with capacity 100 becomes 100, and the limit event
        // below also fires.
        ResAmount = Mathf.Min(ResAmount + income, ResCapacity);
        var ev = new LocationProduceResource(
          Model.Builder.Location, ResAmount, ResCapacity, ResItem.Type,  Model);
        CommandsStreams.Main.OnNext(ev);
        if (ResAmount == ResCapacity)
        {
          CommandsStreams.Main.OnNext(new MineResourcesLimit(Model));
        }
      }
    }

    public int CollectResources(Transform sender)
    {
      // Only whole units are collected and the fraction stays; for example 7.6 collects 7 and
      // leaves 0.6.
      int resAmount = (int) Mathf.Floor(ResAmount);
      if (resAmount < 1)
      {
        return 0;
      }
      
      var resData = new TopPanelController.ResData
      {
        Item = ResItem,
        Amount = resAmount
      };
      ResAmount -= resAmount;
      // With a top panel present it handles the collected item; otherwise the item is added
      // straight to the player's drops.
      if (TopPanelController.I)
      {
        TopPanelController.I.CollectItem(resData, sender == null ? Vector3.zero : sender.position);
      }else{
        ModelGame.I.Player.AddDrop(ResItem, resAmount, UnitExpChanged.ReasonE.ExpAddedFromDrop);
      }
      CommandsStreams.Main.OnNext(new MineCollectResources(Model, resAmount, ResItem));
      UpdateNotification();
      return resAmount;
    }

    private void UpdateNotification()
    {
      var id = Assets.Plugins.GameModel.Notifications.GetId(Assets.Plugins.GameModel.Notifications.NotificationIdFullOfResources, Model);
      var text = Utils.SafeF(
        ModelGame.I.ServerData.GetPhrase("NotificationBuildingFullResource"), Model.Title);
      // Seconds until full; for example capacity 100, amount 40 and 120 per hour give 0.5 hours,
      // which is 1800 seconds.
      double notificationInSeconds = ((double) ResCapacity - ResAmount) / IncomeResourcePerHour * 60 * 60;
      // The pending push is cancelled first so at most one is scheduled; at capacity none is
      // rescheduled.
      UnityApi.CancelLocalPush(id);
      if (notificationInSeconds > 0)
      {
        UnityApi.ShowLocalPush(text, id, (int) notificationInSeconds);
      }
    }

    public TimeSpan IncomePeriod
    {
      get
      {
        // MinesUpdateTime is read as a number of seconds.
        return new TimeSpan(0, 0, ModelGame.I.ServerData.Settings.MinesUpdateTime);
      }
    }

    public int IncomeResourcePerHour { get; private set; }

    public int ResCapacity { get; private set; }

    public ServerData.Item ResItem { get; private set; }

    public float ResAmount { get; private set; }

    public float ResFullness
    {
      get
      {
        // Amounts below one unit report zero, and a non-positive capacity also reports zero
        // instead of dividing by it.
        return ResAmount < 1.0f || ResCapacity <= 0 ? 0 : ResAmount/ResCapacity;
      }
    }

    private bool IsMiningStarted
    {
      get
      {
        return !Timer.Done;
      }
    }

    void TimerCompleted()
    {
      // Elapsed time is read before StartMining restarts the timer, so it reflects the period that
      // just ended.
      float elapsedTimer = (float)Timer.TimeElapsed.TotalHours;
      StartMining();
      MiningCompleted(elapsedTimer);
    }

    public void Update(float deltaTime)
    {
      // Mining pauses while the building is broken or its sabotage has been captured.
      bool newPause = Model.IsBroken || (Model.Sabotage != null && Model.Sabotage.Captured);
      if (Timer.Pause != newPause)
      {
        Timer.Pause = newPause;
      }
      if (Timer.Update())
      {
        TimerCompleted();
      }
    }

    void OnIncreaseGameTime(IncreaseGameTime msg)
    {
      // Added game time is truncated to whole seconds; if eating it finishes the timer, the period
      // is completed as if it had run out.
      if (Timer.EatTime(new TimeSpan(0, 0, (int) msg.AddTime.TotalSeconds), true))
      {
        TimerCompleted();  
      }
    }

    public ITimeEventWithPause Timer { get; private set; }

    public ModelBuilding Model { get; private set; }

    #region Save/Load/Read/Write
    public static void Write(ModelResMining model, JsonSaver save)
    {
      save.Add("resAmount", model.ResAmount);
      save.Add("resTimer", model.Timer.GetSerializationString());
    }

    public static void Read(ModelResMining model, Dictionary<string, object> json)
    {
      if (model != null)
      {
        var resAmount = JsonUtils.JsonGetFloat("resAmount", json, 0);
        // Saves without a timer start a fresh period.
        if (json.ContainsKey("resTimer"))
        {
          var timerSerialized = JsonUtils.JsonTryGet<string>("resTimer", json, string.Empty);
          model.Timer.StartFromSerializationString(timerSerialized);
        }else{
          model.Timer.Start(model.IncomePeriod);
        }
        model.ResAmount = resAmount;
        // If the restored timer has already finished, mining is restarted so income keeps
        // accruing.
        if (!model.IsMiningStarted)
        {
          model.StartMining();
        }
      }
    }
    #endregion
  }
}
