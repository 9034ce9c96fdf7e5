/*
 * Keeps the store's goods list in step with server data and carries out buying, selling and
 * minigame-based taking of goods. ServerDataUpdated replaces the reactive list wholesale but
 * carries running timers across by item id. BuyGood and SellIGood settle resources through the
 * game warehouse and, on success, both finish in TakeGood, which grants reputation, notifies the
 * trader and shows popups. HackGood only starts minigames with a context holding trader, good and
 * price.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Plugins.GameModel;
using Evolution.GameModel.LocationExplorer;
using Evolution.Protocols;
using ServerData;
using UnityEngine;
using System;
using Yarx.Collections;
using Yarx.Subjects;

namespace Evolution.GameModel
{
    internal class ModelShop
    {
        /// <summary>
        /// Observers of this list see a Clear followed by an AddRange on every server update.
        /// </summary>
        private readonly ReactiveList<StoreGood> _shop = new ReactiveList<StoreGood>();
        public ModelShop()
        {
        }

        internal ReactiveList<StoreGood> Shop
        {
            get
            {
                return this._shop;
            }
        }

        public void ServerDataUpdated(Storage storage)
        {
            // Clear discards the old objects, so goods with a timer are set aside and their timers
            // copied onto the new good with the same item id; timers for ids no longer in storage
            // are lost.
            var oldItems = new List<StoreGood>();
            foreach (var good in this.Shop)
            {
                if (good.Timer != null)
                {
                    oldItems.Add(good);
                }
            }
            this.Shop.Clear();
            this.Shop.AddRange(storage.StoreGoods.Values);
            foreach (var old in oldItems)
            {
                var target = this.Shop.Find(x => x.Item.Id == old.Item.Id);
                if (target != null)
                {
                    target.Timer = old.Timer;
                }
            }
        }

        public void TakeGood(StoreGood good, ModelTrader trader, Transform sender, IEnumerable<Tuple<Item, int>> price)
        {
            // Only the first price entry feeds the item popup. BuyGood passes null, so no item
            // popup follows a purchase. isPopup is false only when there is no price entry and the
            // purpose is Hack.
            var readed = price != null ? price.FirstOrDefault() : null;
            var isPopup = readed != null || good.TraderPurpose != StoreGood.TraderPurposeE.Hack;
            if (good.TraderRewardReputation > 0)
            {
                var countable = ModelGame.I.Warehouse.GetCountableByType(Item.TypeE.Reputation);
                ModelGame.I.Warehouse.AddResources(countable.Item, good.TraderRewardReputation, string.Empty);
                // A null or destroyed sender anchors the message at Vector3.zero.
                GUIController.I.ShowRepaMessage(countable, good.TraderRewardReputation, !sender ? Vector3.zero : GUIController.CalculateScreenPoint(sender.gameObject), isPopup);
            }

            if (trader != null)
            {
                trader.TakeGood(good);
            }

            if (readed != null)
            {
                var countable = ModelGame.I.Warehouse.GetCountableById(readed.Item1);
                // The popup shows the warehouse count for that item, or 1 when the warehouse has
                // no entry for it.
                GUIController.I.ShowItemPopup(readed.Item1, readed.Item2, countable == null ? 1 : countable.Count.CurrentValue, false, (Vector3?)(!sender ? Vector3.zero : GUIController.CalculateScreenPoint(sender.gameObject)), isPopup);
            }
        }

        public bool BuyGoodPartial(StoreGood good, int count, Transform sender)
        {
            // No discount and no trader, so the warehouse buy runs in the Common context with this
            // count instead of the default -1.
            return this.BuyGood(good, 0, null, sender, count);
        }

        public bool BuyGood(StoreGood good, int discount, ModelTrader trader, Transform sender, int count = -1)
        {
            var price = good.Price.FirstOrDefault();
            if (price == null)
            {
                return false;
            }

            // Only the first price entry is charged, reduced by Utils.GetPercent of the discount;
            // with discount 0 the full amount is charged.
            var priceCount = price.Item2 - Utils.GetPercent(price.Item2, discount);
            var newPrice = Tuple.Create(price.Item1, priceCount);
            var resParams = new ShopBuy(good, 0, 0, sender == null ? null : sender.gameObject, newPrice, good.TraderGood);
            var res = ModelGame.I.Warehouse.Buy(resParams, count, trader != null ? Assets.Plugins.GameModel.ModelWarehouse.BuyContextE.Trader : Assets.Plugins.GameModel.ModelWarehouse.BuyContextE.Common);

            if (res)
            {
                TakeGood(good, trader, sender, null);
                return true;
            }

            return false;
        }

        public bool SellIGood(StoreGood good, ModelTrader trader, Transform sender)
        {
            // Checks that the whole stack of good.Count can be taken before anything changes; if
            // not, nothing is taken or paid.
            var transaction = ModelGame.I.Warehouse.QueryTakeResources(Tuple.Create(good.Item, good.Count), string.Empty, sender);

            if (!transaction.IsCanBeDone)
            {
                return false;
            }

            transaction.Take();
            // Every price entry is paid out, unlike buying, which charges only the first.
            foreach (var price in good.Price)
            {
                ModelGame.I.Warehouse.AddItem(price.Item1, price.Item2);
            }

            TakeGood(good, trader, sender, good.Price);
            return true;
        }

        public void HackGood(StoreGood good, ModelTrader trader, Transform sender)
        {
            // Without minigames nothing happens, and no reward is granted here.
            if (good.TraderMinigames != null)
            {
                var context = new MinigameContext(trader, good, good.Price);
                LocationExplorer.LocationExplorer.RunGame(good.TraderMinigames, context);
            }
        }
    }
}
