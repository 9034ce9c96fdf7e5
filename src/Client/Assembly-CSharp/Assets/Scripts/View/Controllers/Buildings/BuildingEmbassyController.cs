/*
 * Drives the embassy building screen: it shows a loader while friend data and incoming gifts load,
 * then fills one sorted grid with received gifts and friends, and offers a separate panel for
 * choosing friends to send gifts to. OnEnable picks the building, subscribes to embassy events,
 * PVP responses and gift and victory state streams, and starts or joins the friend sync. Loading
 * moves through StateE: the first request to hide the loader while friends sync starts gift
 * loading instead, and the loader only hides once gifts arrive. Hiding a loader that was visible
 * rebuilds all lists through Invalidate. Subscriptions last from OnEnable to OnDisable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Plugins.Common;
using Evolution.GameModel;
using Evolution.Protocols.Locations;
using Evolution.Protocols.PVP;
using UnityEngine;
using Yarx;
using Yarx.Collections;


public class BuildingEmbassyController : MonoBehaviour
{
	/// <summary>
	/// Created fresh in each OnEnable and disposed in OnDisable, so handlers only run while the
	/// screen is enabled.
	/// </summary>
	private CompositeDisposable _subscriptons;

	public Transform Loader;
	public UISprite SpriteBg;
	public Transform Content;

	public Transform SendGiftsPanel;

    public UIGrid FriendGrid;
    public UIGrid SendGiftsGrid;
	public UIDraggablePanel GiftsDraggablePanel;
	public UIDraggablePanel FriendPanel;
	public UIPanel FriendPanelUI;
	public UISprite FriendPanelScrollBg;
	public UIPanel GiftsPanelUI;
	public UISprite GiftsPanelScrollBg;
    public UILabel NoFriendsLabel;
	public UILabel CommunityText;
    public GameObject FriendEntry;

	public Transform GetGiftsTitle;
	public Transform GetGiftsTitleFake;
	public Transform GetGiftsNoGifts;
	public Transform GetGiftsTitleBox;
	public Transform GetGiftsTitleBack;
	public UILabel InviteFriendsLabel;
	public GameObject GetFriendGiftEntry;
	public UILabel GetGiftsCounterLabel;
	public UILabel GetGiftsLabelTop;
	public UILabel GetGiftsNoGiftsLabel;
	public UILabel GetGiftsProgressLabel;
    public UILabel SendGiftsProgressLabel;
	public UILabel SendGiftsButtonLabel;
    public UILabel SendGiftsButtonDescription;

    public Transform GetVictoriesInvite;
    public UILabel GetVictoriesInviteLabel;

    public Transform GetVictoriesTitle;
    public Transform GetVictoriesFake;
    public UILabel GetVictoriesTitleText;
    public UILabel GetVictoriesTitleProgress;
    public UISprite GetVictoriesTitleDone;

	public GameObject SendFriendGiftEntry;

    public UILabel ShareButtonLabel;

	/// <summary>
	/// Moves WaitFriendsSync, then WaitGiftsSync, then Normal; ShowLoader reads it to decide
	/// whether hiding the loader should start gift loading first.
	/// </summary>
	private StateE _state;
	/// <summary>
	/// Friend rows in FriendGrid, rebuilt from scratch by UpdateFriendsEntryList.
	/// </summary>
	private List<EmbassyFriend> _friends = new List<EmbassyFriend>();
	/// <summary>
	/// Gift rows, which share FriendGrid with the friend rows; reused by index and trimmed by
	/// UpdateGiftsEntryList.
	/// </summary>
	private List<EmbassyFriendGetGift> _gifts = new List<EmbassyFriendGetGift>();
	/// <summary>
	/// Rows of the send-gifts panel, rebuilt each time the panel opens; checked rows give the
	/// recipient ids.
	/// </summary>
	private List<EmbassyFriendSendGift> _sendGifts = new List<EmbassyFriendSendGift>();
	/// <summary>
	/// How many friends are checked in the open send panel; checked against the daily limit on each
	/// CheckedFriend event.
	/// </summary>
	private int _countSelectedFriend = 0;
	/// <summary>
	/// Chooses which of Content and SendGiftsPanel ShowLoader shows once the loader is hidden.
	/// </summary>
	private bool _isGiftsPanelOpen = false;
	/// <summary>
	/// Blocks UI input from a friend data request until its response arrives; disposed in
	/// OnDisable.
	/// </summary>
	private readonly LockUnlockPair _friendRequestInputLock = new LockUnlockPair(() => UICamera.LockInput(), () => UICamera.UnlockInput());


	internal ModelBuildingEmbassy Building { get; private set; }

	void OnEnable()
	{
		_isGiftsPanelOpen = false;
		Building = LocationMapController.LastBuilding as ModelBuildingEmbassy;
		_state = StateE.WaitFriendsSync;
		_subscriptons = new CompositeDisposable();
		_subscriptons.Add(CommandsStreams.Main.Subscribe<EmbassyEvent>(OnEmbassyEvent));

		_subscriptons.Add(CommandsStreams.Client.Subscribe<ModelPVPResponse>(OnModelPVPResponse));

		_subscriptons.Add(ModelGame.I.Facebook.Gifts.TakeGiftsState.Subscribe(OnFacebookGiftsTakeGiftsState));
		_subscriptons.Add(ModelGame.I.Facebook.Gifts.SendGiftsState.Subscribe(OnFacebookGiftsSendGiftsState));
        ShareButtonLabel.text = ModelGame.I.ServerData.GetPhrase("FacebookFightWindowShareWithFriends");

		// Three starting cases: no good sync and none running starts one; a running sync shows the
		// loader and waits for its events; a finished sync refreshes friend info and goes straight
		// to gift loading.
		if (!Building.LastSyncSuccess && !Building.SyncInProcess)
		{
			Building.StartSync();
		}
		else if (Building.SyncInProcess)
		{
			ShowLoader(true, "Building.SyncInProcess OnEnable");
		}
		else
		{
			Building.RequestFriendsInfo();
			// Set before ReceiveAllGifts so the later ShowLoader(true) does not take the
			// WaitFriendsSync path when it is hidden.
			_state = StateE.WaitGiftsSync;
			ModelGame.I.Facebook.Gifts.ReceiveAllGifts();
			ShowLoader(true, " OnEnable");
		}
		_subscriptons.Add(Building.GiveFriendsVictoriesAllow.Subscribe(OnGiveFriendsVictoriesAllow));
		_subscriptons.Add(Building.GiveFriendsVictoriesCount.Subscribe(OnGiveFriendsVictoriesCount));


        _subscriptons.Add(ModelGame.I.Facebook.Gifts.SendedGiftsCount.Subscribe(OnGivenGiftsCount));
		_subscriptons.Add(ModelGame.I.Facebook.Gifts.IsGiftsReceivedFromServer.Subscribe(OnIsGiftsReceivedFromServer));

		InviteFriendsLabel.text = ModelGame.I.ServerData.GetPhrase("EmbassyInviteFriendsButtonText");
		SendGiftsButtonLabel.text = ModelGame.I.ServerData.GetPhrase("EmbassySendGiftsButtonText");
        SendGiftsButtonDescription.text = ModelGame.I.ServerData.GetPhrase("EmbassySendGiftsButtonDescriptionText");
	}

	/// <summary>
	/// Keeps the loader up while a gift send is in progress and drops it on success or error.
	/// </summary>
	private void OnFacebookGiftsSendGiftsState(FacebookGifts.SendGiftsStateE state)
	{
		if (state == FacebookGifts.SendGiftsStateE.InProgress)
		{
			ShowLoader(true, "OnFacebookGiftsSendGiftsState " + state);
		}
		if (state == FacebookGifts.SendGiftsStateE.Success || state == FacebookGifts.SendGiftsStateE.Error)
		{
			ShowLoader(false, "OnFacebookGiftsSendGiftsState " + state);
		}
	}

	/// <summary>
	/// Only Success ends loading: state becomes Normal, the gift rows are built and the loader is
	/// hidden, which also runs Invalidate if the loader was showing.
	/// </summary>
	private void OnIsGiftsReceivedFromServer(FacebookGifts.ReceiveStateE state)
	{
		if (state == FacebookGifts.ReceiveStateE.Success)
		{
			Utils.LogWarning("OnIsGiftsReceivedFromServer", state);
			_state = StateE.Normal;
			UpdateGiftsEntryList();
			ShowLoader(false, "OnIsGiftsReceivedFromServer");
		}
		else if (state == FacebookGifts.ReceiveStateE.Fail)
		{
			// On Fail the loader stays visible and only a message box is shown.
			GUIController.I.ShowMessageBox("EmbassyLoadingFailed", "OK", () => { }, false, false, false);
		}
	}

	private void OnFacebookGiftsTakeGiftsState(FacebookGifts.TakeGiftsStateE value)
	{
		if (value == FacebookGifts.TakeGiftsStateE.Success)
		{
			Utils.LogWarning("OnFacebookGiftsTakeGiftsState", value);
			UpdateTakeGiftsProgress();
		}
	}

	private void OnInviteFriendsClick()
	{
		Utils.LogWarning("OnInviteFriendsClick");
		ServerData.Storage storage = ModelGame.I.ServerData;
		UnityApi.SocialInviteFriends(
			UnityApi.SocialNetsName.Facebook,
			storage.GetPhrase("InviteFriendsTitle"),
			storage.GetPhrase("InviteFriendsCaption"),
			storage.Settings.EmbassySetting.InviteUrl);
	}

    private void OnGivenGiftsCount(int count)
    {
        FacebookGifts gifts = ModelGame.I.Facebook.Gifts;
        // Shows gifts sent against the maximum, for example "3/10".
        SendGiftsProgressLabel.text = Utils.F("{0}/{1}", count, gifts.SendedGiftsMaxCount);
    }

    /// <summary>
    /// Opens the send panel: clears old rows, lists friends not yet sent a gift today (at most 50)
    /// and swaps the view through ShowLoader.
    /// </summary>
    private void OnShowGiftsPanelClick()
	{
		Utils.LogWarning("OnShowGiftsPanel");
		// At the send limit only a message box appears and the panel stays shut.
		if ( !ModelGame.I.Facebook.Gifts.IsCanSendGifts.CurrentValue)
		{
			GUIController.I.ShowMessageBox("SendGiftsLimits", "OK", () => { }, false, false, false);
			return;
		}
		
		_sendGifts.Clear();
		foreach (Transform wrap in SendGiftsGrid.transform)
		{
			// Old rows are destroyed; _sendGifts was cleared just above, so the list stays in step
			// with the grid.
			UnityEngine.Object.Destroy(wrap.gameObject);
		}
		_countSelectedFriend = 0;
		_isGiftsPanelOpen = true;
		// Called with _isGiftsPanelOpen already true, so hiding the loader shows SendGiftsPanel
		// instead of Content.
		ShowLoader(false, "Show gifts list");

		FacebookGifts gifts = ModelGame.I.Facebook.Gifts;

		// Friends come from the game's embassy building rather than Building; a missing building
		// or friend list leaves the panel empty.
		ModelBuildingEmbassy userEmbassy = ModelGame.I.GetBuilding(BuildingType.Embassy, false) as ModelBuildingEmbassy;
		int countFriends = 0;
		if (userEmbassy != null && userEmbassy.Friends != null)
		{
			foreach (ModelBuildingEmbassy.Friend friend in userEmbassy.Friends)
			{
				if ( !gifts.TodayUserWithSendedGifts.Contains(friend.Id))
				{
					AddSendGiftsEntry(friend);
                    if(++countFriends >= 50) break;
				}
			}
		}
        NoFriendsLabel.gameObject.SetActive(countFriends == 0);
        // Layout waits for the coroutine because Unity destroys objects at the end of the frame,
        // so the old rows would still count now.
        StartCoroutine(UpdateGiftsGrid());
	}

    private IEnumerator UpdateGiftsGrid()
    {
        yield return new WaitForEndOfFrame();
        SendGiftsGrid.Reposition();
        GiftsDraggablePanel.ResetPosition();
    }

	/// <summary>
	/// Sends to every checked row, then closes the panel; ShowLoader(false) brings Content back.
	/// </summary>
	private void OnSendGiftsClick()
	{
		Utils.LogWarning("OnSendGiftsClick");
		List<string> ids = new List<string>();
		foreach (EmbassyFriendSendGift sendGift in _sendGifts)
		{
			if (sendGift.IsChecked)
			{
				ids.Add(sendGift.Friend.Id);
			}
		}
        
		ModelGame.I.Facebook.Gifts.SendGift(ids);
		_isGiftsPanelOpen = false;
		ShowLoader(false, "Hide gifts list");

	}

	private void OnAllowGetFriendsVictoryClick()
	{
		Building.BuyAllowGetFriendsVictory();
	}

	private void OnGiveFriendsVictoriesCount(int count)
	{
        UpdateGiveFriendsVictoriesProgress();
	}
    private void UpdateGiveFriendsVictoriesProgress()
    {
        GetVictoriesTitleDone.enabled = false;
        GetVictoriesTitleText.text = ModelGame.I.ServerData.GetPhrase("EmbassyGetFriendsVictoriesRewardProgressText");
        // Shows victories given against the maximum, for example "2/5".
        GetVictoriesTitleProgress.text = Utils.F("{0}/{1}", Building.GiveFriendsVictoriesCount.CurrentValue, Building.GiveFriendsVictoriesMaxCount);
    }

	/// <summary>
	/// Allowed shows the progress title; not allowed shows the invite with its purchase price. Both
	/// then rebuild the friend list, which is only filled when allowed.
	/// </summary>
	private void OnGiveFriendsVictoriesAllow(bool allow)
	{
		if (allow)
		{
			GetVictoriesFake.gameObject.SetActiveRecursively(false);
			GetVictoriesInvite.gameObject.SetActiveRecursively(false);
			GetVictoriesTitle.gameObject.SetActiveRecursively(true);
            UpdateGiveFriendsVictoriesProgress();
		}
		else
		{
			GetVictoriesFake.gameObject.SetActiveRecursively(true);
			GetVictoriesInvite.gameObject.SetActiveRecursively(true);
			GetVictoriesTitle.gameObject.SetActiveRecursively(false);
			GetVictoriesInviteLabel.text = ModelGame.I.GetPhraseAndPriceText("EmbassyGetFriendsVictoriesRewardButton", Building.GiveFriendsVictoriesAllowPrice, string.Empty, string.Empty);
		}
        UpdateFriendsEntryList("OnGiveFriendsVictoriesAllow " + allow);
	}

	private void OnModelPVPResponse(ModelPVPResponse msg)
	{
		// Request and response come as separate events: the request locks input behind a wait
		// screen and the response always undoes both, opening the player viewer only on success.
		if (msg.EventType == ModelPVPResponse.EventTypeE.FriendDataRequest ) 
		{
			_friendRequestInputLock.Lock();
			GUIController.I.ShowWaitScreen(ModelGame.I.ServerData.GetPhrase("ProfileWaitingMessage"), true);
		}
		if (msg.EventType == ModelPVPResponse.EventTypeE.FriendDataResponse )
		{
			GUIController.I.HideWaitScreen();
			_friendRequestInputLock.Unlock();	
			
			if (msg.Success)
			{
				ModelGame.I.Client.PVP.StartPVPInfoViewer( msg.UserData, msg.UserId, msg.UserCountry );
			}
		}
	}

	private void Start()
	{
		// Sizes both scroll panels to the screen height below Content's top offset.
		Utils.StretchSprite(SpriteBg, 
				new Vector2(UICamera.ScreenWidth2D, UICamera.ScreenHeight2D),
				true, 
				false,
				false);

		float topHeight = Mathf.Abs(Content.transform.localPosition.y);
		Vector4 clip = FriendPanelUI.clipRange;
		clip.w = UICamera.ScreenHeight2D - topHeight;
		// The clip centre sits at minus half its height so the clip area runs down from the panel
		// origin: with screen height 640 and offset 120, height 520 and centre -260.
		FriendPanelUI.clipRange = new Vector4(clip.x, -clip.w / 2.0f, clip.z, clip.w);

		Vector3 scale = FriendPanelScrollBg.transform.localScale;
		// The scroll background is stretched to the same height as the clip.
		scale.y = clip.w;
		FriendPanelScrollBg.transform.localScale = scale;

		clip = GiftsPanelUI.clipRange;
		// The gifts panel is 100 units shorter; in the example above its height is 420 and centre
		// -210.
		clip.w = UICamera.ScreenHeight2D - topHeight - 100;
		GiftsPanelUI.clipRange = new Vector4(clip.x, -clip.w / 2.0f, clip.z, clip.w);

		scale = GiftsPanelScrollBg.transform.localScale;
		scale.y = clip.w;
		GiftsPanelScrollBg.transform.localScale = scale;
	}

	private void OnDisable()
	{
		Utils.DisposeAndSetNull(ref _subscriptons);
		_friendRequestInputLock.Dispose();
	}

    /// <summary>
    /// Reuses the row at index if there is one, else makes one and appends it; the index must not
    /// pass _friends.Count, or rows and list would drift apart.
    /// </summary>
    private EmbassyFriend AddFriendEntry(int index, ModelBuildingEmbassy.Friend friend)
    {
        EmbassyFriend entry = index < _friends.Count ? _friends[index] : null;

        if (entry == null)
        {
            entry = Utils.MakeGameObj(FriendEntry, FriendGrid.transform, Utils.StringEmpty, true).GetComponent<EmbassyFriend>();
            _friends.Add(entry);
        }
        entry.Init(this, friend);
        return entry;
    }

	/// <summary>
	/// Same reuse as AddFriendEntry, but rows go into FriendGrid alongside the friend rows.
	/// </summary>
	private EmbassyFriendGetGift AddGiftEntry(int index, ModelBuildingEmbassy.Friend friend, FacebookGifts.IncomeGiftData gift)
	{
		EmbassyFriendGetGift entry = index < _gifts.Count ? _gifts[index] : null;
		if (entry == null)
		{
			entry =
				Utils.MakeGameObj(GetFriendGiftEntry, FriendGrid.transform, Utils.StringEmpty, true).GetComponent
					<EmbassyFriendGetGift>();
			_gifts.Add(entry);
		}
		entry.Init(this, friend, gift);
		return entry;
	}

	private EmbassyFriendSendGift AddSendGiftsEntry(ModelBuildingEmbassy.Friend friend)
	{
		EmbassyFriendSendGift entry =
			Utils.MakeGameObj(SendFriendGiftEntry, SendGiftsGrid.transform, Utils.StringEmpty, true).GetComponent
				<EmbassyFriendSendGift>();
		entry.Init(this, friend);
		entry.SetDraggablePanel(GiftsDraggablePanel);
		_sendGifts.Add(entry);
		return entry;
	}

	/// <summary>
	/// Builds up to five gift rows from incoming gifts, trims surplus rows, then shows either the
	/// gifts or the no-gifts notice.
	/// </summary>
	private void UpdateGiftsEntryList()
	{
		int entriesAdded = 0;
		FacebookGifts gifts = ModelGame.I.Facebook.Gifts;
		bool needShowGifts = false;
        
		Utils.LogWarning("UpdateGiftsEntryList", ModelGame.I.Facebook.Gifts.IncomeGifts.Count);
        
		int giftsLoadCount = 0;
		Utils.LogWarning("gifts.IncomeGifts.Count", gifts.IncomeGifts.Count, "Building.Friends.Count", Building.Friends.Count);
		const int giftsShowMax = 5;
		foreach ( var g in gifts.IncomeGifts)
		{
			var gift = g;
			// A sender matches only an available Facebook friend with the same id; otherwise a
			// placeholder friend is made from the gift's sender id and name.
			ModelBuildingEmbassy.Friend modelFriend = Building.Friends.Find(x => x.NetId == UnityApi.SocialNetsName.Facebook && x.Available && x.Id == gift.FromUserId);
            if (modelFriend == null)
            {
                Utils.LogWarning("UpdateGiftsEntryList ADD FAKE FRIEND");
                modelFriend = new ModelBuildingEmbassy.Friend(Building, gift.FromUserId, UnityApi.SocialNetsName.Facebook, gift.FromUserName, 0);
            }
            // FriendGrid is sorted by name: the "2_5_gift_" prefix puts gifts before "5_5_friend_"
            // rows, and the fixed-width number 999999 minus the count (999998, 999997, ...) makes
            // later gifts sort first.
            AddGiftEntry(entriesAdded++, modelFriend, gift).name = "2_5_gift_" + (999999 - entriesAdded);
			giftsLoadCount++;
			needShowGifts = true;
			if (giftsLoadCount >= giftsShowMax)
			{
				break;
			}
		}

		int count = _gifts.Count;
		if (entriesAdded < count)
		{
			// Rows past the ones just used are hidden and destroyed, then removed from the list,
			// so _gifts matches the rows shown.
			for (int i = entriesAdded; i < count; ++i)
			{
				GameObject gmb = _gifts[i].gameObject;
				gmb.SetActive(false);
				Destroy(gmb);
			}
			_gifts.RemoveRange(entriesAdded, count - entriesAdded);
		}

		UpdateTakeGiftsProgress();
		GetGiftsCounterLabel.text = ModelGame.I.ServerData.GetPhrase("EmbassyTakeGiftCounter");
		GetGiftsLabelTop.text = ModelGame.I.ServerData.GetPhrase("EmbassyLabelTop");

        if (needShowGifts)
		{
			GetGiftsNoGifts.gameObject.SetActiveRecursively(false);
			GetGiftsNoGiftsLabel.enabled = false;
			GetGiftsTitleFake.gameObject.SetActiveRecursively(true);
		}
		else
		{
			GetGiftsNoGifts.gameObject.SetActiveRecursively(true);
			GetGiftsNoGiftsLabel.text = ModelGame.I.ServerData.GetPhrase("EmbassyNoTakeGift");
			GetGiftsNoGiftsLabel.enabled = true;
		}
        
        

		FriendGrid.sorted = true;
		FriendGrid.Reposition();
		FriendPanel.ResetPosition();
	}

	private void UpdateTakeGiftsProgress()
	{
		FacebookGifts gifts = ModelGame.I.Facebook.Gifts;
        GetGiftsProgressLabel.text = Utils.F("{0}/{1}", gifts.TakenGiftsCount.CurrentValue, gifts.TakeGiftsMaxCount);
	}

	/// <summary>
	/// Only when victory giving is allowed: destroys every friend row and adds one per available
	/// Evolution friend, up to the maximum. Otherwise existing rows stay and only the layout is
	/// redone.
	/// </summary>
	private void UpdateFriendsEntryList(string context)
	{
		int entriesAdded = 0;
		if (Building.GiveFriendsVictoriesAllow.CurrentValue)
		{
			int validFriendsCount = 0;
			int validFriendsMax = Building.GiveFriendsVictoriesMaxCount;
			for (int i = 0; i < _friends.Count; ++i)
			{
				GameObject gmb = _friends[i].gameObject;
				gmb.SetActive(false);
				Destroy(gmb);
			}
			_friends.Clear();
			// Goes backwards through Building.Friends; names count up from 999001, so the last
			// friend in the model sorts first.
			for (int i = Building.Friends.Count-1; i >= 0; --i)
			{
                ModelBuildingEmbassy.Friend friend = Building.Friends[i];
				if (!friend.Available || !friend.EvolutionUser) continue;
                Utils.LogWarning(context, "FRIEND", friend.GetHashCode(), "Available", friend.Available, "EvolutionUser", friend.EvolutionUser, "friend.WinsCount", friend.WinsCount, "friend.Name", friend.Name, friend.NetId, friend.Id);
                AddFriendEntry(entriesAdded++, friend).name = "5_5_friend_" + (999000 + (Building.Friends.Count - i));
				validFriendsCount++;
				if (validFriendsCount >= validFriendsMax)
				{
					break;
				}
			}
		}

		FriendGrid.sorted = true;
		FriendGrid.Reposition();
		FriendPanel.ResetPosition();
	}

	/// <summary>
	/// Matches by Friend reference; returns null when that friend has no row.
	/// </summary>
	private EmbassyFriend GetEntry(ModelBuildingEmbassy.Friend friend)
	{
		return _friends.Find(item => item.Friend == friend);
	}

	/// <summary>
	/// Hiding the loader while friends still sync starts gift loading instead and leaves the loader
	/// up; otherwise it toggles the loader, Content and SendGiftsPanel.
	/// </summary>
	private void ShowLoader(bool value, string context)
	{
		Utils.LogWarning("LOADER", value, _state, context);
		if (!value && _state == StateE.WaitFriendsSync)
		{
			_state = StateE.WaitGiftsSync;
			ModelGame.I.Facebook.Gifts.ReceiveAllGifts();
			return;
		}
		bool lastVal = Loader.active;
		Loader.gameObject.SetActive(value);
		Content.gameObject.SetActive(!_isGiftsPanelOpen && !value);
		SendGiftsPanel.gameObject.SetActive(_isGiftsPanelOpen && !value);
		// Rebuilds only when the loader was showing before, so hiding it twice does not rebuild
		// twice.
		if (!value)
		{
			if (lastVal)
			{
				Invalidate();
			}
		}
	}

	/// <summary>
	/// The reward icon and amount are added to the text only while a reward with an item exists and
	/// the community is unvisited.
	/// </summary>
	private void UpdateCommunityButton()
	{
		var cr = Building.CommunityReward;
		if (cr != null && cr.Item1 != null && !Building.IsCommunityVisited)
		{
			string sprite = ResourceCounterController.GetItemIcon(cr.Item1) + cr.Item2;
			CommunityText.text = ModelGame.I.ServerData.GetPhrase("CommunityVisit") + sprite;
		}
		else
		{
			CommunityText.text = ModelGame.I.ServerData.GetPhrase("CommunityVisit");
		}
	}

	private void Invalidate()
	{
		Utils.LogWarning("Invalidate");
		UpdateCommunityButton();
		UpdateFriendsEntryList("Invalidate");
		UpdateGiftsEntryList();
	}

	private void OnEmbassyEvent(EmbassyEvent msg)
	{
		int maxGifts = ModelGame.I.ServerData.Settings.EmbassySetting.SendedGiftsMaxPerDay;
		FacebookGifts gifts = ModelGame.I.Facebook.Gifts;
		switch (msg.EventType)
		{
			case EmbassyEvent.EventTypeE.SyncStarted:
				ShowLoader(true, "EmbassyEvent.EventTypeE.SyncStarted");
				break;
			case EmbassyEvent.EventTypeE.SyncSuccess:
				ShowLoader(false, "EmbassyEvent.EventTypeE.SyncSuccess");
				break;
			case EmbassyEvent.EventTypeE.SyncFailed:
				// The loader stays only if another sync is running; otherwise hiding it may move
				// on to gift loading, and a failure message appears either way.
				ShowLoader(Building.SyncInProcess, "EmbassyEvent.EventTypeE.SyncFailed " + Building.SyncInProcess);
				GUIController.I.ShowMessageBox("EmbassyLoadingFailed", "OK", () => { }, false, false, false);
				break;
			case EmbassyEvent.EventTypeE.PhotoLoaded:
				EmbassyFriend entry = GetEntry(msg.Friend);
				if (entry != null)
				{
					entry.Invalidate();
				}
				break;
			case EmbassyEvent.EventTypeE.CommunityVisit:
				break;
			case EmbassyEvent.EventTypeE.Failed:
				break;
			case EmbassyEvent.EventTypeE.CheckedFriend:
				// A friend can be checked only while checked plus already sent today stays under
				// the daily maximum: with 20 and 15 sent, a fifth check works (19 < 20) and a
				// sixth does not.
				if (_countSelectedFriend + gifts.TodayUserWithSendedGifts.Count < maxGifts)
				{
					_countSelectedFriend++;
					// Expects the event's friend to have a row in the send panel.
					EmbassyFriendSendGift currentFriend = _sendGifts.Find(x => x.Friend == msg.Friend);
					currentFriend.SetChecker(true);
				}
				else
				{
					GUIController.I.ShowMessageBox("SendGiftWindowLimitErrorDescription", "OK", () => { }, false, false, false);
				}
				break;
			case EmbassyEvent.EventTypeE.UncheckedFriend:
				EmbassyFriendSendGift currentFriend2 = _sendGifts.Find(x => x.Friend == msg.Friend);
				currentFriend2.SetChecker(false);
				_countSelectedFriend--;
				break;
			case EmbassyEvent.EventTypeE.Close:
				// Close first shuts the send panel if it is visible, and only leaves the screen
				// when the panel is not shown.
				if (SendGiftsPanel.gameObject.activeSelf)
				{
					_isGiftsPanelOpen = false;
					ShowLoader(false, "Hide gifts list");
				}
				else
				{
					GUIController guiController = GUIController.I;
					guiController.Back(false);
				}
				break;
		}
	}

	private void OnCommunityVisitClick(GameObject sender)
	{
		Utils.LogWarning("OnCommunityVisitClick");
		Building.CommunityVisit();
		UpdateCommunityButton();
	}

	private void OnShareClick(GameObject sender)
	{
		Utils.LogWarning("OnShareClick");
		Building.SocialShare(UnityApi.SocialNetsName.Facebook, true);
	}

	private enum StateE
	{
		WaitFriendsSync,
		WaitGiftsSync,
		Normal,
	}
}
