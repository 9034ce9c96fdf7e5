/*
 * Shows a list of unit/count pairs in a grid with a background sized to fit, and switches between
 * an exploration prompt icon and the unit panel. Init stores the list and rebuilds the grid
 * through AddUnit, reusing existing cells. It subscribes to buff and level events only while the
 * subscriptions field is null. OnDisable disposes and clears that field, so the next Init after
 * re-enabling subscribes again. Clicks, buff changes and level changes all end in RefreshState.
 */
using System.Collections.Generic;
using Evolution.GameModel;
using Evolution.Protocols;
using ServerData;
using UnityEngine;
using Yarx;
using Yarx.Collections;
using Object = UnityEngine.Object;

public class UnitInfoController : MonoBehaviour
{
    public Transform ExploreIconRoot;
    public Transform ExploreUnitsRoot;

    public UIGrid ExploreUnitsGrid;
    public UISprite ExploreUnitsSprite;
    public GameObject ExploreUnitCell;

    private CompositeDisposable _subscriptions;

    public List<MutableTuple<Unit, int>> Units { get; private set; }

    public void Init(List<MutableTuple<Unit, int>> units)
    {
        Units = units;
        UpdateUnits();

        // The null check stops repeated Init calls from adding duplicate subscriptions.
        if (_subscriptions == null)
        {
            _subscriptions = new CompositeDisposable();
            _subscriptions.Add(CommandsStreams.Main.Subscribe<ModelBaffsEvent>(OnModelBaffsEvent));
            _subscriptions.Add(CommandsStreams.Main.Subscribe<PlayerLevelChanged>(OnPlayerLevelChanged));
        }
    }

    void OnDisable()
    {
        Utils.DisposeAndSetNull(ref _subscriptions);
    }


    /// <summary>
    /// Reuses the grid child at this index if it has a UnitCellController. Otherwise it
    /// instantiates a new ExploreUnitCell under the grid.
    /// </summary>
    UnitCellController AddUnit(Unit unit, int count, int index)
    {
        var view = index < ExploreUnitsGrid.transform.childCount
            ? ExploreUnitsGrid.transform.GetChild(index).GetComponent<UnitCellController>()
            : null;

        if (view == null)
        {
            view = Utils.MakeGameObj(ExploreUnitCell, ExploreUnitsGrid.transform).GetComponent<UnitCellController>();
        }

        view.Init(unit, count);
        return view;
    }

    private void UpdateUnits()
    {
        var count = 0;

        if (Units != null)
        {
            for (var i = 0; i < Units.Count; i++)
            {
                var item = Units[i];
                AddUnit(item.Item1, item.Item2, count++);
            }
        }

        // Children past the unit count are left over from a longer earlier list. They are
        // deactivated at once because Destroy only takes effect at the end of the frame.
        var childCount = ExploreUnitsGrid.transform.childCount;
        if (count < childCount)
        {
            for (var i = count; i < childCount; i++)
            {
                var obj = ExploreUnitsGrid.transform.GetChild(i).gameObject;
                obj.SetActive(false);
                Object.Destroy(obj);
            }
        }

        ExploreUnitsGrid.Reposition();
        ExploreUnitsGrid.repositionNow = true;

        // Sizes the background to the filled grid plus 8. For example, 7 units with maxPerLine 5
        // give w = 5 and h = ceil(1.4) = 2, so the sprite is 5*cellWidth+8 by 2*cellHeight+8.
        var w = Mathf.Min(count, ExploreUnitsGrid.maxPerLine);
        var h = Mathf.CeilToInt(count/(float) ExploreUnitsGrid.maxPerLine);
        var temp = ExploreUnitsSprite.transform.localScale;
        temp.x = w*ExploreUnitsGrid.cellWidth + 8;
        temp.y = h*ExploreUnitsGrid.cellHeight + 8;
        ExploreUnitsSprite.transform.localScale = temp;

        temp = ExploreUnitsGrid.transform.localPosition;
        // Puts the first row's centre half a cell plus 4 below y = scaleY/2 of the background.
        temp.y = ExploreUnitsSprite.transform.localScale.y/2 - ExploreUnitsGrid.cellHeight/2 - 4;
        ExploreUnitsGrid.transform.localPosition = temp;

        RefreshState();
    }

    /// <summary>
    /// A popup is shown only when GetExploration(true) returns null. It uses the exploration
    /// returned by GetExploration(false), if there is one. State is refreshed in every case.
    /// </summary>
    private void OnExploreClick(GameObject sender)
    {
        if (ModelGame.I.Baffs.GetExploration(true) == null)
        {
            var exploration = ModelGame.I.Baffs.GetExploration(false);
            if (exploration != null)
            {
                GUIController.I.ShowBaffItemPopup(exploration, GUIController.CalculateScreenPoint(sender));
            }
        }

        RefreshState();
    }

    private void OnModelBaffsEvent(ModelBaffsEvent msg)
    {
        if (msg.EventType == ModelBaffsEvent.Type.Changed && ModelGame.I.Baffs.IsExploration(msg.Model))
        {
            RefreshState();
        }
    }

    /// <summary>
    /// Uses the new level carried by the event instead of reading it from the player model.
    /// </summary>
    private void OnPlayerLevelChanged(PlayerLevelChanged msg)
    {
        RefreshState(msg.NewLevel);
    }


    /// <summary>
    /// The prompt icon shows only when there are units, no exploration from GetExploration(true),
    /// and a level at or above the server's ExplorationLevel. The unit panel needs only the
    /// exploration and units, whatever the level. With no units, both are hidden.
    /// </summary>
    private void RefreshState(int curLevel)
    {
        var hasExploration = true;
        var hasUnits = Units != null && Units.Count > 0;

        hasExploration &= ModelGame.I.Baffs.GetExploration(true) != null;
        var canExplore = curLevel >= ModelGame.I.ServerData.Settings.ExplorationLevel;

        ExploreIconRoot.gameObject.SetActive(!hasExploration && hasUnits && canExplore);
        ExploreUnitsRoot.gameObject.SetActive(hasExploration && hasUnits);
    }

    private void RefreshState()
    {
        RefreshState((int) ModelGame.I.Player.Level.CurrentValue);
    }
}
