/*
 * Runs a building that makes one missile at a time, moving through the states ProduceMissle,
 * WithMissle, Recharge and NoMissle, which are published through StateView. Starting production
 * needs a free builder slot and the rocket price; a pausable produce timer then runs for the time
 * entry of that price and is paused while the building is broken. When the timer ends, OnUpdate
 * completes production and hands the missile over, or the player can pay the remaining time cost
 * to finish early. Using the missile publishes an event and starts a cooldown when the level
 * defines one. Saving writes the state and both timers, and loading maps older saves without a
 * state key from their curProduct and rocketReady flags.
 */
using System;
using System.Collections.Generic;
using Assets.Plugins.Common;
using Evolution.Protocols.Locations;
using ServerData;
using UnityEngine;
using Assets.Plugins.GameModel;
using Assets.Plugins.TimeEvents;
using Yarx;
using Yarx.Collections;
using Yarx.Subjects;
using Timers = Assets.Plugins.TimeEvents.Main;

namespace Evolution.GameModel
{
  class ModelBuildingZrk: ModelBuilding
  {
    const string JSON_VAR_STATE = "zrkState";
    const string JSON_VAR_RECHARGE_TIMER = "rechargeTimer";
    const string JSON_VAR_PRODUCE_TIMER = "produceTimer";
    
    internal enum StateE
    {
      ProduceMissle = 1,
      WithMissle = 2,
      Recharge = 3,
      NoMissle = 4
    }

    /// <summary>
    /// Starts as NoMissle; subscribers see each state change through it.
    /// </summary>
    internal UnityBehavior<StateE> StateView = new UnityBehavior<StateE>(StateE.NoMissle);

    public ModelBuildingZrk(
      BuilderController builder, 
      IEnumerable<BuildingOnLocation> data):
        base(BuildingType.Zrk, builder, data)
    {
      ProduceTimer = Timers.CreateInternetTimeEventWithPause();
      RechargeTimer = Timers.CreateInternetTimeEvent();
    }

    protected override void OnInit()
    {
      SetExtData();
    }

    void SetExtData()
    {
      // Level meta is cast to Building.Zrk; the result is null when the level is missing or its
      // meta is another type.
      ExtCurrentLevel = CurrentLevel == null ? null : CurrentLevel.Building.Meta as Building.Zrk;
      ExtNextLevel = NextLevel == null ? null : NextLevel.Building.Meta as Building.Zrk;
    }

    protected override void OnConstructed()
    {
      SetExtData();
      // A newly constructed building starts with a missile ready.
      State = StateE.WithMissle;
    }

    protected override void OnUpdate(float deltaTime)
    {
      // The recharge timer only advances in Recharge state, and finishing it leaves the building
      // without a missile.
      if (State == StateE.Recharge)
      {
        if (RechargeTimer.Update())
        {
          State = StateE.NoMissle;
        }
      }
      // The produce timer is updated every frame whatever the state; completion has no effect
      // unless the state is ProduceMissle.
      ProduceTimer.Pause = IsBroken;
      if (ProduceTimer.Update())
      {
        CompleteProduceImmediately(null, true);
      }
    }

    public Building.Zrk ExtCurrentLevel { get; private set; }
    public Building.Zrk ExtNextLevel { get; private set; }

    public bool StartProduce(Transform sender)
    {
      // sender is dereferenced here, so it must not be null.
      if (BuilderSquadController.I.IsFreeSlotAvaliable(sender.gameObject, this, 
        BuilderSquadController.ProcessType.RocketMake))
      {
        var priceParts = ModelGame.I.ServerData.Settings.RocketPrice;
        var transaciton = ModelGame.I.Warehouse.QueryTakeResources(priceParts, string.Empty, sender);
        if (!transaciton.IsCanBeDone)
        {
          return false;
        }
        // This counter is decremented again in CompleteProduceImmediately and floored at zero
        // there.
        ModelGame.I.BuildSquadInWork++;
        transaciton.Take();
        State = StateE.ProduceMissle;
        // The notification id and phrase go to the timer along with the duration.
        ProduceTimer.Start(ProduceTime, 
          Assets.Plugins.GameModel.Notifications.GetId(Assets.Plugins.GameModel.Notifications.NotificationIdBombBuilded),
          ModelGame.I.ServerData.GetPhrase("NotificationBombBuilded"));
        CommandsStreams.Main.OnNext(new LocationZrkEvent(this, LocationZrkEvent.EventTypeE.BuildStarted,
          transaciton.OriginalTakeTupleArray));
        return true;
      }
      return false;
    }

    public bool CompleteProduce()
    {
      // Production that has already finished cannot be bought.
      if(State != StateE.ProduceMissle || ProductDone)
      {
        return false;
      }
      // The cost is derived from the time left on the produce timer.
      var priceParts = CompleteProductPrice;
      var transaction = ModelGame.I.Warehouse.QueryTakeResources(priceParts, string.Empty);
      if(!transaction.IsCanBeDone)
      {
        return false;
      }
      transaction.Take();
      CompleteProduceImmediately(transaction.OriginalTakeTupleArray, true);
      return true;
    }

    /// <summary>
    /// price is null when completion comes from the timer or from TakeProduct rather than a
    /// purchase.
    /// </summary>
    void CompleteProduceImmediately(Tuple<Item, int>[] price, bool takeProduct)
    {
      if(State != StateE.ProduceMissle)
      {
        return;
      }
      // Forcing the timer done makes ProductDone true from here on.
      ProduceTimer.ForceDone();
      ModelGame.I.BuildSquadInWork--;
      if(ModelGame.I.BuildSquadInWork < 0)
      {
        ModelGame.I.BuildSquadInWork = 0;
      }
      CommandsStreams.Main.OnNext(new LocationZrkEvent(this, LocationZrkEvent.EventTypeE.BombCreated, price));
      if (takeProduct)
      {
        // TakeProduct passes false when it calls this method, so it does not re-enter itself; true
        // hands the missile over immediately.
        TakeProduct(null);
      }
    }

    internal void BuyRechargeTime()
    {
      if (State == StateE.Recharge)
      {
        // The cost is based on the recharge time still left.
        var priceParts = ModelGame.I.GetTimeCostInTimeOrDiamonds(RechargeTimer.TimeLeft);
        var transaction = ModelGame.I.Warehouse.QueryTakeResources(priceParts, string.Empty);
        if (transaction.IsCanBeDone)
        {
          transaction.Take();
          RechargeTimer.ForceDone();
          State = StateE.NoMissle;
        }
      }
    }

    public void TakeProduct(Transform sender)
    {
      if(State != StateE.ProduceMissle)
      {
        return;
      }

      // If the timer has not finished, production is completed here without a price.
      if (!ProductDone)
      {
        CompleteProduceImmediately(null, false);
      }
      State = StateE.WithMissle;
      GUIController.I.ShowBombPopup(this, sender == null ? Vector3.zero : GUIController.CalculateScreenPoint(sender.gameObject));
      CommandsStreams.Main.OnNext(new LocationZrkEvent(this, LocationZrkEvent.EventTypeE.BombTaked));
    }
    
    public void UseBomb(ModelLocation.UnitGroupData target, ModelDominion dominion)
    {
      if (State != StateE.WithMissle)
      {
        return;
      }

      // The cooldown is given in minutes; for example 30 starts a 30-minute recharge, while zero
      // or less skips straight to NoMissle.
      if (ExtCurrentLevel.AfterShotCooldownTime > 0)
      {
        State = StateE.Recharge;
        RechargeTimer.Start(TimeSpan.FromMinutes(ExtCurrentLevel.AfterShotCooldownTime), 
          Assets.Plugins.GameModel.Notifications.GetId(Assets.Plugins.GameModel.Notifications.NotificationIdZrkRecharge),
          ModelGame.I.ServerData.GetPhrase("NotificationZrkRecharge"));
      }
      else
      {
        State = StateE.NoMissle;
      }
      // Using the bomb leaves bomb mode.
      GameController.I.BombMode.OnNext(false);

      LocationZrkEvent e = null;
      // A target unit group takes precedence; otherwise the event names the dominion.
      if(target != null)
      {
        e = new LocationZrkEvent(this, LocationZrkEvent.EventTypeE.BombUsed, target);
      }else{
        e = new LocationZrkEvent(this, LocationZrkEvent.EventTypeE.BombUsed, dominion);
      }
      CommandsStreams.Main.OnNext(e);
    }

    public bool ProductDone
    {
      get { return ProduceTimer.Done; }
    }

    internal StateE State
    {
      get { return StateView.CurrentValue; }
      private set
      {
        // Events are emitted only on an actual change, so subscribers never see the same state
        // twice in a row.
        if(StateView.CurrentValue != value)
        {
          StateView.OnNext(value);
        }
      }
    }

    public readonly ITimeEventWithPause ProduceTimer;

    public readonly ITimeEvent RechargeTimer;

    public TimeSpan ProduceTime
    {
      get
      {
        TimeSpan time = TimeSpan.Zero;
        // The duration is the count of the Time-type entry in the rocket price, in seconds; for
        // example 600 gives ten minutes, and no such entry gives zero.
        var priceItem = Utils.Find<PriceCount>(ModelGame.I.ServerData.Settings.RocketPrice, x => x.Item.Type == Item.TypeE.Time);
        if (priceItem != null)
        {
          time = new TimeSpan(0, 0, priceItem.Count);
        }
        return time;
      }
    }

    public Tuple<Item, int> CompleteProductPrice
    {
      get
      {
        return ModelGame.I.GetTimeCostInTimeOrDiamonds(ProduceTimer.TimeLeft);
      }
    }

    #region Save/Load/Read/Write
    public static void Write(ModelBuildingZrk model, JsonSaver save)
    {
      // The state is saved as its integer enum value.
      save.Add(JSON_VAR_STATE, (int) model.State);
      save.Add(JSON_VAR_RECHARGE_TIMER, model.RechargeTimer.GetSerializationString());
      save.Add(JSON_VAR_PRODUCE_TIMER, model.ProduceTimer.GetSerializationString());
    }

    public static void Read(ModelBuildingZrk model, Dictionary<string, object> json)
    {
      if (model != null)
      {
        if (json.ContainsKey(JSON_VAR_STATE))
        {
          var state = (StateE) JsonUtils.JsonGetInt(JSON_VAR_STATE, json);
          var rechargeSerialized = JsonUtils.JsonGetString(JSON_VAR_RECHARGE_TIMER, json);
          var produceSerialized = JsonUtils.JsonGetString(JSON_VAR_PRODUCE_TIMER, json);
          // Only the timer that matches the restored state is resumed; the other one is forced
          // done.
          model.State = state;
          if (state == StateE.ProduceMissle)
          {
            model.ProduceTimer.StartFromSerializationString(produceSerialized);
            model.RechargeTimer.ForceDone();
          }else if (state == StateE.Recharge)
          {
            model.ProduceTimer.ForceDone();
            model.RechargeTimer.StartFromSerializationString(rechargeSerialized);
          }
          else
          {
            model.ProduceTimer.ForceDone();
            model.RechargeTimer.ForceDone();
          }
        }
        else
        {
          // Older saves without a state key keep only these flags.
          var curProduct = JsonUtils.JsonTryGet<bool>("curProduct", json, false);
          var produceSerialized = JsonUtils.JsonTryGet<string>(JSON_VAR_PRODUCE_TIMER, json, string.Empty);
          var rocketReady = JsonUtils.JsonTryGet<bool>("rocketReady", json, false);
          if (curProduct)
          {
            model.State = StateE.ProduceMissle;
          }
          else if (rocketReady)
          {
            model.State = StateE.WithMissle;
          }
          else
          {
            model.State = StateE.NoMissle;
          }
          // Older saves never restore a recharge, so that timer is always forced done.
          model.RechargeTimer.ForceDone();
          if (model.State == StateE.ProduceMissle)
          {
            model.ProduceTimer.StartFromSerializationString(produceSerialized);
          }
          else
          {
            model.ProduceTimer.ForceDone();
          }
        }
      }
    }
    #endregion
  }
}
