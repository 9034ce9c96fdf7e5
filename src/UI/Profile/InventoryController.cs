/*
 * Keeps a scrollable grid of inventory entry objects in step with the warehouse bag's reactive
 * list, creating or destroying one entry per unique item as list commands arrive. Filtering
 * reparents entries between the grid and the Hell transform and then lays the panel out again. The
 * chosen filter is published on CurrentFilter and announced on Chan. While the profile screen is
 * active, requests on ShowItemChan open the inventory tab, filter to the item's type and scroll
 * the panel to its entry. Subscriptions are made in OnEnable and released in OnDisable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Plugins.Evolution.GUI.Inventory;
using static Assets.Plugins.GameModel.ModelWarehouse;
using Evolution.Util;
using UnityEngine;
using Yarx;
using Yarx.Collections;
using Yarx.Subjects;

public class InventoryController : MonoBehaviour
{
    /// <summary>
    /// Holds the subscriptions that last while the component is enabled.
    /// </summary>
    private CompositeDisposable _subscriptions;
    /// <summary>
    /// Holds the ShowItemChan subscription, which exists only while the profile GUI is shown.
    /// </summary>
    private CompositeDisposable _subscriptions2;
    public UIDraggablePanel DraggablePanel;
    public UIGrid Grid;
    /// <summary>
    /// Parent for entries hidden by the current filter, which keeps them out of the grid's layout.
    /// </summary>
    public Transform Hell;
    public GameObject InventoryEntryPrefab;
    public InventoryFilterController inventoryFilterController;
    /// <summary>
    /// One entry per bag item. Filtering only moves entries between parents; it never removes them
    /// from this list.
    /// </summary>
    private readonly List<InventoryEntry> _entries = new List<InventoryEntry>();

    public static readonly UnitySubject<InventoryControllerMessage> Chan =
        new UnitySubject<InventoryControllerMessage>();

    public static readonly UnityBehavior<ShowItemMessage> ShowItemChan =
        new UnityBehavior<ShowItemMessage>(null);

    public static readonly IUnityReadonlyBehavior<ServerData.Item.TypeE> CurrentFilter =
        new UnityBehavior<ServerData.Item.TypeE>(ServerData.Item.TypeE.None);

    private void ChangeInventoryFiltration(ServerData.Item.TypeE itemType)
    {
        foreach (var inventoryEntry in _entries)
        {
            // Setting the parent keeps the world position, so the local position is zeroed to let
            // the grid place the entry.
            inventoryEntry.transform.parent = IsFilterOut(itemType, inventoryEntry) ? Hell : Grid.transform;
            inventoryEntry.transform.localPosition = Vector3.zero;
            // Lets child components react to the new parent. DontRequireReceiver avoids an error
            // when no child handles CheckParent.
            inventoryEntry.BroadcastMessage("CheckParent", SendMessageOptions.DontRequireReceiver);
        }
        ResetPanel();
        ((UnityBehavior<ServerData.Item.TypeE>)CurrentFilter).OnNext(itemType);
        Chan.OnNext(new InventoryControllerMessage(InventoryControllerMessage.TagE.SelectFilterButton, itemType));
        Chan.OnNext(new InventoryControllerMessage(InventoryControllerMessage.TagE.UpdateTopNews,
            ServerData.Item.TypeE.None));
    }

    private static bool IsFilterOut(ServerData.Item.TypeE itemType, InventoryEntry inventoryEntry)
    {
        
        // The Ammo filter keeps every entry whose type is in the Abilities set, rather than only
        // Ammo. Any other filter needs an exact type match.
        if (itemType == ServerData.Item.TypeE.Ammo)
        {
            var itemType2 = inventoryEntry.GetUniqueItem().Item.Type;
            return ServerDataExtensions.Abilities.Contains(itemType2) == false;
        }
        return inventoryEntry.GetUniqueItem().Item.Type != itemType;
    }

    private void ShowItem(ShowItemMessage showItemMessage)
    {
        // ShowItemChan starts with null and is reset to null when the profile closes, so null
        // means no pending request.
        if (showItemMessage == null)
        {
            return;
        }
        var uitem = showItemMessage.Uitem;
        if (uitem == null)
        {
            return;
        }
        // Switching the tab and filtering come first, so the entry is under the grid before its
        // position is read.
        CommandsStreams.Main.OnNext(new DoGUIProfileSwitch(ProfileTabType.Inventory));
        ChangeInventoryFiltration(uitem.Item.Type);
        var go =
             _entries.FirstOrDefault(ie => ie.GetUniqueItem().Equals(uitem));
        if (go != null)
        {
            // Scrolls only when the grid has more than two children. The target is the entry's
            // negated local y: an entry at y = -240 gives an offset of 240 up.
            if (Grid.transform.GetChildCount() > 2)
            {
                var y = -go.transform.localPosition.y;
                SpringPanel.Begin(DraggablePanel.gameObject, y*Vector3.up, 13f, false);
            }
        }
        else
        {
            Debug.LogError("[FUCKUP]" + uitem);
        }
    }

    private void OnInventoryControllerMessage(InventoryControllerMessage inventoryControllerMessage)
    {
        if (inventoryControllerMessage.Tag == InventoryControllerMessage.TagE.ChangeInventoryFiltration)
        {
            ChangeInventoryFiltration(inventoryControllerMessage.ItemType);
        }
    }

    private void InventoryObserver(ReactiveListCommand reactiveListCommand, UniqueItem[] uniqueItems)
    {
        // Add and Remove read only the first array element. Any other command throws, and every
        // handled command ends by laying the panel out again.
        switch (reactiveListCommand)
        {
            case ReactiveListCommand.NewList:
                CreateInventory(uniqueItems);
                break;
            case ReactiveListCommand.Add:
                AddItem(uniqueItems[0]);
                break;
            case ReactiveListCommand.AddRange:
                AddItems(uniqueItems);
                break;
            case ReactiveListCommand.Remove:
                RemoveItem(uniqueItems[0]);
                break;
            case ReactiveListCommand.Clear:
                ClearItems();
                break;
            default:
                throw new ArgumentOutOfRangeException("reactiveListCommand");
        }
        ResetPanel();
    }

    private void CreateInventory(UniqueItem[] uniqueItems)
    {
        ClearItems();
        foreach (var uniqueItem in uniqueItems)
        {
            AddItem(uniqueItem);
        }
    }

    private void ClearItems()
    {
        foreach (var inventoryEntry in _entries)
        {
            EliminateInventoryEntry(inventoryEntry);
        }
        _entries.Clear();
    }

    private void RemoveItem(UniqueItem uniqueItem)
    {
        // Matches with ==, while ShowItem matches with Equals.
        var entry = _entries.Find(e => e.GetUniqueItem() == uniqueItem);
        _entries.Remove(entry);
        EliminateInventoryEntry(entry);
    }

    private void AddItems(UniqueItem[] uniqueItems)
    {
        foreach (var uniqueItem in uniqueItems)
        {
            AddItem(uniqueItem);
        }
    }

    private void AddItem(UniqueItem uniqueItem)
    {
        AddOneItem(uniqueItem);
    }

    private void AddOneItem(UniqueItem uniqueItem)
    {
        var go = Utils.MakeGameObj(InventoryEntryPrefab);
        var inventoryEntry = go.GetComponent<InventoryEntry>();
        // New entries always go under the grid, whatever filter is active. The scale is reset
        // because reparenting keeps the world scale.
        inventoryEntry.transform.parent = Grid.transform;
        inventoryEntry.transform.localScale = Vector3.one;
        _entries.Add(inventoryEntry);
        inventoryEntry.SetUniqueItem(uniqueItem);
    }

    private void EliminateInventoryEntry(InventoryEntry inventoryEntry)
    {
        // Detached first, so the grid no longer includes it when ResetPanel repositions right
        // after.
        inventoryEntry.transform.parent = null;
        UnityUtil.Eliminate(inventoryEntry);
    }

    private void Start()
    {
        var vsb = DraggablePanel.verticalScrollBar;
        // On screens shorter than 768, shrinks the scroll bar background to 420 and clips the
        // panel to a height of 430 at y 32.
        if (UICamera.ScreenHeight2D < 768)
        {
            var fs = vsb.background.transform.localScale;
            vsb.background.transform.localScale = new Vector3(fs.x, 420f, fs.z);
            vsb.ForceUpdate();
            ResetPanel();
            // ReSharper disable once RedundantCast
            var cr = (Vector4)DraggablePanel.panel.clipRange;
            DraggablePanel.panel.clipRange = new Vector4(cr.x, 32f, cr.z, 430f);
        }
    }

    private void OnEnable()
    {
        _subscriptions = new CompositeDisposable();
        _subscriptions.Add(ModelGame.I.Warehouse.Bag.Subscribe(InventoryObserver));
        _subscriptions.Add(Chan.Subscribe<InventoryControllerMessage>(OnInventoryControllerMessage));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<GUIAfterSwitch>(OnGUISwitch));
    }

    private void OnGUISwitch(GUIAfterSwitch obj)
    {
        // Disposing this group also pushes null into ShowItemChan. Because that behavior keeps its
        // last value, an old request is not replayed on the next visit.
        if (obj.Next == GUIType.Profile)
        {
            _subscriptions2 = new CompositeDisposable();
            _subscriptions2.Add(ShowItemChan.Subscribe(ShowItem));
            _subscriptions2.Add(new AnonymousDisposable(() =>
            {
                ShowItemChan.OnNext(null);
            }));
        } else if (_subscriptions2 != null)
        {
            _subscriptions2.Dispose();
        }
    }

    private void OnDisable()
    {
        _subscriptions.Dispose();
        Utils.DisposeAndSetNull(ref _subscriptions2);
    }

    public static int SortForInventory(UniqueItem uniqueItem)
    {
        // Incomplete items sort as 0. Otherwise the key is the int value of the first skill whose
        // artikul is non-null and Comparable, or 0 if there is none or it has no value.
        if (!uniqueItem.IsCompleted)
        {
            return 0;
        }
        var r =
            uniqueItem.Item.Skills.Select(
                skill => Tuple.Create(ServerDataExtensions.GetArtikul(skill), skill))
                .FirstOrDefault(sas => sas.Item1 != null && sas.Item1.Comparable);
        return r == null ? 0 : ServerDataExtensions.GetValueIntNT(r.Item2).GetValueOrDefault();
    }

    private void ResetPanel()
    {
        // Resets the position both before and after Reposition, so scrolling is clamped to the new
        // content bounds.
        if (DraggablePanel.enabled)
        {
            DraggablePanel.ResetPosition();
            Grid.Reposition();
            DraggablePanel.ResetPosition();
        }
    }
}
