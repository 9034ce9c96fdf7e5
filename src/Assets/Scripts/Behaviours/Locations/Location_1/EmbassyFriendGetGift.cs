/*
 * Shows one friend's incoming gift row with a take button labelled with the gift price from the
 * embassy settings. Init stores the owner, friend and gift, then subscribes to the gift's state
 * once. While that subscription exists, later Init calls apply the current state directly. The
 * state callback swaps the take controls for a taken marker, so the take handler never changes the
 * view itself. OnDisable disposes the subscription, and the first Init after that subscribes
 * again.
 */
using static Assets.Plugins.GameModel.Constants;
using Evolution;
using Evolution.GameModel;
using Evolution.Protocols.Locations;
using Evolution.Util;
using UnityEngine;
using Yarx;

public class EmbassyFriendGetGift : MonoBehaviour
{
    private Vector3 _iconSize;
    
    public FacebookIconLoader Icon;
    public UISprite IconFrame;
    public UILabel TitleLabel;
    public UISprite StateFrame;
    public UILabel StateLabel;
    public BoxCollider StateCollider;
    public Transform StateTransform;
    public Transform ButtonLookAtFriend;
    public Transform GiftTaken;
    public UILabel GiftTakenLabel;
    public Texture2D EmptyPhoto;

    public BuildingEmbassyController Owner { get; private set; }
    internal ModelBuildingEmbassy.Friend Friend { get; private set; }
    
    private CompositeDisposable _subscriptons;
    private bool _isLoadedPhoto;
    private FacebookGifts.IncomeGiftData _gift;

    private void OnDisable()
    {
        // Setting the field to null is what makes the next Init create a fresh subscription.
        Utils.DisposeAndSetNull(ref _subscriptons);
    }
    
    internal void Init(BuildingEmbassyController owner, ModelBuildingEmbassy.Friend friend, FacebookGifts.IncomeGiftData gift)
    {
        Owner = owner;
        Friend = friend;
        _gift = gift;
        Icon.Init(friend);
        GiftTakenLabel.text = ModelGame.I.ServerData.GetPhrase("LocationProgressTaken");
        if (_subscriptons == null)
        {
            _subscriptons = new CompositeDisposable();
            _subscriptons.Add(_gift.State.Subscribe(OnGiftStateChanged));
        }
        else OnGiftStateChanged(_gift.State.CurrentValue);
        Invalidate();
    }

    private void OnGiftStateChanged(FacebookGifts.IncomeGiftData.StateE newGiftState)
    {
        Utils.LogWarning("OnGiftStateChanged", _gift.FromUserName, newGiftState);
        // Taken hides the whole state block and shows the taken marker. Any other state restores
        // the take controls.
        if (newGiftState == FacebookGifts.IncomeGiftData.StateE.Taken)
        {
            StateTransform.gameObject.SetActiveRecursively(false);
            GiftTaken.gameObject.SetActiveRecursively(true);
        }
        else
        {
            StateTransform.gameObject.SetActiveRecursively(true);
            GiftTaken.gameObject.SetActiveRecursively(false);
        }
    }

    private int FriendServerUid
    {
        get { return Friend != null && Friend.BattleServerUid > 0 ? Friend.BattleServerUid : 0; }
    }

    private void OnTakenClick(GameObject sender)
    {
        Utils.LogWarning("OnTakenClick");
    }
    
    private void OnTakeFriendGift(GameObject sender)
    {
        Invs.Inv(_gift != null, "_gift != null");
        var res = _gift.TakeGift();
        // Only the per-day limit gets a message here. Other results show nothing from this
        // handler.
        if (res == FacebookGifts.IncomeGiftData.TakeGiftResultE.RestrictedByLimitPerDay)
        {
            GUIController.I.ShowMessageBox("EmbassyTakeGiftLimit", "OK", () => { }, false, false, false);
        }
    }

    public void Invalidate()
    {
        bool isRealUser = FriendServerUid > 0;
        ButtonLookAtFriend.gameObject.SetActiveRecursively(isRealUser);

        string nameText = Friend.Name;
        TitleLabel.text = Utils.TruncName(nameText, 23, "...");
        TitleLabel.SetNamedColor(isRealUser ? ColorsNames.Violet : ColorsNames.Snow);
        Vector3 pos = TitleLabel.transform.localPosition;
        // Same placement as the plain friend row: the look-at button sits 30 units past the end of
        // the name text, 3 units lower, on its own z.
        pos.x = pos.x + (TitleLabel.TextWidth + 30);
        pos.y = pos.y - 3;
        pos.z = ButtonLookAtFriend.transform.localPosition.z;
        ButtonLookAtFriend.transform.localPosition = pos;

        // The price comes from server settings, not from the gift, so every row shows the same
        // amount.
        var giftPrice = ModelGame.I.ServerData.Settings.EmbassySetting.Gift;
        StateLabel.text = ModelGame.I.GetPhraseAndPriceText("EmbassyTakeGiftButton", giftPrice.Resource , giftPrice.Capacity, " +", string.Empty);
    }

    private void OnLookAtFriend(GameObject sender)
    {
        int serverUid = FriendServerUid;
        if (serverUid > 0)
        {
            ModelGame.I.Client.PVP.GetFriendData(serverUid);
        }
    }
}
