/*
 * Shows the selected warehouse resource and its count in a drop-down header, and animates the
 * count whenever the resource stream reports a change. While enabled it subscribes to
 * LastChangedResource. Each report of an old and a new count starts a timed tween that Update
 * advances with the game delta. An increase pulses the icon and a decrease spawns an animated copy
 * of it. When a report is for a different resource type than the one shown, the entry switches to
 * that type and remembers the previous item, then switches back once the tween ends.
 */
using CountableItem = Assets.Plugins.GameModel.ModelWarehouse.CountableItem;
using Evolution.Protocols.Locations;
using ServerData;
using UnityEngine;
using Yarx;
using Utils = Assets.Plugins.Common.Utils;

using Tuple3 = System.Tuple<ServerData.Item.TypeE, int, int>;
using Tuple1 = System.Tuple<ServerData.Item.TypeE>;

public class ResourceDropDownTopEntry : MonoBehaviour
{
    public UILabel Count;
    public UISprite Ico;
    /// <summary>
    /// -1 means no tween is running; any value from 0 up is the seconds elapsed.
    /// </summary>
    private float _iconAnimTime = -1;

    private int _count;
    private int _lastCount;
    private int _oldCount;

    private CountableItem _oldItem;

    /// <summary>
    /// Static, so every entry shares it: a change tuple that any instance has already handled,
    /// compared by value, is ignored by the others and by repeats.
    /// </summary>
    private static Tuple3 _oldTuple;

    private CompositeDisposable _subscriptions;

    /// <summary>
    /// Holds only the item type; incoming changes are compared with it to decide whether this is a
    /// temporary switch.
    /// </summary>
    public Tuple1 ChanKey { get; private set; }
    public ResourceDropDownList Owner { get; private set; }
    public CountableItem Item { get; private set; }

    private void OnEnable()
    {
        _subscriptions = new CompositeDisposable();
        _subscriptions.Add(CommandsStreams.LastChangedResource.Subscribe(OnLastChangedResource));
    }

    private void OnDisable()
    {
        Utils.DisposeAndSetNull(ref _subscriptions);
    }

    private void Update()
    {
        if (_iconAnimTime >= 0)
        {
            _iconAnimTime += ModelGame.I.GameDT;
            float alpharCount = Mathf.Clamp(_iconAnimTime / 1.5f, 0, 1);
            float alpharIco = Mathf.Clamp(_iconAnimTime / 1f, 0, 1);
            // Interpolates from _lastCount to _count, multiplying the normalized time by
            // Utils.GetDuration of the curve before evaluating it. For example, going from 10 to
            // 20 at 0.75 s gives alpharCount 0.5, and a curve value of 0.5 shows 15.
            int count = Mathf.RoundToInt(Mathf.Lerp(_lastCount, _count, Owner.CounterAnimation.Evaluate(alpharCount * Utils.GetDuration(Owner.CounterAnimation))));
            SetCount(count);

            if (_lastCount < _count)
            {
                float scale = Owner.IconAnimation.Evaluate(alpharIco * Utils.GetDuration(Owner.IconAnimation)); 
                Ico.transform.parent.localScale = new Vector3(scale, scale, scale);
            }
            
            // alpharCount is clamped, so it reaches exactly 1 once 1.5 s have accumulated.
            if (Mathf.Approximately(alpharCount, 1))
            {
                _iconAnimTime = -1;

                if (_oldItem != null)
                {
                    // Restores the item shown before the temporary switch, passing onlyChange true
                    // so no new tween starts.
                    Init(Owner, _oldItem, _oldItem.Count.CurrentValue, true, false);
                    _oldItem = null;
                    _oldCount = 0;
                }
                else
                {
                    _oldItem = null;
                    _oldCount = 0;
                    // When the shown resource has run out, the owner's first entry takes its place
                    // if it still has stock.
                    if (_count <= 0)
                    {
                        ResourceDropDownEntry e = Owner.GetFirstEntry();
                        if (e != null && e.Item != null && e.Item.Count.CurrentValue > 0)
                        {
                            Owner.Select(e, true);
                        }
                    }
                }
            }
        }
    }

    public void Init(ResourceDropDownList owner, CountableItem item, int count, bool onlyChange, bool onlyAnimate)
    {
        // onlyChange cancels any running tween; otherwise a tween the caller has set keeps
        // running.
        _iconAnimTime = onlyChange ? -1 : _iconAnimTime;
        // With onlyAnimate, the first item replaced is remembered and kept across later switches,
        // so the restore returns to that original item.
        _oldItem = !onlyAnimate ? null : _oldItem ?? Item;
        _oldCount = !onlyAnimate ? 0 : _oldCount != 0 ? _oldCount : _count;
        Owner = owner;
        Item = item;
        _count = count;
        ChanKey = new Tuple1(item.Item.Type);

        SetCount(count);
        Ico.SetSprite(Item.Item.Type.IconName());
    }

    private static void ShowDecreaseIcon(GameObject go)
    {
        var animIcon = Utils.MakeGameObj(go);
        animIcon.AddComponent<ResourceIconAnimator>();
        animIcon.transform.parent = go.transform.parent;
        animIcon.transform.localPosition = go.transform.localPosition;
        animIcon.transform.localScale =  go.transform.localScale;
    }

    private void OnLastChangedResource(Tuple3 tup)
    {
        if (ModelGame.I == null || ModelGame.I.Warehouse == null) return;
        Item.TypeE itemType = tup.Item1;
        if (itemType == ServerData.Item.TypeE.Diamond || itemType == ServerData.Item.TypeE.Gold || itemType == ServerData.Item.TypeE.Reputation
            || itemType == ServerData.Item.TypeE.AmmoHeavygun
            || itemType == ServerData.Item.TypeE.AmmoMachinegun
            || itemType == ServerData.Item.TypeE.AmmoShotgun)
        {
            return;
        }
        if (tup.Equals(_oldTuple)) return;

        _oldTuple = tup;
        _iconAnimTime = 0;
        _lastCount = tup.Item2;
        _count = tup.Item3;
        // onlyAnimate is true only when a resource is already shown and the change is for another
        // type.
        Init(Owner, ModelGame.I.Warehouse.GetCountableByType(itemType), tup.Item3, false, ChanKey != null && tup.Item1 != ChanKey.Item1);
        // A drop in count spawns an extra copy of the icon, carrying ResourceIconAnimator, at the
        // icon parent's place and scale.
        if (tup.Item3 < tup.Item2)
        {
            ShowDecreaseIcon(Ico.transform.parent.gameObject);
        }
    }

    public void Init(ResourceDropDownList owner, ResourceDropDownEntry entry, bool onlyAnimate = false)
    {
        Init(owner, entry.Item, entry.ResourceCount, true, onlyAnimate);
    }

    private void SetCount(int count)
    {
        Count.text = string.Format("{0}", count);
    }

    private void UpdateCount()
    {
        SetCount(_count);
    }

    private void OnLocationBuildingEvent(LocationBuildingEvent msg)
    {
        // Only a completed ResourceStorage construction refreshes the label, redrawing the stored
        // target count.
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
    }
}
