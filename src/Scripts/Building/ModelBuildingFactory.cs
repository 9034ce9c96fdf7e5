/*
 * Runs one weapon upgrade job at a time for a factory building. StartProduce checks for a free
 * builder slot, pays the upgrade price from the global warehouse, stores the upgrade as CurProduct
 * and starts a pausable timer. OnUpdate pauses that timer while the building is broken and, when
 * the timer finishes, closes the job without applying it. The upgrade is applied only in
 * TakeProduct, which the player calls or CompleteProduce calls after paying a time-based price to
 * finish early. The shared ModelGame.I.BuildSquadInWork counter rises once per started job and
 * falls when the job finishes or is cancelled unfinished, and Write and Read carry the job across
 * saves.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Assets.Plugins.Common;
using Assets.Plugins.TimeEvents;
using ServerData;
using UnityEngine;
using Yarx.Collections;
using Yarx.Subjects;
using Assets.Plugins.GameModel;
using static ServerData.Building;

namespace Evolution.GameModel
{
    /// <summary>
    /// Starting, completing and taking a product each publish a BuildingFactoryEvent on
    /// CommandsStreams.Main, and CancelProduce publishes none.
    /// </summary>
    class ModelBuildingFactory : ModelBuilding
    {
        public ModelBuildingFactory(BuilderController builder, IEnumerable<BuildingOnLocation> data) : base(BuildingType.Factory, builder, data)
        {
            Timer = Assets.Plugins.TimeEvents.Main.CreateNonInternetTimeEventWithPause();
        }


        protected override void OnInit()
        {
            SetExtData();
        }


        protected override void OnIncreaseGameTime(Protocols.IncreaseGameTime msg)
        {
            base.OnIncreaseGameTime(msg);
            // Only whole seconds reach the timer: an AddTime of 90.7 seconds becomes 90 seconds,
            // and the fraction is dropped.
            Timer.EatTime(new TimeSpan(0, 0, (int)msg.AddTime.TotalSeconds));
        }


        private void SetExtData()
        {
            // The as cast yields null both when there is no level and when the level's meta is not
            // factory data, so callers must check ExtCurrentLevel and ExtNextLevel for null.
            ExtCurrentLevel = CurrentLevel == null ? null : CurrentLevel.Building.Meta as Factory;
            ExtNextLevel = NextLevel == null ? null : NextLevel.Building.Meta as Factory;
        }


        protected override void OnConstructed()
        {
            SetExtData();
        }


        protected override void OnUpdate(float deltaTime)
        {
            // This is set on every frame, so the countdown stops while the building is broken and
            // resumes as soon as it is repaired.
            Timer.Pause = IsBroken;

            // When the timer reports completion, the job is closed with no price and nothing is
            // taken, so the product waits in CurProduct for TakeProduct.
            if (Timer.Update())
                CompleteProduceImmediately(null, false);
        }


        public Factory ExtCurrentLevel { get; private set; }
        public Factory ExtNextLevel { get; private set; }


        public ModelWarehouse Warehouse
        {
            get { return ModelGame.I.Warehouse; }
        }


        public ReactiveList<ModelWarehouse.UniqueItem> Bag
        {
            get { return ModelGame.I.Warehouse.Bag; }
        }


        public List<ModelWarehouse.UniqueItem> GetItems()
        {
            var items = new List<ModelWarehouse.UniqueItem>();
            // Only items of type Weapon are kept, and they are read from the shared warehouse bag
            // at call time.
            foreach(var item in Warehouse.Bag)
                if(item.Item.Type == Item.TypeE.Weapon)
                    items.Add(item);

            // Sorts by Order from highest to lowest: items with orders 1, 3, 2 come back as 3, 2,
            // 1, and equal orders compare as 0.
            items.Sort((ModelWarehouse.UniqueItem a, ModelWarehouse.UniqueItem b) =>
            {
                if(a.Order < b.Order)
                    return 1;
                return (a.Order > b.Order) ? -1 : 0;
            });

            return items;
        }


        public bool StartProduce(ModelWarehouse.Upgrade item, Transform sender)
        {
            // sender is dereferenced here, so it must not be null. The slot is checked before the
            // resource query, so nothing is charged when no builder slot is free.
            if(BuilderSquadController.I.IsFreeSlotAvaliable(sender.gameObject, this, BuilderSquadController.ProcessType.WeaponUpgrade))
            {
                var take = Warehouse.QueryTakeResources(item.GetCurPrice(), "", sender);
                if(!take.IsCanBeDone)
                    return false;
                // Resources are taken only after both checks pass; on either false return no state
                // has changed.
                take.Take();

                CurProduct = item;

                ModelGame.I.BuildSquadInWork++;

                var id = Notifications.GetId(Notifications.NotificationIdUpgradeProduce, this);
                var message = Utils.SafeF(ModelGame.I.ServerData.GetPhrase("NotificationUpgradeProduce"), new object[] { item.Item.Title });
                Timer.Start(item.GetCurUpgradeTime(), id, message);

                CommandsStreams.Main.OnNext(new Protocols.Locations.BuildingFactoryEvent(this, Protocols.Locations.BuildingFactoryEvent.EventTypeE.StartProduce, item));
                return true;
            }
            else
                return false;
        }


        /// <summary>
        /// The only guard is CurProduct, so each call that gets past it decrements BuildSquadInWork
        /// and forces the timer done.
        /// </summary>
        public void CompleteProduceImmediately(Tuple<Item, int>[] price, bool takeProduct)
        {
            if(CurProduct == null)
                return;

            Timer.ForceDone();

            // The clamp keeps the shared counter at zero or above even if more jobs are closed
            // than were counted.
            ModelGame.I.BuildSquadInWork--;
            if(ModelGame.I.BuildSquadInWork < 0)
                ModelGame.I.BuildSquadInWork = 0;

            // price is null when the timer ran out by itself and holds the resources actually paid
            // when CompleteProduce bought the finish.
            CommandsStreams.Main.OnNext(new Protocols.Locations.BuildingFactoryEvent(this, Protocols.Locations.BuildingFactoryEvent.EventTypeE.CompleteProduce, CurProduct, price));

            if(takeProduct)
                TakeProduct(null);
        }


        public bool CompleteProduce()
        {
            // An already finished job cannot be rushed, so the time-based price is never charged
            // for a product that is only waiting to be taken.
            if(CurProduct == null || ProductDone)
                return false;

            var take = ModelGame.I.Warehouse.QueryTakeResources(CompleteProductPrice, "", null);
            if(!take.IsCanBeDone)
                return false;
            take.Take();

            // Passing true hands the upgrade over at once, so one successful call both finishes
            // and applies it.
            CompleteProduceImmediately(take.OriginalTakeTupleArray, true);
            return true;
        }
        

        public void CancelProduce()
        {
            if(CurProduct == null)
                return;

            // A job that finished has already decremented the counter in
            // CompleteProduceImmediately. For example, start sets it to 1, the timer ending sets
            // it to 0, and a later cancel leaves it at 0.
            if(!ProductDone && ModelGame.I.BuildSquadInWork > 0)
                ModelGame.I.BuildSquadInWork--;

            Timer.ForceDone();
 
            CurProduct = null;
        }


        public void TakeProduct(Transform sender)
        {
            if(CurProduct == null)
                return;

            // Taking an unfinished job closes it first, which stops the timer and decrements the
            // counter before the upgrade is applied.
            if(!ProductDone)
                CompleteProduceImmediately(null, false);

            CurProduct.UpgradeOneLevel();

            var uItem = CurProduct.UItem;
            if(uItem != null)
                uItem.OnChanged(ModelWarehouse.UniqueItem.What.Count);

            // With no sender, the popup is placed at Vector3.zero instead of at the sender's
            // screen point.
            GUIController.I.ShowUpgradePopup(CurProduct, sender == null ? Vector3.zero : GUIController.CalculateScreenPoint(sender.gameObject));

            // The upgrade is held in a local before CurProduct is cleared, so the TakeProduct
            // event still carries it. LastProduct keeps the unique item, which may be null.
            var product = CurProduct;
            LastProduct = uItem;
            CurProduct = null;

            CommandsStreams.Main.OnNext(new Protocols.Locations.BuildingFactoryEvent(this, Protocols.Locations.BuildingFactoryEvent.EventTypeE.TakeProduct, product));
        }


        public bool ProductDone
        {
            get { return Timer.Done; }
        }

        public ModelWarehouse.Upgrade CurProduct
        {
            get { return _curProduct; }
            set { _curProduct = value; }
        }


        public ModelWarehouse.UniqueItem LastProduct { get; set; }


        public void ResetLastProduct()
        {
            LastProduct = null;
        }


        public ITimeEventWithPause Timer { get; private set; }
        ModelWarehouse.Upgrade _curProduct;


        /// <summary>
        /// Converts the timer's remaining time into a single item and count through
        /// GetTimeCostInTimeOrDiamonds, so the price changes as the timer runs.
        /// </summary>
        public Tuple<Item, int> CompleteProductPrice
        {
            get { return ModelGame.I.GetTimeCostInTimeOrDiamonds(Timer.TimeLeft); }
        }
        


        public static void Write(ModelBuildingFactory model, JsonSaver save)
        {
            // -1 and an empty code mark the case of no product; on load they find no item and
            // leave CurProduct null.
            save.Add("curProduct", model.CurProduct == null ? -1 : model.CurProduct.Item.Id);
            save.Add("curProductCode", model.CurProduct == null ? "" : model.CurProduct.SkillCode);
            save.Add("lastProduct", model.LastProduct == null ? -1 : model.LastProduct.Item.Id);
            save.Add("produceTimer", model.Timer.GetSerializationString());
        }


        public static void Read(ModelBuildingFactory model, Dictionary<string, object> json)
        {
            if(model == null)
                return;

            var curProduct = JsonUtils.JsonGetInt("curProduct", json);
            var curProductCode = JsonUtils.JsonGetString("curProductCode", json, "");
            var lastProduct = JsonUtils.JsonGetInt("lastProduct", json, -1);
            var produceTimer = JsonUtils.JsonTryGet("produceTimer", json, "");

            // The current product is rebuilt in two steps: first the unique item by id, then its
            // skill upgrade by the saved code.
            var curProductItem = ModelGame.I.Warehouse.GetUniqueItemById(curProduct);
            model.CurProduct = curProductItem == null ? null : curProductItem.GetSkillUpgrade(curProductCode);
            model.LastProduct = ModelGame.I.GetInvUniqueItem(lastProduct);
            // Without a product the timer is forced done, so ProductDone reads true and no
            // countdown runs for an empty job.
            if(model.CurProduct != null)
                model.Timer.StartFromSerializationString(produceTimer);
            else
                model.Timer.ForceDone();
        }
    }
}
