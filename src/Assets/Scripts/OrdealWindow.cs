/*
 * Shows ordeals one at a time from a static queue shared by all Show calls. Show appends ordeals
 * and pushes or switches to the window's GUI, and the enabled instance displays the head of the
 * queue. Hide drops the head and then either re-initialises the same instance with the next ordeal
 * or leaves the window. Displaying an ordeal fills the condition or completion block, plays the
 * progress aim clips and builds the reward grid. The reward helpers are public static and take
 * their grid and prefab as arguments.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using Evolution.Client;
using Evolution.GameModel.Ordeals;

using Evolution.GameModel.Technologies;

using Evolution.Util;

public class OrdealWindow : MonoBehaviour
{
    /// <summary>
    /// Pending ordeals, with index 0 being the one shown; being static, the queue outlives the
    /// window's disable and enable.
    /// </summary>
    private static List<Ordeal> _ordealQueue = new List<Ordeal>();
    /// <summary>
    /// These flags come from the latest Show call and overwrite earlier ones, even while those
    /// ordeals are still queued.
    /// </summary>
    private static bool _backToList = false;
    private static bool _skipAnim = false;
    /// <summary>
    /// The enabled instance, set in OnEnable and cleared in OnDisable; Hide uses it to show the
    /// next queued ordeal.
    /// </summary>
    private static OrdealWindow I { get; set; }

    public Ordeal Ordeal { get; private set; }

    public Transform CompleteRoot, CondRoot;
    public UILabel Header, OrdealLabel, PriceLabel;
    public UISprite HeaderSprite;
    public UILabel RewardLabel;
    public GameObject RewardPref;
    public UIGrid RewardGrid;
    public UIGrid GridAim;
    public MovieClipBehaviour[] SwfAims;

    public static void Show(List<Ordeal> ordeals, bool switchUI = false, bool backToList = false, bool skipAnim = false)
    {
        // An empty list changes nothing, not even the flags or the GUI.
        if (ordeals.Count == 0)
            return;

        // Appends at the end, so an ordeal already on screen stays at index 0.
        _ordealQueue.InsertRange(_ordealQueue.Count, ordeals);
        _backToList = backToList;
        _skipAnim = skipAnim;
        if (switchUI)
            GUIController.I.Switch(GUIType.OrdealWindow, false);
        else
            GUIController.I.Push(GUIType.OrdealWindow, false);
    }

    public static void Show(Ordeal ordeal, bool switchUI = false, bool backToList = false, bool skipAnim = false)
    {
        // This overload calls Accept on the ordeal before queuing it.
        ordeal.Accept();

        Show(new List<Ordeal>(new[] { ordeal }), switchUI, backToList, skipAnim);
    }

    public static void Hide()
    {
        // Drops the ordeal just shown; with two queued, the second becomes index 0 and the same
        // instance shows it instead of leaving the GUI.
        if (_ordealQueue.Count > 0)
            _ordealQueue.RemoveAt(0);

        if (_ordealQueue.Count > 0)
        {
            if (OrdealWindow.I == null)
                Debug.LogError("[FACKUP] I == null");
            else
                OrdealWindow.I.Init();
        }
        else if (_backToList)
        {
            // Returns to the list only while it still has active ordeals; otherwise goes back as a
            // normal close does.
            if (_backToList && ModelGame.I.Ordeals.GetActiveOrdeals().Count > 0)
                GUIController.I.Switch(GUIType.OrdealList, false);
            else
            GUIController.I.Back(false);
        }
        else
            GUIController.I.Back(false);
    }

    /// <summary>
    /// Keeps OnEnable from calling Init on the first enable, since Start sets the header atlas and
    /// then does the first Init; later enables re-init from the queue.
    /// </summary>
    private bool _started = false;
    void OnEnable()
    {        
        I = this;
        if (_started)
            Init();            
    }

    void OnDisable()
    {
        I = null;
    }

    void Start()
    {
        EvolutionSpecific.SetInternationalAtlas(HeaderSprite);

        _started = true;
        Init();
    }

    private void Init()
    {
        // Needs a non-empty queue. The aim index is NumIter-1 clamped at 0, so with 3 iterations
        // done the first two clips jump to their end and the third plays, unless animations are
        // skipped.
        Ordeal = _ordealQueue[0];
        Invalidate(Mathf.Max(Ordeal.NumIter - 1, 0));
    }

    /// <summary>
    /// One clip per total iteration, with extra clips hidden. Done iterations below index, or all
    /// of them when skipping, jump to the last frame; done ones at or above index play from frame 1
    /// with one shared sound; unfinished ones rest on frame 1. A completed ordeal counts every clip
    /// as done.
    /// </summary>
    void UpdateAimAnim(int index)
    {
        int itemCount = 0;
        bool playSound = false;
        for (int i = 0; i < SwfAims.Length; i++)
        {
            if (i >= Ordeal.TotalIter)
                SwfAims[i].gameObject.SetActive(false);
            else
            {
                itemCount++;
                SwfAims[i].gameObject.SetActive(true);
                if (i < Ordeal.NumIter || Ordeal.IsCompleted)
                {
                    if (_skipAnim || i < index)
                        SwfAims[i].movieClip.gotoAndStop(SwfAims[i].movieClip.totalFrames);
                    else
                    {
                        playSound = true;
                        SwfAims[i].movieClip.gotoAndPlay(1);
                    }
                }
                else
                    SwfAims[i].movieClip.gotoAndStop(1);
            }
        }
        GridAim.Reposition();
        var pos = GridAim.transform.localPosition;
        // Centres the row of aims, assuming cells laid out from the grid origin: 4 visible aims
        // with cellWidth 60 shift the grid by -90, which puts the row's middle on the parent
        // origin.
        pos.x = -(itemCount - 1) * GridAim.cellWidth / 2f;
        GridAim.transform.localPosition = pos;
        if (playSound)
            SoundController.I.PlayGUISound("TargetUp", true);
    }

    void Invalidate(int aimIndex = 0)
    {
        // The condition block shows for unfinished ordeals and the completion block for finished
        // ones; progress and price text are refreshed only while unfinished.
        CondRoot.gameObject.SetActive(!Ordeal.IsCompleted);

        if (!Ordeal.IsCompleted)
        {
            OrdealLabel.text = Ordeal.ProgressText;
            if (Ordeal.Price != null)
            {
                // The price is an item/amount pair, shown as the item's icon text followed by the
                // amount inside the localized button phrase.
                var price =
                    ResourceCounterController.GetItemIcon(Ordeal.Price.Item1) +
                    Ordeal.Price.Item2;
                PriceLabel.text = Utils.F(ModelGame.I.ServerData.GetPhrase("ExtraSearchButtonOpen"), price);
            }
        }

		CompleteRoot.gameObject.SetActive(Ordeal.IsCompleted);

        Header.text = Ordeal.Location.Title;
        RewardLabel.text = ModelGame.I.ServerData.GetPhrase("OrdealRewardHeader");
        
        UpdateAimAnim(aimIndex);

        // Rewards come from the ordeal's location progress, capped at three cells; with no
        // location, the grid keeps whatever it showed before.
        var model = Ordeal.Model.GetLocationByOrdeal(Ordeal);
        if (model != null)
            UpdateRewardList(RewardGrid, RewardPref, model.Progress.PricesReward, model.Progress.BuildingItems, model.Progress.NpcList, 3);
    }

    void OnCompleteClick(GameObject sender)
    {
        // The view is rebuilt only after a successful paid completion; passing NumIter makes clips
        // below it jump to their end, so only clips at or above it can play.
        if (Ordeal.CompleteForMoney(sender.transform))
            Invalidate(Ordeal.NumIter);
    }

    /// <summary>
    /// Reuses the child at the index or instantiates the prefab, then resets the test-fight button
    /// and the game-count block so a reused cell keeps no state from another reward.
    /// </summary>
    public static OrdealReward AddReward(UIGrid grid, GameObject rewardPref, int index, string sprite, string title, ServerData.PriceCount priceCount)
    {
        var rewardObj = index >= grid.transform.childCount ? null : grid.transform.GetChild(index);
        if (rewardObj == null)
            rewardObj = Utils.MakeGameObj(rewardPref, grid.transform, string.Empty).transform;
        var reward = rewardObj.GetComponentInChildren<OrdealReward>();
        
        if (reward.TestFightButton != null)
            reward.TestFightButton.gameObject.SetActive(false);

        reward.HideShowGameCount(false);

        GameController.SetItemSprite(reward.Sprite, sprite);        
        reward.Label.text = title;
        reward.Label.enabled = true;
        if (reward.LabelSprite != null)
            reward.LabelSprite.enabled = true;
        // A zero Size keeps the sprite's own scale.
        if (reward.Size != Vector2.zero)
            Utils.StretchSprite(reward.Sprite, reward.Size, false, true, false);

        // Count and limit need both labels and a price. The limit shows only for countable items
        // that have a warehouse capacity; the count then gets a slash and the limit is placed at
        // the count's text width, for example "120/" then "500".
        if (reward.Count != null && reward.Limit != null && priceCount != null)
        {
            reward.Count.enabled = priceCount.Item.Type.IsCountable();
            reward.Count.text = ModelGame.I.Warehouse.GetTotalCount(priceCount.Item, priceCount.Count).ToString();
            int limit = 0;
            reward.Limit.enabled = reward.Count.enabled && ModelGame.I.Warehouse.GetMaxCapacityForResource(priceCount.Item.Type, out limit);
            reward.Limit.text = limit.ToString();
            if (reward.Limit.enabled)
            {
                reward.Count.text += "/";
                var lpos = reward.Limit.transform.localPosition;
                lpos.x = reward.Count.TextWidth;
                reward.Limit.transform.localPosition = lpos;
            }
        }
        else
        {
            if (reward.Count)
                reward.Count.enabled = false;
            if (reward.Limit != null)
                reward.Limit.enabled = false;
        }
        if (reward.Bonus != null && priceCount != null)
        {
            // "+N" shows only for amounts above 1.
            reward.Bonus.enabled = priceCount.Count > 1;
            reward.Bonus.text = "+" + priceCount.Count;
        }
        else if (reward.Bonus)
            reward.Bonus.enabled = false;

        return reward;
    }

    /// <summary>
    /// An image-only cell: same reuse and reset as AddReward, but the title, count, limit and bonus
    /// are all hidden.
    /// </summary>
    public static OrdealReward AddRewardRawImage(UIGrid grid, GameObject RewardPref, int index, string sprite)
    {
        var rewardObj = index >= grid.transform.childCount ? null : grid.transform.GetChild(index);
        if (rewardObj == null)
            rewardObj = Utils.MakeGameObj(RewardPref, grid.transform, string.Empty).transform;
        var reward = rewardObj.GetComponentInChildren<OrdealReward>();

        if (reward.TestFightButton != null)
            reward.TestFightButton.gameObject.SetActive(false);
        reward.HideShowGameCount(false);

        GameController.SetItemSprite(reward.Sprite, sprite);
        reward.Label.enabled = false;
        if (reward.LabelSprite != null)
            reward.LabelSprite.enabled = false;
        if (reward.Size != Vector2.zero)
            Utils.StretchSprite(reward.Sprite, reward.Size, false, true, false);

        if (reward.Count) reward.Count.enabled = false;
        if (reward.Limit) reward.Limit.enabled = false;
        if (reward.Bonus) reward.Bonus.enabled = false;

        return reward;
    }

    /// <summary>
    /// Fills one grid in a fixed order (priced rewards, raw images, buildings, then NPCs) using one
    /// running index. When maxCount is above zero, it is checked before each reward, building and
    /// NPC is added.
    /// </summary>
    public static void UpdateRewardList(UIGrid grid, GameObject rewardPref, ServerData.PriceCount[] rewards, ServerData.BuildingCount[] buildings, ServerData.Player[] npcList, int maxCount = 0, Vector2? size = null, string[] imagesList = null)
    {
        int rewardIndex = 0;
        if (rewards != null)
        {
            for (var i = 0; i < rewards.Length; i++)
            {
                if (maxCount > 0 && rewardIndex >= maxCount)
                    break;

                var iconSprite = ServerDataExtensions.GetIconNameFromGarbage(rewards[i].Item.Picture, string.Empty);
                var title = rewards[i].Item.Title;

                // A technology reward is shown as the owner of its first tech-tree condition,
                // using that owner's picture and title.
                if (rewards[i].Item.Type == ServerData.Item.TypeE.Technology)
                {
                    var conds = ModelGame.I.TechTree.GetItemConditionList(rewards[i].Item, SelectionType.All, false);
                    if (conds.Count > 0)
                    {
                        iconSprite = ServerDataExtensions.GetIconNameFromGarbage(conds[0].Owner.Picture, string.Empty);
                        title = conds[0].Owner.Title;
                    }
                }

                var reward = OrdealWindow.AddReward(grid, rewardPref, rewardIndex++, iconSprite, title, rewards[i]);
                // The index has already been incremented here, so the first reward is named
                // "ordeal_00999998".
                reward.name = Utils.F("ordeal_{0:D8}", 999999 - rewardIndex);
                // Weapon rewards get the test-fight button, set to send OnTestBattleClick.
                if (rewards[i].Item.Type == ServerData.Item.TypeE.Weapon && reward.TestFightButton != null)
                {
                    reward.TestFightButton.gameObject.SetActive(true);
                    reward.TestFightButton.functionName = "OnTestBattleClick";
                }
            }
        }

        if (imagesList != null)
            foreach (var image in imagesList)
            {
                OrdealWindow.AddRewardRawImage(grid, rewardPref, rewardIndex++, image);
            }

        if (buildings != null)
            for (var i = 0; i < buildings.Length; i++)
            {
                if (maxCount > 0 && rewardIndex >= maxCount)
                    break;
                OrdealWindow
                    .AddReward(
                        grid,
                        rewardPref,
                        rewardIndex++,
                        ServerDataExtensions.GetIconNameFromGarbage
                            (buildings[i].Building.Picture, string.Empty),
                        buildings[i].Building.Title,
                        null)
                    .name =
                    Utils.F("ordeal_{0:D8}", 999999 - rewardIndex);
            }

        if (npcList != null)
            for (var i = 0; i < npcList.Length; i++)
            {
                if (maxCount > 0 && rewardIndex >= maxCount)
                    break;
                OrdealWindow
                    .AddReward(grid, rewardPref, rewardIndex++, ServerDataExtensions.GetIconNameFromGarbage(npcList[i].Picture, string.Empty), npcList[i].Title, null)
                    .name = Utils.F("ordeal_{0:D8}", 99999 - rewardIndex);
            }

        // Trims and centres using the total number of cells added by all loops.
        MakeUpGrid(grid, rewardIndex);
    }

    /// <summary>
    /// Destroys the children at and above itemCount, then centres the grid; for example, 3 cells of
    /// width 100 give x = -100.
    /// </summary>
    internal static void MakeUpGrid(UIGrid grid, int itemCount)
    {
        int currentCount = grid.transform.childCount;
        if (itemCount < currentCount)
            for (int i = itemCount; i < currentCount; i++)
            {
                var obj = grid.transform.GetChild(i).gameObject;
                obj.SetActive(false); //set not active to destroy at the end of frame
                Destroy(obj);
            }
        grid.Reposition();
        var pos = grid.transform.localPosition;
        pos.x = (1 - itemCount) * grid.cellWidth / 2f;
        grid.transform.localPosition = pos;
    }
}
