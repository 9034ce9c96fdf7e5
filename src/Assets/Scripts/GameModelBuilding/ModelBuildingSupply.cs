/*
 * Runs a supply building: the player picks a slot from the current level's SupplyCenter data,
 * waits out a timed delivery, then collects that slot's resource into the shared warehouse. Each
 * SupplyItem keeps its own unlocked and taken flags. The outer model holds the one active product,
 * its resource index and a pausable timer. StartProduce starts the timer; the timer finishing, or
 * paying through CompleteProduce, runs CompleteProduceImmediately, and TakeProduct delivers and
 * clears the slot. A DateChanged message clears every slot's taken flag, and Read only restores
 * slots that SetExtData has already built.
 */
using System;
using System.Collections.Generic;
using Assets.Plugins.Common;
using Assets.Plugins.Evolution.Logging;
using Assets.Plugins.GameModel;
using Assets.Plugins.TimeEvents;
using Evolution.Protocols;
using Evolution.Protocols.Locations;
using ServerData;
using static ServerData.Building;
using UnityEngine;
using Yarx;
using Yarx.Collections;
using Yarx.Subjects;

namespace Evolution.GameModel {
	class ModelBuildingSupply : ModelBuilding {
		/// <summary>
		/// One selectable slot: the server data plus local flags, starting unlocked when the data
		/// says so.
		/// </summary>
		public class SupplyItem {
			public readonly ModelBuildingSupply Owner;
			public SupplyItem(ModelBuildingSupply owner, SupplyCenter.SupplyItem data) {
				Owner = owner;
				Data = data;
				Unlocked = data.Unlock;
				Taken = false;
			}

			public SupplyCenter.SupplyItem Data { get; private set; }

			/// <summary>
			/// Charges only the price from GetUnlockPrice through a warehouse transaction and
			/// leaves the slot locked if the player cannot pay. A free unlock sends the event with
			/// a null Price.
			/// </summary>
			public void Unlock(Transform sender) {
				if (Unlocked) return;
				Tuple<ServerData.Item, int>[] price = null;
				if (GetUnlockPrice() != null) {
					var transaction = ModelGame.I.Warehouse.QueryTakeResources(GetUnlockPrice(), "building", sender);
					if (!transaction.IsCanBeDone) return;
					transaction.Take();
					price = transaction.OriginalTakeTupleArray;
				}
				Unlocked = true;
				CommandsStreams.Main.OnNext(new BuildingSupplyEvent(Owner, BuildingSupplyEvent.EventTypeE.UnlockSlot, this) { Price = price });
			}

			public bool Unlocked { get; private set; }

			/// <summary>
			/// Adds the resource at resIndex once; Taken then blocks repeats until NewDelivery
			/// clears it.
			/// </summary>
			public void Delivery(int resIndex) {
				if (Taken) return;
				ModelGame.I.Warehouse.AddResources(Data.ItemsRes[resIndex].Item, Data.ItemsRes[resIndex].Count);
				Taken = true;
			}

		    public void NewDelivery() {
		        if (!Taken) return;
		        Taken = false;
		    }

			public bool Taken { get; private set; }

			/// <summary>
			/// Only the first UnlockPrice entry counts; an empty list gives null, which Unlock
			/// treats as free.
			/// </summary>
			public Tuple<ServerData.Item, int> GetUnlockPrice() {
				return Data.UnlockPrice.Count > 0
					       ? Tuple.Create(Data.UnlockPrice[0].Item, Data.UnlockPrice[0].Count)
					       : null;
			}

			/// <summary>
			/// UnlockTime is read as minutes, so 90 gives a 1 h 30 min delivery.
			/// </summary>
			public TimeSpan GetDeliveryTime() {
				return new TimeSpan(0, Data.UnlockTime, 0);
			}

			/// <summary>
			/// Only the two flags are saved; Data comes from the level data again on load.
			/// </summary>
			public void Write(JsonSaver save) {
				save.Add("taken", Taken);
				save.Add("unlocked", Unlocked);
			}

			public void Read(Dictionary<string, object> json) {
				Taken = JsonUtils.JsonGetBool("taken", json);
				Unlocked = JsonUtils.JsonGetBool("unlocked", json);
			}
		}

		public ModelBuildingSupply(BuilderController builder, IEnumerable<BuildingOnLocation> data)
			: base(BuildingType.Supply, builder, data) {
			Timer = Main.CreateNonInternetTimeEventWithPause();
			SupplyItems = new List<SupplyItem>();
			_subscriptions.Add(CommandsStreams.Main.Subscribe<DateChanged>(OnDateChanged));
		}

		protected override void OnInit() {
			SetExtData();
		}

		protected override void OnIncreaseGameTime(IncreaseGameTime msg) {
			base.OnIncreaseGameTime(msg);
			// Truncates to whole seconds, so adding 2.7 s feeds the timer 2 s.
			Timer.EatTime(new TimeSpan(0, 0, (int) msg.AddTime.TotalSeconds));
		}

		/// <summary>
		/// Rebuilds every slot from the level data, dropping earlier flags. Level data that is not
		/// a SupplyCenter leaves the list empty.
		/// </summary>
		void SetExtData() {
			ExtCurrentLevel = CurrentLevel == null ? null : CurrentLevel.Building.Meta as SupplyCenter;
			ExtNextLevel = NextLevel == null ? null : NextLevel.Building.Meta as SupplyCenter;
			SupplyItems.Clear();
			if (ExtCurrentLevel != null) {
				foreach (var a in ExtCurrentLevel.Items) {
					SupplyItems.Add(new SupplyItem(this, a));
				}
			}
		}

		protected override void OnConstructed() {
			SetExtData();
		}
		
		protected override void OnUpdate(float deltaTime) {
			// A broken building pauses the timer, so no delivery time passes meanwhile.
			Timer.Pause = IsBroken;
			if (Timer.Update()) {
				// Finishing on time only completes the work; the player still has to call
				// TakeProduct to collect.
				CompleteProduceImmediately(null, false);
			}
		}

		public SupplyCenter ExtCurrentLevel { get; private set; }
		public SupplyCenter ExtNextLevel { get; private set; }

		public ModelWarehouse Warehouse { get { return ModelGame.I.Warehouse; } }
		public ReactiveList<ModelWarehouse.UniqueItem> Bag { get { return ModelGame.I.Warehouse.Bag; } }
		public List<SupplyItem> SupplyItems { get; private set; }

		/// <summary>
		/// Returns false and changes nothing when the squad controller has no free slot for this
		/// building.
		/// </summary>
		public bool StartProduce(SupplyItem supplyItem, int resIndex, Transform sender) {
		    if (BuilderSquadController.I.IsFreeSlotAvaliable(sender.gameObject, this, BuilderSquadController.ProcessType.Supply)) {
				CurProduct = supplyItem;
				CurProductIndex = resIndex;
				ModelGame.I.BuildSquadInWork++;
				string taskId = Notifications.GetId(Notifications.NotificationIdUpgradeProduce, this);
				string text = Utils.SafeF(ModelGame.I.ServerData.GetPhrase("NotificationBuildingSupplyProduce"), Title);
				Timer.Start(supplyItem.GetDeliveryTime(), taskId, text);
				CommandsStreams.Main.OnNext(new BuildingSupplyEvent(this, BuildingSupplyEvent.EventTypeE.StartProduce, supplyItem));
				return true;
			}
			return false;
		}

		/// <summary>
		/// Lowers the busy squad count, never below zero, and takes the product right away only
		/// when takeProduct is set.
		/// </summary>
		public void CompleteProduceImmediately(Tuple<Item, int>[] price, bool takeProduct) {
			if (CurProduct == null) return;
			Timer.ForceDone();
			ModelGame.I.BuildSquadInWork--;
			if (ModelGame.I.BuildSquadInWork < 0) ModelGame.I.BuildSquadInWork = 0;
			CommandsStreams.Main.OnNext(new BuildingSupplyEvent(this, BuildingSupplyEvent.EventTypeE.CompleteProduce, CurProduct));
			if (takeProduct) TakeProduct(null);
		}

	    /// <summary>
	    /// Refuses when there is no product or it is already done. The cost is taken from the
	    /// remaining time, paid, logged, then the product is completed and taken.
	    /// </summary>
	    public bool CompleteProduce() {
	        if (CurProduct == null || ProductDone) return false;
	        var transaction = ModelGame.I.Warehouse.QueryTakeResources(CompleteProductPrice);
	        if (!transaction.IsCanBeDone) return false;
	        transaction.Take();
	        PlayerActionsLog.AddMetricBuyTime(
		        PlayerActionsLog.BuyTimeContextE.SupplyDelivery,
		        transaction.OriginalTakeTupleArray,
		        225);
	        CompleteProduceImmediately(transaction.OriginalTakeTupleArray, true);
	        return true;
	    }

	    public void CancelProduce() {
            if (CurProduct == null) return;
            // Completion already lowered the squad count, so it is lowered again only when the
            // product is still unfinished.
            if (!ProductDone && ModelGame.I.BuildSquadInWork > 0) ModelGame.I.BuildSquadInWork--;
            Timer.ForceDone();
            CurProduct = null;
            CurProductIndex = -1;
        }

		public void TakeProduct(Transform sender) {
			if (CurProduct == null) return;
			// An unfinished product is completed first so the squad count is released before
			// delivery.
			if (!ProductDone) CompleteProduceImmediately(null, false);
			CurProduct.Delivery(CurProductIndex);
			var fin = CurProduct.Data.ItemsRes[CurProductIndex];
			// With no sender the popup is placed at the zero vector.
			GUIController.I.ShowItemPopup(fin.Item, fin.Count, ModelGame.I.Warehouse.GetTotalCount(fin.Item), false, (sender) != null ? GUIController.CalculateScreenPoint(sender.gameObject) : Vector3.zero);
			// The collected slot stays in LastProduct after CurProduct is cleared, until
			// ResetLastProduct.
			LastProduct = CurProduct;
			CurProduct = null;
			CurProductIndex = -1;
			CommandsStreams.Main.OnNext(new BuildingSupplyEvent(this, BuildingSupplyEvent.EventTypeE.TakeProduct, LastProduct));
		}

		public bool ProductDone { get { return Timer.Done; } }
		public SupplyItem CurProduct { get; private set; }
		/// <summary>
		/// Gives -1 when there is no current product.
		/// </summary>
		public int GetIndexOfCurProduct() { return SupplyItems.FindIndex(a => a == CurProduct); }
		public int CurProductIndex { get; private set; }
		public SupplyItem LastProduct { get; set; }
		public void ResetLastProduct() {LastProduct = null;}
		public ITimeEventWithPause Timer { get; private set; }
		/// <summary>
		/// Worked out again from TimeLeft on every read, so the price falls as the timer runs.
		/// </summary>
		public Tuple<ServerData.Item, int> CompleteProductPrice { get { return ModelGame.I.GetTimeCostInTimeOrDiamonds(Timer.TimeLeft); } }
		
		public void NewDeliveryEvent() {
		    for (int i = 0; i < SupplyItems.Count; i++) {
		        SupplyItems[i].NewDelivery();
		    }

		    CommandsStreams.Main.OnNext(new BuildingSupplyEvent(this, BuildingSupplyEvent.EventTypeE.NewDeliveryEvent, null));
		}

		void OnDateChanged(DateChanged msg) {
			NewDeliveryEvent();
		}

		public static void Write(ModelBuildingSupply model, JsonSaver save) {
			// The current product is saved as its list position, with -1 for none.
			save.Add("curProduct", model.GetIndexOfCurProduct());
			save.Add("curProductIndex", model.CurProductIndex);
			save.Add("produceTimer", model.Timer.GetSerializationString());
			var list = save.AddList("supplyItems");
			for (int i = 0; i < model.SupplyItems.Count; ++i) {
				var saveItem = list.AddListElement();
				model.SupplyItems[i].Write(saveItem);
			}
		}

		public static void Read(ModelBuildingSupply model, Dictionary<string, object> json) {
			if (model != null) {
				int curProduct = JsonUtils.JsonGetInt("curProduct", json, -1);
				int curProductIndex = JsonUtils.JsonGetInt("curProductIndex", json, -1);
				string produceTimer = JsonUtils.JsonTryGet("produceTimer", json, string.Empty);
				// A negative or out-of-range position leaves no product, and the timer is then
				// forced done so no countdown stays running.
				model.CurProduct = curProduct < 0 || curProduct >= model.SupplyItems.Count ? null : model.SupplyItems[curProduct];
				model.CurProductIndex = curProductIndex;
				if (model.CurProduct != null) {
					model.Timer.StartFromSerializationString(produceTimer);
				} else {
					model.Timer.ForceDone();
				}
				var supplyItems = JsonUtils.GetList(json, "supplyItems");
				if (supplyItems != null) {
					int i = 0;
					foreach (Dictionary<string, object> ele in supplyItems) {
						// Extra saved entries are ignored; slots with no saved entry keep their
						// current flags.
						if (i >= 0 && i < model.SupplyItems.Count) {
							model.SupplyItems[i].Read(ele);
						}
						i++;
					}
				}
			}
		}
	}
}
