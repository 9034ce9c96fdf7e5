/*
 * Builds one OfferGroup per distinct group index found among the server's special offers, then
 * passes per-frame updates, player level changes, event generation and save/load on to every
 * group. Groups is created and filled before the level subscription is made, so the level handler
 * always has the dictionary to walk. Invalidate, also used by Reset, throws away all group state
 * and rebuilds the groups from the server data. Read only restores groups whose saved index
 * matches a group that exists now.
 */
using System;
using System.Collections.Generic;
using Assets.Plugins.Common;
using Yarx;

namespace Evolution.GameModel.Offers
{
	// The special offers, one OfferGroup per group index of the server data; at most one current offer a group.
	public class ModelOffers
	{
		private CompositeDisposable _subscriptions;

		public ModelOffers()
		{
			Groups = new Dictionary<int, OfferGroup>();
			Invalidate();
			SubscribeOnEvents();
		}

		public Dictionary<int, OfferGroup> Groups { get; private set; }

		public void SubscribeOnEvents()
		{
			// The earlier subscription is disposed first, so a repeated call leaves only one level
			// handler registered.
			Utils.DisposeAndSetNull(ref _subscriptions);
			_subscriptions = new CompositeDisposable();
			_subscriptions.Add(ModelGame.I.Player.Level.Subscribe(OnPlayerLevelChanged));
		}

		public void Dispose()
		{
			Utils.DisposeAndSetNull(ref _subscriptions);
		}

		public void Update(float deltaTime)
		{
			foreach (var group in Groups)
				group.Value.Update(deltaTime);
		}

		public void Invalidate()
		{
			Groups.Clear();
			foreach (var keyValue in ModelGame.I.ServerData.SpecialOffers)
			{
				var index = keyValue.Value.GroupIndex;
				// Several offers can share a group index, and only the first one creates the
				// group; for example, offers with indexes 2, 2 and 5 give groups 2 and 5.
				if (GetGroup(index) == null)
					Groups.Add(index, new OfferGroup(this, index));
			}
		}

		public void Reset()
		{
			Invalidate();
		}

		private void OnPlayerLevelChanged(IntEx value)
		{
			foreach (var group in Groups)
				group.Value.OnPlayerLevelChanged((int)value);
		}

		public OfferGroup GetGroup(int index)
		{
			OfferGroup group;
			Groups.TryGetValue(index, out group);
			return group;
		}

		public Offer GetOffer(int id)
		{
			foreach (var group in Groups)
			{
				var offer = group.Value.GetOffer(id);
				if (offer != null)
					return offer;
			}
			return null;
		}

		public List<Offer> GetActiveOffers()
		{
			var result = new List<Offer>();
			foreach (var group in Groups)
			{
				if (group.Value.CurrentOffer != null)
					result.Add(group.Value.CurrentOffer);
			}
			return result;
		}

		public bool GenerateEvent()
		{
			var result = false;
			// The code uses |= rather than ||, so every group gets its GenerateEvent call even
			// after an earlier group has returned true.
			foreach (var group in Groups)
				result |= group.Value.GenerateEvent();
			return result;
		}

		public void Write(JsonSaver save)
		{
			var groups = save.AddList("groups");
			foreach (var pair in Groups)
			{
				var saver = groups.AddListElement();
				// The index is saved next to each group's own data, so Read can find the group
				// again by its key.
				saver.Add("index", pair.Value.GroupIndex);
				pair.Value.Write(saver);
			}
		}

		public void Read(Dictionary<string, object> json)
		{
			if (json == null)
				return;

			var groups = JsonUtils.GetList(json, "groups");
			if (groups == null)
				return;

			foreach (var item in groups)
			{
				var groupJson = (Dictionary<string, object>)item;
				// A missing index reads as -1. A saved group whose index is missing, or no longer
				// in the server data, gives null and its data is skipped.
				var group = GetGroup(JsonUtils.JsonGetInt("index", groupJson, -1));
				if (group != null)
					group.Read(groupJson);
			}
		}
	}
}
