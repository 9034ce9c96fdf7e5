using System;
using Assets.Plugins;
using Assets.Plugins.GameModel;
using Evolution.GameModel;
using Evolution.GameModel.LocationExplorer;
using Evolution.Protocols.Game;
using Evolution.Protocols.Locations;
using Evolution.Util;
using UnityEngine;
using Yarx;

 public class LocationLeftTopPanelController : MonoBehaviour
 {
   public UIGrid Grid;

   public GameObject Build1Button;

   public UILabel Build1ProgressLabel;

   public UISprite Build1NormalBack;

   public UISprite Build1NormalSprite;

   public GameObject Build2Button;

   public UILabel Build2ProgressLabel;

   public UISprite Build2SpriteNormal;
   public UISprite Build2SpriteBuy;

   public UISprite Build2BackNormal;

   public UISprite Build2BackBuy;

   public UILabel Build2BuyLabel;

   /// <summary>
   /// Holds every subscription made in Start so that OnDestroy can dispose them all together.
   /// </summary>
   private CompositeDisposable _subscriptions;

   /// <summary>
   /// The two slots. Slot 1 fills first, and UpdateData moves slot 2 into slot 1 when only slot 2
   /// is set.
   /// </summary>
   private ModelBuilding _building1;
   private ModelBuilding _building2;

   /// <summary>
   /// Set in Start and cleared in OnDestroy, so it is null before Start runs and after the object
   /// is destroyed.
   /// </summary>
   public static LocationLeftTopPanelController I;

   /// <summary>
   /// Only clears both slots. The widgets keep their current state until the next UpdateData call,
   /// which then rescans the maps.
   /// </summary>
   public void Restart()
   {
     _building1 = null;
     _building2 = null;
   }

   private void Start()
   {
     I = this;

     _subscriptions = new CompositeDisposable();
     _subscriptions.Add(CommandsStreams.Main.Subscribe<LocationBuildingEvent>(OnLocationBuildingEvent));
     _subscriptions.Add(CommandsStreams.Main.Subscribe<GUISwitch>(OnGUISwitch));
     _subscriptions.Add(CommandsStreams.Main.Subscribe<BuyedBuildSquad>(x =>
     {
       UpdateData();
     }));

     // Fills the slots right away, because no event may arrive for buildings that were already in
     // progress.
     this.UpdateData();
   }

   private void OnDestroy()
   {
     Utils.DisposeAndSetNull(ref _subscriptions);
     I = null;
   }

   private void OnLocationBuildingEvent(LocationBuildingEvent msg)
   {
     // A start event fills the first empty slot. If both slots are already taken, the building is
     // not tracked.
     if (msg.EventType == LocationBuildingEvent.EventE.InProcess ||
         msg.EventType == LocationBuildingEvent.EventE.StartRepair)
     {
       Utils.LogForce(_building1, _building2, msg.Building);

       if (_building1 == null)
       {
         _building1 = msg.Building;
         UpdateData();
       }
       else if (_building2 == null)
       {
         _building2 = msg.Building;
         UpdateData();
       }
     }

     if (msg.EventType == LocationBuildingEvent.EventE.Constructed ||
         msg.EventType == LocationBuildingEvent.EventE.Repair)
     {
       Utils.LogForce(_building1, _building2, msg.Building);

       // Finishing clears whichever slot holds that building. UpdateData only rescans once both
       // slots are empty.
       if (_building1 != null && _building1.Equals(msg.Building))
       {
         _building1 = null;
         UpdateData();
       }

       if (_building2 != null && _building2.Equals(msg.Building))
       {
         _building2 = null;
         UpdateData();
       }
     }
   }

   private void OnGUISwitch(GUISwitch msg)
   {
     if (msg.Next == GUIType.Location || msg.Next == GUIType.MainMap)
     {
       UpdateData();
     }
   }

   private void UpdateData()
   {
     // The scan looks at IsBuildProcess only, so buildings under repair are not picked up here.
     // The isBreak flag ends all three loops once two buildings are found.
     if (_building1 == null && _building2 == null)
     {
       bool isBreak = false;

       for (int k = 0; k < ModelGame.I.Maps.Count; k++)
       {
         foreach (ModelLocation loc in ModelGame.I.Maps[k].Locations)
         {
           foreach (ModelBuilding building in loc.Builder.Buildings)
           {
             if (building.IsBuildProcess)
             {
               if (_building1 == null)
                 _building1 = building;
               else if (_building2 == null)
               {
                 _building2 = building;
                 isBreak = true;
                 break;
               }
             }
           }

           if (isBreak)
             break;
         }

         if (isBreak)
           break;
       }
     }

     if (_building1 == null && _building2 == null)
     {
       Build1Button.ShowWidgetsRecursively(false);
       Build2Button.ShowWidgetsRecursively(false);
     }
     else if (_building1 != null && _building2 == null)
     {
       Build1Button.ShowWidgetsRecursively();
       Build2Button.ShowWidgetsRecursively();

       // With two squads, the free second slot shows its normal sprites and "READY". Otherwise it
       // shows the buy widgets instead.
       if (ModelGame.I.BuildSquadCount == 2)
       {
         Build2BackBuy.enabled = false;
         Build2BuyLabel.enabled = false;
         Build2SpriteBuy.enabled = false;

         Build2SpriteNormal.enabled = true;
         Build2BackNormal.enabled = true;
         Build2ProgressLabel.enabled = true;

         Build2ProgressLabel.text = "READY";
       }
       else
       {
         Build2BackBuy.enabled = true;
         Build2BuyLabel.enabled = true;
         Build2SpriteBuy.enabled = true;

         Build2SpriteNormal.enabled = false;
         Build2BackNormal.enabled = false;
         Build2ProgressLabel.enabled = false;

         Build2ProgressLabel.text = "READY";
       }
     }
     else if (_building1 == null && _building2 != null)
     {
       // Moves the building into slot 1 so that slot 2 stays the free, or purchasable, one.
       _building1 = _building2;
       _building2 = null;

       Build1Button.ShowWidgetsRecursively(true);
       Build2Button.ShowWidgetsRecursively(true);

       if (ModelGame.I.BuildSquadCount == 2)
       {
         Build2BackBuy.enabled = false;
         Build2BuyLabel.enabled = false;
         Build2SpriteBuy.enabled = false;

         Build2SpriteNormal.enabled = true;
         Build2BackNormal.enabled = true;
         Build2ProgressLabel.enabled = true;

         Build2ProgressLabel.text = "READY";
       }
       else
       {
         Build2BackBuy.enabled = true;
         Build2BuyLabel.enabled = true;
         Build2SpriteBuy.enabled = true;

         Build2SpriteNormal.enabled = false;
         Build2BackNormal.enabled = false;
         Build2ProgressLabel.enabled = false;

         Build2ProgressLabel.text = "READY";
       }
     }
     else if (_building1 != null && _building2 != null)
     {
       Build1Button.ShowWidgetsRecursively();
       Build2Button.ShowWidgetsRecursively();

       // With both slots busy, the buy widgets are hidden so that slot 2 shows its countdown.
       Build2BackBuy.enabled = false;
       Build2BuyLabel.enabled = false;
       Build2SpriteBuy.enabled = false;
     }

     Build1ProgressLabel.color = Constants.WhiteTextColorRGBA;
     Build2ProgressLabel.color = Constants.WhiteTextColorRGBA;

     // Lays the grid out again after widgets have been shown or hidden.
     Grid.Reposition();
   }

   private void Update()
   {
     if (_building1 != null)
     {
       if (_building1.IsBuildProcess || _building1.IsRepairState)
       {
         // The repair timer is used only when the building is not in the build process. For
         // example, 3725 seconds left gives 1 h 2 m 5 s, shown as "01:02:05".
         var timeToEnd = new TimeSpan(0, 0,
           !_building1.IsBuildProcess
             ? TimeEvents.Main.TimeToEndInSec(_building1.RepairTimer)
             : TimeEvents.Main.TimeToEndInSec(_building1.BuildTimer));

         // TotalHours is cast to int, so times over a day keep counting hours, for example
         // "26:00:00", instead of wrapping.
         Build1ProgressLabel.text = ((int)timeToEnd.TotalHours).ToString("D2") + ":" + timeToEnd.Minutes.ToString("D2") + ":" +
                                    timeToEnd.Seconds.ToString("D2");
       }
     }

     if (_building2 != null)
     {
       if (_building2.IsBuildProcess || _building2.IsRepairState)
       {
         // Slot 2 is written only while its building is active, so an empty slot keeps the "READY"
         // text set by UpdateData.
         var timeToEnd = new TimeSpan(0, 0,
           !_building2.IsBuildProcess
             ? TimeEvents.Main.TimeToEndInSec(_building2.RepairTimer)
             : TimeEvents.Main.TimeToEndInSec(_building2.BuildTimer));

         Build2ProgressLabel.text = ((int)timeToEnd.TotalHours).ToString("D2") + ":" + timeToEnd.Minutes.ToString("D2") + ":" +
                                    timeToEnd.Seconds.ToString("D2");
       }
     }
   }

   private void OnBuild1ButtonClick()
   {
     // Does nothing when slot 1 is empty.
     if (_building1 != null)
       ModelGame.I.GoTo(_building1);
   }

   private void OnBuild2ButtonClick()
   {
     // Only with two squads does slot 2 act as a link. Otherwise the click opens the purchase
     // dialog.
     if (ModelGame.I.BuildSquadCount == 2)
     {
       if (_building2 != null)
         ModelGame.I.GoTo(_building2);
     }
     else
     {
       string s = string.Empty;
       // Builds the price text by joining each item's icon with its count, one after another with
       // no separator.
       foreach (var res in ModelGame.I.ServerData.Settings.SecondBuildGroupPrice)
       {
         s += ResourceCounterController.GetItemIcon(res.Item) + res.Count;
       }

       // The buy callback calls BuyBuildSquad. A later BuyedBuildSquad message refreshes the panel
       // through the subscription made in Start.
       GUIController.I.ShowMessageBoxText(
         ModelGame.I.ServerData.GetPhrase("BuildingBuySquad"),
         ModelGame.I.ServerData.GetPhrase("Cancel"),
         ModelGame.I.ServerData.GetPhrase("Buy") + " " + s,
         null,
         () => { ModelGame.I.BuyBuildSquad(); },
         false, false,
         GUIController.CalculateScreenPoint(Build2Button));
     }
   }
 }
