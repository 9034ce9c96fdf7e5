/*
 * Queues friend-list requests against the FriendsWinsServer reached through ModelGame.I.AuthServer
 * and settles them on a timer. RequestFriendList asks the server for friends' wins and queues a
 * 30-second RequestData. Update ticks the server and counts each request down by Time.deltaTime.
 * When a request expires, Update calls its success callback if the server reports a full sync,
 * otherwise its error callback, then drops it. OnEmbassyEvent matches a bonus-take event to a
 * friend in _networks and has the server take that friend's wins.
 */
using System;
using System.Collections.Generic;
using static Assets.Plugins.Common.UnityApi;
using Evolution.Protocols;
using Evolution.Protocols.Locations;
using UnityEngine;

namespace Assets.Plugins.SocialAspect
{
	internal class SocialFriendsManager : LogBase, IDisposable
	{
		/// <summary>
		/// One pending request: Time holds the seconds left, and each callback is cleared before it
		/// runs so it fires at most once.
		/// </summary>
		private class RequestData
		{
			public float Time;

			public Action OnSuccess;

			public Action<string> OnError;

			public RequestData(float time, Action onSuccess, Action<string> onError)
			{
				Time = time;
				OnSuccess = onSuccess;
				OnError = onError;
			}
		}

		public readonly SocialNetActor MobileNetActor;

		public readonly SocialNetActor GameCenterNetActor;

		public readonly SocialNetActor FacebookNetActor;

		private Yarx.CompositeDisposable _subscriptions = new Yarx.CompositeDisposable();

		private List<SocialNetData> _networks = new List<SocialNetData>();

		private List<RequestData> _requestFriendListUserData = new List<RequestData>();

		/// <summary>
		/// Read from ModelGame.I on every access rather than cached.
		/// </summary>
		public FriendsWinsServer Server
		{
			get
			{
				return ModelGame.I.AuthServer;
			}
		}

		public SocialFriendsManager()
		{
			LogAction = LogBase.LoggerSocialAspect;
			_logPrefix = () => "SocialFriendsManager";
		}

		/// <summary>
		/// Acts only on TakeBonusFriend events. The event's NetId picks the Facebook or GameCenter
		/// entry, and its Id must match a friend's NetworkId before any wins are taken.
		/// </summary>
		private void OnEmbassyEvent(EmbassyEvent msg)
		{
			if (msg.EventType != EmbassyEvent.EventTypeE.TakeBonusFriend)
			{
				return;
			}
			SocialNetData socialNetData = null;
			if (SocialNetsE.Facebook.GetNetIdMR() == msg.Friend.NetId)
			{
				socialNetData = _networks.Find((SocialNetData x) => x.Network == SocialNetsE.Facebook);
			}
			if (SocialNetsE.GameCenter.GetNetIdMR() == msg.Friend.NetId)
			{
				socialNetData = _networks.Find((SocialNetData x) => x.Network == SocialNetsE.GameCenter);
			}
			if (socialNetData != null)
			{
				SocialFriendData serverFriend = socialNetData.Friends.Find((SocialFriendData x) => x.NetworkId == msg.Friend.Id);
				if (serverFriend != null)
				{
					FriendsWinsServer server = Server;
					// The predicate ignores the network argument, so a SocialId match on any
					// network counts.
					FriendsWinsServer.FriendInfo friendInfo = server.FindFriend((SocialNetsE s, FriendsWinsServer.FriendInfo x) => x.SocialId == serverFriend.NetworkId);
					if (friendInfo == null)
					{
						Log("TakeBonusFriend no _server friend", serverFriend.NetworkId);
						friendInfo = server.AddFriend(SocialNetsE.Facebook, serverFriend.NetworkId);
					}
					Log("TakeBonusFriend no take wins", serverFriend.NetworkId);
					server.TakeFriendWins(friendInfo);
				}
				else
				{
					Log("TakeBonusFriend no network friend");
				}
			}
			else
			{
				Log("TakeBonusFriend no network");
			}
		}

		private void OnServerDataIncome(ServerDataIncome msg)
		{
		}

		private SocialNetData CreateSocialNetData(SocialNetsE network)
		{
			return new SocialNetData(network);
		}

		private SocialNetData GetSocialNetData(SocialNetsE network, string id)
		{
			SocialNetData socialNetData = _networks.Find((SocialNetData x) => x.Network == network);
			if (socialNetData == null)
			{
				socialNetData = new SocialNetData(network);
				socialNetData.NetworkId = id;
			}
			return socialNetData;
		}

		/// <summary>
		/// Drops pending requests without calling their callbacks.
		/// </summary>
		internal void Restart()
		{
			_requestFriendListUserData.Clear();
		}

		public void Dispose()
		{
			Utils.DisposeAndSetNull(ref _subscriptions);
		}

		/// <summary>
		/// Visits only server-validated friends of networks whose GetNetIdMR string equals netId;
		/// an unmatched netId visits nothing.
		/// </summary>
		public void ForeachFriend(string netId, Action<SocialFriendData> action)
		{
			Log("ForeachFriend");
			foreach (SocialNetData network in _networks)
			{
				if (network.Network.GetNetIdMR() != netId)
				{
					continue;
				}
				foreach (SocialFriendData friend in network.Friends)
				{
					if (friend.ValidatedByServer)
					{
						action.Invoke(friend);
					}
				}
			}
		}

		/// <summary>
		/// netId, userId and idList are only logged, but idList.Count is read, so idList must be
		/// non-null.
		/// </summary>
		public void RequestFriendList(string netId, string userId, List<string> idList, Action onSuccess, Action<string> onError)
		{
			Log("RequestFriendList", netId, userId, idList.Count);
			Server.GetFriendsWins();
			// The outcome is decided only when the 30 seconds run out, even if the server syncs
			// sooner; at 60 frames per second that is about 1800 Update calls.
			_requestFriendListUserData.Add(new RequestData(30f, onSuccess, onError));
		}

		internal void Update()
		{
			FriendsWinsServer server = Server;
			server.Update();
			if (_requestFriendListUserData.Count <= 0)
			{
				return;
			}
			// Sampled once per call, so every request expiring in the same call gets the same
			// outcome.
			bool isFullSynced = server.IsFullSynced;
			// Looping over a clone lets Remove below change the original list without invalidating
			// the enumerator.
			List<RequestData> list = Utils.Clone(_requestFriendListUserData);
			foreach (RequestData item in list)
			{
				item.Time -= Time.deltaTime;
				if (item.Time <= 0f)
				{
					if (isFullSynced)
					{
						Action onSuccess = item.OnSuccess;
						if (onSuccess != null)
						{
							item.OnSuccess = null;
							onSuccess();
						}
					}
					else
					{
						Action<string> onError = item.OnError;
						if (onError != null)
						{
							item.OnError = null;
							onError("Can't sync");
						}
					}
					_requestFriendListUserData.Remove(item);
				}
			}
		}

		internal void SetSocialId(string networkId, string socialId)
		{
			string text = SocialNetServerId(networkId);
			Log("SetSocialId", networkId, socialId, text);
		}

		/// <summary>
		/// Maps a network name to a short code by string equality; for example
		/// SocialNetsName.Twitter gives "tw", and any other name gives null.
		/// </summary>
		private static string SocialNetServerId(string network)
		{
			if (network == SocialNetsName.Facebook)
			{
				return "fb";
			}
			if (network == SocialNetsName.GameCenter)
			{
				return "gc";
			}
			if (network == SocialNetsName.Odnoklassniki)
			{
				return "ok";
			}
			if (network == SocialNetsName.Twitter)
			{
				return "tw";
			}
			return null;
		}

		internal void SendFriendsList(SocialNetsE Network, List<string> friendsIds)
		{
		}

		internal void SetFirstToken(SocialNetsE network, string firstToken)
		{
		}

		internal void SetSecondToken(SocialNetsE network, string secondToken)
		{
		}

		public void AddWin()
		{
			Server.AddWin();
		}
	}
}
