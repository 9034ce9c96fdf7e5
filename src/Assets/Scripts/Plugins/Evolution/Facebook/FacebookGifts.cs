/*
 * Runs the daily friend gift exchange over Facebook requests: sending gifts, finding and loading
 * incoming gift requests, letting the player take them, and saving the per-day lists. Incoming
 * gifts go ReceiveAllGifts → OnCheckGifts, which registers request ids in _incomeGifts; per-frame
 * Update makes each new IncomeGiftData call FacebookLoadRequest, and OnCallNetworkLoadRequest
 * fills it in and publishes it to IncomeGifts. Taking a gift deletes its request, and
 * OnCallNetworkDeleteRequest credits the reward. Sends go SendGift → OnSendGift, which queues
 * surplus recipient requests in _requestsToDelete; Update drains that queue one call at a time.
 * Progress is exposed through the UnityBehavior and ReactiveList members, and
 * SaveToValues/LoadFromValues persist the day's lists until DateChanged resets them.
 */
using System;
using System.Collections.Generic;
using Assets.Plugins.Common;
using Assets.Plugins.Evolution.Logging;
using Assets.Plugins.Evolution.Protocols;
using Assets.Plugins.GameModel;
using Evolution;
using Evolution.GameModel;
using static Evolution.GameModel.ModelBuildingEmbassy;
using Evolution.Protocols.External;
using UnityEngine;
using Yarx;
using Yarx.Subjects;

// ReSharper disable once CheckNamespace
internal class FacebookGifts : LogBase
{
    /// <summary>
    /// Senders whose gift was taken today. OnCallNetworkLoadRequest uses it to hide further gifts
    /// from them, and LoadFromValues derives TakenGiftsCount from its length.
    /// </summary>
    private readonly List<string> _todayUsersWithTakenGifts = new List<string>();
    /// <summary>
    /// Recipients of today's gifts. Its count is checked against SendedGiftsMaxCount in
    /// OnCallNetworkLoadRequest's sibling OnSendGift, and the list is passed to FacebookSendGift.
    /// </summary>
    private readonly List<string> _todayUserWithSendedGifts = new List<string>();
    /// <summary>
    /// Every known incoming request, including Taken placeholders rebuilt by LoadFromValues; each
    /// entry advances through IncomeGiftData.StateE, driven by Update and the network callbacks.
    /// </summary>
    private readonly List<FacebookGifts.IncomeGiftData> _incomeGifts = new List<FacebookGifts.IncomeGiftData>();
    /// <summary>
    /// Pending delete payloads. Update sends only the head, and only while _isRequestToDeleteActive
    /// is false, so at most one queued delete is outstanding; FreeRequestToDelete removes the entry
    /// a callback reports.
    /// </summary>
    private readonly List<string> _requestsToDelete = new List<string>();
    /// <summary>
    /// Sender ids of gifts actually credited today; saved, turned into Taken placeholders on load,
    /// and reported as a count in DateChanged.
    /// </summary>
    private readonly List<string> _takenGiftsTodayUsersIds = new List<string>();

    /// <summary>
    /// Gifts offered to the player: only loaded, unexpired ones, at most one per sender.
    /// </summary>
    internal readonly ReactiveList<IncomeGiftData> IncomeGifts = new ReactiveList<IncomeGiftData>();
    internal readonly ReactiveList<IncomeGiftData> IncomeGivenGifts = new ReactiveList<IncomeGiftData>();
    internal readonly UnityBehavior<int> SendedGiftsCount = new UnityBehavior<int>(0);
    /// <summary>
    /// Set false by OnSendGift once SendedGiftsCount reaches the cap; SendGift then shows a limit
    /// message instead of opening the dialog.
    /// </summary>
    internal readonly UnityBehavior<bool> IsCanSendGifts = new UnityBehavior<bool>(true);

    internal readonly UnityBehavior<bool> IsTakeGiftsDone = new UnityBehavior<bool>(true);
    internal readonly UnityBehavior<int> TakenGiftsCount = new UnityBehavior<int>(0);
    /// <summary>
    /// InProgress from ReceiveAllGifts, Fail on an error status, ReceivedInfo once ids are known,
    /// and Success from Update when IsHaveEnoughGiftsInfo holds.
    /// </summary>
    internal readonly UnityBehavior<ReceiveStateE> IsGiftsReceivedFromServer = new UnityBehavior<ReceiveStateE>(ReceiveStateE.None);
    internal readonly UnityBehavior<TakeGiftsStateE> TakeGiftsState = new UnityBehavior<TakeGiftsStateE>(TakeGiftsStateE.None);
    /// <summary>
    /// WaitDeleteRequests means the dialog finished but surplus requests are still queued;
    /// FreeRequestToDelete turns it into Success when the queue empties.
    /// </summary>
    internal readonly UnityBehavior<SendGiftsStateE> SendGiftsState = new UnityBehavior<SendGiftsStateE>(SendGiftsStateE.None);

    /// <summary>
    /// True while the delete for _requestsToDelete[0] awaits its callback; any queued payload freed
    /// by FreeRequestToDelete clears it.
    /// </summary>
    private bool _isRequestToDeleteActive;
    /// <summary>
    /// Written into each sent request's data and required on load; the remainder is the internal
    /// gift id.
    /// </summary>
    private const string _giftInnerDataPrefix = "evolutiongift=";
    /// <summary>
    /// Joins id lists for Values storage and splits the iOS delete error text in OnUsersEvent.
    /// </summary>
    private const string _separator = "|||";
    public const string StatusError = "error";
    public const string StatusCancel = "cancel";

    private CompositeDisposable _subscriptons = new CompositeDisposable();

    /// <summary>
    /// Keys under ModelGame.I.Values used by SaveToValues and LoadFromValues.
    /// </summary>
    private const string VALUE_NAME_SENDED_GIFTS_UIDS = "facebook_sended_gifts_uids";
    private const string VALUE_NAME_USERS_TAKEN_GIFTS_UIDS = "facebook_taken_gifts_uids";
    private const string VALUE_NAME_TAKEN_GIFTS_IDS = "facebook_taken_gifts_ids";

    internal enum TakeGiftsStateE
    {
        None,
        InProgress,
        Error,
        Success,
    }

    internal enum SendGiftsStateE
    {
        None,
        InProgress,
        WaitDeleteRequests,
        Error,
        Success,
    }

    internal enum ReceiveStateE
    {
        None,
        InProgress,
        Fail,
        ReceivedInfo,
        Success,
    }

    internal FacebookGifts()
    {
        _ignoreLogPredicate = () => false;
        _logPrefix = () => "FacebookGifts";
        LogAction = Utils.LogNoFrameInfo;
        // Routes iOS delete failures, which arrive as UsersEvent messages, to OnUsersEvent.
        _subscriptons.Add(CommandsStreams.External.Subscribe<UsersEvent>(OnUsersEvent));
    }

    /// <summary>
    /// Delete callback. Its "data" echoes the string given to DeleteRequest, which is matched both
    /// as an income RequestId and as a queued delete payload. On error a pending take reverts to
    /// InfoReceived; on success a gift in TakeInProgress is credited and counted. Both paths free
    /// the queue slot so Update can send the next delete.
    /// </summary>
    internal void OnCallNetworkDeleteRequest(string data)
    {
        var jsonData = JsonUtils.DeserializeAlwaysDict(data);
        var dataText = JsonUtils.JsonGet<string>("data", jsonData);
        var requestId = dataText;
        var incomeGiftData = _incomeGifts.Find(x => x.RequestId == requestId);
        if (CheckStatus(jsonData, StatusError))
        {
            Log("OnCallNetworkDeleteRequest ERROR", data);
            if (incomeGiftData != null)
            {
                incomeGiftData.TakeFailed();
                this.TakeGiftsState.OnNext(TakeGiftsStateE.Error);
                FreeRequestToDelete(dataText);
            }
            else
            {
                FreeRequestToDelete(dataText);
            }
        }
        else
        {
            Log("OnCallNetworkDeleteRequest", incomeGiftData, requestId, "dataText=", dataText, "data=", data);
            // IncomeRequestDeleted returns false (publishing a failed GiftEvent) unless the gift
            // is in TakeInProgress, so the count only rises for a take started by TakeGift.
            if (incomeGiftData != null && incomeGiftData.IncomeRequestDeleted())
            {
                TakenGiftsCount.OnNext(TakenGiftsCount.CurrentValue + 1);
                _todayUsersWithTakenGifts.AddUnique(incomeGiftData.FromUserId);
                this.TakeGiftsState.OnNext(TakeGiftsStateE.Success);
            }

            FreeRequestToDelete(dataText);
        }
    }

    /// <summary>
    /// Does nothing for payloads not in the queue, such as a take's bare RequestId, so those
    /// callbacks leave the queue flag alone.
    /// </summary>
    private void FreeRequestToDelete(string data)
    {
        Log("FreeRequestToDelete", data, _requestsToDelete.Contains(data));
        if (_requestsToDelete.Contains(data))
        {
            _isRequestToDeleteActive = false;
            _requestsToDelete.Remove(data);
            Log("FreeRequestToDelete", data);
            // Success is only published when the send flow is waiting on deletes, not during other
            // send states.
            if (_requestsToDelete.Count == 0 && this.SendGiftsState.CurrentValue == SendGiftsStateE.WaitDeleteRequests)
            {
                this.SendGiftsState.OnNext(SendGiftsStateE.Success);
            }
        }
    }

    internal void OnSendGiftPublishPermissionsNeeded()
    {
        Log("OnSendGiftPublishPermissionsNeeded");
    }

    /// <summary>
    /// False when "status" is missing; otherwise a case-sensitive exact match.
    /// </summary>
    internal bool CheckStatus(Dictionary<string, object> jsonData, string value)
    {
        var status = JsonUtils.JsonGet<string>("status", jsonData, null);
        if (status != null && status.Equals(value))
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Send dialog callback. Error sets Error; cancel sets Success without counting anyone.
    /// Otherwise each recipient is counted if new and under the cap, else the pair is queued for
    /// deletion. Example: cap 5, four sent, dialog returns [a, b] both new: a is counted (5), b is
    /// queued as "req_b", IsCanSendGifts turns false and the state becomes WaitDeleteRequests.
    /// </summary>
    internal void OnSendGift(string data)
    {
        Log("OnSendGift", data);
        var jsonData = JsonUtils.DeserializeAlwaysDict(data);
        if (CheckStatus(jsonData, StatusError))
        {
            Log("OnSendGift ERROR", data);
            this.SendGiftsState.OnNext(SendGiftsStateE.Error);
            return;
        }

        if (CheckStatus(jsonData, StatusCancel))
        {
            Log("OnSendGift Cancel", data);
            this.SendGiftsState.OnNext(SendGiftsStateE.Success);
            return;
        }

        var dataJson = JsonUtils.JsonGetHashtable("data", jsonData);
        var toUserIds = (List<object>)dataJson["userIds"];
        var requestId = JsonUtils.JsonGet<string>("requestId", dataJson);
        bool canSendRequestFlag = false;
        if (toUserIds.Count > 0 && !string.IsNullOrEmpty(requestId))
        {
            foreach (var toUidObj in toUserIds)
            {
                var toUserId = (string)toUidObj;
                // Short-circuit order matters: once at the cap AddUnique is not called, so an
                // over-limit recipient is never recorded as sent.
                if (_todayUserWithSendedGifts.Count < SendedGiftsMaxCount && _todayUserWithSendedGifts.AddUnique(toUserId))
                {
                    Log("GIFT SENDED TO", toUserId, requestId);
                    SendedGiftsCount.OnNext(SendedGiftsCount.CurrentValue + 1);
                }
                else
                {
                    var requestToDelete = IncomeGiftData.CreateDeleteRequestData(requestId, toUserId);
                    canSendRequestFlag = true;
                    _requestsToDelete.AddUnique(requestToDelete);
                    Log("REQUEST_TO_DELETE", requestToDelete, _requestsToDelete.Count);
                }
            }
        }
        else
        {
            Log("ERROR", toUserIds.Count, requestId);
        }

        // Checked after the loop so the flag reflects the final count even when nothing new was
        // added.
        if (SendedGiftsCount.CurrentValue >= SendedGiftsMaxCount)
        {
            IsCanSendGifts.OnNext(false);
        }

        if (canSendRequestFlag)
        {
            this.SendGiftsState.OnNext(SendGiftsStateE.WaitDeleteRequests);
        }
        else
        {
            this.SendGiftsState.OnNext(SendGiftsStateE.Success);
        }
    }

    /// <summary>
    /// Callback for one FacebookLoadRequest; the status is read from the inner "data" object. A
    /// request without a data text is dropped from _incomeGifts. Exceptions, e.g. from
    /// DateTime.Parse, are logged and leave the gift in WaitReceiveInfo, where
    /// IsHaveEnoughGiftsInfo still counts it as waiting.
    /// </summary>
    internal void OnCallNetworkLoadRequest(string data)
    {
        var dataHash = JsonUtils.DeserializeAlwaysDict(data);
        var jsonData = JsonUtils.JsonGetHashtable("data", dataHash);
        if (CheckStatus(jsonData, StatusError))
        {
            Log("OnCallNetworkLoadRequest ERROR", data);
            return;
        }

        Log("OnCallNetworkLoadRequest", data);

        try
        {
            var application = JsonUtils.JsonGetHashtable("application", jsonData);
            var from = JsonUtils.JsonGetHashtable("from", jsonData);
            var to = JsonUtils.JsonGetHashtable("to", jsonData);
            var dataText = JsonUtils.JsonGet<string>("data", jsonData, null);
            var requestId = JsonUtils.JsonGet<string>("id", jsonData);
            if (dataText == null)
            {
                _incomeGifts.RemoveAll(x => x.RequestId == requestId);
                return;
            }
            var createdTimeText = JsonUtils.JsonGet<string>("created_time", jsonData);
            Invs.Inv(JsonUtils.JsonGet<string>("namespace", application) == "theevolutiongame", "namespace != theevolutiongame");
            Invs.Inv(JsonUtils.JsonGet<string>("id", application) == "YOUR_FACEBOOK_APP_ID", "invalid facebook app id");
            // Only requests carrying the prefix written by SendGift are accepted as gifts.
            Invs.Inv(dataText.StartsWith(_giftInnerDataPrefix), "dataText.StartsWith(_giftInnerDataPrefix)");
            // Example: "evolutiongift=X" gives "X".
            var internalGiftId = dataText.Substring(_giftInnerDataPrefix.Length);
            Invs.Inv(!string.IsNullOrEmpty(internalGiftId), "!string.IsNullOrEmpty(requestId)");

            var toId = JsonUtils.JsonGet<string>("id", to);
            var toName = JsonUtils.JsonGet<string>("name", to);
            var fromId = JsonUtils.JsonGet<string>("id", from);
            var fromName = JsonUtils.JsonGet<string>("name", from);

            var createdDate = DateTime.Parse(createdTimeText);
            var gift = _incomeGifts.Find(x => x.RequestId == requestId);
            Log("OnCallNetworkLoadRequest", requestId, gift);
            if (gift != null)
            {
                Log("SET GIFT INFO", requestId, fromId, fromName, GiftFacebookInternalId);
                gift.SetInfo(fromId, fromName, GiftFacebookInternalId, createdDate, toId);
                // A GiftDays value of 0 or less disables expiry. Example: GiftDays 7, created 8.5
                // days ago: 8.5 > 7, so Delete queues the request and it never reaches
                // IncomeGifts.
                var maxValidDays = ModelGame.I.ServerData.Settings.EmbassySetting.GiftDays;
                if (maxValidDays > 0)
                {
                    if (DateTime.Now.Subtract(createdDate).TotalDays > maxValidDays)
                    {
                        Log("TIMEOUTDELETE ", maxValidDays, DateTime.Now.Subtract(createdDate).TotalDays);
                        gift.Delete();
                        return;
                    }
                }

                // Keeps one offer per sender and none from a sender already taken today.
                if (_todayUsersWithTakenGifts.Find(x => x == gift.FromUserId) == null &&
                    IncomeGifts.Find(x => x.FromUserId == gift.FromUserId) == null)
                {
                    Log("ADD NEW INCOME GIFT", gift.RequestId, gift.FromUserName);
                    IncomeGifts.Add(gift);
                }
            }
        }
        catch (Exception ex)
        {
            Log("OnCallNetworkLoadRequest FAILED ex.Message=", ex.Message, " data=", data);
        }
    }

    /// <summary>
    /// Callback for FacebookCheckGifts: "data" is a comma-separated id list with empty entries
    /// dropped. ReceivedInfo only means the ids are known; details load over later Update frames.
    /// </summary>
    internal void OnCheckGifts(string data)
    {
        var jsonData = JsonUtils.DeserializeAlwaysDict(data);
        if (CheckStatus(jsonData, StatusError))
        {
            this.IsGiftsReceivedFromServer.OnNext(ReceiveStateE.Fail);
            return;
        }

        var giftsData = JsonUtils.JsonGet<string>("data", jsonData);
        string[] gifts = giftsData.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
        foreach (var giftId in gifts)
        {
            ProcessIncomeGiftId(giftId);
        }

        this.IsGiftsReceivedFromServer.OnNext(ReceiveStateE.ReceivedInfo);
    }

    /// <summary>
    /// Known ids are ignored, so repeated checks never duplicate entries; new ones start in Exists.
    /// </summary>
    private void ProcessIncomeGiftId(string requestId)
    {
        Log("ProcessIncomeGiftId", requestId);
        var reqData = _incomeGifts.Find(x => x.RequestId == requestId);
        if (reqData != null)
        {
            return;
        }

        Log("ProcessIncomeGiftId ADDED", requestId);
        _incomeGifts.Add(new IncomeGiftData(this, requestId));
    }

    /// <summary>
    /// Both overloads forward one string: the take path passes a bare RequestId, the send queue
    /// passes CreateDeleteRequestData payloads.
    /// </summary>
    internal void DeleteRequest(string requestId, string userId)
    {
        UnityApi.FacebookDeleteGiftRequest(requestId);
    }

    internal void DeleteRequest(string data)
    {
        UnityApi.FacebookDeleteGiftRequest(data);
    }

    /// <summary>
    /// Read from server settings on every access, so a settings change applies at once.
    /// </summary>
    internal int SendedGiftsMaxCount { get { return ModelGame.I.ServerData.Settings.EmbassySetting.SendedGiftsMaxPerDay; } }

    /// <summary>
    /// Per-frame driver. Each Exists gift starts loading the first frame it is reached. Once a gift
    /// earlier in the list is TakeInProgress, later InfoReceived gifts skip their Update.
    /// </summary>
    internal void Update()
    {
        bool inProgressFlag = false;
        foreach (var requestData in _incomeGifts)
        {
            if (inProgressFlag && requestData.State.CurrentValue == IncomeGiftData.StateE.InfoReceived)
            {
                continue;
            }

            requestData.Update();
            if (requestData.State.CurrentValue == IncomeGiftData.StateE.TakeInProgress)
            {
                inProgressFlag = true;
            }
        }

        if (IsGiftsReceivedFromServer.CurrentValue == ReceiveStateE.ReceivedInfo && IsHaveEnoughGiftsInfo())
        {
            IsGiftsReceivedFromServer.OnNext(ReceiveStateE.Success);
        }

        // The head stays at index 0 until its callback frees it, so the next delete waits for that
        // callback.
        if (_requestsToDelete.Count > 0 && _isRequestToDeleteActive == false)
        {
            _isRequestToDeleteActive = true;
            Log("DeleteRequest", _requestsToDelete[0]);
            DeleteRequest(_requestsToDelete[0]);
        }
    }

    /// <summary>
    /// True when there is nothing to show, when IncomeGifts holds at least max(5,
    /// TakeGiftsMaxCount) offers, or when no gift is still Exists or WaitReceiveInfo. Example:
    /// TakeGiftsMaxCount 3 gives threshold 5; with 2 offers and one gift loading it returns false.
    /// The other counts only feed the log.
    /// </summary>
    private bool IsHaveEnoughGiftsInfo()
    {
        if ((_incomeGifts.Count == 0 && IncomeGifts.Count == 0) ||
            IncomeGifts.Count >= Math.Max(5, TakeGiftsMaxCount))
        {
            return true;
        }

        int deletedCount = 0;
        int withReceivedInfoCount = 0;
        int waitReceivedInfoCount = 0;
        foreach (var requestData in _incomeGifts)
        {
            if (requestData.State.CurrentValue == IncomeGiftData.StateE.ToDelete)
            {
                deletedCount++;
                continue;
            }

            if (requestData.State.CurrentValue == IncomeGiftData.StateE.Taken || requestData.State.CurrentValue == IncomeGiftData.StateE.TakeInProgress)
            {
                continue;
            }

            if (requestData.State.CurrentValue == IncomeGiftData.StateE.InfoReceived)
            {
                withReceivedInfoCount++;
            }
            else if (requestData.State.CurrentValue == IncomeGiftData.StateE.Exists ||
                requestData.State.CurrentValue == IncomeGiftData.StateE.WaitReceiveInfo)
            {
                waitReceivedInfoCount++;
            }
        }

        if (waitReceivedInfoCount == 0)
        {
            Log("A2");
            return true;
        }

        Log("A3", "_incomeGifts.Count", _incomeGifts.Count, "IncomeGifts.Count", IncomeGifts.Count, "withReceivedInfoCount", withReceivedInfoCount, "waitReceivedInfoCount", waitReceivedInfoCount, "deletedCount", deletedCount);
        return false;
    }

    /// <summary>
    /// Starts the receive flow; OnCheckGifts answers asynchronously.
    /// </summary>
    internal void ReceiveAllGifts()
    {
        IsGiftsReceivedFromServer.OnNext(ReceiveStateE.InProgress);
        UnityApi.FacebookCheckGifts();
    }

    /// <summary>
    /// Per-day take cap, read live like SendedGiftsMaxCount.
    /// </summary>
    internal int TakeGiftsMaxCount { get { return ModelGame.I.ServerData.Settings.EmbassySetting.GiftFriendsMaxPerDay; } }

    /// <summary>
    /// A reached cap shows a message; an empty list returns with the state unchanged. Otherwise the
    /// state becomes InProgress and the result arrives through OnSendGift. The data payload uses
    /// the same prefix OnCallNetworkLoadRequest checks.
    /// </summary>
    internal void SendGift(List<string> suggestions)
    {
        if (IsCanSendGifts.CurrentValue == false)
        {
            GUIController.I.ShowMessageBox("SendGiftsLimits", "OK", delegate
            {
            }, false, false, false);
            return;
        }
        if (suggestions.Count <= 0)
        {
            return;
        }

        SendGiftsState.OnNext(SendGiftsStateE.InProgress);
        UnityApi.FacebookSendGift(
            this.GiftFacebookInternalId,
            this.SendedGiftsMaxCount,
            _todayUserWithSendedGifts.ToArray(),
            suggestions.ToArray(),
            _giftInnerDataPrefix + this.GiftFacebookInternalId,
            ModelGame.I.ServerData.GetPhrase("SendGiftWindowTitle"),
            ModelGame.I.ServerData.GetPhrase("SendGiftWindowMessage"),
            ModelGame.I.ServerData.GetPhrase("SendGiftWindowLimitErrorTitle"),
            ModelGame.I.ServerData.GetPhrase("SendGiftWindowLimitErrorDescription"));
    }

    private string GiftFacebookInternalId { get { return ModelGame.I.ServerData.Settings.EmbassySetting.GiftFacebookInternalId; } }

    internal void CreateFakeIncomeGiftFromFriend(Evolution.GameModel.ModelBuildingEmbassy.Friend friend)
    {
    }

    /// <summary>
    /// One incoming request. States move Exists → WaitReceiveInfo (ReceiveInfo) → InfoReceived
    /// (SetInfo) → TakeInProgress (TakeGift) → Taken (IncomeRequestDeleted), back to InfoReceived
    /// on TakeFailed, or to ToDelete from InfoReceived via Delete. It reads limits and queues
    /// through the owning FacebookGifts.
    /// </summary>
    internal class IncomeGiftData
    {
        internal enum StateE
        {
            Exists,
            WaitReceiveInfo,
            InfoReceived,
            TakeInProgress,
            Taken,
            ToDelete,
        }

        internal readonly string RequestId;
        internal DateTime CreatedDate { get; private set; }
        /// <summary>
        /// Settable so LoadFromValues can fill placeholder entries.
        /// </summary>
        internal string FromUserId { get; set; }
        internal string FromUserName { get; private set; }
        internal string GiftId { get; private set; }
        internal string ToUserId { get; private set; }
        internal readonly UnityBehavior<StateE> State;

        private readonly FacebookGifts _gifts;

        internal IncomeGiftData(FacebookGifts gifts, string id, StateE state = StateE.Exists)
        {
            _gifts = gifts;
            RequestId = id;
            State = new UnityBehavior<StateE>(state);
        }

        /// <summary>
        /// Only Exists does work; every other state waits for a callback or a player action.
        /// </summary>
        internal void Update()
        {
            switch (State.CurrentValue)
            {
                case StateE.Exists: ReceiveInfo(); break;
                case StateE.WaitReceiveInfo: break;
                case StateE.InfoReceived: break;
                case StateE.TakeInProgress: break;
                case StateE.Taken: break;
                case StateE.ToDelete: break;
                default: Invs.Inv(false, "Facebook requestData Update unknown State", this); break;
            }
        }

        /// <summary>
        /// The state changes before the load call so later frames do not send it again.
        /// </summary>
        private void ReceiveInfo()
        {
            Invs.Inv(State.CurrentValue == StateE.Exists, "ReceiveInfo State == StateE.Exists", this);
            _gifts.Log("ReceiveInfo", RequestId);
            State.OnNext(StateE.WaitReceiveInfo);
            UnityApi.FacebookLoadRequest(RequestId);
        }

        internal enum TakeGiftResultE
        {
            Ok,
            RestrictedByLimitPerDay,
            Error,
        }

        /// <summary>
        /// Fails with RestrictedByLimitPerDay at the daily cap, or with Error while another take
        /// runs, leaving the state unchanged. Otherwise it marks this gift and the owner as in
        /// progress and deletes the request; Ok means the delete was sent, and the reward comes
        /// later in IncomeRequestDeleted.
        /// </summary>
        internal TakeGiftResultE TakeGift()
        {
            Utils.LogWarning("TakeGift");
            if (_gifts.TakenGiftsCount.CurrentValue >= _gifts.TakeGiftsMaxCount)
            {
                return TakeGiftResultE.RestrictedByLimitPerDay;
            }

            if (_gifts.TakeGiftsState.CurrentValue == TakeGiftsStateE.InProgress)
            {
                Utils.LogWarning("TakeGift error", _gifts.TakeGiftsState.CurrentValue);
                return TakeGiftResultE.Error;
            }

            Invs.Inv(_gifts.TakeGiftsState.CurrentValue != TakeGiftsStateE.InProgress, "_gifts.TakeGiftsState.CurrentValue != TakeGiftsStateE.InProgress");
            Invs.Inv(State.CurrentValue == StateE.InfoReceived, "GiveGift _state == StateE.InfoReceived", this);
            State.OnNext(StateE.TakeInProgress);
            _gifts.TakeGiftsState.OnNext(TakeGiftsStateE.InProgress);
            Utils.LogWarning("TakeGift", RequestId, ToUserId);
            _gifts.DeleteRequest(RequestId, ToUserId);
            Utils.LogWarning("TakeGift ok");
            return TakeGiftResultE.Ok;
        }

        internal static string CreateDeleteRequestData(string requestId, string userId)
        {
            return requestId + "_" + userId;
        }

        /// <summary>
        /// A no-op unless InfoReceived; it queues the bare RequestId, which Update sends like any
        /// other queued delete.
        /// </summary>
        internal void Delete()
        {
            var test = CreateDeleteRequestData(RequestId, ToUserId);
            _gifts.Log("DELETE", RequestId, State, test);
            if (State.CurrentValue == StateE.InfoReceived)
            {
                _gifts._requestsToDelete.AddUnique(RequestId);
                State.OnNext(StateE.ToDelete);
            }
        }

        /// <summary>
        /// Example: "123_456" splits on "_" into two parts and gives "123".
        /// </summary>
        internal static string RequestIdFromDeleteData(string data)
        {
            string[] t = data.Split(new string[] { "_" }, StringSplitOptions.RemoveEmptyEntries);
            Invs.Inv(t.Length == 2, "RequestIdFromDeleteData t.Length == 2", data);
            return t[0];
        }

        /// <summary>
        /// When TakeInProgress: adds the embassy Gift resource to the warehouse, records the
        /// sender, saves the game, sets Taken, publishes a successful GiftEvent and shows a popup.
        /// Any other state publishes a failed event and returns false.
        /// </summary>
        internal bool IncomeRequestDeleted()
        {
            if (State.CurrentValue == StateE.TakeInProgress)
            {
                var res = ModelGame.I.ServerData.Settings.EmbassySetting.Gift;
                ModelGame.I.Warehouse.AddResources(res.Resource, res.Capacity, "");
                _gifts._takenGiftsTodayUsersIds.Add(this.FromUserId);
                ModelGame.I.DoSaveGameImpl(GameSaveContextE.FacebookGiftsIncomeRequestDeleted, string.Empty);
                State.OnNext(StateE.Taken);
                CommandsStreams.Main.OnNext(new GiftEvent(this, GiftEvent.ActionE.TakeGift, GiftEvent.ActionResultE.Success));
                GUIController.I.ShowItemPopup(res.Resource, res.Capacity, ModelGame.I.Warehouse.GetTotalCount(res.Resource), false, default(Vector3?), false);
                return true;
            }
            
            CommandsStreams.Main.OnNext(new GiftEvent(this, GiftEvent.ActionE.TakeGift, GiftEvent.ActionResultE.Fail));
            return false;
        }

        /// <summary>
        /// Ignored unless WaitReceiveInfo, so a repeated load callback cannot overwrite loaded
        /// info.
        /// </summary>
        internal void SetInfo(string fromId, string fromName, string giftId, DateTime createdDate, string toUserId)
        {
            if (State.CurrentValue == StateE.WaitReceiveInfo)
            {
                FromUserId = fromId;
                FromUserName = fromName;
                ToUserId = toUserId;
                GiftId = giftId;
                CreatedDate = createdDate;
                State.OnNext(StateE.InfoReceived);
            }
        }

        public override string ToString()
        {
            return Utils.ParamsToString("RequestId", RequestId, "State", State, "GiftId", GiftId, "ToUserId",
                ToUserId, "FromUserId", FromUserId, "FromUserName", FromUserName, "CreatedDate", CreatedDate);
        }

        /// <summary>
        /// Returns the gift to InfoReceived so the player can try again.
        /// </summary>
        internal void TakeFailed()
        {
            if (State.CurrentValue == StateE.TakeInProgress)
            {
                State.OnNext(StateE.InfoReceived);
            }
        }
    }

    /// <summary>
    /// Each list is stored as one string joined with the separator under its own key.
    /// </summary>
    internal void SaveToValues()
    {
        string valuesString = _todayUserWithSendedGifts.ParamsToString(string.Empty, _separator, false);
        ModelGame.I.Values.Set(VALUE_NAME_SENDED_GIFTS_UIDS, valuesString);
        valuesString = _todayUsersWithTakenGifts.ParamsToString(string.Empty, _separator, false);
        ModelGame.I.Values.Set(VALUE_NAME_USERS_TAKEN_GIFTS_UIDS, valuesString);
        valuesString = _takenGiftsTodayUsersIds.ParamsToString(string.Empty, _separator, false);
        ModelGame.I.Values.Set(VALUE_NAME_TAKEN_GIFTS_IDS, valuesString);
    }

    /// <summary>
    /// Taken ids come back as Taken placeholders with an empty RequestId, so those senders stay in
    /// IncomeGifts and are skipped by IsHaveEnoughGiftsInfo. Both counters are set from the
    /// restored list lengths. Example: stored "a|||b" gives two entries.
    /// </summary>
    internal void LoadFromValues()
    {
        _takenGiftsTodayUsersIds.Clear();
        string valuesString = ModelGame.I.Values.Get<string>(VALUE_NAME_TAKEN_GIFTS_IDS, string.Empty);
        string[] values = valuesString.Split(new string[] { _separator }, StringSplitOptions.RemoveEmptyEntries);
        foreach (var vals in values)
        {
            _takenGiftsTodayUsersIds.Add(vals);
            IncomeGiftData fakerItem = new IncomeGiftData(this, string.Empty, IncomeGiftData.StateE.Taken);
            fakerItem.FromUserId = vals;
            IncomeGifts.Add(fakerItem);
            _incomeGifts.Add(fakerItem);
        }

        _todayUserWithSendedGifts.Clear();
        valuesString = ModelGame.I.Values.Get<string>(VALUE_NAME_SENDED_GIFTS_UIDS, string.Empty);
        values = valuesString.Split(new string[] { _separator }, StringSplitOptions.RemoveEmptyEntries);
        foreach (var vals in values)
        {
            _todayUserWithSendedGifts.AddUnique(vals);
        }

        SendedGiftsCount.OnNext(_todayUserWithSendedGifts.Count);
        _todayUsersWithTakenGifts.Clear();
        valuesString = ModelGame.I.Values.Get<string>(VALUE_NAME_USERS_TAKEN_GIFTS_UIDS, string.Empty);
        values = valuesString.Split(new string[] { _separator }, StringSplitOptions.RemoveEmptyEntries);
        foreach (var vals in values)
        {
            _todayUsersWithTakenGifts.AddUnique(vals);
        }

        TakenGiftsCount.OnNext(_todayUsersWithTakenGifts.Count);
    }

    public List<string> TodayUserWithSendedGifts { get { return _todayUserWithSendedGifts; } }

    /// <summary>
    /// New day reset. The delete queue and its flag are kept, so queued deletes still go out. The
    /// taken count is reported before its list is cleared.
    /// </summary>
    internal void DateChanged()
    {
        _incomeGifts.Clear();
        IncomeGifts.Clear();
        IncomeGivenGifts.Clear();
        SendGiftsState.OnNext(SendGiftsStateE.None);
        TakeGiftsState.OnNext(TakeGiftsStateE.None);
        IsGiftsReceivedFromServer.OnNext(ReceiveStateE.None);
        TakenGiftsCount.OnNext(0);
        SendedGiftsCount.OnNext(0);
        IsCanSendGifts.OnNext(true);
        _todayUsersWithTakenGifts.Clear();
        _todayUserWithSendedGifts.Clear();
        if (_takenGiftsTodayUsersIds.Count > 0)
        {
            PlayerActionsLog.AddMetricValue(400, _takenGiftsTodayUsersIds.Count);
            _takenGiftsTodayUsersIds.Clear();
        }
    }

    /// <summary>
    /// Full reset: the day reset plus the delete queue and its flag.
    /// </summary>
    internal void GameRestarted()
    {
        this.DateChanged();
        Utils.LogWarning("GameRestarted");
        _requestsToDelete.Clear();
        _takenGiftsTodayUsersIds.Clear();
        _isRequestToDeleteActive = false;
    }

    /// <summary>
    /// iOS delete failures arrive here. The Error text is split on the separator; its second part
    /// is a delete payload whose request id finds the gift to revert. Example: "x|||123_456" gives
    /// "123".
    /// </summary>
    private void OnUsersEvent(UsersEvent msg)
    {
        if (msg.Action == "IOSCallNetworkDeleteRequest" && !string.IsNullOrEmpty(msg.Error))
        {
            string[] parts = msg.Error.Split(new string[] { _separator }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length >= 2 && !string.IsNullOrEmpty(parts[1]))
            {
                var requestId = IncomeGiftData.RequestIdFromDeleteData(parts[1]);
                var incomeGiftData = _incomeGifts.Find(x => x.RequestId == requestId);
                if (incomeGiftData != null)
                {
                    incomeGiftData.TakeFailed();
                    this.TakeGiftsState.OnNext(TakeGiftsStateE.Error);
                }
            }
        }
    }
}
