using System.Collections.Generic;

namespace Evolution.Protocols.External
{
	/// <summary>An answer of a social network from the device (IOSCallbacks). ArgsText is what the device
	/// sent: a JSON object {"socialId": network, "action": the call answered, "error": text,
	/// "data": the answer (user id, picture, friend list, logged in or not)}; Args is that object.</summary>
	public sealed class UsersEvent : Command
	{
		public enum EventTypeE
		{
			Authorization,
			AuthorizationStatus,
			Login,
			Logout,
			Failed,
			UserId,
			UserName,
			UserPicture,
			FriendList,
			Invalidate,
		}

		public readonly EventTypeE EventType;
		public readonly string ArgsText;
		public readonly Dictionary<string, object> Args;

		public UsersEvent(EventTypeE eventType, string argsText)
		{
			EventType = eventType;
			ArgsText = argsText;
			Args = (string.IsNullOrEmpty(argsText) ? null : MiniJSON.Json.Deserialize(argsText) as Dictionary<string, object>)
				?? new Dictionary<string, object>();
		}

		/// <summary>The social network (UnityApi.SocialNetsName).</summary>
		public string NetId
		{
			get { return Get("socialId"); }
		}

		/// <summary>The device call that is answered (e.g. "IOSCallNetworkPublishToWall").</summary>
		public string Action
		{
			get { return Get("action"); }
		}

		public string Error
		{
			get { return Get("error"); }
		}

		/// <summary>Whether the user is signed in to the network (the data of an authorization answer).</summary>
		public bool IsLogged
		{
			get
			{
				object data;
				if (!Args.TryGetValue("data", out data) || data == null)
					return false;
				if (data is bool)
					return (bool)data;
				var text = data.ToString();
				return text == "1" || text.ToLowerInvariant() == "true";
			}
		}

		private string Get(string key)
		{
			object value;
			return Args.TryGetValue(key, out value) && value != null ? value.ToString() : null;
		}
	}
}
