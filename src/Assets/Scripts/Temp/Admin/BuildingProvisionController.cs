/*
 * Lists the supply items of the last selected building as a pooled set of entry widgets. OnEnable
 * reads the building, rebuilds the entries with reset set, and subscribes to BuildingSupplyEvent.
 * Each event rebuilds the entries again without reset. OnDisable disposes the subscription, so
 * updates arrive only while the panel is enabled.
 */
using Assets.Plugins;
using Evolution.GameModel;
using Evolution.Protocols.Locations;
using UnityEngine;
using Yarx;

public class BuildingProvisionController : MonoBehaviour
{
    private CompositeDisposable _subscriptions;
    public GameObject SupplyEntry;
    public GameObject PVPCellItem;
    public UIGrid EntryGrid;
    private readonly System.Collections.Generic.List<SupplyEntry> _entries = new System.Collections.Generic.List<SupplyEntry>();

    internal ModelBuildingSupply Building { get; private set; }

    private void OnEnable()
    {
        // Re-read on every enable; the cast gives null when the last building is not a supply
        // building.
        Building = LocationMapController.LastBuilding as ModelBuildingSupply;
        Invalidate(true);
        _subscriptions = new CompositeDisposable();
        _subscriptions.Add(CommandsStreams.Main.Subscribe<BuildingSupplyEvent>(OnBuildingSupplyEvent));
    }

    private void OnDisable()
    {
        Utils.DisposeAndSetNull(ref _subscriptions);
    }

    private SupplyEntry AddEntry(int index, ModelBuildingSupply.SupplyItem item, bool reset)
    {
        // Reuses the widget already at this position and creates a new one only past the end of
        // the pool.
        var entry = index >= _entries.Count ? null : _entries[index];
        if (entry == null)
        {
            entry = Utils.MakeGameObj(SupplyEntry, EntryGrid.transform).GetComponent<SupplyEntry>();
            _entries.Add(entry);
        }
        entry.Init(this, item, reset);
        return entry;
    }

    private void Invalidate(bool reset = false)
    {
        int index = 0;
        foreach (var item in Building.SupplyItems)
        {
            AddEntry(index++, item, reset);
        }
        var total = _entries.Count;
        // Trims leftover widgets; for example, with 5 entries and 3 items, entries 3 and 4 are
        // destroyed and the list shrinks to 3.
        if (index < total)
        {
            for (int i = index; i < total; i++)
            {
                var go = _entries[i].gameObject;
                go.SetActive(false);
                GameObject.Destroy(go);
            }
            _entries.RemoveRange(index, total-index);
        }
        EntryGrid.Reposition();
    }

    private void OnBuildingSupplyEvent(BuildingSupplyEvent msg)
    {
        Invalidate();
    }
}
