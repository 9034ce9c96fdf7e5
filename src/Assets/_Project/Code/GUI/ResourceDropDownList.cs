/*
 * Drop-down list of warehouse resources with one selected entry shown at the top. On start it
 * builds or reuses a row for each countable item except diamonds, gold, reputation and the three
 * ammo types, trims leftover rows and selects one. Each item's count stream triggers
 * InnerFillList, which shows only rows whose channel count is above zero, resizes the frame and
 * scales the list open or closed. Count subscriptions are made again on enable and disposed on
 * disable.
 */
using System.Collections.Generic;
using Assets.Plugins.GameModel;
using CountableItem = Assets.Plugins.GameModel.ModelWarehouse.CountableItem;
using Evolution;
using ServerData;
using UnityEngine;
using Yarx;
using Utils = Assets.Plugins.Common.Utils;

public class ResourceDropDownList : MonoBehaviour
{
    public AnimationCurve CounterAnimation;
    public GameObject EntryPrefab;
    public AnimationCurve IconAnimation;
    public float IconDropDelay = 0.15f;
    public UISprite ItemsFrame;
    public UIGrid ItemsGrid;
    public Transform ListRoot;
    private readonly List<ResourceDropDownEntry> _entryList = new List<ResourceDropDownEntry>();
    private CompositeDisposable _subscriptions;
    public ResourceDropDownTopEntry Top;

    public bool ListOpened { get; private set; }
    public ResourceDropDownEntry Selected { get; private set; }

    public ModelWarehouse Warehouse
    {
        get { return ModelGame.I.Warehouse; }
    }

    private void Start()
    {
        // AddItem adds to _subscriptions, which OnEnable has already created because Unity calls
        // OnEnable before Start.
        UpdateItems();
        if (_subscriptions == null) _subscriptions = new CompositeDisposable();
    }

    private void OnDestroy()
    {
        Utils.DisposeAndSetNull(ref _subscriptions);
        ClearItems();
    }

    private void OnEnable()
    {
        // Only rows that already exist are subscribed here; on the first enable the list is still
        // empty.
        if (_subscriptions == null)
        {
            _subscriptions = new CompositeDisposable();
            foreach (var e in _entryList)
                _subscriptions.Add(e.Item.Count.Subscribe(OnResourceChange));
        }
        // ListOpened is set to true first so the guard in OpenList lets the call through, closing
        // the list at once with no animation.
        ListOpened = true;
        OpenList(false, true);
    }

    private void OnDisable()
    {
        Utils.DisposeAndSetNull(ref _subscriptions);
    }

    /// <summary>
    /// Reuses the row at this index if one exists and makes a new row from the prefab otherwise;
    /// Init is skipped when the row already shows this item.
    /// </summary>
    private ResourceDropDownEntry AddItem(int index, CountableItem resItem)
    {
        ResourceDropDownEntry e = index >= _entryList.Count ? null : _entryList[index];
        if (e == null)
        {
            e =
                Utils.MakeGameObj(EntryPrefab, ItemsGrid.transform).GetComponent<ResourceDropDownEntry>();
            _entryList.Add(e);
        }

        _subscriptions.Add(resItem.Count.Subscribe(OnResourceChange));

        if (e.Item != resItem) e.Init(this, resItem, true);
        return e;
    }

    private void OnResourceChange(int obj)
    {
        InnerFillList();
    }

    private void UpdateItems()
    {
        int c = 0;
        foreach (CountableItem v in Warehouse.CountableItems)
        {
            Item.TypeE itemType = v.Item.Type;
            if (itemType == Item.TypeE.Diamond || itemType == Item.TypeE.Gold || itemType == Item.TypeE.Reputation
                || itemType == Item.TypeE.AmmoHeavygun
                || itemType == Item.TypeE.AmmoMachinegun
                || itemType == Item.TypeE.AmmoShotgun)
            {
                continue;
            }

            ResourceDropDownEntry e = AddItem(c++, v);
            // Names the row from reversed sort order: SortOrder 10 gives "ordeal_00999989", so for
            // sort orders from 0 to 999999 a higher SortOrder gives a name that sorts earlier.
            e.name = Utils.F("ordeal_{0:D8}", 999999 - v.Item.SortOrder);
        }
        // Rows past the last one filled here belong to items that no longer qualify, so they are
        // disposed, destroyed and removed.
        int entryListCount = _entryList.Count;
        if (c < entryListCount)
        {
            for (int i = c; i < entryListCount; i++)
            {
                var go = _entryList[i].gameObject;
                _entryList[i].Dispose();
                go.SetActive(false);
                Object.Destroy(go);
            }
            _entryList.RemoveRange(c, entryListCount - c);
        }

        Select(GetFirstEntry(), true);
    }

    private void ClearItems()
    {
        if (_entryList != null)
        {
            for (int i = 0; i < _entryList.Count; i++)
            {
                if (_entryList[i] != null)
                {
                    _entryList[i].Dispose();
                    if (_entryList[i].gameObject != null)
                        Object.Destroy(_entryList[i].gameObject);
                }
            }
            _entryList.Clear();
        }
    }

    private void InnerFillList(bool instant = false)
    {
        int c = 0;
        // Visibility and grid layout are only refreshed while open; when closed, c stays 0, so the
        // frame shrinks to its base height.
        if (ListOpened)
        {
            var dict = CommandsStreams.ResChan.CurrentValue;
            foreach (ResourceDropDownEntry v in _entryList)
            {
                bool b = dict.ContainsKey(v.ChanKey) && dict[v.ChanKey].Item1 > 0;
                v.gameObject.SetActive(b);
                if (b) ++c;
            }
            if (ItemsGrid == null || ItemsGrid.transform == null) return;
            ItemsGrid.Reposition();
        }

        if (ItemsFrame != null)
        {
            Vector3 v = ItemsFrame.transform.localScale;
            // With 3 visible rows and cellHeight 40, the frame height is 3 * 40 + 35 = 155.
            v.y = c * ItemsGrid.cellHeight + 35;
            ItemsFrame.transform.localScale = v;
        }

        if (ListRoot != null)
        {
            // A closed list is collapsed to zero height on y rather than deactivated.
            Vector3 listTargetScale = !ListOpened ? new Vector3(1, 0, 1) : new Vector3(1, 1, 1);
            if (instant)
            {
                ListRoot.transform.localScale = listTargetScale;
            }
            else
            {
                ListRoot.scaleTo(0.1f, listTargetScale);
            }
        }
    }

    public void OpenList(bool open, bool instant = false)
    {
        if (ListOpened == open) return;
        ListOpened = open;
        InnerFillList(instant);
    }

    public void Select(ResourceDropDownEntry entry, bool instant)
    {
        // The first selection passes the item and count to Top; after that, choosing the item that
        // is already selected does nothing.
        if (Selected == null || Selected.Item == null || Selected.Item.Item == null)
        {
            Selected = entry;
            Top.Init(this, entry.Item, entry.ResourceCount, true, false);
            return;
        }

        if (Selected.Item.Item.Id == entry.Item.Item.Id) return;
        Selected = entry;
        Top.Init(this, entry, false);
    }

    /// <summary>
    /// Returns the first row whose item count is above zero, otherwise the first row, or null when
    /// there are no rows.
    /// </summary>
    public ResourceDropDownEntry GetFirstEntry()
    {
        foreach (ResourceDropDownEntry e in _entryList)
        {
            if (e.Item != null && e.Item.Count.CurrentValue > 0) return e;
        }

        return _entryList.Count <= 0 ? null : _entryList[0];
    }

    private void OnOpenClick(GameObject sender)
    {
        // While a dialog is visible, a click can only close the list, never open it.
        if (GUIController.I != null && GUIController.I.IsDialogVisible)
        {
            if (ListOpened) OpenList(false);
            return;
        }
        OpenList(!ListOpened);
    }
}
