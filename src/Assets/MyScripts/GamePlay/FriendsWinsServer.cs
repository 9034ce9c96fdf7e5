/*
 * Keeps a player's friend list and win counts in step with a friends-wins web server, polled once
 * per frame through Update. Login tokens arrive from social network actors and are stored in
 * MyIds, and any change to them forces a reconnect. Connecting runs an auth request (repeated once
 * as a registration if the server asks), then a login request that supplies the server URL used by
 * later calls. Once connected, Sync sends at most one pending job per call, in the order friend
 * list, new wins, taken wins. Each job keeps a Dirty, Sending or Synced flag. Taken wins are saved
 * to the game through a serialization string.
 */
#define NOQANAL

using System;
using System.Collections.Generic;
using System.Text;
using MiniJSON;
using Assets.Plugins.GameModel;
using Assets.Plugins.Common;
using Assets.Plugins.SocialAspect;

internal class FriendsWinsServer : LogBase
{
	/// <summary>
	/// Connection lifecycle: Connect sets Connecting, a successful login sets Connected, and any
	/// failed connect stage drops back to Disconnected so the next Update retries.
	/// </summary>
	internal enum StateE
	{
		Disconnected,
		Connecting,
		Connected,
		InSync,
	}
	
	public readonly SocialNetActor MobileNetActor;
	public readonly SocialNetActor GameCenterNetActor;
	public readonly SocialNetActor FacebookNetActor;
	
	/// <summary>
	/// Per-job flag: Dirty means data waits to be sent, Sending is set by SyncAtom while a request
	/// is in flight, and Synced means nothing is pending.
	/// </summary>
	public enum SyncStateE
	{
		Dirty = 0,
		Sending,
		Synced,
	}
	private SyncStateE _syncStateFriendsUids = SyncStateE.Synced;
	private SyncStateE _syncStateTakeFriendsWins = SyncStateE.Synced;
	private SyncStateE _syncStateAddWin = SyncStateE.Synced;

	/// <summary>
	/// ConnectAuth sets this to 5 when no tokens are known yet, but only if it is still zero.
	/// </summary>
	float _waitTimeUntilNextTokensQuery = 0f;
	
	/// <summary>
	/// One social network login: SocNet is the network key the server uses, and Token2Name stays
	/// null for networks that need only one token.
	/// </summary>
	public class SocNetId
	{
		public readonly SocialNetsE SocialNet;
		public readonly string SocNet;
		public string Token1;
		public string Token1Name;
		public string Token2;
		public string Token2Name;
		public SocNetId(SocialNetsE socialNet, string socNet)
		{
			SocialNet = socialNet;
			SocNet = socNet;
		}
	}
	/// <summary>
	/// At most one entry per SocNet, because AddMyId replaces any entry with the same key.
	/// </summary>
	private List<SocNetId> MyIds = new List<SocNetId>();

	private string _serverUrl;
	private string _uid;
	private uint _flags;
	private bool _needRegistration;
	/// <summary>
	/// Wins counted locally but not yet confirmed by the server; SyncAddWin moves them into a
	/// request and puts them back if it fails.
	/// </summary>
	private int _addWins;

	/// <summary>
	/// A friend found in a social network; Uid and _wins stay -1 until a server reply matches the
	/// friend's social id.
	/// </summary>
	public class FriendInfo
	{
		public readonly string SocialId;
		public bool TakeWins;
		public bool PlayGame;	//	сгенерирован uid для друга

		private FriendsWinsServer _host;
		/// <summary>
		/// Win count last reported by the server for this friend, -1 while unknown.
		/// </summary>
		internal int _wins = -1;
		public int Uid = -1;

		public FriendInfo(FriendsWinsServer host, string id)
		{
			_host = host;
			SocialId = id;
		}

		/// <summary>
		/// Shows -1 while this friend's wins are being taken or are already recorded in _takenWins,
		/// so the same wins cannot be taken twice.
		/// </summary>
		public int Wins
		{
			get
			{
				if (!TakeWins)
				{
					if (!_host._takenWins.ContainsKey(Uid))
						return _wins;
					else
						return -1;
				}
				else
					return -1;
			}
		}
	}
	private Dictionary<SocialNetsE, List<FriendInfo>> _friends = new Dictionary<SocialNetsE, List<FriendInfo>>();
	/// <summary>
	/// Maps a friend uid to the win count taken from them; it is stored in the save game and
	/// cleared once the server confirms.
	/// </summary>
	private Dictionary<int, int> _takenWins = new Dictionary<int, int>();
	private StateE _state;
	internal StateE State {
		get {
			return _state;
		}
		// Logs only real transitions, so repeated sets of the same state stay silent.
		set {
			if (_state != value)
			{
				Log("=============STATE", _state, ">>", value);
				_state = value;
			}
		}
	}

	/// <summary>
	/// Only mobile and Facebook actors are created here; each actor starts its login at once and
	/// reports tokens back through OnToken.
	/// </summary>
	public FriendsWinsServer()
	{
		LogAction = LoggerSocialAspect;
		_logPrefix = LogPrefix;
		_ignoreLogPredicate = () => { return true; };
		Log("constructor");
		State = StateE.Disconnected;
		SyncStateFriendsUids = SyncStateE.Synced;
		SyncStateTakeFriendsWins = SyncStateE.Synced;
		SyncStateAddWin = SyncStateE.Synced;
		
		MobileNetActor = CreateSocialNetActor(SocialNetsE.MobileDevice);
		FacebookNetActor = CreateSocialNetActor(SocialNetsE.Facebook);
	}
	
	public string ServerUrl {
		get {
			return _serverUrl;
		}
	}
	
	public SocNetId FindMyId(string socnet)
	{
		return MyIds.Find(x=>x.SocNet == socnet);
	}
	
	/// <summary>
	/// Replaces the stored entry for the same network and drops to Disconnected, so the next Update
	/// reconnects with the new tokens.
	/// </summary>
	public void AddMyId(SocNetId id)
	{
		Log("ADDMYID", id.SocNet, id.Token1, id.Token2);
		var foundId = MyIds.Find(x=>x.SocNet == id.SocNet);
		if (foundId != null)
			MyIds.Remove(foundId);
		MyIds.Add(id);
		
		State = StateE.Disconnected;
	}

	public SyncStateE SyncStateFriendsUids
	{
		get { return _syncStateFriendsUids; }
		private set
		{
			SyncStateSetImpl(ref _syncStateFriendsUids, value, "_syncStateFriendsUids");
		}
	}
	public SyncStateE SyncStateTakeFriendsWins
	{
		get {return _syncStateTakeFriendsWins;}
		private set
		{
			SyncStateSetImpl(ref _syncStateTakeFriendsWins, value, "_syncStateTakeFriendsWins");
		}
	}
	public SyncStateE SyncStateAddWin
	{
		get {return _syncStateAddWin;}
		private set
		{
			SyncStateSetImpl(ref _syncStateAddWin, value, "_syncStateAddWin");
		}
	}

	internal void Disconnect()
	{
		State = StateE.Disconnected;
	}
	
	/// <summary>
	/// Wires one network actor to this server: new friends are added and a friend-list sync is
	/// queued, and tokens become a SocNetId only once every token the network needs is non-empty.
	/// </summary>
	private SocialNetActor CreateSocialNetActor(SocialNetsE network)
	{
		SocialNetActor actor = new SocialNetActor(network);
		actor.OnNewFriends = () => {
			Log("OnNewFriends");
			var netserverid = network.GetNetIdServer();
			foreach (var frd in actor.Friends)
				AddFriend(network, frd.Id);
			GetFriendsWins();
		};
		// Tokens for another network are ignored; for example, a network that needs a second token
		// stays incomplete until both FirstToken and SecondToken are set.
		actor.OnToken = (pNetwork, tokenIndex, token) => {
			if (network == pNetwork) {
				bool complete = false;
				if (actor.IsNeedSecondToken)
					complete = !string.IsNullOrEmpty(actor.FirstToken) && !string.IsNullOrEmpty(actor.SecondToken);
				else
					complete = !string.IsNullOrEmpty(actor.FirstToken);
				
				if (complete) {
					var sni = new SocNetId(pNetwork, network.GetNetIdServer()); {
						sni.Token1 = actor.FirstToken;
						sni.Token1Name = network.GetServerFirstTokenId();
						sni.Token2 = actor.SecondToken;
						sni.Token2Name = network.GetServerSecondTokenId();
					}
					AddMyId(sni);
				}
			}
		};
		actor.Init(true);
		return actor;
	}

	/// <summary>
	/// Sends a debug_add_win request that adds 3 wins to the Uid of the first friend in the list
	/// returned by FirstOrDefaultValue, and calls onSuccess only after a server reply.
	/// </summary>
	internal void AddWinToAllFriends(Action onSuccess)
	{
		var requestText = Utils.F(@"{{ ""action"":""debug_add_win"", ""data"" : {{ ""to_uid"" : ""{1}"", ""count"":{2} }}, {0}  }}"
		                              , UidAuthJsonText()
		                              , _friends.FirstOrDefaultValue()[0].Uid
		                              , 3
		                          );
		var t = GetRequestThread();
		t.Url = _serverUrl;
		t.OnError = (x) => {
			Log("AddWinToAllFriends failed", x);
		};
		t.OnSuccess = x => {
			Log("AddWinToAllFriends success", x, "REQUEST", requestText);
			onSuccess();
			return null;
		};
		t.Start(requestText, HttpRequestInThread.ModeE.SingleShot);
	}

	/// <summary>
	/// Returns the existing FriendInfo when the social id is already known, so duplicates are not
	/// added; only a new friend marks the friend list Dirty.
	/// </summary>
	public FriendInfo AddFriend(SocialNetsE socialNetId, string socialFriendId)
	{
		List<FriendInfo> network;
		if (!_friends.TryGetValue(socialNetId, out network))
		{
			network = new List<FriendInfo>();
			_friends.Add(socialNetId, network);
		}
		bool newone = false;
		var fi = network.Find(x=>x.SocialId == socialFriendId);
		if (fi == null)
		{
			fi = new FriendInfo(this, socialFriendId);
			network.Add(fi);
			newone = true;
		}
		
		Log("AddFriend", newone, socialNetId, socialFriendId);
		if (newone)
			GetFriendsWins();
		return fi;
	}
	
	/// <summary>
	/// Batch form of AddFriend that queues at most one friend-list sync, and only if at least one
	/// id was new.
	/// </summary>
	public void AddFriends(SocialNetsE socialNetId, List<string> socialFriendsIds)
	{
		List<FriendInfo> network;
		if (!_friends.TryGetValue(socialNetId, out network))
		{
			network = new List<FriendInfo>();
			_friends.Add(socialNetId, network);
		}
		bool newOne = false;
		foreach (var socialFriendId in socialFriendsIds)
		{
			var fi = network.Find(x=>x.SocialId == socialFriendId);
			if (fi == null)
			{
				network.Add(new FriendInfo(this, socialFriendId));
				newOne = true;
			}
		}
		
		Log("AddFriends", newOne, socialNetId, socialFriendsIds.Count);
		if (newOne)
			GetFriendsWins();
	}
	
	/// <summary>
	/// Only marks the job; the request itself goes out on a later Sync while Connected.
	/// </summary>
	public void GetFriendsWins()
	{
		SyncStateFriendsUids = SyncStateE.Dirty;
	}
	
	/// <summary>
	/// Must be called regularly, because connecting and every sync job advance only here.
	/// </summary>
	public void Update()
	{
		Sync();
	}
	
	/// <summary>
	/// Reports only the connection and the taken-wins job; pending friend-list or add-win jobs are
	/// not checked.
	/// </summary>
	public bool IsFullSynced
	{
		get {
			return State == StateE.Connected && SyncStateTakeFriendsWins == SyncStateE.Synced;
		}
	}
	
	public FriendInfo FindFriend(Func<SocialNetsE, FriendInfo, bool> pred)
	{
		foreach (var netKVP in _friends)
		{
			var fi = netKVP.Value.Find(x => pred(netKVP.Key, x));
			if (fi != null)
				return fi;
		}
		return null;
	}
	
	private void ForeachFriend(Action<FriendInfo> action)
	{
		foreach (var netKVP in _friends)
			foreach (var fi in netKVP.Value)
				action(fi);
	}
	
	public FriendInfo GetFriend(SocialNetsE netId, string socialId)
	{
		var net = GetFriends(netId);
		if (net != null)
			return net.Find(a=>a.SocialId == socialId);
		return null;
	}
	
	public List<FriendInfo> GetFriends(SocialNetsE netId)
	{
		List<FriendInfo> net;
		if (_friends.TryGetValue(netId, out net))
			return net;
		return null;
	}

	/// <summary>
	/// Marks a friend's wins as taken, records them in _takenWins, queues the server sync and saves
	/// the game; returns false without changes if any check fails.
	/// </summary>
	public bool TakeFriendWins(FriendInfo friendInfo)
	{
		if (friendInfo.Uid <= 0)
		{
			Log("TakeFriendWins failed friendInfo.Uid : ", friendInfo);
			return false;
		}
		if (friendInfo.Wins <= 0)
		{
			Log("TakeFriendWins failed friendInfo.Wins <= 0 : ", friendInfo);
			return false;
		}
		if (friendInfo.TakeWins)
		{
			Log("TakeFriendWins failed friendInfo.TakeWins : ", friendInfo);
			return false;
		}
		// Because Wins is -1 whenever the uid is already in _takenWins, the earlier Wins check
		// rejects those friends, so the Add below never meets a duplicate key.
		if (_takenWins.ContainsKey(friendInfo.Uid) &&
		    _takenWins[friendInfo.Uid] >= friendInfo.Wins)
		{
			Log("TakeFriendWins failed _takenWins.ContainsKey(friendInfo.Uid) && _takenWins[friendInfo.Uid] >= friendInfo.Wins : ", _takenWins[friendInfo.Uid], friendInfo.Wins, friendInfo);
			return false;
		}
		_takenWins.Add(friendInfo.Uid, friendInfo.Wins);
		friendInfo.TakeWins = true;
		SyncStateTakeFriendsWins = SyncStateE.Dirty;
		Log("TakeFriendWins", friendInfo.Uid);
		ModelGame.I.SaveGame();
		return true;
	}

	/// <summary>
	/// Calls made during a send are counted too, because SyncAddWin subtracts only the count it
	/// sent.
	/// </summary>
	public void AddWin()
	{
		++_addWins;
		SyncStateAddWin = SyncStateE.Dirty;
	}

	/// <summary>
	/// Builds a request listing friend uids as strings, skipping friends whose Uid is not positive
	/// and those the filter rejects; for example, uids 2 and 7 give "friends" : ["2","7"].
	/// </summary>
	private string RequestTextAllFriendsUids(string actionName, Predicate<FriendInfo> filter = null)
	{
		StringBuilder builder = new StringBuilder(4096);
		builder.Append("{\"action\":\"" + actionName + "\"," + UidAuthJsonText() + ", \"data\" : { \"friends\" : [");
		bool fFirstNetwork = true;
		foreach (var net in _friends)
		{
			foreach (var friend in net.Value)
			{
				if (friend.Uid > 0)
				{
					bool send = true;
					if (filter != null)
						send = filter(friend);
					if (send)
					{
						if (!fFirstNetwork)
							builder.Append(",");
						builder.Append("\"" + friend.Uid + "\"");
						fFirstNetwork = false;
					}
				}
			}
		}
		builder.Append("]}}");
		
		return builder.ToString();
	}
	
	/// <summary>
	/// Builds a request whose friends object maps each network's server id to an array of that
	/// network's social ids.
	/// </summary>
	private string RequestTextAllFriendsSocialIds(string actionName)
	{
		StringBuilder builder = new StringBuilder(4096);
		builder.Append("{\"action\":\"" + actionName + "\"," + UidAuthJsonText() + ", \"data\" : { \"friends\" : {");
		bool fFirstNetwork = true;
		foreach (var net in _friends)
		{
			if (!fFirstNetwork)
				builder.Append(", ");
			builder.Append(Utils.F(" \"{0}\" : [ ", net.Key.GetNetIdServer()));
			
			bool fFirstFiend = true;
			foreach (var friend in net.Value)
			{
				if (!fFirstFiend)
					builder.Append(",");
				fFirstFiend = false;
				builder.Append("\"" + friend.SocialId + "\"");
			}
			builder.Append("]");
			fFirstNetwork = false;
		}
		builder.Append("}}}");
		
		return builder.ToString();
	}

	/// <summary>
	/// The request is sent to _serverUrl, which only a successful login sets.
	/// </summary>
	private void SingleShotRequest(string requestText, Action<string> onSuccess, Action<string> onError)
	{
		var t = GetRequestThread();
		t.OnError = onError;
		t.OnSuccess = (x) => {
			onSuccess(x);
			return null;
		};
		t.Url = _serverUrl;
		Log("SingleShotRequest", _serverUrl, requestText);
		t.Start(requestText, HttpRequestInThread.ModeE.SingleShot);
	}
	
	private HttpRequestInThread GetRequestThread()
	{
		return new HttpRequestInThread();
	}
	
	/// <summary>
	/// Writes each taken entry as "uid,wins;", so {5:3, 9:1} becomes "5,3;9,1;".
	/// </summary>
	public string SerializationString()
	{
		StringBuilder bldr = new StringBuilder();
		foreach (var kvp in _takenWins)
		{
			bldr.Append(kvp.Key.ToString());
			bldr.Append(",");
			bldr.Append(kvp.Value.ToString());
			bldr.Append(";");
		}
		Log("SS", bldr.ToString());
		return bldr.ToString();
	}

	/// <summary>
	/// Reverses SerializationString: entries that do not split into two parts, do not parse, or
	/// have a uid or win count that is not positive are skipped. A repeated uid makes
	/// Dictionary.Add throw.
	/// </summary>
	public void SetSerializationString(string text)
	{
		Log("SSS", text);
		_takenWins.Clear();
		string[] kvps = text.Split(new char[]{';'}, StringSplitOptions.RemoveEmptyEntries);
		foreach (var kvp in kvps)
		{
			string[] keyValue = kvp.Split(new char[]{','}, StringSplitOptions.RemoveEmptyEntries);
			int key = -1;
			int value = 0;
			if (keyValue.Length == 2 &&
			    int.TryParse(keyValue[0], out key) &&
			    int.TryParse(keyValue[1], out value) &&
			    key > 0 && 
			    value > 0)
			{
				Log("TAKEN", key, value);
				_takenWins.Add(key, value);
			}
		}
	}

	/// <summary>
	/// Sends friend_take_wins for friends marked TakeWins, but issues a request only when one of
	/// them still has wins above zero; otherwise the job is marked Synced at once.
	/// </summary>
	private void SyncFriendsTakeWins()
	{
		//	если все wins = 0, то запрос не делаем
		bool hasAny = false;
		var takenWins = new List<int>();
		// The filter sends every TakeWins friend, while hasAny and takenWins collect only those
		// with wins left, and only those are zeroed and released on success.
		var requestText = RequestTextAllFriendsUids("friend_take_wins", x => {
			if (x.TakeWins && x._wins > 0)
			{
				hasAny = true;
				takenWins.AddUnique(x.Uid);
			}
			return x.TakeWins;
		});
		if (hasAny)
		{
			SingleShotRequest(requestText, (x=>{
				//взяли, стоп
				SyncStateTakeFriendsWins = SyncStateE.Synced;
				ForeachFriend(z=>{
					if (takenWins.Contains(z.Uid))
						z._wins = 0;
				});
				AddActionRemoveTaken(takenWins);
				Log("SyncFriendsTakeWins success " + x + " REQUEST " + requestText);
			}), (errorMsg=>{
				SyncStateTakeFriendsWins = SyncStateE.Dirty;
				Log("SyncFriendsTakeWins failed " + errorMsg);
			}));
		}
		else
		{
			Log("SyncFriendsTakeWins success NO FRIENDS WITH WINS " + requestText);
			SyncStateTakeFriendsWins = SyncStateE.Synced;
		}
	}

	/// <summary>
	/// Clears TakeWins and the _takenWins entries inside a queued game action and saves the game,
	/// so the change is applied by ModelGame; nothing is queued for an empty list or without a
	/// ModelGame instance.
	/// </summary>
	void AddActionRemoveTaken(List<int> list)
	{
		if (ModelGame.I != null && list.Count > 0)
		{
			ModelGame.I.AddAction(new ActionD(
				() => {
				foreach (var x in list)
				{
					ForeachFriend(z=>{
						if (z.Uid == x)
							z.TakeWins = false;
					});
					_takenWins.Remove(x);
				}
				ModelGame.I.SaveGame();
			}));
		}
	}

	/// <summary>
	/// Sends friend_take_wins for every TakeWins friend, with no empty check and no local cleanup.
	/// </summary>
	private void SyncTakeFriendsWins()
	{
		var requestText = RequestTextAllFriendsUids("friend_take_wins");
		SingleShotRequest(requestText, (x=>{
			//взяли, стоп
			SyncStateTakeFriendsWins = SyncStateE.Synced;
			Log("SyncTakeFriendsWins success " + x + " REQUEST " + requestText);
		}), (errorMsg=>{
			Log("SyncTakeFriendsWins failed " + errorMsg);
		}));
	}
	
	void SyncFriendsList()
	{
	}
	
	/// <summary>
	/// Sends every friend's social id per network as friend_list; the reply fills in uids and wins
	/// through ProcessFriendsList. With no friends at all the job is marked Synced and no request
	/// is sent.
	/// </summary>
	void SyncFriendsUids()
	{

		StringBuilder builder = new StringBuilder(4096);
		bool hasFriend = false;
		builder.Append("{\"action\":\"friend_list\"," + UidAuthJsonText() + ", \"data\" : { \"friends\" : { ");
		bool fFirstNetwork = true;
		foreach (var net in _friends)
		{
			if (!fFirstNetwork)
				builder.Append(",");
			builder.Append(Utils.F(" \"{0}\" : [ ", net.Key.GetNetIdServer()));
			
			bool fFirstFiend = true;
			foreach (var friend in net.Value)
			{
				if (!fFirstFiend)
					builder.Append(",");
				builder.Append("\"" + friend.SocialId + "\"");
				hasFriend = true;
				fFirstFiend = false;
			}
			builder.Append("]");
			fFirstNetwork = false;
		}
		builder.Append("}}}");
		if (hasFriend)
		{
			var t = GetRequestThread();
			t.OnError = (errorMsg=>{
				SyncStateFriendsUids = SyncStateE.Dirty;
				Log("SyncFriendsUids failed " + errorMsg);
			});
			var requestText = builder.ToString();
			Utils.LogWarning("SyncFriendsUids", requestText);
			t.OnSuccess = x => {
				if (x != null)
					ProcessFriendsList(x);
				SyncStateFriendsUids = SyncStateE.Synced;
				Log("SyncFriendsUids success " + requestText + " ANSWER " + x);
				return null;
			};
			t.Url = _serverUrl;
			t.Start(requestText, HttpRequestInThread.ModeE.SingleShot);
		}
		else
		{
			SyncStateFriendsUids = SyncStateE.Synced;
		}
	}
	

	/// <summary>
	/// Takes all pending wins into one request; for example, with 2 pending the request carries
	/// count 2 and _addWins becomes 0.
	/// </summary>
	void SyncAddWin()
	{
		int preCount = _addWins;
		_addWins -= preCount;
		
		var requestText = "{\"action\":\"friend_add_win\"," + UidAuthJsonText() + ", \"data\" : { \"count\":" + preCount.ToString() + " }}";
		// If more wins arrived during the send, AddWin has already marked the job Dirty, so Synced
		// is set only when nothing new is waiting.
		SingleShotRequest(requestText, (x=>{
			//отослали, стоп
			if (_addWins <= 0)
			{
				_addWins = 0;
				SyncStateAddWin = SyncStateE.Synced;
			}
			Log("SyncAddWin success " + requestText + " ANSWER " + x);
		}), (errorMsg=>{
			// Returns the sent wins to the counter, so they are resent with any new ones.
			_addWins += preCount;
			SyncStateAddWin = SyncStateE.Dirty;
			Log("SyncAddWin failed " + errorMsg);
		}));
	}

	/// <summary>
	/// Each data value carries uid, wins and a socialid map keyed by network server id; a friend
	/// matched by network and social id gets that uid and win count.
	/// </summary>
	private void ProcessFriendsList(string jsonText)
	{
		var json = (Dictionary<string, object>)Json.Deserialize(jsonText);
		Invs.Inv(JsonUtils.JsonGetInt("status", json) == 1, "JsonUtils.JsonGetInt('status', json) == 1 in ProcessFriendsList", jsonText);
		var data = JsonUtils.JsonGetHashtable("data", json);
		Utils.LogWarning("ProcessFriendsList", jsonText);
		foreach (Dictionary<string, object> kvp in data.Values)
		{
			int uid = JsonUtils.JsonGetInt("uid", kvp);
			int wins = JsonUtils.JsonGetInt("wins", kvp);
			var socialIdsHash = JsonUtils.JsonGetHashtable("socialid", kvp);
			// Each network the player has friends in is checked separately, so one server user can
			// match friends in several networks.
			foreach (var netId in _friends.Keys)
			{
				object socialIdObj = null;
				if (socialIdsHash.TryGetValue(netId.GetNetIdServer(), out socialIdObj))
				{
					string socialId = socialIdObj as string;
					if (socialId != null)
					{
						var ffr = FindFriend(netId, socialId);
						if (ffr != null)
						{
							ffr.PlayGame = true;
							ffr.Uid = uid;
							ffr._wins = wins;
						}
						else
							Utils.LogWarning("E3", uid, wins, socialIdsHash);	//приходит, если друг с именем играет и мы сами тоже с ним играли, так как получили его друзей после того как он сгенерил uid
					}
					else
						Utils.LogWarning("E2", uid, wins, socialIdsHash);
				}
				else
					Utils.LogWarning("E1", uid, wins, socialIdsHash);
			}
		}
	}

	/// <summary>
	/// The data object maps uid strings to win counts; known friends get the new count. A taken
	/// entry whose recorded count is below the server count is queued for release.
	/// </summary>
	private void ProcessFriendsWins(string jsonText)
	{
		Utils.LogWarning("ProcessFriendsWins", jsonText);

		if (string.IsNullOrEmpty(jsonText))
			return;
		var json = (Dictionary<string, object>)Json.Deserialize(jsonText);
		Invs.Inv(JsonUtils.JsonGetInt("status", json) == 1, "JsonUtils.JsonGetInt('status', json) == 1 in ProcessFriendsWins", jsonText);
		//{ "data": { "10": 1, "17" : 0}}
		var data = JsonUtils.JsonGetHashtable("data", json);
		var takenWinsToStopServer = new List<int>();
		foreach (var kvp in data)
		{
			int uid = int.Parse(kvp.Key);
			var friend = FindFriend((s,x) => x.Uid == uid);
			int wins = JsonUtils.JsonGetInt(kvp.Key, data);
			if (friend != null)
			{
				friend.PlayGame = true;
				friend._wins = wins;
			}
			if (_takenWins.ContainsKey(uid) &&
			    _takenWins[uid] < wins)
				takenWinsToStopServer.Add(uid);
		}
		
		AddActionRemoveTaken(takenWinsToStopServer);
	}

	private FriendInfo FindFriend(SocialNetsE networkId, string socialId)
	{
		if (socialId != null)
		{
			List<FriendInfo> friends = null;
			if (_friends.TryGetValue(networkId, out friends))
			{
				var ff = friends.Find(x=>x.SocialId == socialId);
				if (ff != null)
				{
					return ff;
				}
			}
		}
		return null;
	}
	
	/// <summary>
	/// Does nothing until the game has a GameGuid, since every auth request sends it as the device
	/// id.
	/// </summary>
	private void Connect()
	{
		if (ModelGame.I.GameGuid == null)
			return;

		State = StateE.Connecting;
		_needRegistration = false;
		ConnectAuth(
			() => {
				if (_needRegistration)
					ConnectAuth(() => {ConnectLogin();});
				else
					ConnectLogin();
			});
	}
	
	/// <summary>
	/// Runs one HTTP step of connecting: an exception while building the request or parsing the
	/// reply, or a request error, sets Disconnected. onSuccess runs only after processRespond
	/// succeeds.
	/// </summary>
	private void DoConnectStage(string stageName, string url
	                            , Func<string> getRequestText
	                            , Action<string> processRespond
	                            , Action onSuccess)
	{
		var t = GetRequestThread();
		t.Url = url;
		string requestText = null;
		try
		{
			requestText = getRequestText();
		}
		catch (Exception exx)
		{
			State = StateE.Disconnected;
			Log(stageName + " getRequestText error : " + exx.Message);
			return;
		}
		Log("DoConnectStage " + stageName + " " + url + " text " + requestText);
		t.OnSuccess = (x) => {
			try {
				processRespond(x);
			}
			catch (Exception exx) {
				State = StateE.Disconnected;
				Log(stageName + " respond parse error : " + exx.Message + " RESPOND = " + x);
				return null;
			}
			Log(stageName + " success " + x);
			onSuccess();
			return null;
		};
		t.OnError = (errorMsg) => {
			State = StateE.Disconnected;
			Log(stageName + " error : " + errorMsg);
		};
		t.Start(requestText, HttpRequestInThread.ModeE.SingleShot);
	}

	/// <summary>
	/// Stores the server_url that SingleShotRequest and the other sync requests use after login.
	/// </summary>
	private void ProcessLoginData(string jsonText)
	{
		
		var json = (Dictionary<string, object>)Json.Deserialize(jsonText);
		Invs.Inv(
			JsonUtils.JsonGetInt("status", json) == 1, "JsonUtils.JsonGetInt('status', json) == 1 in ProcessLoginData", jsonText);
		_serverUrl = JsonUtils.JsonGet<string>("server_url", json);
		Invs.Inv(!string.IsNullOrEmpty(_serverUrl), string.IsNullOrEmpty(_serverUrl));
	}

	/// <summary>
	/// Returns a JSON fragment without braces, of the form "uid" : "&lt;uid&gt;" , "auth" : {
	/// &lt;tokens&gt; }, for splicing into request objects.
	/// </summary>
	private string UidAuthJsonText()
	{
		return string.Format(@" ""uid"" : ""{1}"" , ""auth"" : {{ {0} }} "
		                     , TokensJsonText()
		                     , _uid
		);

	}
	/// <summary>
	/// The login request sends the uid learned during auth; on success the state becomes Connected
	/// and one sync job starts at once.
	/// </summary>
	private void ConnectLogin()
	{
		Log("UUUUUUUUUUUUUUUUiiiiiiiiiiii");
		DoConnectStage ("ConnectLogin", AuthUrl, ()=>{
			return string.Format(@"{{ ""action"" : ""login"", {0}}}"
			                     , UidAuthJsonText()
			                     );
		}, ProcessLoginData, ()=>{
				State = StateE.Connected;
				Sync();
		});
	}

	/// <summary>
	/// Without any stored login tokens, the state stays Disconnected and no request is sent. When
	/// _needRegistration is set, the request adds a register action and the device country.
	/// </summary>
	private void ConnectAuth(Action onSuccess)
	{
		if (MyIds.Count == 0)
		{
			State = StateE.Disconnected;
			if (_waitTimeUntilNextTokensQuery == 0f)
				_waitTimeUntilNextTokensQuery = 5f;
			return;
		}
		
		DoConnectStage ("ConnectAuth", AuthUrl
		                , () => {
			var actionNode = string.Empty;
			if (_needRegistration)
				actionNode = Utils.F(@", ""action"" : ""register"", ""country"" : ""{0}"" ", UnityApi.Country);
			var requre = string.Format(@"{{ ""auth"" : {{ {0} {2} }} {1}  }}"
			                           , TokensJsonText()
			                           , actionNode
			                           , " "
			);
			return requre;
		}
		                , ProcessAuthData, onSuccess);
	}

	/// <summary>
	/// Always starts with the guid entry, so each social id entry after it is written with a
	/// leading comma separator.
	/// </summary>
	private string TokensJsonText()
	{
		StringBuilder tokens = new StringBuilder(1024);
		string mobileDevToken = null;
		tokens.Append("\"guid\" : { \"device_id\" : \"" + ModelGame.I.GameGuid + "\"}");
		bool fFirst = false;
		foreach (var myId in MyIds)
		{
			if (!fFirst)
				tokens.Append(", ");
			tokens.Append(string.Empty + '"' + myId.SocNet + "\" : {");
			tokens.Append("\"" + myId.Token1Name + "\" : \"" + myId.Token1 + "\"");
			if (myId.Token2Name != null)
			{
				tokens.Append(", \"" + myId.Token2Name + "\" : \"" + myId.Token2 + "\"");
			}
			else
				mobileDevToken = myId.Token1;
			tokens.Append("}");
			fFirst = false;
		}
		return tokens.ToString();
	}
	
	public string GetTokensJsonText()
	{
		return "{" + TokensJsonText() + "}";
	}
	
	/// <summary>
	/// A reply with action register only sets _needRegistration, which makes Connect run auth
	/// again. Otherwise it takes the first user with a non-empty uid from the users map, and the
	/// flags of that user.
	/// </summary>
	private void ProcessAuthData(string text)
	{
		//{"users":{"androidtcor":{"uid":"2","flags":"0"}}}
		//{"action": "register", status: 1, "message": ""}
		var json = (Dictionary<string, object>)Json.Deserialize(text);
		var action = JsonUtils.JsonTryGet<string>("action", json, null);
		if (action != null && action == "register")
		{
			Invs.Inv(!_needRegistration, "!_needRegistration");
			_needRegistration = true;
		}
		else
		{
			var usersJson = JsonUtils.JsonGetHashtable("users", json);
			Invs.Inv(usersJson != null, "usersJson != null", text);
			string uid = null;
			string flags = null;
			foreach (Dictionary<string, object> userJsonKVP in usersJson.Values)
			{
				uid = JsonUtils.JsonGet<string>("uid", userJsonKVP);
				flags = JsonUtils.JsonGet<string>("flags", userJsonKVP);

				if (!string.IsNullOrEmpty(uid))
					break;
			}
			Invs.Inv(!string.IsNullOrEmpty(uid), "!string.IsNullOrEmpty(uid)");
			_uid = uid;
			if (!string.IsNullOrEmpty(flags))
				_flags = uint.Parse(flags);
		}
	}

	public string UserId {
		get { return _uid; }
	}
	
	/// <summary>
	/// Tests bit 0x10 of the flags from the last auth reply.
	/// </summary>
	public bool IsAdmin {
		get {
			return (_flags & 0x10) != 0;
		}
	}

	private string AuthUrl {
		get {
			return ModelGame.Pathes.FriendsUrl;
		}
	}
	
	/// <summary>
	/// While Connected, it starts at most one job per call. A job in the Sending state blocks all
	/// jobs after it in the order friend list, add wins, take wins.
	/// </summary>
	private void Sync()
	{
		if (_state == StateE.Disconnected)
			Connect();
		if (_state == StateE.Connected)
		{
			if (SyncStateFriendsUids != SyncStateE.Synced)
			{
				if (SyncStateFriendsUids == SyncStateE.Dirty)
				{
					SyncAtom("SyncFriendsUids", ref _syncStateFriendsUids, SyncFriendsUids);
				}
			}
			else if (SyncStateAddWin != SyncStateE.Synced)
			{
				if (SyncStateAddWin == SyncStateE.Dirty)
				{
					SyncAtom("SyncAddWins", ref _syncStateAddWin, SyncAddWin);
				}
			}
			else if (SyncStateTakeFriendsWins != SyncStateE.Synced)
			{
				if (SyncStateTakeFriendsWins == SyncStateE.Dirty)
				{
					SyncAtom("SyncStateTakeFriendsWins", ref _syncStateTakeFriendsWins, SyncFriendsTakeWins);
				}
			}
		}
	}

	/// <summary>
	/// Sets the job to Sending before running it; if the action throws, the job goes back to Dirty
	/// and is retried on a later Sync.
	/// </summary>
	private void SyncAtom(string atomName, ref SyncStateE syncState, Action syncAction)
	{
		Log("STARTATOM " + atomName);
		syncState = SyncStateE.Sending;
		try
		{
			syncAction();
		}
		catch (Exception exx)
		{
			syncState = SyncStateE.Dirty;
			Log(atomName + " error " + exx.Message);
		}
	}
	
	private string LogPrefix()
	{
		return "FRIENDSWINSSERVER";
	}

	internal string Uid {
		get { return _uid; }
	}

	/// <summary>
	/// Returns false when the uid is unset or does not parse as an int.
	/// </summary>
	internal bool IsUid(int uid)
	{
		if (!string.IsNullOrEmpty(_uid))
		{
			int _iuid = 0;
			if (int.TryParse(_uid, out _iuid))
				return _iuid == uid;
		}
		return false;
	}

	/// <summary>
	/// The state is passed by reference so the same setter serves all three job flags.
	/// </summary>
	void SyncStateSetImpl(ref SyncStateE state, SyncStateE value, string stateName)
	{
		state = value;
	}

	/// <summary>
	/// Uses Wins, so taken friends show wins=-1 here.
	/// </summary>
	private void DumpFriendsToLog()
	{
		foreach (var fr in _friends)
			foreach (var frd in fr.Value)
				Log("  AA " + fr.Key + " uid=" + frd.Uid + " wins=" + frd.Wins + " socialid=" + frd.SocialId);
	}
}
