/*
 * Builds the scrollable quest list: at most one instance first, then available ordered quests,
 * then started visible assault quests. Row objects are reused by position and surplus rows are
 * destroyed. UpdateEntryList runs on enable, and again from Update after a Reset or
 * EndAssaultQuest event sets a flag, so the rebuild happens on the next frame instead of inside
 * the event handler. Update also refreshes the assault timer countdown and its time-or-diamonds
 * price text. Rows call SelectItem through ParentController to highlight the row of a given quest.
 */
using System;
using System.Collections.Generic;
using Assets.Plugins.Evolution.Logging;
using Assets.Plugins.GameModel;
using Evolution.GameModel.Instances;
using Evolution.GameModel.Quests;
using Evolution.Protocols.Locations;
using UnityEngine;
using Yarx;
using Yarx.Collections;

public class QuestListController : MonoBehaviour
{
    public GameObject Grid;
    public GameObject QuestItemPrefab;
    public UISlicedSprite ScrollBackSprite;
    public UIScrollBar scroll;

    public UIDraggablePanel GridPanel;
    public UIPanel GridPanelUI;
    public UISprite GridPanelScroll;
    public UILabel EmptyListLabel;
    public UISprite LeftLine;
    public UILabel DontWaitLabel;
    public UILabel HeaderLabel;
    public UILabel HeaderTimer;
    private List<GameObject> _questItems = new List<GameObject>();

    CompositeDisposable _subscription;
    private string _dontWaitText;
    private bool _updateEntryList = false;

    /// <summary>
    /// Highlights every row whose QuestId equals the quest's PersistId and unhighlights the others;
    /// passing null unhighlights all rows.
    /// </summary>
    public void SelectItem(ModelQuest quest)
    {
        var entries = Grid.GetComponentsInChildren<QuestListItemController>();
        for (int i = 0; i < entries.Length; i++)
        {
            if (quest != null && entries[i].QuestId == quest.PersistId)
                entries[i].SetActive();
            else
                entries[i].SetInactive();
        }
    }

    private void OnEnable()
    {
        _subscription = new CompositeDisposable();
        _subscription.Add(CommandsStreams.Main.Subscribe<QuestManagerEvent>(OnQuestManagerEvent));

        _dontWaitText = ModelGame.I.ServerData.GetPhrase("SearchDontWait");
        UpdateEntryList();
    }

    private void OnDisable()
    {
        // Drops any pending rebuild; OnEnable rebuilds the list anyway.
        _updateEntryList = false;
        Utils.DisposeAndSetNull(ref _subscription);
    }

    /// <summary>
    /// Reuses the row at this position when there is one, so rebuilds keep existing objects.
    /// Otherwise it instantiates the prefab under Grid.
    /// </summary>
    private QuestListItemController AddEntry(int index, ModelQuest quest, AssaultQuest assaultQuest)
    {
        var child = FindChildAt(index);
        if (child == null)
        {
            child = Utils.MakeGameObj(QuestItemPrefab, Grid.transform).transform;
        }
        var item = child.GetComponent<QuestListItemController>();
        item.ParentController = this;
        item.SetQuestData(quest, assaultQuest);

        return item;
    }
    private QuestListItemController AddEntry(int index, Instance instance)
    {
        var child = FindChildAt(index);
        if (child == null)
        {
            child = Utils.MakeGameObj(QuestItemPrefab, Grid.transform).transform;
        }
        var item = child.GetComponent<QuestListItemController>();
        item.ParentController = this;
        item.SetInstanceData(instance);

        return item;
    }

    /// <summary>
    /// Counts only children that carry QuestListItemController. For example, with children [row,
    /// label, row], index 1 returns the third child. Returns null when there are fewer rows.
    /// </summary>
    private Transform FindChildAt(int index)
    {
        var tr = Grid.transform;
        for (int i = 0; i < tr.childCount; ++i)
        {
            var child = tr.GetChild(i);
            var ctr = child.GetComponent<QuestListItemController>();
            if (ctr != null)
            {
                --index;
                if (index < 0)
                {
                    return child;
                }
            }
        }

        return null;
    }

    void UpdateEntryList()
    {
        // The clip height is the screen height minus 75, and the clip centre sits half that height
        // below the origin so the top edge stays fixed. For example, ScreenHeight2D 640 gives
        // height 565 and y -282.5. The scroll sprite is stretched to the same height.
        var condensedY = 75f;
        var clipRange = GridPanelUI.clipRange;
        clipRange.w = UICamera.ScreenHeight2D - condensedY;
        GridPanelUI.clipRange = new Vector4(clipRange.x, -clipRange.w / 2, clipRange.z, clipRange.w);
        var scale = GridPanelScroll.transform.localScale;
        scale.y = clipRange.w;
        GridPanelScroll.transform.localScale = scale;
        // Zeroes the panel's x and y offset so the resized list starts from its origin.
        var pos = (Vector4)GridPanelUI.transform.localPosition;
        pos.x = pos.y = 0;
        GridPanelUI.transform.localPosition = pos;

        // Clears the new-quest notification, since the list is now being shown.
        ModelGame.I.QuestManager.NewsInQuest.OnNext(false);
        var index = 0;
        // Total quest count, used only to build the sortable row names below.
        var maxOrder = ModelGame.I.QuestManager.Quests.Count + ModelGame.I.QuestManager.AssaultQuests.Count;
        List<Instance> instances = null;
        foreach (var item in ModelGame.I.Instances.Instances)
        {
            // An instance is eligible only when it is available, its cooldown is done and it has
            // missions left.
            if (item.Value.IsAvailable && item.Value.Cooldown.Done &&
                item.Value.CompletedMissionCount < item.Value.TotalMissionCount)
            {
                if (instances == null)
                    instances = new List<Instance>();
                instances.Add(item.Value);
            }
        }
        if (instances != null)
        {
            // Sorted by descending MinLevel and trimmed to one entry, so only the eligible
            // instance with the highest minimum level is listed.
            instances.Sort((x, y) => -x.Data.MinLevel.CompareTo(y.Data.MinLevel));
            const int maxInstances = 1;
            if (instances.Count > maxInstances )
            {
                instances.RemoveRange(maxInstances, instances.Count - maxInstances);
            }
            foreach (var inst in instances)
            {
                // The name uses index after the increment, so the first instance row is
                // "instance_1".
                AddEntry(index++, inst).name = "instance_" + index;
            }
        }

        for (int i = 0; i < ModelGame.I.QuestManager.Quests.Count; i++)
        {
            var q = ModelGame.I.QuestManager.Quests[i];
            // Quests with a negative Order are never listed; the others appear only when available
            // or when their drop can be taken.
            if (q.Order >= 0)
            {
                if (q.IsAvailable || q.IsCanTakeDrop)
                {
                    // The name is 999999 - maxOrder + Order, padded to 8 digits. For example,
                    // maxOrder 10 and Order 3 give "quest_00999992".
                    AddEntry(index++, q, null).name = Utils.F("quest_{0:D8}", 999999 - maxOrder + q.Order);
                }
            }
        }

        for (int i = 0; i < ModelGame.I.QuestManager.AssaultQuests.Count; i++)
        {
            var a = ModelGame.I.QuestManager.AssaultQuests[i];
            // Only started assault quests that are not hidden are listed, named from their quest's
            // Order in the same way.
            if (a.IsStarted)
            {
                if (!a.IsHide)
                    AddEntry(index++, a.Quest, a).name = Utils.F("quest_{0:D8}", 999999 - maxOrder + a.Quest.Order);
            }
        }

        // Rows beyond the number filled in this pass are deactivated first, because Destroy only
        // takes effect at the end of the frame.
        var childCount = Grid.transform.childCount;
        var count = index;
        for (int i = 0; i < childCount; ++i)
        {
            var child = Grid.transform.GetChild(i).gameObject;
            var ctr = child.GetComponent<QuestListItemController>();
            if (ctr != null)
            {
                --count;
                if (count < 0)
                {
                    child.SetActive(false);
                    Destroy(child);
                }
            }
        }

        // Repositions after rows were added or removed, then resets the scroll position.
        Grid.GetComponent<UIGrid>().Reposition();
        GridPanel.ResetPosition();

        // The empty label shows only when no rows were added; the left line is its opposite.
        EmptyListLabel.enabled = index == 0;
        LeftLine.enabled = !EmptyListLabel.enabled;
        EmptyListLabel.text = ModelGame.I.ServerData.GetPhrase("QuestListEmpty");

        pos = EmptyListLabel.transform.localPosition;
        // Places the empty label half a screen height below the origin.
        pos.y = -UICamera.ScreenHeight2D / 2;
        EmptyListLabel.transform.localPosition = pos;

        pos = EmptyListLabel.transform.localPosition;

        HeaderLabel.text = ModelGame.I.ServerData.GetPhrase("QuestHeaderLabel");
    }

    private void Update()
    {
        if (_updateEntryList)
        {
            _updateEntryList = false;
            UpdateEntryList();
        }
        var timerTime = ModelGame.I.QuestManager.AssaultTimer.TimeLeft;
        // Hours are taken from TotalHours, so 27 hours 5 minutes 9 seconds reads 27:05:09 instead
        // of wrapping at 24.
        HeaderTimer.text = Utils.F("{0:D2}:{1:D2}:{2:D2}", (int)timerTime.TotalHours, timerTime.Minutes, timerTime.Seconds);
        DontWaitLabel.text = _dontWaitText + " " + ModelGame.I.GetTimeCostInTimeOrDiamondsText(timerTime);
    }

    private void OnQuestManagerEvent(QuestManagerEvent msg)
    {
        if (msg.EventType == QuestManagerEvent.EventTypeE.Reset || msg.EventType == QuestManagerEvent.EventTypeE.EndAssaultQuest)
        {
            _updateEntryList = true;
            return;
        }
    }

    private void OnCompleteTimeClick()
    {
        // Prices the remaining assault timer in time or diamonds. Only if the warehouse can pay
        // does it take the resources, log the purchase metric and force the timeout to end and a
        // new assault to be generated; otherwise nothing happens.
        var buyTuple = ModelGame.I.GetTimeCostInTimeOrDiamonds(ModelGame.I.QuestManager.AssaultTimer.TimeLeft);
        var takeTransaction = ModelGame.I.Warehouse.QueryTakeResources(buyTuple);
        if (takeTransaction.IsCanBeDone)
        {
            takeTransaction.Take();
            PlayerActionsLog.AddMetricBuyTime(PlayerActionsLog.BuyTimeContextE.MissionsListUpdate, takeTransaction.OriginalTakeTupleArray, 225);
            ModelGame.I.QuestManager.ForceEndAssaultTimeoutAndGenerateAssault();
        }
    }
}
