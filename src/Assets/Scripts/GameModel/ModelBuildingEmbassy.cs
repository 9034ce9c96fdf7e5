/*
 * Models the embassy building. It tracks the player's social-network login and own user id, keeps
 * a friend list and loads friend photos one at a time, and lets the player trade a friend's
 * collected wins for a reward, with a daily limit. Native social calls go out through UnityApi,
 * and the answers come back as UsersEvent messages; OnUsersEvent sends each one to a handler that
 * stores the result and starts the next request, so one sync runs auth status, user id, friend
 * list and then friend wins. Each open step is counted in a shared reference table, and
 * EmbassyEvent messages mark the start and end of the whole chain. OnUpdate drives a delayed sync
 * and polls the friend-wins server with a timeout, while the static Write and Read save and
 * restore the community, victories and gift-icon state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Plugins.Common;
using static Assets.Plugins.Common.UnityApi;
using Assets.Plugins.Evolution.Logging;
using Assets.Plugins.GameModel;
using Assets.Plugins.SocialAspect;
using Evolution.Protocols.External;
using Evolution.Protocols.Locations;
using ServerData;
using UnityEngine;
using Yarx;
using Yarx.Collections;
using Yarx.Subjects;

namespace Evolution.GameModel
{

    /// <summary>
    /// The embassy.
    /// </summary>
    internal class ModelBuildingEmbassy : ModelBuilding
    {
        /// <summary>
        /// Count of open requests per key, where a key is one of the cRef prefixes joined with a
        /// network id. The sync counts as running while any count is above zero.
        /// </summary>
        private Dictionary<string, int> _syncRef = new Dictionary<string, int>();

        /// <summary>
        /// Login state per network id, set by the status, login and logout handlers. A network with
        /// no entry reads as logged out in IsNetLogin.
        /// </summary>
        private Dictionary<string, bool> _netStatus = new Dictionary<string, bool>();

        /// <summary>
        /// The player's own user id on each network, filled by OnUserId. GetUserId returns null for
        /// a network with no entry.
        /// </summary>
        private Dictionary<string, string> _userId = new Dictionary<string, string>();

        /// <summary>
        /// The cRef constants are key prefixes for _syncRef, one per kind of request, so the same
        /// kind of request on different networks is counted separately.
        /// </summary>
        private const string cRefUserId = "userId";

        private const string cRefNetStatus = "netStatus";

        private const string cRefFriendList = "friendList";
        private const string cRefFriendsInfo = "friendsInfo";

        private const int cFriendsMaxCount = 10;

        /// <summary>
        /// Whether the player has bought the right to collect friends' wins; set only by
        /// BuyAllowGetFriendsVictoriesAllow's purchase path or by Read.
        /// </summary>
        public readonly UnityBehavior<bool> GiveFriendsVictoriesAllow = new UnityBehavior<bool>(false);
        /// <summary>
        /// Number of friend-win rewards taken today. TakeBonusFriend compares it with
        /// GiveFriendsVictoriesMaxCount, and OnDateChanged resets it to 0.
        /// </summary>
        public readonly UnityBehavior<int> GiveFriendsVictoriesCount = new UnityBehavior<int>(0);

        private const string JSON_COMMUNITY_VISITED = "communityVisited";

        #region Constants

        /// <summary>
        /// The JSON_ constants are the save keys used by Write and Read, and both must use the same
        /// strings.
        /// </summary>
        private const string JSON_GIVE_FRIENDS_VICTORIES_ALLOW = "gfvallow";

        private const string JSON_GIVE_FRIENDS_VICTORIES_GIVEN_COUNT = "gfvgiven_count";
        private const string JSON_GIFTS_ICON_SHOW = "gift_icon_show";
        #endregion

        #region Fields

        /// <summary>
        /// True if successful sinch
        /// </summary>
        private bool _syncSuccess;

        /// <summary>
        /// The synch time.
        /// </summary>
        private float _syncTime;
        /// <summary>
        /// Seconds left to wait for the friend-wins server, set to 10 by RequestFriendsInfo and
        /// counted down in OnUpdate; zero means no wait is active.
        /// </summary>
        private float _timeout;

        /// <summary>
        /// The _get photo processed.
        /// </summary>
        private Friend _photoFriend;
        /// <summary>
        /// Turned on when the date changes, and turned off when the embassy screen opens or the
        /// icon is clicked.
        /// </summary>
        internal readonly UnityBehavior<bool> IsShowGiftsIcon = new UnityBehavior<bool>(false);

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ModelBuildingEmbassy"/> class.
        /// </summary>
        /// <param name="builder">
        /// The builder.
        /// </param>
        /// <param name="data">
        /// The data.
        /// </param>
        public ModelBuildingEmbassy(BuilderController builder, IEnumerable<ServerData.BuildingOnLocation> data)
            : base(BuildingType.Embassy, builder, data)
        {
            // Friends is filled only by OnFriends and emptied per network by RequestFriends, so it
            // must exist before any event arrives.
            Friends = new List<Friend>();
            _ignoreLogPredicate = () => true;
            _logPrefix = () => "BUILDINGEMBASSY";
            LogAction = Utils.LogNoFrameInfo;
        }

        #endregion

        /// <summary>
        /// The c friend list.
        /// </summary>
        public static readonly string cFriendList = "IOSCallNetworkFriendsList";

        /// <summary>
        /// The c authorization.
        /// </summary>
        public static readonly string cAuthorization = "IOSCallNetworkAuthorization";

        /// <summary>
        /// The c authorization status.
        /// </summary>
        public static readonly string cAuthorizationStatus = "IOSCallNetworkAuthorizationStatus";

        /// <summary>
        /// The c user picture.
        /// </summary>
        public static readonly string cUserPicture = "IOSCallNetworkPicture";

        /// <summary>
        /// The user id.
        /// </summary>
        public static readonly string cUserId = "IOSCallNetworkUserId";

        #region Properties

        /// <summary>
        /// Gets or sets the ext current level.
        /// </summary>
        public Building.Embassy ExtCurrentLevel { get; private set; }

        /// <summary>
        /// Gets or sets the ext next level.
        /// </summary>
        public Building.Embassy ExtNextLevel { get; private set; }

        /// <summary>
        /// The on new.
        /// </summary>
        protected override void OnInit()
        {
            // Level metadata is refreshed first, then per-network state and flags are cleared, so
            // a re-init starts with no login or user ids. IsCommunityVisited is cleared here and
            // is restored later by Read.
            SetExtData();
            _netStatus.Clear();
            _userId.Clear();
            LastSyncSuccess = false;
            IsCommunityVisited = false;
            // Social answers come on the external stream, while date and screen changes come on
            // the main stream.
            _subscriptions.Add(CommandsStreams.External.Subscribe<UsersEvent>(OnUsersEvent));
            _subscriptions.Add(CommandsStreams.Main.Subscribe<DateChanged>(OnDateChanged));
            _subscriptions.Add(CommandsStreams.Main.Subscribe<GUISwitch>(OnGUISwitch));
        }

        private void OnGUISwitch(GUISwitch msg)
        {
            // Opening the embassy screen counts as seeing the gifts, so the icon is hidden.
            if (msg.Next == GUIType.BuildingEmbassy)
            {
                IsShowGiftsIcon.OnNext(false);
            }
        }

        /// <summary>
        /// At a date change the daily reward counter starts over at 0 and the gifts icon shows
        /// again.
        /// </summary>
        private void OnDateChanged(DateChanged msg)
        {
            ModelGame.I.Facebook.Gifts.DateChanged();
            GiveFriendsVictoriesCount.OnNext(0);
            IsShowGiftsIcon.OnNext(true);
        }

        private void SetExtData()
        {
            // The 'as' cast gives null when there is no level or the level's meta is not an
            // embassy entry, so callers must check ExtCurrentLevel and ExtNextLevel for null.
            ExtCurrentLevel = CurrentLevel == null ? null : CurrentLevel.Building.Meta as Building.Embassy;
            ExtNextLevel = NextLevel == null ? null : NextLevel.Building.Meta as Building.Embassy;
        }

        /// <summary>
        /// The on constructed.
        /// </summary>
        protected override void OnConstructed()
        {
            // Construction can change the current level, so the embassy metadata is read again.
            SetExtData();
        }

        /// <summary>
        /// The on update.
        /// </summary>
        protected override void OnUpdate(float deltaTime)
        {
			// The delayed sync set by StartSync counts down only while no request is open.
			// ReleaseSyncRef clears _syncTime when a sync finishes, which drops a pending delay.
			if (_syncTime > 0f && !SyncStarted)
			{
                if ((_syncTime -= Time.deltaTime) <= 0f)
				{
					_syncTime = 0f;
					Sync();
				}
			}
            // Friend-wins polling: WaitFriendsInfo runs every frame while the timeout is above
            // zero and gets true on the frame it reaches zero, so it can end the step as failed.
            // For example, with 10 seconds at 60 frames per second that is about 600 polls. Only
            // Facebook is polled.
            if (_timeout > 0f)
            {
                if ((_timeout -= deltaTime) <= 0f)
                {
                    _timeout = 0f;
                }
                WaitFriendsInfo(SocialNetsName.Facebook, _timeout == 0f);
            }
        }

        private SocialNetsE ToSocialAspect(string netId)
        {
            // Any network id other than Facebook maps to GameCenter.
            return netId == SocialNetsName.Facebook
                       ? SocialNetsE.Facebook
                       : SocialNetsE.GameCenter;
        }

        /// <summary>
        /// on friend list.
        /// </summary>
        /// <param name="msg">
        /// The msg.
        /// </param>
        private void OnFriends(UsersEvent msg)
        {
            Log("OnFriends", msg);
            // Answers for a friend list nobody asked for, or one already closed, are ignored.
            if (!SyncRefStarted(cRefFriendList + msg.NetId))
            {
                Log("OnFriends exit");
                return;
            }

            // A Failed event sent here from the Failed branch of OnUsersEvent adds no friends but
            // still closes the request below.
            var success = msg.EventType != UsersEvent.EventTypeE.Failed;
            var friendsCount = 0;
            Log("OnFriends", success);

            if (success)
            {
                var data = msg.Args.GetArr("data");
                friendsCount = data.Count;
                Log("OnFriends friendsCount=", friendsCount);
                for (var i = 0; i < friendsCount; i++)
                {
                    var id = data[i].GetStr("id");
                    var name = data[i].GetStr("name");
                    // A friend is matched on both network and id, so repeats in the answer are
                    // added only once. New friends start with 0 wins and get their real count in
                    // WaitFriendsInfo.
                    var friend = Friends.Find(x => x.NetId == msg.NetId && x.Id == id);
                    if (friend == null)
                    {
                        Log("ADDNEWFRIEND", name);
                        Friends.Add(new Friend(this, id, msg.NetId, name, 0));
                    }
                }
            }

            // The friend-wins request is opened before the friend-list key is released, so the
            // sync still holds a reference and no end-of-sync event fires between the two steps.
            if (friendsCount > 0)
            {
                RequestFriendsInfo(msg.NetId);
            }

            ReleaseSyncRef(cRefFriendList + msg.NetId, true);
        }

        /// <summary>
        /// Request friends.
        /// </summary>
        public bool RequestFriends(string netId)
        {
            // All friends of this network are removed and their photos freed before the new
            // request, so the list is rebuilt from the next answer; friends of other networks
            // stay.
            Friends.RemoveAll(item =>
            {
                if (item.NetId == netId)
                {
                    item.Dispose();
                    return true;
                }

                return false;
            });
            if (!AddSyncRef(cRefFriendList + netId))
            {
                return false;
            }

            UnityApi.GetSocialFriendsList(netId);
            return true;
        }

        /// <summary>
        /// The on friend photo.
        /// </summary>
        /// <param name="msg">
        /// The msg.
        /// </param>
        private void OnFriendPhoto(UsersEvent msg)
        {
            // Ends the single photo request in progress. Whether it worked or not, _photoFriend is
            // cleared and the next waiting photo is asked for, which makes the requests a
            // one-at-a-time queue.
            var success = msg.EventType != UsersEvent.EventTypeE.Failed;
            Log("OnFriendPhoto photoFriend=" + (_photoFriend == null ? "null" : _photoFriend.ToString()) + " success=" + success);
            // A friend whose photo failed keeps PhotoRequest set to true, so RequestFriendsPhoto
            // does not pick it again.
            if (success && _photoFriend != null && _photoFriend.SetPhoto(msg.Args.GetStr("data")))
            {
                CommandsStreams.Main.OnNext(new EmbassyEvent(this, EmbassyEvent.EventTypeE.PhotoLoaded, null, _photoFriend));
            }

            _photoFriend = null;
            RequestFriendsPhoto();
        }

        /// <summary>
        /// Request friends photo.
        /// </summary>
        public void RequestFriendsPhoto()
        {
            Log("RequestFriendsPhoto photoFriend=" + (_photoFriend == null ? "null" : _photoFriend.ToString()));
            // Only one photo request may be open at a time, and its answer calls this method
            // again.
            if (_photoFriend != null)
            {
                return;
            }

            foreach (var friend in Friends)
            {
                // Picks the first friend in list order that wants a photo and has not been asked
                // yet. Friends not picked that are no longer Available get their photo freed and
                // their request flag cleared, so they can be asked again later.
                if (!friend.PhotoRequest && friend.NeedPhoto && _photoFriend == null)
                {
                    _photoFriend = friend;
                }
                else if (!friend.Available)
                {
                    friend.PhotoRequest = false;
                    friend.FreePhoto();
                }
            }

            if (_photoFriend != null)
            {
                Log("GetSocialFriendPicture friend=", _photoFriend);
                // The flag is set before the native call, so a repeat pass will not pick this
                // friend again.
                _photoFriend.PhotoRequest = true;
                UnityApi.GetSocialFriendPicture(_photoFriend.NetId, _photoFriend.Id);
            }
        }

        private bool RequestFriendsInfoStarted()
        {
            foreach (var i in _syncRef)
            {
                if (i.Value > 0)
                {
                    return true;
                }
            }

            return false;
        }

        private string RequestFriendsInfoText()
        {
            var res = string.Empty;
            foreach (var i in _syncRef)
            {
                res += Utils.F("{0}={1} ", i.Key, i.Value);
            }

            return res;
        }

        private void WaitFriendsInfo(string netId,  bool timeoutExpired)
        {
            // Returns at once when no friend-wins request is open, which makes the per-frame polls
            // after success or timeout do nothing.
            if (!SyncRefStarted(cRefFriendsInfo + netId))
            {
                return;
            }

            // Finishes as soon as the friends server reports its friend ids as synced. Otherwise
            // it keeps waiting until OnUpdate reports the timeout.
            if (ModelGame.I.SocialFriends.Server.SyncStateFriendsUids == FriendsWinsServer.SyncStateE.Synced)
            {
                Log("WaitFriendsInfo netId=", netId, " success=", true);
                var search = ToSocialAspect(netId);
                var list = ModelGame.I.SocialFriends.Server.GetFriends(search);
                if (list != null)
                {
                    foreach (var entry in list)
                    {
                        // Server entries are matched to local friends by network and social id.
                        // Entries with no local friend are skipped, and negative wins are clamped
                        // to 0.
                        var res = Friends.Find(item => item.NetId == netId && item.Id == entry.SocialId);
                        if (res != null)
                        {
                            res.EvolutionUser = entry.PlayGame;
                            res.WinsCount = Mathf.Max(entry.Wins, 0);
                            res.BattleServerUid = entry.Uid;
                            Log("WaitFriendsInfo entry.PlayGame", entry.PlayGame, "entry.Wins", entry.Wins, "entry.Uid", entry.Uid, "res.WinsCount", res.WinsCount);
                        }
                    }
                    // List.Sort is not stable, so shuffling first gives friends with equal keys a
                    // random order. The comparer puts non-players first, then players, each in
                    // ascending wins. For example, a non-player, a player with 0 wins and a player
                    // with 3 wins sort in that order.
                    Utils.ShuffleInPlace(Friends);
                    Friends.Sort((a,b) =>
                        {
                        return ((a.EvolutionUser && !b.EvolutionUser) ? 1 :
                                ((!a.EvolutionUser && b.EvolutionUser) ? -1 : (
                                (a.WinsCount > b.WinsCount) ? 1 : ((a.WinsCount < b.WinsCount) ? -1 : 0)))
                               );
                    });
                    foreach (var f in Friends)
                    {
                        Log("SORTED FRIEND  entry.PlayGame", f.EvolutionUser, "entry.Wins", f.WinsCount, "entry.Name", f.Name);
                    }
                    // Photos are requested after sorting, so they load in the new list order.
                    RequestFriendsPhoto();
                }

                // Released as success even when the server gave no list, in which case the friends
                // keep their old values.
                ReleaseSyncRef(cRefFriendsInfo + netId, true);
            }
            else if(timeoutExpired)
            {
                Utils.Log("WaitFriendsInfo netId=", netId, " success=", false);
                // Only the timeout marks this step, and so the whole sync, as failed.
                ReleaseSyncRef(cRefFriendsInfo + netId, false);
            }
        }
        /// <summary>
        /// Opens the friend-wins step for one network and starts the 10-second wait. The answer is
        /// not an event; it is read by WaitFriendsInfo polling the friends server.
        /// </summary>
        public bool RequestFriendsInfo(string netId)
        {
            Log("RequestFriendsInfo netId=", netId, " userId=", GetUserId(netId));
            if (!AddSyncRef(cRefFriendsInfo + netId))
            {
                return false;
            }

            _timeout = 10;
            ModelGame.I.SocialFriends.Server.GetFriendsWins();

            return true;
        }
        public bool RequestFriendsInfo()
        {
            Log("RequestFriendsInfo");
            var res = false;
			// Only Facebook is asked, and only when it is logged in; otherwise nothing is
			// requested and the result is false.
			res |= IsNetLogin(SocialNetsName.Facebook) && RequestFriendsInfo(SocialNetsName.Facebook);
            return res;
        }

        private void OnTakeBonusFriend(Friend friend, bool success, Transform sender)
        {
            if (success)
            {
                // A taken bonus sets the friend's wins to 0, so WinsMaxium is false until enough
                // wins build up again.
                friend.WinsCount = 0;
                if (WinsReward != null && WinsReward.Item1 != null)
                {
                    // The reward is added and the daily counter moves up by one, for example from
                    // 2 to 3; reaching GiveFriendsVictoriesMaxCount blocks further takes until the
                    // date changes.
                    ModelGame.I.Warehouse.AddResources(WinsReward.Item1, WinsReward.Item2, string.Empty);
                    GiveFriendsVictoriesCount.OnNext(GiveFriendsVictoriesCount.CurrentValue + 1);
                }

				GUIController.I.ShowItemPopup(WinsReward.Item1, WinsReward.Item2, ModelGame.I.Warehouse.GetTotalCount(WinsReward.Item1));

				CommandsStreams.Main.OnNext(new EmbassyEvent(this, EmbassyEvent.EventTypeE.TakeBonusFriend, null, friend));	
            }
        }

        internal bool IsCanTakeBonusFriend
        {
            get
            {
                // For example, with a daily maximum of 3, counts 0 to 2 allow a take and 3 does
                // not.
                return GiveFriendsVictoriesCount.CurrentValue < GiveFriendsVictoriesMaxCount;
            }
        }


        /// <summary>
        /// Results of TakeBonusFriend: the take worked, the daily limit was reached before
        /// contacting the server, or the server refused.
        /// </summary>
        internal enum TakeBonusFriendResultE
        {
            Success,
            TakeLimits,
            Fail
        }

        public TakeBonusFriendResultE TakeBonusFriend(Friend friend, UnityEngine.Transform sender)
        {
            if (IsCanTakeBonusFriend)
            {
                // The server's record of the friend is looked up by network and social id, and the
                // take goes through the friends server. Its boolean result decides both the local
                // reward and the returned value.
                var finfo = ModelGame.I.SocialFriends.Server.GetFriend(ToSocialAspect(friend.NetId), friend.Id);
                var res = ModelGame.I.SocialFriends.Server.TakeFriendWins(finfo);
                OnTakeBonusFriend(friend, res, sender);
                return res ? TakeBonusFriendResultE.Success : TakeBonusFriendResultE.Fail;
            }
            else
            {
                return TakeBonusFriendResultE.TakeLimits;
            }
        }



        public Friend GetBonusFriend()
        {
            // Returns the first friend in the current list order whose wins reached WinsLimit, or
            // null when none has.
            return Friends.Find(item => item.WinsMaxium);
        }
        public int WinsLimit
        {
            // The WinsLimit, reward, price and limit properties read server settings on every
            // access, so they follow setting changes without caching.
            get { return ModelGame.I.ServerData.Settings.EmbassySetting.WinsLimit; }
        }

        public Tuple<Item, int> WinsReward
        {
            get
            {
                var data = ModelGame.I.ServerData.Settings.EmbassySetting;
                // A new tuple of reward resource and amount is built on each read.
                return Tuple.Create(data.WinsReward.Resource, data.WinsReward.Capacity);
            }
        }
        public Friend GetFriend(string id)
        {
            // Matches on Id alone across all networks and returns the first hit, or null.
            return Friends.Find(item => item.Id == id);
        }

        public List<Friend> Friends { get; private set; }

        #endregion

        #region Public methods

        #region get-user-id

        /// <summary>
        /// The on user id.
        /// </summary>
        /// <param name="msg">
        /// The msg.
        /// </param>
        private void OnUserId(UsersEvent msg)
        {
            // Keys are per network, so user-id answers for different networks are counted
            // separately.
            var refField = cRefUserId + msg.NetId;
            if (!SyncRefStarted(refField))
            {
                return;
            }

            var success = msg.EventType != UsersEvent.EventTypeE.Failed;
            if (success)
            {
                // On success the id is stored, passed to the social friends model, and the
                // friend-list request is opened before this key is released, so the sync keeps
                // going without a break.
                _userId[msg.NetId] = msg.Args.GetStr("data");
                ModelGame.I.SocialFriends.SetSocialId(msg.NetId, _userId[msg.NetId]);
                RequestFriends(msg.NetId);
            }

            // A failed id request ends the chain here, and its false result marks the sync failed.
            ReleaseSyncRef(refField, success);
        }

        /// <summary>
        /// The request user id.
        /// </summary>
        /// <param name="netId">
        /// The net id.
        /// </param>
        private bool RequestUserId(string netId)
        {
            if (!AddSyncRef(cRefUserId + netId))
            {
                return false;
            }

            UnityApi.GetSocialUserId(netId);
            return true;
        }

        /// <summary>
        /// The get user id.
        /// </summary>
        /// <param name="netId">
        /// The net id.
        /// </param>
        public string GetUserId(string netId)
        {
            string val;
            _userId.TryGetValue(netId, out val);
            return val;
        }

        #endregion

        #region logout

        /// <summary>
        /// The on net login.
        /// </summary>
        /// <param name="msg">
        /// The msg.
        /// </param>
        private void OnNetLogout(UsersEvent msg)
        {
            // Logout only clears the stored state; no sync key is touched and the friend list is
            // not cleared.
            _netStatus[msg.NetId] = false;
        }

        #endregion

        #region net login

        /// <summary>
        /// The on net login.
        /// </summary>
        /// <param name="msg">
        /// The msg.
        /// </param>
        private void OnNetStatus(UsersEvent msg)
        {
            Log("OnNetStatus", ModelGame.I.Facebook.Logged.CurrentValue, msg);
            // Only answers to a status request opened by RequestNetStatus are handled.
            if (!SyncRefStarted(cRefNetStatus + msg.NetId))
            {
                Log("OnNetStatus exit");
                return;
            }

            var success = msg.EventType != UsersEvent.EventTypeE.Failed;
            if (success)
            {
                // A logged-in answer continues the chain with the user-id request, opened before
                // this key is released. A logged-out answer ends the sync here.
                var status = msg.IsLogged;
                _netStatus[msg.NetId] = status;
                if (status)
                {
                    RequestUserId(msg.NetId);
                }
            }
            else
            {
                // A failed status query counts as logged out but is released below as success, so
                // it alone does not mark the sync failed.
                _netStatus[msg.NetId] = false;
            }

            ReleaseSyncRef(cRefNetStatus + msg.NetId, true);
        }

        /// <summary>
        /// The request net status.
        /// </summary>
        /// <param name="netId">
        /// The net id.
        /// </param>
        private bool RequestNetStatus(string netId)
        {
            // This is the first step of every sync started by Sync.
            if (!AddSyncRef(cRefNetStatus + netId))
            {
                return false;
            }

            UnityApi.GetSocialAuthorizationStatus(netId);
            return true;
        }
        #endregion

        #region login

        /// <summary>
        /// The on net login.
        /// </summary>
        /// <param name="msg">
        /// The msg.
        /// </param>
        private void OnNetLogin(UsersEvent msg)
        {
            // Login answers are used only while the game is in its Normal state; in any other
            // state they are dropped.
            if (ModelGame.I.State == ModelGame.StateE.Normal)
            {
                var success = msg.EventType != UsersEvent.EventTypeE.Failed;
                if (success)
                {
                    _netStatus[msg.NetId] = true;
                    if (msg.NetId == SocialNetsName.Facebook)
                    {
                        // When the Facebook reward has not been taken yet, the invite is posted
                        // without showing the native posting dialog (ui is false).
                        if (!ModelGame.I.Facebook.IsRewardTaken)
                        {
                            SocialShare(msg.NetId, false);
                        }

                        CommandsStreams.Main.OnNext(new EmbassyEvent(this, EmbassyEvent.EventTypeE.FacebookLogin, null, null));
                        // Asking for the user id opens a sync key, so a login also starts the
                        // user-id, friends and wins chain, with SyncStarted and end-of-sync
                        // events.
                        RequestUserId(msg.NetId);
                    }
                }
            }
        }

        /// <summary>
        /// The net login.
        /// </summary>
        public bool NetLogin(string netId)
        {
            // Returns true at once if already logged in. Facebook login goes through the Facebook
            // model and returns its result. Other networks start a native login and return false;
            // the result comes later as an Authorization event.
            if (IsNetLogin(netId))
            {
                return true;
            }

            if (netId == SocialNetsName.Facebook)
            {
                return ModelGame.I.Facebook.Login();
            }

            UnityApi.GetSocialAuthorization(netId);
            return false;
        }
        #endregion

        /// <summary>
        /// The share.
        /// </summary>
        /// <param name="netId">
        /// The net id.
        /// </param>
        public void SocialShare(string netId, bool ui)
        {
            // Title, caption and description are localized phrases, while the link and picture
            // come from the embassy server settings.
            var gs = ModelGame.I.ServerData;
            UnityApi.SocialPostToWall(
                netId,
                gs.GetPhrase("InviteFriendsTitle"),
                gs.GetPhrase("InviteFriendsCaption"),
                gs.GetPhrase("InviteFriendsDescription"),
                gs.Settings.EmbassySetting.InviteUrl,
                gs.Settings.EmbassySetting.InvitePicture, ui);
        }

        /// <summary>
        /// The net status.
        /// </summary>
        /// <param name="netId">
        /// The net id.
        /// </param>
        public bool IsNetLogin(string netId)
        {
            bool val = false;
            if (_netStatus.TryGetValue(netId, out val))
            {
                return val;
            }

            return false;
        }

        public void CommunityVisit()
        {
            // The community reward is given only on the first visit, while the URL is opened and
            // the event is sent on every call. Read restores the visited flag, so the reward is
            // not given again after a reload.
            if (!IsCommunityVisited)
            {
                IsCommunityVisited = true;
                if (CommunityReward != null && CommunityReward.Item1 != null)
                {
                    ModelGame.I.Warehouse.AddResources(CommunityReward.Item1, CommunityReward.Item2, string.Empty);
                }
            }
            UnityApi.FacebookOpenURL(CommunityUrl);
            CommandsStreams.Main.OnNext(new EmbassyEvent(this, EmbassyEvent.EventTypeE.CommunityVisit, null, null));
        }

        public bool IsCommunityVisited { get; private set; }

        public Tuple<Item, int> CommunityReward
        {
            get
            {
                var data = ModelGame.I.ServerData.Settings.EmbassySetting.CommunityReward;
                return Tuple.Create(data.Resource, data.Capacity);
            }
        }

        public string CommunityUrl
        {
            get { return ModelGame.I.ServerData.Settings.AndroidUrlCommunity; }
        }

        #region Private methods

        /// <summary>
        /// увеличивает счетчик синхронизаций
        /// </summary>
        /// <param name="refField">
        /// The ref field.
        /// </param>
        private bool AddSyncRef(string refField)
        {
            // Whether any key was open is noted before counting, so SyncStarted is sent only when
            // the first key of a whole chain opens. The first reference to a key also resets the
            // success flag to true.
            var wasStarted = SyncStarted;
            var refCount = 0;
            _syncRef.TryGetValue(refField, out refCount);
            refCount++;
            _syncRef[refField] = refCount;
            if (refCount == 1)
            {
                _syncSuccess = true;
                if (!wasStarted)
                {
                    CommandsStreams.Main.OnNext(new EmbassyEvent(this, EmbassyEvent.EventTypeE.SyncStarted, null, null));
                }
            }

            Log("AddSyncRef syncRef=", SyncStartedText);
            return true;
        }

        /// <summary>
        /// уменьшает счетчик синхронизаций
        /// если синхронизация закончилась, посылает событие об окончании синхронизации.
        /// </summary>
        /// <param name="refField">
        /// The ref field.
        /// </param>
        /// <param name="success">
        /// The success.
        /// </param>
        private bool ReleaseSyncRef(string refField, bool success)
        {
            // The key must have been added before; calls for a key already at zero change nothing
            // and return false.
            var refCount = _syncRef[refField];
            if (refCount <= 0)
            {
                return false;
            }

            refCount--;
            _syncRef[refField] = refCount;
            if (refCount == 0)
            {
                // Each key that reaches zero adds its result with AND. Only when every key is at
                // zero is the sync finished: the time and result are recorded, the delay timer is
                // cleared and SyncSuccess or SyncFailed is sent. For example, netStatus going to 0
                // while userId is open sends nothing.
                _syncSuccess &= success;
                if (!SyncStarted)
                {
                    LastSyncTime = Time.time;
                    LastSyncSuccess = _syncSuccess;
                    _syncTime = 0;
                    CommandsStreams.Main.OnNext(new EmbassyEvent(this, LastSyncSuccess ? EmbassyEvent.EventTypeE.SyncSuccess : EmbassyEvent.EventTypeE.SyncFailed, null, null));
                }
            }
            Log(Utils.F("ReleaseSyncRef success={0} syncRef={1}", success, SyncStartedText));
            return refCount == 0;
        }

        private bool SyncRefStarted(string refField)
        {
            int val;
            // False both for a key never used and for one counted down to zero.
            return _syncRef.TryGetValue(refField, out val) && val > 0;
        }

        /// <summary>
        /// отловка событий от соц сетей
        /// </summary>
        private void OnUsersEvent(UsersEvent msg)
        {
            // Picture answers are replaced by a placeholder in the log, keeping the large image
            // data out of it.
            Log("OnUsersEvent msg.Args=" + (msg.EventType == UsersEvent.EventTypeE.UserPicture ? "<pic>" : msg.ArgsText) + " event=" + msg.EventType);
            switch (msg.EventType)
            {
                case UsersEvent.EventTypeE.FriendList:
                    OnFriends(msg);
                    break;
                    
                case UsersEvent.EventTypeE.Authorization:
                    OnNetLogin(msg);
                    break;

                case UsersEvent.EventTypeE.AuthorizationStatus:
                    OnNetStatus(msg);
                    break;

                case UsersEvent.EventTypeE.Logout:
                    OnNetLogout(msg);
                    break;

                case UsersEvent.EventTypeE.UserPicture:
                    OnFriendPhoto(msg);
                    break;

                case UsersEvent.EventTypeE.UserId:
                    OnUserId(msg);
                    break;

                case UsersEvent.EventTypeE.Failed:
                    // A Failed event names the native call that failed in Action. It goes to the
                    // matching handler, which treats it as a failure and releases its key, and
                    // then a Failed embassy event is sent for every failure.
                    if (msg.Action == cFriendList)
                    {
                        OnFriends(msg);
                    }
                    else if (msg.Action == cAuthorization)
                    {
                        OnNetLogin(msg);
                    }
                    else if (msg.Action == cAuthorizationStatus)
                    {
                        OnNetStatus(msg);
                    }
                    else if (msg.Action == cUserPicture)
                    {
                        OnFriendPhoto(msg);
                    }
                    else if (msg.Action == cUserId)
                    {
                        OnUserId(msg);
                    }

                    CommandsStreams.Main.OnNext(new EmbassyEvent(this, EmbassyEvent.EventTypeE.Failed, msg, null));
                    break;
                case UsersEvent.EventTypeE.Invalidate:
                    // An Invalidate event starts a new sync, which runs at once if none is open.
                    StartSync();
                    break;
            }
        }

        #endregion
       

        /// <summary>
        /// Gets SocialStarted.
        /// </summary>
        private bool SyncStarted
        {
            // True while any key has open requests, and the same loop serves every network and
            // request kind.
            get
            {
                foreach (var i in _syncRef)
                {
                    if (i.Value > 0)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        private string SyncStartedText
        {
            get
            {
                var res = string.Empty;
                foreach (var i in _syncRef)
                {
                    res += Utils.F("{0}={1} ", i.Key, i.Value);
                }

                return res;
            }
        }

        /// <summary>
        /// Starts the chain by asking for Facebook's auth status; the later steps are opened by the
        /// answer handlers.
        /// </summary>
        public bool Sync()
        {
            Log("Sync");
            var starts = RequestNetStatus(SocialNetsName.Facebook);
            return starts;
        }

        public void StartSync()
        {
            Log("StartSync");
            // Arms the five-second delay used by OnUpdate even when a sync runs now; finishing
            // that sync clears it again.
            _syncTime = 5;
            if (!SyncStarted)
            {
                Sync();
            }
        }

        public bool SyncInProcess
        {
            // True while a delayed sync is pending or any request is open.
            get { return _syncTime > 0 || SyncStarted; }
        }
        /// <summary>
        /// Gets or sets last sinch success
        /// </summary>
        public bool LastSyncSuccess { get; private set; }

        /// <summary>
        /// Gets or sets the last sinch time.
        /// </summary>
        public float LastSyncTime { get; private set; }
        public float TimeLeftFromLastSync
        {
            get
            {
                // Seconds since the last finished sync. LastSyncTime is 0 before any sync, so the
                // value then equals the time since startup.
                return Time.time - LastSyncTime;
            }
        }

        #endregion

        /// <summary>
        /// Saves the community, victories-allowed, victories-given and gift-icon values; Read must
        /// use the same keys.
        /// </summary>
        public static void Write(ModelBuildingEmbassy model, JsonSaver save)
        {
            save.Add(JSON_COMMUNITY_VISITED, model.IsCommunityVisited);
            save.Add(JSON_GIVE_FRIENDS_VICTORIES_ALLOW, model.GiveFriendsVictoriesAllow.CurrentValue);
            save.Add(JSON_GIVE_FRIENDS_VICTORIES_GIVEN_COUNT, model.GiveFriendsVictoriesCount.CurrentValue);
            save.Add(JSON_GIFTS_ICON_SHOW, model.IsShowGiftsIcon.CurrentValue);
        }

        /// <summary>
        /// Does nothing for a null model. Missing keys fall back to false or 0, so an older save
        /// loads as not visited, not allowed, nothing given and icon hidden.
        /// </summary>
        public static void Read(ModelBuildingEmbassy model, Dictionary<string, object> json)
        {
            if (model != null)
            {
                // Reads the older "rewardTaken" list of network and value pairs, which Write does
                // not produce; any true entry for Facebook sets OldSaveIsFacebookRewardTaken.
                var lst = JsonUtils.GetList(json, "rewardTaken");
                if (lst != null)
                {
                    foreach (Dictionary<string, object> i in lst)
                    {
                        var netId = JsonUtils.JsonTryGet( "netId", i, string.Empty);
                        var val = JsonUtils.JsonTryGet( "value", i, false);
                        if (val && netId == SocialNetsName.Facebook)
                        {
                            model.OldSaveIsFacebookRewardTaken = true;
                        }
                    }
                }
                model.IsCommunityVisited = JsonUtils.JsonGetBool(JSON_COMMUNITY_VISITED, json, false);
                model.GiveFriendsVictoriesAllow.OnNext(JsonUtils.JsonGetBool(JSON_GIVE_FRIENDS_VICTORIES_ALLOW, json, false));
                model.GiveFriendsVictoriesCount.OnNext(JsonUtils.JsonGetInt(JSON_GIVE_FRIENDS_VICTORIES_GIVEN_COUNT, json, 0));
                model.IsShowGiftsIcon.OnNext(JsonUtils.JsonGetBool(JSON_GIFTS_ICON_SHOW, json, false));
            }
        }

        internal bool OldSaveIsFacebookRewardTaken { get; private set; }

        public Tuple<Item, int> GiveFriendsVictoriesAllowPrice
        {
            get
            {
                var data = ModelGame.I.ServerData.Settings.EmbassySetting.RewardForFriendsVictoriesPrice;
                return Tuple.Create(data.Resource, data.Capacity);
            }
        }
        public int GiveFriendsVictoriesMaxCount
        {
            get { return ModelGame.I.ServerData.Settings.EmbassySetting.RewardForFriendsVictoriesMaxPerDay; }
        }



        internal void BuyAllowGetFriendsVictory()
        {
            // The purchase happens only once; when the flag is already on, nothing is charged.
            if (!GiveFriendsVictoriesAllow.CurrentValue)
            {
                // Resources are taken only when the warehouse reports the whole price is
                // available, and the flag turns on only after the take.
                var tr = ModelGame.I.Warehouse.QueryTakeResources(GiveFriendsVictoriesAllowPrice, string.Empty, null);

                if (tr.IsCanBeDone)
                {
                    tr.Take();
                    GiveFriendsVictoriesAllow.OnNext(true);

                    // The metric records the id and amount of the first resource taken, if any was
                    // taken.
                    var t = tr.OriginalTakeTupleArray;
                    if (t != null && t.Length > 0)
                    {
                        PlayerActionsLog.AddMetricOidValue(
                            401,
                            t[0].Item1.Id,
                            t[0].Item2);
                    }
                }
            }
        }


        internal bool TryEnterInBuilding()
        {
            // Entering needs a valid internet date; without one a message box is shown and entry
            // is refused.
            if (!ModelGame.I.InternetTime.IsValidDate)
            {
                GUIController.I.ShowMessageBox("PVPNoConnection", "OK", () => { });
                return false;
            }
            if (ModelGame.I.Facebook.RewardState == FacebookAspect.RewardStateE.Logged)
            {
                return true;
            }
            else
            {
                // When not logged into Facebook, the login screen coroutine runs on the game
                // object and entry is refused for now.
                ModelGame.I.StartCoroutine(GUIController.I.ShowFacebookLoginCoroutine());
                return false;
            }

        }

        internal void GiftsIconClicked()
        {
            IsShowGiftsIcon.OnNext(false);
        }

        internal void FillAllFriendWithVictories()
        {
            if (Friends != null)
            {
                foreach (var f in Friends)
                {
                    // Sets every friend to the wins limit, so each reports WinsMaxium. For
                    // example, with a limit of 5 every friend gets 5.
                    f.WinsCount = WinsLimit;
                }
            }
        }

        #region Inner

        /// <summary>
        /// One social friend: its network ids, name, game and wins data from the friends server,
        /// and a texture photo loaded on request through the owning embassy.
        /// </summary>
        public class Friend : IDisposable
        {
            /// <summary>
            /// Set by GetPhotoTexture when a caller wants the photo; RequestFriendsPhoto only picks
            /// friends with this flag.
            /// </summary>
            public bool NeedPhoto;

            public readonly ModelBuildingEmbassy Embassy;

            /// <summary>
            /// Unity texture owned by this friend; FreePhoto and Dispose destroy it.
            /// </summary>
            private Texture2D Photo;

            public Friend(ModelBuildingEmbassy embassy, string id, string netId, string name, int winsCount)
            {
                Embassy = embassy;
                PhotoRequest = false;
                Photo = null;
                EvolutionUser = false;
                Available = true;
                Id = id;
                NetId = netId;
                Name = name;
                WinsCount = winsCount;
            }

            #region IDisposable Members

            /// <summary>
            /// Only the photo texture is released; the friend is removed from the list by
            /// RequestFriends.
            /// </summary>
            public void Dispose()
            {
                FreePhoto();
            }

            #endregion

            public override string ToString()
            {
                return Utils.F("[Friend: (Id:{0}, NetId:{1}, Name:{2}, PhotoRequest:{3})]", Id, NetId, Name, PhotoRequest);
            }

            public bool SetPhoto(string data)
            {
                Utils.Log("Friend.SetPhoto Photo=" + (Photo != null ? Photo.ToString() : "null"));
                // Null or empty data is refused without touching the current photo. Text that is
                // not valid base64 makes Convert.FromBase64String throw a FormatException instead
                // of returning false.
                if (data == null || data == string.Empty)
                {
                    Utils.LogWarning("ModelBuildingEmbassy.SetPhoto data == null || data == ''");
                    return false;
                }

                var bytes = Convert.FromBase64String(data);
                if (bytes == null)
                {
                    Utils.LogWarning("ModelBuildingEmbassy.SetPhoto bytes == null");
                    return false;
                }
                if (Photo == null)
                {
                    // The 1x1 texture is a placeholder; LoadImage resizes it to the decoded image,
                    // and an existing texture is reused.
                    Photo = new Texture2D(1, 1);
                }

                var res = Photo.LoadImage(bytes);
                if (!res)
                {
                    // A failed decode destroys the texture, so the friend is left with no photo
                    // rather than a broken one.
                    UnityEngine.Object.Destroy(Photo);
                    Photo = null;
                }

                // The native pointer is read only for the log line below.
                var p = new IntPtr(0);
                if (res && Photo != null)
                {
                    p = Photo.GetNativeTexturePtr();
                }
               Utils.LogWarning("ModelBuildingEmbassy.SetPhoto bytes.Size=" + bytes.Length + " res=" + res + " ptr=" + p.ToInt64() + " width=" + (Photo != null ? Photo.width : 0) + " height=" + (Photo != null ? Photo.height : 0));
                return res;
            }

            public void FreePhoto()
            {
                if (Photo != null)
                {
                    UnityEngine.Object.Destroy(Photo);
                }

                Photo = null;
            }

            #region Properties

            /// <summary>
            /// True if photo request in  process
            /// </summary>
            public bool PhotoRequest { get; set; }

            public readonly string Id;

            public readonly string NetId;
            /// <summary>
            /// The friend's id on the battle server, filled from the server entry in
            /// WaitFriendsInfo; -1 until then.
            /// </summary>
            public int BattleServerUid = -1;

            /// <summary>
            /// Returns the loaded photo, or marks the friend as wanting one, queues a request and
            /// returns the given fallback until PhotoLoaded arrives.
            /// </summary>
            public Texture2D GetPhotoTexture(Texture2D ifNone)
            {
                if (Photo != null)
                {
                    return Photo;
                }
                NeedPhoto = true;
                Embassy.RequestFriendsPhoto();
                return ifNone;
            }

            #endregion

            /// <summary>
            /// True when the friends server reports this friend plays the game; it decides which
            /// group the friend sorts into.
            /// </summary>
            public bool EvolutionUser { get; set; }

            /// <summary>
            /// Starts true; RequestFriendsPhoto frees the photo of a friend that is not Available.
            /// </summary>
            public bool Available { get; set; }

            private int _WinsCount;
            public int WinsCount
            {
                get { return _WinsCount; }
                set
                {
                    // Every change is logged with the friend's hash code, old value, new value and
                    // name.
                    Utils.LogWarning("****************WINSCOUNT", GetHashCode(), _WinsCount, value, Name);
                    _WinsCount = value;
                }
            }

            public bool WinsMaxium
            {
                // For example, with WinsLimit 5, wins of 5 or more make this true, and
                // GetBonusFriend looks for the first such friend.
                get { return WinsCount >= Embassy.WinsLimit; }
            }

            public string Name { get; set; }
        }
        #endregion
    }
}
