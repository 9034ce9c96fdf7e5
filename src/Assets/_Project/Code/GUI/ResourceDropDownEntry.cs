/*
 * Shows one warehouse resource as a row with an icon, a count and an optional limit. Init stores
 * the owner and item, sets the icon and subscribes to the shared resource channel. Each channel
 * update finds this row's key, keeps the new count and limit if either changed, and redraws. A
 * limit of int.MaxValue means no limit.
 */
using System.Collections.Generic;
using Assets.Plugins.Common;
using CountableItem = Assets.Plugins.GameModel.ModelWarehouse.CountableItem;
using Evolution;
using Evolution.Protocols.Locations;
using ServerData;
using UnityEngine;
using Yarx;
using System;
using Utils = Assets.Plugins.Common.Utils;

public class ResourceDropDownEntry : MonoBehaviour, System.IDisposable
{
    public UILabel Count;
    public UISprite Ico;
    public UILabel Limit;
    /// <summary>
    /// The key used to look up this row's count and limit in the channel dictionary.
    /// </summary>
    private Tuple<Item.TypeE> _chanKey;

    private int _count;
    private bool _hasLimit;
    private int _lastCount;
    private int _limitCount;
    private CompositeDisposable _subscriptions;
    public ResourceDropDownList Owner { get; private set; }
    public int ResourceCount
    {
        get { return _count; }
    }
    public CountableItem Item { get; private set; }
    public Tuple<Item.TypeE> ChanKey
    {
        get { return _chanKey; }
    }

    public void Dispose()
    {
        Utils.DisposeAndSetNull(ref _subscriptions);
    }

    /// <summary>
    /// Any earlier subscription is disposed before a new one is made, so calling Init again on a
    /// reused row leaves only one channel subscription.
    /// </summary>
    public void Init(ResourceDropDownList owner, CountableItem item, bool instant, int count = 0)
    {
        Owner = owner;
        Item = item;
        _count = count;
        _chanKey = new Tuple<Item.TypeE>(item.Item.Type);

        Ico.SetSprite(Item.Item.Type.IconName());

        if (_subscriptions != null)
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }
        _subscriptions = new CompositeDisposable { CommandsStreams.ResChan.Subscribe(OnResourceChange) };
    }

    /// <summary>
    /// Copies the item and current count from another row, but not its limit, which stays as this
    /// row already held it.
    /// </summary>
    public void Init(ResourceDropDownList owner, ResourceDropDownEntry entry, bool instant)
    {
        Init(owner, entry.Item, instant, entry._count);
    }

    /// <summary>
    /// For count 5 and limit 10, with a Limit label the row shows "5/" and then "10" placed just
    /// right of the count text's width; without that label it shows "5/10".
    /// </summary>
    private void SetCount(int count, int limitCount, bool limit)
    {
        if (Limit) Limit.enabled = limit;
        if (limit)
        {
            if (Limit)
            {
                Count.text = string.Format("{0}/", count);
                Limit.text = string.Format("{0}", limitCount);
                Vector3 v = Limit.transform.localPosition;
                v.x = Count.transform.localPosition.x + Count.TextWidth;
                Limit.transform.localPosition = v;
            }
            else
            {
                Count.text = string.Format("{0}/{1}", count, limitCount);
            }

        }
        else
        {
            Count.text = string.Format("{0}", count);
        }
    }

    private void UpdateCount()
    {
        _hasLimit = _limitCount != int.MaxValue;
        SetCount(_count, _limitCount, _hasLimit);
    }

    private void OnResourceChange(Dictionary<Tuple<Item.TypeE>, Tuple<int, int>> dict)
    {
        // Indexing requires the dictionary to hold this row's key, or it throws
        // KeyNotFoundException.
        Tuple<int, int> t = dict[_chanKey];
        bool b = t.Item1 != _count
                 || _limitCount != t.Item2;
        if (!b) return;
        _lastCount = _count;
        _count = t.Item1;
        _limitCount = t.Item2;
        UpdateCount();
    }

    /// <summary>
    /// Redraws from the stored count and limit when a resource storage building is constructed;
    /// other buildings and events are ignored.
    /// </summary>
    private void OnLocationBuildingEvent(LocationBuildingEvent msg)
    {
        if (msg.Building == null || msg.Building.BuildingType != Evolution.GameModel.BuildingType.ResourceStorage) return;
        switch (msg.EventType)
        {
            case LocationBuildingEvent.EventE.Constructed:
                UpdateCount();
                break;
        }
    }

    private void OnButtonClick(GameObject sender)
    {
        Owner.OpenList(false);
        Owner.Select(this, true);
    }
}
