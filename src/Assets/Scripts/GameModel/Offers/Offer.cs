/*
 * A special offer is driven by two timers: LifeTime runs while the offer is activated and expires
 * it, and Delay runs for the period after deactivation and gates IsAvailable. Activate works only
 * while the owner group has no current offer. Deactivate, whether reached by expiry, Accept or
 * Declain, reports to the owner group. Accept pays NewPrice and hands out the items and units; a
 * sessionable offer does this only on the first of its SessionsCount accepts. Write and Read keep
 * the counters, both timers and the activated flag.
 */
using System;
using System.Collections.Generic;
using Assets.Plugins.Common;
using Assets.Plugins.TimeEvents;
using UnityEngine;

namespace Evolution.GameModel.Offers
{
	// A special offer of a group: shown for its life time once activated, then waits its period.
	// A match-3 offer is a game; one with PerActionCount above one is played that many sessions per purchase.
	public class Offer
	{
		public Offer(OfferGroup owner, global::ServerData.SpecialOffers data)
		{
			Owner = owner;
			Data = data;
			UseCount = 0;
			IsActivated = false;
			Delay = Main.CreateInternetTimeEvent();
			LifeTime = Main.CreateNonInternetTimeEvent();

			// Price is the sum of the regular store prices of the offer's items. For each item,
			// the first non-trader good with the same item is used, and from it the first price
			// that has a resource.
			foreach (var item in Data.Items)
			{
				foreach (var keyValue in ModelGame.I.ServerData.StoreGoods)
				{
					var good = keyValue.Value;
					if (good.Item == null || good.Item.Id != item.Item.Id || good.TraderGood)
						continue;

					foreach (var price in good.Price)
					{
						if (price.Item1 == null)
							continue;

						// The good's price is scaled by the ratio of counts. For example, an offer
						// item of 10 against a good of 5 gives 200 percent of the good's price; if
						// either count is 1, the full price is used. The result is at least 1.
						var percent = (item.Count > 1 && good.Count > 1) ? 100.0f * item.Count / good.Count : 100.0f;
						var count = Mathf.Max(Utils.GetPercent(price.Item2, percent), 1);
						// The first price found fixes the storage and the resource; later items
						// only add their counts to it.
						if (Price == null)
							Price = new global::ServerData.PriceCount(item.Storage, price.Item1.Id, count);
						else
							Price = new global::ServerData.PriceCount(Price.Storage, Price.Item.Id, Price.Count + count);
						break;
					}
					// Only the first good matching the item is tried, even when none of its prices
					// has a resource.
					break;
				}
			}
		}

		public OfferGroup Owner { get; private set; }
		public global::ServerData.SpecialOffers Data { get; private set; }
		public ITimeEvent Delay { get; private set; }
		public ITimeEvent LifeTime { get; private set; }
		public global::ServerData.PriceCount Price { get; private set; }
		public bool IsActivated { get; private set; }
		public int UseCount { get; private set; }
		public int SessionsPlayed { get; private set; }

		public bool IsMatch3
		{
			get { return Data.Meta is global::ServerData.SpecialOffers.Match3Mine || Data.Meta is global::ServerData.SpecialOffers.Match3Mine2; }
		}

		public int SessionsCount
		{
			get { return Data.PerActionCount; }
		}

		public bool IsSessionable
		{
			get { return SessionsCount > 1; }
		}

		public global::ServerData.PriceCount NewPrice
		{
			get
			{
				if (Data.NewPrice.Length == 0)
					return null;
				// Only the last entry of NewPrice is used; an entry with no item gives item id -1.
				var last = Data.NewPrice[Data.NewPrice.Length - 1];
				return new global::ServerData.PriceCount(last.Storage, last.Item != null ? last.Item.Id : -1, last.Count);
			}
		}

		public bool IsAvailable
		{
			get
			{
				var curLevel = ModelGame.I.Player.Level.CurrentValue;
				// A MaxLevel of 0 removes the level bound, MinLevel included. A Data.UseCount of 0
				// means no use limit. For example, with MinLevel 5, MaxLevel 10 and a player at
				// level 12, the offer is unavailable.
				return (Data.MaxLevel == 0 || (curLevel >= Data.MinLevel && curLevel <= Data.MaxLevel))
					&& (Data.UseCount == 0 || UseCount < Data.UseCount)
					&& (Delay.Done || Delay.Update());
			}
		}

		public void Update(float deltaTime)
		{
			// Deactivate returns at once when the offer is not activated, so a finished LifeTime
			// on an inactive offer changes nothing.
			if (LifeTime.Update())
				Deactivate(OfferEvent.EventTypeE.Expired);
		}

		public void Activate(SetCurrentOfferContextE context)
		{
			if (IsActivated || Owner.CurrentOffer != null)
				return;

			IsActivated = true;
			SessionsPlayed = 0;
			// Data.LifeTime here, and Data.PeriodTime in Deactivate, are minutes.
			LifeTime.Start(new TimeSpan(0, Data.LifeTime, 0));
			Owner.OnActivatedEvent(this, context);
		}

		public void Deactivate(OfferEvent.EventTypeE eventType = OfferEvent.EventTypeE.Expired)
		{
			if (!IsActivated)
				return;

			IsActivated = false;
			// LifeTime is forced done so that a deactivation by use is not followed by an Expired
			// deactivation from Update.
			LifeTime.ForceDone();
			Delay.Start(new TimeSpan(0, Data.PeriodTime, 0));
			Owner.OnDeactivatedEvent(this, eventType);
		}

		private void Use()
		{
			if (!IsActivated)
				return;

			++UseCount;
			Deactivate(OfferEvent.EventTypeE.Use);
		}

		// The player takes the offer: pays the new price, gets the items and units.
		// A sessionable offer stays active until all its sessions are played.
		public bool Accept(Transform sender)
		{
			if (!IsActivated)
				return false;

			// Payment and goods are handled only on the first session; later accepts only count
			// sessions. For example, with SessionsCount 3, the first accept pays and keeps the
			// offer active, the second counts to 2, and the third reaches 3 and Use deactivates
			// the offer.
			if (!IsSessionable || SessionsPlayed == 0)
			{
				var newPrice = NewPrice;
				if (newPrice != null)
				{
					var transaction = ModelGame.I.Warehouse.QueryTakeResources(newPrice.Item.Type, newPrice.Count, "", sender);
					// If the resources are short, nothing is counted and the offer stays active.
					if (!transaction.IsCanBeDone)
						return false;
					transaction.Take();
				}

				foreach (var itemCount in Data.Items)
				{
					ModelGame.I.Warehouse.AddItem(itemCount.Item, itemCount.Count);
					GUIController.I.ShowItemPopup(itemCount.Item, ModelGame.I.Warehouse.GetItemCount(itemCount.Item, itemCount.Count), ModelGame.I.Warehouse.GetTotalCount(itemCount.Item), false);
				}

				foreach (var unit in Data.Units)
				{
					var newModelUnit = ModelGame.I.Allies.AddUnitToMyUnits(unit.Unit);
					if (newModelUnit != null)
						GUIController.I.ShowUnitPopup(newModelUnit, false, Vector3.zero);
				}
			}

			if (IsSessionable)
			{
				++SessionsPlayed;
				if (SessionsPlayed < SessionsCount)
					return true;
			}

			Use();
			return true;
		}

		/// <summary>
		/// Declining counts as a use and starts the period exactly like a purchase, with the same
		/// Use event.
		/// </summary>
		public void Declain()
		{
			if (!IsActivated)
				return;

			Use();
		}

		public void Write(JsonSaver save)
		{
			save.Add("useCount", UseCount);
			save.Add("sessionsPlayed", SessionsPlayed);
			save.Add("delay", Delay.GetSerializationString());
			save.Add("lifeTime", LifeTime.GetSerializationString());
			save.Add("isActivated", IsActivated);
		}

		public void Read(Dictionary<string, object> json)
		{
			UseCount = JsonUtils.JsonGetInt("useCount", json);
			// Saves without the key read sessionsPlayed as 0.
			SessionsPlayed = JsonUtils.JsonGetInt("sessionsPlayed", json, 0);
			Delay.StartFromSerializationString(JsonUtils.JsonGetString("delay", json));
			LifeTime.StartFromSerializationString(JsonUtils.JsonGetString("lifeTime", json));
			// The flag is set directly, so no activation event reaches the owner group on load.
			IsActivated = JsonUtils.JsonGetBool("isActivated", json);
		}
	}
}
