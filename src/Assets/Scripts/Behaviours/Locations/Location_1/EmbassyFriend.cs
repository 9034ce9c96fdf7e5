/*
 * Shows one embassy friend row with a photo, a truncated name, a reward icon and a wins or
 * take-bonus state. Init stores the owner and friend, then Invalidate rebuilds the row from the
 * friend model. A successful claim runs Invalidate again. FriendServerUid decides both whether the
 * look-at button is visible and whether its request is sent.
 */
using System;
using static Assets.Plugins.GameModel.Constants;
using Evolution;
using Evolution.GameModel;
using Evolution.Protocols.Locations;
using Evolution.Util;
using UnityEngine;
using Random = UnityEngine.Random;

public class EmbassyFriend : MonoBehaviour
{
    private Vector3 _iconSize;

    public FacebookIconLoader Icon;
    public UISprite IconFrame;
    public UILabel TitleLabel;
    public UISprite StateFrame;
    public UILabel StateLabel;
    public BoxCollider StateCollider;
    public Transform ButtonLookAtFriend;
    public UISprite RewardIcon;
    public Texture2D EmptyPhoto;

    public BuildingEmbassyController Owner { get; private set; }
    internal ModelBuildingEmbassy.Friend Friend { get; private set; }

    internal void Init(BuildingEmbassyController owner, ModelBuildingEmbassy.Friend friend)
    {
        Owner = owner;
        Friend = friend;
        Invalidate();
        Icon.Init(friend);
    }

    private void OnItemClick(GameObject sender)
    {
    }

    private void OnLookAtFriend(GameObject sender)
    {
        int serverUid = FriendServerUid;
        // Only friends with a positive battle server id have data to fetch. The same test hides
        // the button in Invalidate.
        if (serverUid > 0)
        {
            ModelGame.I.Client.PVP.GetFriendData(serverUid);
        }
    }

    private int FriendServerUid
    {
        get { return Friend != null && Friend.BattleServerUid > 0 ? Friend.BattleServerUid : 0; }
    }

    private void OnTakeFriend(GameObject sender)
    {
        // The building-wide limit is checked first, so its message takes priority over the
        // per-friend hint even when this friend has maxed its wins.
        if (!Owner.Building.IsCanTakeBonusFriend)
        {
            GUIController.I.ShowMessageBox("TakeFriendLimits", "Ok"
                , () => { }, false, GUIController.CalculateScreenPoint(sender));
            return;
        }
        if (Friend.WinsMaxium)
        {
            // sender.transform is passed to the building along with the friend. Only Success
            // refreshes the row; any other result shows the failure message.
            ModelBuildingEmbassy.TakeBonusFriendResultE result = Owner.Building.TakeBonusFriend(Friend, sender.transform);
            if (result == ModelBuildingEmbassy.TakeBonusFriendResultE.Success)
            {
                Invalidate();
            }
            else
            {
                GUIController.I.ShowMessageBox("TakeFriendFailed", "Ok"
                    , () => { }, false, GUIController.CalculateScreenPoint(sender));
            }
        }
        else
        {
            GUIController.I.ShowMessageBox("TakeFriendHint", "Ok"
                , () => { }, false, GUIController.CalculateScreenPoint(sender));
        }
    }

    public void Invalidate()
    {
        bool isRealUser = FriendServerUid > 0;
        ButtonLookAtFriend.gameObject.SetActiveRecursively(isRealUser);
        Utils.SetSprite(RewardIcon, Friend.Embassy.WinsReward == null || Friend.Embassy.WinsReward.Item1 == null
            ? string.Empty
            : Friend.Embassy.WinsReward.Item1.Type.IconName());

        TitleLabel.text = Utils.TruncName(Friend.Name, 26, "...");
        TitleLabel.SetNamedColor(isRealUser ? ColorsNames.Violet : ColorsNames.Snow);
        Vector3 pos = TitleLabel.transform.localPosition;
        // Places the look-at button just past the end of the name text. A title at x 100 with text
        // width 80 puts the button at x 210, 3 units lower, and it keeps its own z.
        pos.x = pos.x + (TitleLabel.TextWidth + 30);
        pos.y = pos.y - 3;
        pos.z = ButtonLookAtFriend.transform.localPosition.z;
        ButtonLookAtFriend.transform.localPosition = pos;

        // Once wins reach the maximum, the label offers the bonus. Before that, the phrase gets
        // wins clamped to the limit, so 7 wins with a limit of 5 passes 5 and 5.
        StateLabel.text = Friend.WinsMaxium
            ? ModelGame.I.ServerData.GetPhrase("EmbassyTakeBonus")
            : Utils.F(ModelGame.I.ServerData.GetPhrase("EmbassyWins"), Mathf.Min(Friend.WinsCount, Friend.Embassy.WinsLimit),
                Friend.Embassy.WinsLimit);
        Utils.SetSprite(StateFrame, Friend.WinsMaxium ? "QuestButton" : "questCountBack");
    }
}
