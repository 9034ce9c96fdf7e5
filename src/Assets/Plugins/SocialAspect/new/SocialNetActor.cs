using System;
using System.Collections.Generic;
using Assets.Plugins.Common;
using Evolution.Protocols.External;
using Yarx;

namespace Assets.Plugins.SocialAspect
{
	// The player's account on one network, as the device reports it: it asks the device whether the player
	// is signed in, then for the user id, the access token and the friends; OnToken hands each token on,
	// OnNewFriends tells that Friends changed. The device itself is always signed in with its id.
	public class SocialNetActor : IDisposable
	{
		public enum StateE
		{
			NotInitialized,
			WaitAuthorizationStatus,
			NotAuthorized,
			NeedGetSocialId,
			AuthorizationDone,
			Failed
		}

		public class Friend
		{
			public readonly string Id;
			public readonly string Name;

			public Friend(string id, string name)
			{
				Id = id;
				Name = name;
			}
		}

		public readonly SocialNetsE Network;
		public readonly List<Friend> Friends = new List<Friend>();

		public Action OnNewFriends;
		public Action<SocialNetsE, int, string> OnToken;

		private CompositeDisposable _subscriptions;

		public SocialNetActor(SocialNetsE network)
		{
			Network = network;
			State = StateE.NotInitialized;
		}

		public StateE State { get; private set; }
		public string SocialId { get; private set; }
		public string FirstToken { get; private set; }
		public string SecondToken { get; private set; }

		public bool IsNeedSecondToken
		{
			get { return Network.IsNeedSecondToken(); }
		}

		// Starts following the device's answers; requestStatus asks at once whether the player is signed in.
		public void Init(bool requestStatus)
		{
			Dispose();
			if (Network == SocialNetsE.MobileDevice)
			{
				SocialId = UnityApi.DeviceId;
				State = StateE.AuthorizationDone;
				SetToken(0, SocialId);
				return;
			}

			_subscriptions = new CompositeDisposable();
			_subscriptions.Add(CommandsStreams.External.Subscribe<UsersEvent>(OnUsersEvent));
			_subscriptions.Add(CommandsStreams.External.Subscribe<SocialNetworkDataEvent>(OnSocialNetworkDataEvent));
			if (requestStatus)
				RequestStatus();
		}

		public void RequestStatus()
		{
			State = StateE.WaitAuthorizationStatus;
			UnityApi.GetSocialAuthorizationStatus(Network.GetNetIdMR());
		}

		public void Dispose()
		{
			Utils.DisposeAndSetNull(ref _subscriptions);
		}

		private void OnUsersEvent(UsersEvent msg)
		{
			if (msg.NetId != Network.GetNetIdMR())
				return;

			switch (msg.EventType)
			{
				case UsersEvent.EventTypeE.Authorization:
				case UsersEvent.EventTypeE.AuthorizationStatus:
				case UsersEvent.EventTypeE.Login:
					if (msg.IsLogged || msg.EventType == UsersEvent.EventTypeE.Login)
					{
						State = StateE.NeedGetSocialId;
						UnityApi.GetSocialUserId(Network.GetNetIdMR());
					}
					else
					{
						State = StateE.NotAuthorized;
					}
					break;
				case UsersEvent.EventTypeE.Logout:
					State = StateE.NotAuthorized;
					FirstToken = null;
					SecondToken = null;
					Friends.Clear();
					break;
				case UsersEvent.EventTypeE.UserId:
					SocialId = JsonUtils.JsonGetString("data", msg.Args, null);
					State = StateE.AuthorizationDone;
					FirstToken = null;
					SecondToken = null;
					UnityApi.GetSocialAccessToken(Network.GetNetIdMR());
					if (IsNeedSecondToken)
						UnityApi.GetSocialAccessSecret(Network.GetNetIdMR());
					UnityApi.GetSocialFriendsList(Network.GetNetIdMR());
					break;
				case UsersEvent.EventTypeE.FriendList:
					OnFriendList(msg);
					break;
				case UsersEvent.EventTypeE.Failed:
					if (State == StateE.WaitAuthorizationStatus || State == StateE.NeedGetSocialId)
						State = StateE.Failed;
					break;
			}
		}

		private void OnFriendList(UsersEvent msg)
		{
			var list = JsonUtils.GetList(msg.Args, "data");
			if (list == null)
				return;

			Friends.Clear();
			foreach (var item in list)
			{
				var friend = item as Dictionary<string, object>;
				if (friend == null)
					continue;
				Friends.Add(new Friend(JsonUtils.JsonGetString("id", friend, string.Empty), JsonUtils.JsonGetString("name", friend, string.Empty)));
			}
			if (OnNewFriends != null)
				OnNewFriends();
		}

		// A token answer names no network: it is ours while we wait for that token (asked for at UserId).
		private void OnSocialNetworkDataEvent(SocialNetworkDataEvent msg)
		{
			if (State != StateE.AuthorizationDone)
				return;
			if (msg.EventType == SocialNetworkDataEvent.EventTypeE.AccessToken)
			{
				if (FirstToken == null)
					SetToken(0, msg.Data);
			}
			else if (IsNeedSecondToken && SecondToken == null)
				SetToken(1, msg.Data);
		}

		private void SetToken(int index, string token)
		{
			if (index == 0)
				FirstToken = token;
			else
				SecondToken = token;
			if (OnToken != null)
				OnToken(Network, index, token);
		}
	}
}
