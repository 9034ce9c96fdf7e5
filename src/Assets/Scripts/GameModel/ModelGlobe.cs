/*
 * Runs one group of special offers from server data. It collects the offers that share a group
 * index, keeps at most one of them current, and uses an internet-time delay to space activations
 * apart. Update drives the cycle, while OnActivatedEvent and OnDeactivatedEvent set or clear the
 * current offer, stop or restart the delay, and publish an OfferEvent on CommandsStreams.Main.
 * Write and Read persist the current offer id, the delay and each offer's own state.
 */
using System;
using System.Collections.Generic;
using Assets.Plugins.Common;
using Assets.Plugins.GameModel;
using Assets.Plugins.TimeEvents;
using Evolution.Protocols.Battle;
using Evolution.Protocols.Game;
using Evolution.GameModel.Offers;
using Evolution.GameModel.Ordeals;
using Yarx;
using Yarx.Collections;

namespace Evolution.GameModel.Offers
{
	public class OfferGroup
	{
		public readonly List<Offer> Offers = new List<Offer>();
		public readonly ModelOffers Owner;
		public readonly ITimeEvent Delay;
		public readonly int GroupIndex;

		public OfferGroup(ModelOffers owner, int groupdIndex)
		{
			Owner = owner;
			GroupIndex = groupdIndex;
			Delay = Assets.Plugins.TimeEvents.Main.CreateInternetTimeEvent();
			
			FirstOffer = null;
			Offers.Clear();
			
			foreach (var pair in ModelGame.I.ServerData.SpecialOffers)
			{
				if (pair.Value.GroupIndex != groupdIndex)
					continue;
				
				var offer = new Offer(this, pair.Value);
				Offers.Add(offer);
				// Keeps the offer with the lowest MinLevel; on a tie the earlier one stays, since
				// the comparison is strict.
				if (FirstOffer == null || FirstOffer.Data.MinLevel > offer.Data.MinLevel)
					FirstOffer = offer;
			}
			
			StartDelay();
		}

		public Offer FirstOffer { get; private set; }
		public Offer CurrentOffer { get; private set; }

		public void Dispose()
		{
		}

		public void Update(float deltaTime)
		{
			if (CurrentOffer != null)
				CurrentOffer.Update(deltaTime);
			// The delay is restarted only when no offer could be activated; CurrentOffer itself is
			// set only by OnActivatedEvent and Read, never by GenerateEvent.
			if (Delay.Update() && !GenerateEvent())
				StartDelay();
		}

		void StartDelay()
		{
			// The delay in minutes comes from the SpecialOfferDelay entry keyed by this group's
			// index; with no entry it is zero, and a value of 30 gives a TimeSpan of 0h 30m 0s.
			var item = Utils.Find(ModelGame.I.ServerData.Timeouts.SpecialOfferDelay, (a) => a.Key == GroupIndex);
			Delay.Start(new TimeSpan(0, item == null ? 0 : item.Value, 0));
		}
		void StopDelay()
		{
			Delay.ForceDone();
		}

		/// <summary>
		/// Returns true as soon as Activate is called, whether or not the offer has become current
		/// yet; it refuses while another offer is current.
		/// </summary>
		private bool GenerateEvent(Offer offer, SetCurrentOfferContextE context)
		{
			if (CurrentOffer == null && offer.IsAvailable)
			{
				offer.Activate(context);
				return true;
			}
			
			return false;
		}

		public bool GenerateEvent()
		{
			if (CurrentOffer != null)
				return false; //уже активен

			var offers = new List<Offer>();
			foreach (var s in Offers)
				if (s.IsAvailable)
					offers.Add(s);

			offers.Sort((a, b) => a.Delay.EndTime.CompareTo(b.Delay.EndTime));
			if (offers.Count == 0)
				return false;

			// One of the available offers is chosen at random, using an index from Utils.Random(0,
			// Count).
			var s1 = offers[Utils.Random(0, offers.Count)];
			var isActivated = GenerateEvent(s1, SetCurrentOfferContextE.Normal);
			
			return isActivated;
		}

		public Offer GetOffer(int id)
		{
			// может вернуть null
			return Offers.Find((a) => a.Data.Id == id);
		}

		public void SetCurrentOffer(Offer offer, SetCurrentOfferContextE context)
		{
			// The private overload refuses while CurrentOffer is non-null, so the old offer is
			// expired first; the new one is activated only if that deactivation has cleared
			// CurrentOffer, as OnDeactivatedEvent does.
			if (CurrentOffer != null)
				CurrentOffer.Deactivate(OfferEvent.EventTypeE.Expired);
			GenerateEvent(offer, context);
		}

		public void OnActivatedEvent(Offer offer, SetCurrentOfferContextE context)
		{
			CurrentOffer = offer;
			StopDelay();
			CommandsStreams.Main.OnNext(new OfferEvent(offer, OfferEvent.EventTypeE.Activate));
			#region Metric
			// The metric is recorded only for Normal activations, with the player's level and the
			// offer id; the null checks skip it instead of throwing.
			if (context == SetCurrentOfferContextE.Normal && offer != null
				&& offer.Data != null && ModelGame.I != null && ModelGame.I.Player != null)
			{
				const int offerActivateMetricId = 389;
				UnityApi.AddMetricWithId(offerActivateMetricId, 1, (int)ModelGame.I.Player.Level.CurrentValue, offer.Data.Id);
			}
			#endregion
		}

		public void OnDeactivatedEvent(Offer offer, OfferEvent.EventTypeE eventType)
		{
			CurrentOffer = null;
			StartDelay();
			CommandsStreams.Main.OnNext(new OfferEvent(offer, eventType));
		}

		public void OnPlayerLevelChanged(int value)
		{
			// Triggers the lowest-level offer once the player reaches its MinLevel, but only while
			// it has never been used.
			if (FirstOffer != null && value >= FirstOffer.Data.MinLevel && FirstOffer.UseCount == 0)
				GenerateEvent(FirstOffer, SetCurrentOfferContextE.Normal);
		}

		public void Write(JsonSaver save)
		{
			// -1 marks that no offer is current; Read turns it back into null through GetOffer.
			save.Add("currentOffer", CurrentOffer == null ? -1 : CurrentOffer.Data.Id);
			save.Add("delay", Delay.GetSerializationString());
			
			var root = save.AddList("offers");
			foreach (var Offer in Offers)
			{
				var offer = root.AddListElement();
				offer.Add("id", Offer.Data.Id);
				Offer.Write(offer);
			}
		}

		public void Read(Dictionary<string, object> json)
		{
			if (json == null)
				return;
			
			var offerId = JsonUtils.JsonGetInt("currentOffer", json, -1);
			CurrentOffer = GetOffer(offerId);
			var delayData = JsonUtils.JsonGetString("delay", json, string.Empty);
			if (delayData != string.Empty)
				Delay.StartFromSerializationString(delayData, false);
			
			var offers = JsonUtils.GetList(json, "offers");
			if (offers != null)
			{
				foreach (Dictionary<string, object> item in offers)
				{
					var id = JsonUtils.JsonGetInt("id", item, -1);
					// Entries whose id matches no offer in this group are skipped.
					var offer = GetOffer(id);
					if (offer != null)
						offer.Read(item);
				}
			}
			
			// If the loaded delay has already finished and no offer is current, every offer is
			// deactivated as Expired and a new delay starts.
			if (Delay.Done && CurrentOffer == null)
			{
				foreach (var offer in Offers)
					offer.Deactivate(OfferEvent.EventTypeE.Expired);
				StartDelay();
			}
		}
	}
}
