/*
 * Tracks whether the player is logged in to Facebook, grants a one-time login reward, and runs
 * wall posts for victories, bought allies and new weapon or armor items. The constructor
 * subscribes to external user events and to main-stream commands, and those handlers grant the
 * reward, ask a bought ally to post, or queue a new item id. Each post method stores its pending
 * target, sets the finished flag to false and calls the platform post. OnPublishToWall or
 * OnPublishToWallError later clears that target and sets the flag to true. The reward-taken flag
 * and the queued item ids persist through ModelGame.I.Values: SaveDataToValues writes them, and
 * CheckNewItemsPostToWall reads them back and prompts again.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using Assets.Plugins.Common;
using Evolution.GameModel;
using static Evolution.GameModel.ModelLocation;
using Evolution.Protocols;
using Evolution.Protocols.External;
using Evolution.Protocols.Game;
using Evolution.Protocols.Locations;
using Yarx;
using Yarx.Collections;
using Yarx.Subjects;
using ServerData;
using Assets.Plugins.GameModel;
using Assets.Plugins.SocialAspect;

internal class FacebookAspect : LogBase
{
    /// <summary>
    /// Key in ModelGame.I.Values for the reward-taken flag. A missing key reads as false in
    /// IsRewardTaken, and GameRestarted removes the key.
    /// </summary>
    private const string VarNameFacebookRewardTaken = "FacebookRewardTaken";

    internal enum PostToWallStatusE
    {
        DontDoThis = 1,
        PostToWall = 2,
        Posted = 3,
        Rejected = 4,
        RejectedByOldSave = 5,
        Canceled = 6,
    }

    internal readonly FacebookGifts Gifts = new FacebookGifts();

    /// <summary>
    /// Starts false. Login and OnUserEvent set it to true, and no code here sets it back to false.
    /// </summary>
    private UnityBehavior<bool> _logged = new UnityBehavior<bool>(
        false
    );

    /// <summary>
    /// False while a wall post is pending, true once either the success or the error callback has
    /// run.
    /// </summary>
    private UnityBehavior<bool> _postToFacebookWallFinished = new UnityBehavior<bool>(
        false
    );

    /// <summary>
    /// Gate for AddReward. Only Login and OnPublishToWallPublishPermissionsNeeded set it, and
    /// GameRestarted clears it, so login events reaching OnUserEvent grant nothing until one of
    /// those has run.
    /// </summary>
    private bool _allowAddReward;

    /// <summary>
    /// Pending post targets, read and cleared by OnPublishToWall. A new post of the same kind
    /// overwrites an earlier one that has not finished.
    /// </summary>
    private UnitGroupData _postToFacebookWallVictoryGroup;
    private ModelUnit _postToFacebookAllyUnit;
    private ServerData.Item _postToFacebookNewItem;

    private CompositeDisposable _subscriptions = new CompositeDisposable();

    internal FacebookAspect()
    {
        _ignoreLogPredicate = () => true;
        _logPrefix = () => "FacebookAspect";
        LogAction = Utils.LogNoFrameInfo;
        // The subscriptions are collected in one composite so they can be disposed together.
        _subscriptions.Add(
            CommandsStreams.
            External.
            Subscribe<UsersEvent>(
                OnUserEvent
            )
        );
        _subscriptions.Add(
            CommandsStreams.
            Main.
            Subscribe<AllyListChangeCommand>(
                OnAllyListChangeCommand
            )
        );
        _subscriptions.Add(
            CommandsStreams.
            Main.
            Subscribe<BuildingWorkshopEvent>(
                OnBuildingWorkshopEvent
            )
        );
        _subscriptions.Add(
            CommandsStreams.
            Main.
            Subscribe<BuyedOffer>(
                OnBuyedOffer
            )
        );
    }

    /// <summary>
    /// Clears the reward gate, the reward-taken value, and the pending victory and ally targets and
    /// queued item ids, so a new game can earn the reward again.
    /// </summary>
    internal void GameRestarted()
    {
        Log("GameRestarted");
        Gifts.GameRestarted();
        _allowAddReward = false;
        ModelGame.I.Values.Remove(VarNameFacebookRewardTaken);
        _postToFacebookWallVictoryGroup = null;
        _postToFacebookAllyUnit = null;
        _newItemsForProcess.Clear();
    }

    internal IUnityReadonlyBehavior<bool> PostToFacebookWallFinished
    {
        get
        {
            return _postToFacebookWallFinished;
        }
    }

    internal IUnityReadonlyBehavior<bool> Logged
    {
        get
        {
            return _logged;
        }
    }

    /// <summary>
    /// Returns null until the model, its server data and its settings exist; AddReward treats null
    /// as no reward to give.
    /// </summary>
    internal System.Tuple<ServerData.Item, int> Reward
    {
        get
        {
            if (
                ModelGame.I != null &&
                ModelGame.I.ServerData != null &&
                ModelGame.I.ServerData.Settings != null
            )
            {
                var settings = ModelGame.I.ServerData.Settings.EmbassySetting;
                return System.Tuple.Create(
                    settings.AuthReward.Resource,
                    settings.AuthReward.Capacity
                );
            }
            return null;
        }
    }

    /// <summary>
    /// Grants only when the gate is open, settings are loaded and the flag is unset. The flag is
    /// set before resources are added and the game is saved, so a save holds the reward at most
    /// once. A reward with a null item is still marked taken and saved, with nothing added.
    /// </summary>
    private bool AddReward()
    {
        if (!_allowAddReward)
        {
            Log("AddReward !_allowAddReward");
            return false;
        }
        var reward = Reward;
        if (reward == null)
        {
            Log("AddReward reward == null");
            return false;
        }
        if (!IsRewardTaken)
        {
            Log("AddReward");
            ForceFacebookRewardTaken();
            if (reward != null && reward.Item1 != null)
            {
                ModelGame.I.Warehouse.AddResources(reward.Item1, reward.Item2, string.Empty);
            }
            ModelGame.I.DoSaveGameImpl(GameSaveContextE.FacebookAspectAddReward, string.Empty);
            return true;
        }
        else
        {
            Log("AddReward taken");
            return false;
        }
    }

    internal enum RewardStateE
    {
        LoginAndGetReward,
        LoginNoReward,
        Logged,
        Unknown
    }

    /// <summary>
    /// The reward-taken flag decides most cases: untaken gives LoginAndGetReward whether or not the
    /// player is logged in, for example after the flag was migrated from an old save. This getter
    /// never returns Unknown.
    /// </summary>
    internal RewardStateE RewardState
    {
        get
        {
            if (IsLogged)
            {
                if (IsRewardTaken)
                {
                    return RewardStateE.Logged;
                }
                else
                {
                    return RewardStateE.LoginAndGetReward;
                }
            }
            else
            {
                if (IsRewardTaken)
                {
                    return RewardStateE.LoginNoReward;
                }
                else
                {
                    return RewardStateE.LoginAndGetReward;
                }
            }
        }
    }

    internal bool IsRewardTaken
    {
        get
        {
            return ModelGame.I.Values.Get(VarNameFacebookRewardTaken, false);
        }
    }

    /// <summary>
    /// Stores the group so OnPublishToWall can notify it and the fight controller after a
    /// successful post.
    /// </summary>
    internal void PostToFacebookWallVictory(UnitGroupData unitsGroup)
    {
        Log("PostToFacebookWallVictory", unitsGroup.UnitsGroup.GroupId.Title);
        _postToFacebookWallVictoryGroup = unitsGroup;
        var id = unitsGroup.UnitsGroup.GroupId;
        _postToFacebookWallFinished.OnNext(false);
        UnityApi.SocialPostToWallSimple(
            UnityApi.SocialNetsName.Facebook,
            id.KillInFacebookTitle,
            id.KillInFacebookText,
            ModelGame.I.ServerData.Settings.FacebookLink,
            id.KillInFacebookUrl
        );
    }

    internal void PostToFacebookAlly(ModelUnit ally)
    {
        Log("PostToFacebookAlly", ally.Title);
        _postToFacebookAllyUnit = ally;
        var id = ally.PlayerPrivateData;
        _postToFacebookWallFinished.OnNext(false);
        UnityApi.SocialPostToWallSimple(
            UnityApi.SocialNetsName.Facebook,
            id.FacebookTitle,
            id.FacebookText,
            ModelGame.I.ServerData.Settings.FacebookLink,
            id.FacebookUrl
        );
    }

    internal void PostToFacebookNewItem(ServerData.Item item)
    {
        Log("PostToFacebookNewItem", item.Title);
        _postToFacebookNewItem = item;
        _postToFacebookWallFinished.OnNext(false);
        UnityApi.SocialPostToWallSimple(
            UnityApi.SocialNetsName.Facebook,
            item.FacebookTitle,
            item.FacebookText,
            ModelGame.I.ServerData.Settings.FacebookLink,
            item.FacebookUrl
        );
    }

    /// <summary>
    /// Handles each pending kind independently, so several can complete from one callback.
    /// TakeAndSetNull clears each field, so a repeated callback does not notify the same target
    /// twice. The finished flag is set to true even when nothing was pending.
    /// </summary>
    internal void OnPublishToWall()
    {
        GUIController.I._isFacebookModalVisible = false;
        if (_postToFacebookWallVictoryGroup != null)
        {
            var ctrl = Utils.FindObject<FacebookFightController>();
            if (ctrl != null)
            {
                ctrl.PostedToFacebookWallVictory();
            }
            var g = Utils.TakeAndSetNull(ref _postToFacebookWallVictoryGroup);
            if (g != null)
            {
                g.FacebookPublishedToWallAfterDeathSuccess();
            }
        }
        if (_postToFacebookAllyUnit != null)
        {
            Log("OnPublishToWall ally");
            var u = Utils.TakeAndSetNull(ref _postToFacebookAllyUnit);
            if (u != null)
            {
                u.PostToFacebookSuccess();
                ModelGame.I.DoSaveGameImpl(GameSaveContextE.OnPublishToWallAlly, string.Empty);
            }
        }
        if (_postToFacebookNewItem != null)
        {
            Log("OnPublishToWall item");
            var u = Utils.TakeAndSetNull(ref _postToFacebookNewItem);
            if (u != null)
            {
                // Removing the id keeps CheckNewItemsPostToWall from prompting for this item again
                // after the next save and load.
                _newItemsForProcess.Remove(u.Id);
                ModelGame.I.DoSaveGameImpl(GameSaveContextE.OnPublishToWallItem, string.Empty);
            }
        }
        _postToFacebookWallFinished.OnNext(true);
    }

    /// <summary>
    /// Pending targets are left set, so a later successful publish still notifies them.
    /// </summary>
    internal void OnPublishToWallError()
    {
        GUIController.I._isFacebookModalVisible = false;
        _postToFacebookWallFinished.OnNext(true);
    }

    /// <summary>
    /// Opens the gate and tries to grant the reward right away, without waiting for a login event.
    /// </summary>
    internal void OnPublishToWallPublishPermissionsNeeded()
    {
        Log("OnPublishToWallPublishPermissionsNeeded");
        _allowAddReward = true;
        AddReward();
    }

    /// <summary>
    /// Returns true only when the player is already authorized; in that case it grants the reward,
    /// marks the player logged in, and asks for authorization again if a reward was granted.
    /// Otherwise it opens the gate and requests authorization, and the outcome arrives later
    /// through OnUserEvent.
    /// </summary>
    internal bool Login()
    {
        Utils.LogWarning(
            "ModelGame.I.AuthServer.FacebookNetActor.State",
            ModelGame.I.AuthServer.FacebookNetActor.State
        );
        if (IsLogged)
        {
            Log("Login");
            _allowAddReward = true;
            var addedReward = AddReward();
            _logged.OnNext(true);
            if (addedReward)
            {
                UnityApi.GetSocialAuthorization(
                    UnityApi.SocialNetsName.Facebook
                );
            }
            return true;
        }
        else
        {
            Log("GetSocialAuthorization");
            _allowAddReward = true;
            UnityApi.GetSocialAuthorization(
                UnityApi.SocialNetsName.Facebook
            );
            return false;
        }
    }

    /// <summary>
    /// Migrates a reward taken in an old save, recorded on the embassy building, into the Values
    /// flag. Gifts are restored before that.
    /// </summary>
    internal void AfterLoadGame()
    {
        Gifts.LoadFromValues();
        var embassy = ModelGame.I.GetBuilding(Evolution.GameModel.BuildingType.Embassy, false) as ModelBuildingEmbassy;
        if (embassy != null && embassy.OldSaveIsFacebookRewardTaken)
        {
            Log("AfterLoadGame taken");
            ForceFacebookRewardTaken();
        }
        else
        {
            Log("AfterLoadGame none");
        }
    }

    private void ForceFacebookRewardTaken()
    {
        Log("ForceFacebookRewardTaken");
        ModelGame.I.Values.Set(VarNameFacebookRewardTaken, true);
    }

    /// <summary>
    /// Acts only in the Normal or InBattle state, ignores failed events and other networks, and
    /// treats either an already-logged-in report or a Login event as a login.
    /// </summary>
    private void OnUserEvent(UsersEvent msg)
    {
        var canCheckReward = 
            ModelGame.I.State == ModelGame.StateE.Normal ||
            ModelGame.I.State == ModelGame.StateE.InBattle;
        Log("OnUserEvent", canCheckReward, msg);
        if (
            canCheckReward &&
            msg.EventType != UsersEvent.EventTypeE.Failed &&
            msg.NetId == UnityApi.SocialNetsName.Facebook
        )
        {
            if (
                msg.IsLogged ||
                msg.EventType == UsersEvent.EventTypeE.Login
            )
            {
                Log("logged");
                // Has no effect unless Login or a permission callback has opened the gate.
                AddReward();
                _logged.OnNext(true);
            }
        }
    }

    /// <summary>
    /// Only allies added by purchase are asked to post; other list changes are ignored.
    /// </summary>
    private void OnAllyListChangeCommand(AllyListChangeCommand msg)
    {
        if (
            msg.Reason == AllyListChangeCommand.ChangeReasonE.Buyed
        )
        {
            Log("ally buyed");
            msg.Unit.TryPostToFacebookWall();
        }
    }

    /// <summary>
    /// Only weapons and armor with a non-empty FacebookUrl qualify. AddUnique keeps a repeated id
    /// from being queued twice, but a modal is started on every call.
    /// </summary>
    private void ProcessBuyNewItem(ModelWarehouse.UniqueItem uniqueItem)
    {
        if (uniqueItem == null)
        {
            return;
        }
        var item = uniqueItem.Item;
        if (item == null)
        {
            return;
        }
        if (
            item.Type == ServerData.Item.TypeE.Weapon ||
            item.Type == ServerData.Item.TypeE.Armor
        )
        {
            if (string.IsNullOrEmpty(item.FacebookUrl))
            {
                return;
            }
            Utils.AddUnique(_newItemsForProcess, item.Id);
            ModelGame.I.StartCoroutine(
                GUIController
                    .I
                    .ShowFacebookNewArmorOrweaponModalBoxCoroutine(item, null)
            );
        }
    }

    private void OnBuyedOffer(BuyedOffer msg)
    {
        Log("item buyed by offer");
        ProcessBuyNewItem(msg.UniqueItem);
    }

    private void OnBuildingWorkshopEvent(BuildingWorkshopEvent msg)
    {
        if (
            msg.EventType == BuildingWorkshopEvent.EventTypeE.ProductTake
        )
        {
            Log("item produced");
            ProcessBuyNewItem(msg.UniqueItem);
        }
    }

    /// <summary>
    /// Both AuthorizationDone and NeedGetSocialId count as logged in.
    /// </summary>
    private bool IsLogged
    {
        get
        {
            var state = ModelGame.I.AuthServer.FacebookNetActor.State;
            return
                state == SocialNetActor.StateE.AuthorizationDone ||
                state == SocialNetActor.StateE.NeedGetSocialId;
        }
    }

    private const string JSON_NEW_ITEMS_VALUENAME = "facebook_new_items";

    /// <summary>
    /// Ids of items still waiting for a wall post. They are added in ProcessBuyNewItem and removed
    /// after a successful publish.
    /// </summary>
    internal List<int> _newItemsForProcess = new List<int>();

    /// <summary>
    /// Joins the queued ids with ';', for example ids 12 and 40 become "12;40"; an empty list
    /// stores an empty string. Gift data is saved alongside it.
    /// </summary>
    internal void SaveDataToValues()
    {
        var newItemsString =
            _newItemsForProcess.Count == 0 ?
            string.Empty :
            _newItemsForProcess.ParamsToString(
                glueStart: string.Empty,
                jointSymbol: ";",
                hasLastSplitter: false
            );
        ModelGame.I.Values.Set(
            JSON_NEW_ITEMS_VALUENAME,
            newItemsString
        );
        Gifts.SaveToValues();
        Log("SaveDataToValues", newItemsString);
    }

    /// <summary>
    /// Rebuilds the queue from the saved string rather than merging into it. Empty pieces are
    /// dropped, non-numeric pieces and values of zero or less are skipped, and only ids whose
    /// warehouse item still qualifies in ProcessBuyNewItem return to the queue. For example,
    /// "12;;x;-3;40" tries ids 12 and 40, and each one that qualifies opens its modal again.
    /// </summary>
    internal void CheckNewItemsPostToWall()
    {
        _newItemsForProcess.Clear();
        var s = ModelGame.I.Values.Get(JSON_NEW_ITEMS_VALUENAME, string.Empty);
        var splitted = s.Split(
            new string[]
            {
                ";"
            },
            StringSplitOptions.RemoveEmptyEntries
        );
        Log("CheckNewItemsPostToWall", s);
        foreach (var item in splitted)
        {
            int res = 0;
            if (int.TryParse(item, out res))
            {
                if (res > 0)
                {
                    ProcessBuyNewItem(
                        ModelGame.I.Warehouse.GetUniqueItemById(res)
                    );
                    // Looks the item up again only to log it; a null result means it was not
                    // queued.
                    Log("CheckNewItemsPostToWall add", ModelGame.I.Warehouse.GetUniqueItemById(res));
                }
            }
        }
    }
}
