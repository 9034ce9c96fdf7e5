/*
 * Models a workshop building that turns warehouse resources into items over timed production runs.
 * The meta of every level is flattened into one sorted list of producible items. StartProduce
 * charges the price, takes a builder slot and starts a pausable timer, and OnUpdate closes the run
 * when that timer fires. The product is delivered through TakeProduct, which updates the craft
 * list and the warehouse, shows popups and raises events on CommandsStreams.Main. CurProduct and
 * Timer together hold the run state, and Write and Read persist both.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Plugins.Common;
using Evolution.Protocols;
using Evolution.Protocols.Game;
using Evolution.Protocols.Locations;
using ServerData;
using UnityEngine;
using Assets.Plugins.GameModel;
using Assets.Plugins.TimeEvents;
using Yarx;
using Yarx.Collections;
using Yarx.Subjects;
using ModelWarehouse = Assets.Plugins.GameModel.ModelWarehouse;
using Timers = Assets.Plugins.TimeEvents.Main;

namespace Evolution.GameModel
{
  class ModelBuildingWorkshop: ModelBuilding
  {
    /// <summary>
    /// Pairs one producible item with the level building whose meta lists it.
    /// </summary>
    public class Item
    {
      public Building.Workshop.WorkshopItem WorkshopItem;
      public Building BuildingRequrement;
    }
    
    /// <summary>
    /// Rebuilt from scratch by SetExtData on init and after construction.
    /// </summary>
    List<Item> _items = new List<Item>();

    public ModelBuildingWorkshop(
      BuilderController builder, 
      IEnumerable<BuildingOnLocation> data):
        base(BuildingType.Workshop, builder, data)
    {
      Timer = Timers.CreateNonInternetTimeEventWithPause();
      LastItemPos = -10000000;
    }

    protected override void OnInit()
    {
      SetExtData();
    }

    protected override void OnIncreaseGameTime(IncreaseGameTime msg)
    {
      base.OnIncreaseGameTime(msg);
      // Added game time reaches the timer truncated to whole seconds, so 90.7 seconds advances it
      // by 90.
      Timer.EatTime(new TimeSpan(0, 0, (int) msg.AddTime.TotalSeconds), false);
    }

    void SetExtData()
    {
      // The `as` cast leaves ExtCurrentLevel null both when there is no current level and when its
      // meta is not a workshop.
      ExtCurrentLevel = CurrentLevel == null ? null : CurrentLevel.Building.Meta as Building.Workshop;
      _items.Clear();
      foreach (var kvp in Levels)
      {
        // Unlike the line above, this is a direct cast, so a level whose meta is not
        // Building.Workshop throws here.
        var meta = (Building.Workshop) kvp.Value.Building.Meta;
        for (int i = 0; i < meta.Items.Count; i++)
        {
          var item = new Item();
          item.WorkshopItem = meta.Items[i];
          item.BuildingRequrement = kvp.Value.Building;
          _items.Add(item);
        }
      }
      // Sorts by SortOrder, highest first: orders 5, 2, 9 become 9, 5, 2. List.Sort is not stable,
      // so items with equal orders may come out in any order.
      _items.Sort((a, b) => 
      {
        return a.WorkshopItem.Item.SortOrder > b.WorkshopItem.Item.SortOrder ? -1 : (a.WorkshopItem.Item.SortOrder < b.WorkshopItem.Item.SortOrder ? 1 : 0);        
      });
    }

    

    protected override void OnConstructed()
    {
      SetExtData();
    }

    protected override void OnUpdate(float deltaTime)
    {
      // While either forced-production tutorial step runs, the timer is not updated at all, so the
      // production run stands still.
      if (TutorialsController.I.IsTutorialInProgress("TutorialForceWorkshopProduction.Step1")
        || TutorialsController.I.IsTutorialInProgress("TutorialForceWorkshopProduction.Step2"))
      {
        return;
      }
      else
      {
        // The pause flag is re-synced with the broken state every frame before the timer advances.
        Timer.Pause = IsBroken;
        if (Timer.Update())
        {
          // Timer completion only closes the run. The item stays in CurProduct until TakeProduct
          // collects it.
          CompleteProduceImmediately(null, false);
        }  
      }
    }

    public Building.Workshop ExtCurrentLevel { get; private set; }

    Item GetItem(int id)
    {
      // Returns null when no id matches, which Read relies on for the -1 "no product" marker.
      return _items.Find(item => item.WorkshopItem.Item.Id == id);
    }

    public IEnumerable<Item> Items
    {
      get
      {
        foreach (var item in _items)
        {
          var opItem = item.WorkshopItem.Item;
          // Sold items are filtered out lazily, so each enumeration reflects the current warehouse
          // state.
          if (!ModelGame.I.Warehouse.IsSelled(opItem))
          {
            yield return item;  
          }
        }
      }
    }

    public Dictionary<ServerData.Item, int> CraftList { get { return ModelGame.I.CraftList; } }

    public float LastItemPos { get; set; }

    public bool StartProduce(Item product, Transform sender)
    {
      // The slot check comes first, so no resources are taken when no builder is free.
      if (BuilderSquadController.I.IsFreeSlotAvaliable(sender.gameObject, this, 
        BuilderSquadController.ProcessType.WorkshopProduce))
      {
        var priceParts = product.WorkshopItem.Item.GetPriceWithDiscount();
        var transaction = ModelGame.I.Warehouse.QueryTakeResources(priceParts, "production", sender);
        // A failed query returns before anything is taken or changed.
        if (!transaction.IsCanBeDone)
        {
          return false;
        }
        transaction.Take();
        // Paired with the decrement in CompleteProduceImmediately or CancelProduce, each of which
        // clamps the count at zero.
        ModelGame.I.BuildSquadInWork++;
        CurProduct = product;
        // ProduceTime is in minutes.
        var timeSpan = Utils.MinutesToTimespan(product.WorkshopItem.Item.ProduceTime);
        var id = Assets.Plugins.GameModel.Notifications.GetId(Assets.Plugins.GameModel.Notifications.NotificationIdWorkshopProduce, this);
        var text = Utils.SafeF( 
          ModelGame.I.ServerData.GetPhrase("NotificationWorkshopProduce"),
          CurProduct.WorkshopItem.Item.Title);
        Timer.Start(timeSpan, id, text);
        
        CommandsStreams.Main.OnNext(new BuildingWorkshopEvent(this, BuildingWorkshopEvent.EventTypeE.StartProduce,
          product.WorkshopItem, transaction.OriginalTakeTupleArray, null));
        return true;
      }
      return false;
    }

    public bool CompleteProduce()
    {
      // Nothing to speed up when no product is set or the timer has already finished.
      if(CurProduct == null || ProduceDone)
      {
        return false;
      }
      // Priced from the timer's remaining time, so the cost shrinks as the run progresses.
      var priceParts = CompleteProducePrice;
      var transaction = ModelGame.I.Warehouse.QueryTakeResources(priceParts, string.Empty);
      if(!transaction.IsCanBeDone)
      {
        return false;
      }
      transaction.Take();
      // Passing true delivers the product right away, after the ProduceComplete event.
      CompleteProduceImmediately(transaction.OriginalTakeTupleArray, true);
      return true;
    }

    void CompleteProduceImmediately(Tuple<ServerData.Item, int>[] price, bool takeProduct)
    {
      if(CurProduct == null)
      {
        return;
      }
      // Forcing the timer done makes ProduceDone true, so a later TakeProduct or CancelProduce
      // does not decrement the builder count a second time.
      Timer.ForceDone();
      ModelGame.I.BuildSquadInWork--;
      if(ModelGame.I.BuildSquadInWork < 0)
      {
        ModelGame.I.BuildSquadInWork = 0;
      }
      CommandsStreams.Main.OnNext(new BuildingWorkshopEvent(this, BuildingWorkshopEvent.EventTypeE.ProduceComplete, 
        CurProduct.WorkshopItem, price, null));
      if (takeProduct)
      {
        TakeProduct(null);
      }
    }

    public void CancelProduce()
    {
      if(CurProduct == null)
      {
        return;
      }
      // Only an unfinished run still holds a builder, so only then is the count released.
      if (!ProduceDone)
      {
        ModelGame.I.BuildSquadInWork--;
        if(ModelGame.I.BuildSquadInWork < 0)
        {
          ModelGame.I.BuildSquadInWork = 0;
        }
      }
      Timer.ForceDone();
      var oldProduct = CurProduct;
      CurProduct = null;
      CommandsStreams.Main.OnNext(new BuildingWorkshopEvent(this, BuildingWorkshopEvent.EventTypeE.ProduceCancel, 
        oldProduct.WorkshopItem, null, null));
    }

    public void TakeProduct(Transform sender)
    {
      if(CurProduct == null)
      {
        return;
      }
      // Taking an unfinished product completes it first with no price, which frees its builder.
      if(!ProduceDone)
      {
        CompleteProduceImmediately(null, false);  
      }
      var item = CurProduct.WorkshopItem.Item;

      #region Update Craft List
      // Counts how many times each item has been crafted.
      if(CraftList.ContainsKey(item))
      {
        CraftList[item] += 1;
      }
      else
      {
        CraftList[item] = 1;
      }
      #endregion

      ModelGame.I.IsItemCrafted = true;

      ModelWarehouse.UniqueItem ui = ModelGame.I.Warehouse.AddUniqueItem(item);
      // Abilities, consumables, countables, bullets and sets produce no profile news.
      bool isConsumable = ServerDataExtensions.IsAbility(item.Type)
        || ServerDataExtensions.IsRashodka(item.Type)
        || ServerDataExtensions.IsCountable(item.Type)
        || ServerDataExtensions.IsBullets(item.Type)
        || item.IsSetOfItems();
      if (!isConsumable)
      {
        ModelGame.I.SetProfileNews(ui, ProfileTab.None);
      }

      var curProduct = CurProduct;
      // CurProduct is cleared before the popups and the event run, and the local copy keeps the
      // product for them.
      CurProduct = null;
      // With no sender, popups appear at the zero screen point.
      var position = sender == null ? Vector3.zero : GUIController.CalculateScreenPoint(sender.gameObject);
      if (item.IsSetOfItems())
      {
        // A set shows one popup per contained item with that item's count, instead of one popup
        // for the set.
        foreach (var itemCount in item.ItemsInSet)
        {
          GUIController.I.ShowItemPopup(itemCount.Item, itemCount.Count, 
            ModelGame.I.Warehouse.GetTotalCount(itemCount.Item), false, position);
        }
      }
      else
      {
        GUIController.I.ShowItemPopup(curProduct.WorkshopItem.Item, 1, 
          ModelGame.I.Warehouse.GetTotalCount(curProduct.WorkshopItem.Item), false, position);
      }
      CommandsStreams.Main.OnNext(new BuildingWorkshopEvent(this, BuildingWorkshopEvent.EventTypeE.ProductTake, 
        curProduct.WorkshopItem, null, ui));

      ModelGame.I.Dialogs.CheckCraftItemDialog(item);
    }

    public Item CurProduct { get; private set; }

    public bool ProduceDone
    {
      get { return Timer.Done; }
    }

    public ITimeEventWithPause Timer { get; private set; }


    public Tuple<ServerData.Item, int> CompleteProducePrice
    {
      get
      {
        return ModelGame.I.GetTimeCostInTimeOrDiamonds(Timer.TimeLeft);        
      }
    }

    #region Save/Load/Read/Write
    public static void Write(ModelBuildingWorkshop workshop, JsonSaver save)
    {
      // -1 marks "no product", which GetItem maps back to null on load.
      save.Add("workshopProduct", workshop.CurProduct == null ? -1 : workshop.CurProduct.WorkshopItem.Item.Id);
      save.Add("workshopTimer", workshop.Timer.GetSerializationString());
    }

    public static void Read(ModelBuildingWorkshop workshop, Dictionary<string, object> json)
    {
      if (workshop != null)
      {
        var prodId = JsonUtils.JsonGetInt("workshopProduct", json);
        var timerSerialized = JsonUtils.JsonTryGet<string>("workshopTimer", json, string.Empty);
        // An unknown or -1 id yields null. The timer is then forced done, so no stale run survives
        // the load.
        workshop.CurProduct = workshop.GetItem(prodId);
        if (workshop.CurProduct != null)
        {
          workshop.Timer.StartFromSerializationString(timerSerialized);
        }
        else
        {
          workshop.Timer.ForceDone();
        }
      }
    }
    #endregion
  }
}
